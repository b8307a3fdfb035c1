// Scene 1's world content near the start, as the scene file holds it: triggers, interactables, NPCs, dialogues, region audio.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyroRia;
using CyroRia.Audio;
using CyroRia.Compendium;
using CyroRia.Dialogue;
using CyroRia.Enviroment;
using CyroRia.NPC;
using CyroRia.UI;
using CyroRia.World;
using FMODUnity;
using UnityEngine;
using UnityEngine.Video;

namespace Host
{
    public static partial class Scenes
    {
        static partial void WorldContent(Transform root)
        {
            // Building under root with worldPositionStays false keeps the new object at root's
            // local origin. Every later piece hangs under this one transform, and each piece's own
            // position is set in world space.
            var world = new GameObject("World").transform;
            world.SetParent(root, false);
            // The quest bubble's prefab is registered on the VFX manager prefab, so anything that
            // spawns bubbles through that manager gets this object.
            Set(VfxManagerPrefab, "QuestBubblePrefab", RunPrefab(typeof(CyroRia.VFX.S_VFX_QuestBubble), "QuestBubble").gameObject);
            // Audio runs first because it creates the Region_Settlement camera trigger and the
            // type-keyed managers that the world audio pieces look up later.
            Audio(world);
            var environment = Add<S_EnvironmentSettings>("EnvironmentSettings", world);
            // A single preset fresh from CreateInstance, so all of its values are at their
            // defaults.
            Set(environment, "EnvironmentPresets", new[] { ScriptableObject.CreateInstance<SO_EnvironmentPreset>() });
            Wire(environment);
            DialogueOptions();
            Notifications();
            // The pause menu's popups start hidden.
            var pauseMenu = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "NavigationTabPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_NavigationBar>();
            // Both popups are read out of the navigation bar through their field names and
            // switched off on the prefab. Every copy made from it then starts hidden.
            foreach (var popup in new[] { "_backToMenuPrompt", "_gamepadDisconnectedPopup" })
                ((Component)FieldOf(typeof(S_UI_NavigationBar), popup).GetValue(pauseMenu)).gameObject.SetActive(false);
            RuinPopup();
            // The interaction prompt and the dialogue bark are not placed in the scene. Each
            // becomes a prefab held by this floating displays controller.
            var floating = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "FloatingDisplaysControllerPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_FloatingDisplaysController>();
            // SelfFaded returns the prefab GameObject, so the component is fetched back from it to
            // be wired.
            var prompt = SelfFaded<S_UI_InteractionActionDisplay>("InteractionAction", "holder");
            Wire(prompt.GetComponent<S_UI_InteractionActionDisplay>());
            Set(floating, "interactionActionPrefab", prompt);
            var bark = SelfFaded<S_UI_DialogueBark>("DialogueBark", "_holder");
            // The bark's text object is made under the bark's own transform before Wire runs, so
            // Wire sees _barkText already filled.
            Set(bark.GetComponent<S_UI_DialogueBark>(), "_barkText", LocText("Text", bark.transform));
            Wire(bark.GetComponent<S_UI_DialogueBark>());
            Set(floating, "dialogueBarkPrefab", bark);

            // Along the hero's way east from the start (x = 0): region, tutorial, checkpoint, compendium, saved event.
            Trigger<S_CameraTrigger>("Region_Church", world, 5, new Vector3(1, 4, 8), t => Set(t, "Region", WorldRegions.Church));
            Trigger<S_TutorialTrigger>("Tutorial_Attack", world, 9, new Vector3(1, 4, 8), t =>
            {
                Set(t, "_tutorialType", TutorialTypes.Attack);
                // The clip and the description key arrays each hold one entry.
                Set(t, "_videoClips", new[] { new VideoClip() });
                Set(t, "_descriptionLocalizationKeys", new[] { "Tutorial/Attack" });
                Set(t, "_consequenceOnCompletion", "Tutorial_Attack");
                // A new input actions instance is built here, and its Player.Attack action is
                // wrapped in a reference for the tutorial to watch.
                Set(t, "_inputAction", UnityEngine.InputSystem.InputActionReference.Create(new PlayerInput.S_PlayerInputActions().Player.Attack));
            });
            Trigger<S_Checkpoint>("Checkpoint", world, 13, new Vector3(1, 4, 8));
            var entry = ScriptableObject.CreateInstance<SO_CompendiumConfig>();
            entry.Name = "World_Sanctuary";
            // The lambda captures entry, so the trigger gets the same config object named
            // World_Sanctuary.
            Trigger<S_CompendiumWorldTrigger>("Compendium_Sanctuary", world, 17, new Vector3(1, 4, 8), t => Set(t, "_compendiumConfig", entry));
            var barks = Add<S_TriggeredBarks>("Beggar", world);
            // The beggar stands at x 24, just past the event trigger at x 21 that starts its
            // barks.
            barks.transform.position = new Vector3(24, 0, 3);
            Set(barks, "_barks", new[] { "Barks/Beggar_1", "Barks/Beggar_2" });
            // Min and Max are equal, so the wait between barks is always 6 seconds.
            Set(barks, "_waitBetweenBarks", new FloatRange { Min = 6, Max = 6 });
            // Scene wiring: the saved event trigger starts the beggar's barks.
            Trigger<S_TriggerEvent>("Event_BeggarBarks", world, 21, new Vector3(1, 4, 8), t =>
            {
                // The save flag is given to the trigger before its listener is added and before
                // Trigger calls Wire.
                Set(t, "save", true);
                t.OnPlayerEnter.AddListener(barks.StartBarks);
            });

            // Interactables further east, one every 10 units.
            var chestLoot = ScriptableObject.CreateInstance<CyroRia.Inventory.SO_DropTable>();
            // With one pick and a single entry of frequency 1, that entry is the only candidate.
            // Resources.Load returns null when Items/Chestplate does not exist in Resources.
            chestLoot.Picks = 1;
            chestLoot.Drops = new[] { new CyroRia.Inventory.S_DropTableDefinition { Frequency = 1, Item = Resources.Load<CyroRia.Inventory.SO_ItemBaseDefinition>("Items/Chestplate") } };
            // The chest stands at x 40, inside its own radius-2 trigger sphere. The later
            // interactables follow every 10 units up to Absalom at x 100.
            var chest = Interactable<S_Chest>("Chest", world, 40, c =>
            {
                Set(c, "chestId", "Chest_Start");
                Set(c, "LootTable", chestLoot);
                // The chest's opening clip, whose event drops the loot as the lid opens.
                var anim = c.gameObject.AddComponent<Animator>();
                // The single clip event sits at 0.5 in the OpenChest clip and names DropItems,
                // carrying no argument.
                anim.runtimeAnimatorController = new RuntimeAnimatorController { clipEvents = new (string, float, string, object)[] { ("OpenChest", 0.5f, "DropItems", null) } };
                Set(c, "chestAnimator", anim);
            });
            // The item drop prefab is made here and registered on the VFX manager.
            // WorldAudioContent reads ItemDropPrefab back from that manager to add the pickup
            // sound.
            var itemDrop = StandInEngine.NewPrefab("ItemDrop").AddComponent<S_ItemRewardDrop>();
            // The rigidbody is added to the drop's own object and handed to it as rb. speedCurve
            // uses the same 0-to-1 ramp as the gate and the lever.
            Set(itemDrop, "rb", itemDrop.gameObject.AddComponent<Rigidbody>());
            Set(itemDrop, "speedCurve", Ramp());
            Wire(itemDrop);
            Set(VfxManagerPrefab, "ItemDropPrefab", itemDrop.gameObject);
            // The sound script sits on the chest's object and gets its own emitter there with the
            // ChestOpen event.
            Sound<S_FMOD_Chest>(chest, s =>
            {
                s.thisChest = chest;
                s.fmodSoundSource = chest.gameObject.AddComponent<StudioEventEmitter>();
                s.fmodSoundSource.EventReference = Ev("event:/World/ChestOpen");
            });

            var gate = Add<S_Gate>("Gate", world);
            // The gate stands at x 55, between the lever at 50 and the pickup at 60. The hero
            // therefore reaches the lever before the gate.
            gate.transform.position = new Vector3(55, 0, 0);
            Set(gate, "saveStateInRun", true);
            // The box collider is created on the gate's object and passed in as gateCollider
            // before Wire.
            Set(gate, "gateCollider", gate.gameObject.AddComponent<BoxCollider>());
            Set(gate, "openCurve", Ramp());
            Set(gate, "closeCurve", Ramp());
            Wire(gate);
            Sound<S_FMOD_Gate>(gate, s => { s.thisGate = gate; s.gateOpenSound = Ev("event:/World/GateOpen"); });
            // The lever is made through Interactable, so it stands at x 50 with a radius-2 trigger
            // sphere.
            var lever = Interactable<S_Lever>("Lever", world, 50, l =>
            {
                Set(l, "activationCurve", Ramp());
                Set(l, "activationTime", 0.5f);
                Set(l, "permanent", true);
                // The field name is spelled as the lever's field has it, because Set receives it
                // as a string.
                Set(l, "premanentConsequence", "StartGateLeverPulled");
            });
            // Scene wiring: the lever's end of travel opens the gate.
            lever.OnActivated.AddListener(gate.OpenGate);
            // Both lever sounds are set in one step: leverUseSound for the pull and leverEndSound
            // for the end of travel.
            Sound<S_FMOD_Lever>(lever, s => { s.thisLever = lever; s.leverUseSound = Ev("event:/World/LeverUse"); s.leverEndSound = Ev("event:/World/LeverEnd"); });

            Interactable<S_WorldItemPickup>("Pickup_Chestplate", world, 60, p =>
                Set(p, "GuaranteedItems", new[] { Resources.Load<CyroRia.Inventory.SO_ItemBaseDefinition>("Items/Chestplate") }));
            // A one-node dialogue with no next id and no consequence.
            Interactable<S_HereticalStatue>("Statue", world, 70, s => Set(s, "_dialogue", Dialogue("Dialogue_Statue", Node("0", "Dialogue/Statue/0"))));

            // A dialogue with a choice that costs gold, its ends giving a consequence and a prophecy.
            Interactable<S_PromptedDialogue>("Sign_Toll", world, 80, d =>
            {
                // GetComponent finds the SphereCollider that Interactable added before running
                // setup, so _trigger is that trigger sphere.
                Set(d, "_trigger", d.GetComponent<Collider>());
                // Traced graph: node 0 leads to 1, where the choices branch. "pay" needs 10 gold
                // and goes to 2, which ends with the TollPaid consequence and the ArrowForHire
                // card. "leave" goes to 3, which ends with TollRefused. An empty next id marks the
                // ends.
                Set(d, "targetDialogueOnPrompt", Dialogue("Dialogue_Toll",
                    Node("0", "Dialogue/Toll/0", "1"),
                    Node("1", "Dialogue/Toll/1", "", "", ProphecyCardType.None,
                        new S_DialogueChoice { Id = "pay", Text = "Dialogue/Toll/Pay", NextDialogueId = "2", RequiredGold = 10 },
                        new S_DialogueChoice { Id = "leave", Text = "Dialogue/Toll/Leave", NextDialogueId = "3" }),
                    Node("2", "Dialogue/Toll/2", "", "TollPaid", ProphecyCardType.ArrowForHire),
                    Node("3", "Dialogue/Toll/3", "", "TollRefused")));
            });

            var byCard = Dialogue("Dialogue_Archivist_Card", Node("0", "Dialogue/Archivist/Card", "", "ArchivistUnlocked"));
            // This dialogue requires the Porcupine prophecy card to start, and it ends by giving
            // ArchivistUnlocked. The Archivist's unlock field below names that same string.
            Set(byCard, "prophecyCardRequiredToStart", ProphecyCardType.Porcupine);
            var greeting = Dialogue("Dialogue_Archivist", Node("0", "Dialogue/Archivist/0", "", "ArchivistMet"));
            // The blocking consequence is the same ArchivistMet string that this dialogue's own
            // node gives when it ends.
            Set(greeting, "BlockingConsequence", "ArchivistMet");
            Interactable<S_ArchivistNPC>("Archivist", world, 90, a =>
            {
                Set(a, "_unlockCharacterConsequence", "ArchivistUnlocked");
                // The dialogues are listed greeting first, then the card dialogue.
                Set(a, "_dialogues", new[] { greeting, byCard });
                var timed = a.gameObject.AddComponent<S_TimedBarks>();
                Set(timed, "_barksPool", new[] { "Barks/Archivist_1" });
                // Min equals Max, so the Archivist's timed barks come every 20 seconds from a
                // one-bark pool.
                Set(timed, "_waitDelay", new FloatRange { Min = 20, Max = 20 });
                // The timed barks live on the Archivist's own object and are handed to it as its
                // barks player.
                Set(a, "_barksPlayer", timed);
            });

            // Absalom gets a single state, Intro, whose entry dialogue has one node.
            Interactable<S_AbsalomNPC>("Absalom", world, 100, a =>
                Set(a, "_states", new[] { new S_AbsalomNPC.AbsalomState { Name = "Intro", DialogueOnEnter = Dialogue("Dialogue_Absalom", Node("0", "Dialogue/Absalom/0")) } }));

            // An arena past Absalom: its gate trigger starts two waves of husks, one then two.
            var arena = Add<S_ArenaController>("Arena", world);
            // The arena sits at x 130, past its gate trigger at x 120.
            arena.transform.position = new Vector3(130, 0, 0);
            // The husk is the first of the world manager's enemy prefabs. An empty array throws
            // here, and the same object is reused for the arena and the preset region.
            var husk = ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab))[0];
            var invasion = ScriptableObject.CreateInstance<SO_InvasionDefinition>();
            // Traced from {1, 2}: wave one spawns 1 enemy and wave two spawns 2, and both waves
            // draw only the husk.
            invasion.Waves = new[] { 1, 2 }.Select(n => { var w = ScriptableObject.CreateInstance<SO_EnemyWave>(); w.CountEnemiesToSpawn = n; w.EnemyPool = new[] { husk }; return w; }).ToArray();
            Set(arena, "invasion", invasion);
            // The two spawn points are children of the arena at local z -4 and +4, one on each
            // side of the way.
            Set(arena, "spawnPoints", new[] { -4, 4 }.Select(z => { var t = new GameObject("ArenaSpawn").transform; t.SetParent(arena.transform, false); t.localPosition = new Vector3(0, 0, z); return t; }).ToArray());
            // Scene wiring: entering the arena starts its event.
            Trigger<S_TriggerEvent>("Arena_Gate", world, 120, new Vector3(1, 4, 8), t => t.OnPlayerEnter.AddListener(arena.StartEvent));

            // The preset region is placed at x 200, past the arena.
            PresetRegion(root, 200, husk);
        }

        /// <summary>The ruin popup: its level texts, the level slider with its arrows, hidden until opened.</summary>
        static void RuinPopup()
        {
            // The ruin popup is configured on the prefab held by the in-game UI, as the other
            // popups are.
            var ruin = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "RuinPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_Ruin>();
            var holder = (S_UI_FadeInOut)FieldOf(typeof(S_UI_Ruin), "_holder").GetValue(ruin);
            // Traced: this creates six texts, Ruin0 to Ruin5, under the fade holder. The bonus
            // texts below follow the same count and naming.
            Set(ruin, "ruinLevelsText", Enumerable.Range(0, 6).Select(i => Child<TMPro.TextMeshProUGUI>("Ruin" + i, holder)).ToArray());
            Set(ruin, "ruinPlayerBonusLevelsText", Enumerable.Range(0, 6).Select(i => Child<TMPro.TextMeshProUGUI>("RuinBonus" + i, holder)).ToArray());
            // DestroyImmediate removes the existing slider's object at once, so the holder
            // contains only the new slider, which is put back into the same field.
            Object.DestroyImmediate(((Component)FieldOf(typeof(S_UI_Ruin), "ruinLevelSlider").GetValue(ruin)).gameObject);
            var slider = Slider(holder.transform, "RuinLevelSlider", 0);
            // Scene wiring: the slider's arrow buttons step it by one.
            foreach (var (arrow, step) in new (string, UnityEngine.Events.UnityAction)[] { ("_arrowLeft", slider.LeftClicked), ("_arrowRight", slider.RightClicked) })
                ((Component)FieldOf(typeof(S_MM_Slider), arrow).GetValue(slider)).gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(step);
            Set(ruin, "ruinLevelSlider", slider);
            // The holder is hidden last, after all of its children have been created under it.
            holder.gameObject.SetActive(false);
        }

        /// <summary>The on-screen messages' notification prefabs and the unlocked character's portraits.</summary>
        static void Notifications()
        {
            var messages = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "OnscreenMessagesCanvasPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_OnscreenMessagesCanvas>();
            // The prophecy and currency notifications are both built from the
            // S_UI_ProphecyUnlockedDisplay type, differing only in name.
            Set(messages, "_prophecyNotificationPrefab", RunPrefab(typeof(S_UI_ProphecyUnlockedDisplay), "ProphecyNotification").gameObject);
            Set(messages, "_currencyNotificationPrefab", RunPrefab(typeof(S_UI_ProphecyUnlockedDisplay), "CurrencyNotification").gameObject);
            Set(messages, "_itemCleansedNotificationPrefab", RunPrefab(typeof(S_UI_ItemCleansedDisplay), "ItemCleansedNotification").gameObject);
            var unlocked = (S_UI_CharacterUnlockedDisplay)FieldOf(typeof(S_UI_OnscreenMessagesCanvas), "_characterUnlockedDisplay").GetValue(messages);
            // The array has one slot for each value declared in PlayerCharacter, and every slot
            // holds null.
            Set(unlocked, "_characterSprites", new Sprite[System.Enum.GetValues(typeof(PlayerCharacter)).Length]);
        }

        /// <summary>The dialogue box's four choice buttons, each with its label and blink animator.</summary>
        static void DialogueOptions()
        {
            var box = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "DialogueCanvasPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_DialogueController>();
            var holder = (GameObject)FieldOf(typeof(S_UI_DialogueController), "optionsHolder").GetValue(box);
            var options = new GameObject[4];
            // Traced: this makes four options named Option1 to Option4, each under optionsHolder
            // with an Animator and a Label text.
            for (int i = 0; i < 4; i++)
            {
                options[i] = new GameObject("Option" + (i + 1));
                options[i].transform.SetParent(holder.transform, false);
                options[i].AddComponent<Animator>();
                LocText("Label", options[i].transform);
            }
            // The array is assigned after the loop, so options keeps the order in which the
            // objects were created.
            Set(box, "options", options);
        }

        /// <summary>A pooled display's prefab whose fade holder is its own object (the pool takes an inactive one as free).</summary>
        static GameObject SelfFaded<T>(string name, string holderField) where T : Component
        {
            // The display component and its fade component sit on the same prefab object. The fade
            // component is what goes into the holder field whose name the caller passes.
            var prefab = StandInEngine.NewPrefab(name);
            var c = prefab.AddComponent<T>();
            Set(c, holderField, prefab.AddComponent<S_UI_FadeInOut>());
            return prefab;
        }

        /// <summary>
        /// Keyframe(time, value) gives flat tangents, so the curve eases from 0 at time 0 to 1 at
        /// time 1 and passes 0.5 at the midpoint.
        /// </summary>
        static AnimationCurve Ramp() => new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        /// <summary>
        /// Only Path is set on the event reference.
        /// </summary>
        static EventReference Ev(string path) => new EventReference { Path = path };

        /// <summary>A trigger volume holding T, across the way at x.</summary>
        static T Trigger<T>(string name, Transform parent, float x, Vector3 size, System.Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // position is world space, so x is measured on the way whatever the parent's
            // placement. z and y stay 0.
            go.transform.position = new Vector3(x, 0, 0);
            var box = go.AddComponent<BoxCollider>();
            // The box is as thick along x as size.x, so it is centred on x. A size 8 on x at 30
            // spans 26 to 34.
            box.size = size;
            box.isTrigger = true;
            var c = go.AddComponent<T>();
            // setup runs before Wire, so Wire sees every field the caller assigned. The hook is
            // optional and may be null.
            setup?.Invoke(c);
            Wire(c);
            return c;
        }

        /// <summary>An interactable at x on the way, with the trigger sphere a player walks into.</summary>
        static T Interactable<T>(string name, Transform parent, float x, System.Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(x, 0, 0);
            var sphere = go.AddComponent<SphereCollider>();
            // A radius-2 sphere, so the player is inside from 2 units either side of x.
            sphere.radius = 2;
            sphere.isTrigger = true;
            var c = go.AddComponent<T>();
            // setup runs after the collider exists, which is why the toll sign can take it with
            // GetComponent.
            setup?.Invoke(c);
            Wire(c);
            return c;
        }

        static void Sound<T>(Component on, System.Action<T> setup) where T : Component
        {
            var s = on.gameObject.AddComponent<T>();
            // Unlike Trigger and Interactable, setup is required here and is called without a null
            // check.
            setup(s);
            Wire(s);
        }

        /// <summary>
        /// Unused text fields get empty strings instead of null. The choices array is copied into a
        /// new list, and a call with no choices gets an empty list.
        /// </summary>
        static S_DialogueNode Node(string id, string text, string next = "", string consequence = "", ProphecyCardType card = ProphecyCardType.None, params S_DialogueChoice[] choices) =>
            new S_DialogueNode { Id = id, Text = text, NextDialogueId = next, ConsequenceOnEnd = consequence, ProphecyCardAddedOnEnd = card,
                Choices = new List<S_DialogueChoice>(choices), CustomData = "", FireEventByName = "" };

        static SO_DialogueDescriptor Dialogue(string name, params S_DialogueNode[] nodes)
        {
            var d = ScriptableObject.CreateInstance<SO_DialogueDescriptor>();
            d.name = name;
            // The node list is a new copy of the params array.
            Set(d, "dialogueNodes", new List<S_DialogueNode>(nodes));
            return d;
        }

        /// <summary>The enemy preset region: a scene root (the world manager looks among roots), one group of two presets.</summary>
        static void PresetRegion(Transform root, float x, GameObject enemy)
        {
            var region = Root("EnemyPresetRegion");
            // The group sits under the region root, and the presets sit under the group.
            var group = new GameObject("PresetGroup_Start").AddComponent<S_EnemyPresetGroup>();
            group.transform.SetParent(region.transform, false);
            var presets = new S_EnemyPreset[2];
            for (int i = 0; i < 2; i++)
            {
                presets[i] = new GameObject(i == 0 ? "Preset_Rats" : "Preset_Hounds").AddComponent<S_EnemyPreset>();
                presets[i].transform.SetParent(group.transform, false);
                // Both presets share the position x 200 on the way.
                presets[i].transform.position = new Vector3(x, 0, 0);
                presets[i].Name = presets[i].name;
                // The preset is switched off before the enemy is instantiated under it, so the
                // placed enemy starts inactive in the hierarchy.
                presets[i].gameObject.SetActive(false);
                // Each preset holds one placed enemy, its ID the key its death is saved under.
                var placed = Object.Instantiate(enemy, presets[i].transform).GetComponent<CyroRia.Characters.S_Character_EnemyBase>();
                // Traced: the IDs become Preset_Rats_Husk and Preset_Hounds_Husk, one for each
                // preset.
                placed.CharacterID = presets[i].name + "_Husk";
                placed.OnPreviouslyKilled.AddListener(() => placed.gameObject.SetActive(false)); // scene: SetActive(false) on its object, so no update runs before its removal
            }
            Set(group, "_enemyPresets", presets);
            // The deactivation radius of 30 exceeds the activation radius of 20, leaving a 10-unit
            // band between them.
            Set(group, "_activationRadius", 20f);
            Set(group, "_deactivationRadius", 30f);
            // The region component is added to the root only after the group is complete.
            Set(region.AddComponent<S_EnemyPresetRegion>(), "_enemyPresetGroups", new[] { group });
        }

        /// <summary>The audio settings and every region manager the run's audio calls, their area triggers on the way.</summary>
        static void Audio(Transform world)
        {
            var audio = Add<S_FMOD_AudioSettings>("FmodAudioSettings", world);
            // The VCA fields take plain path strings, while the snapshots and events go through
            // Ev.
            audio.masterVCA = "vca:/Master";
            audio.musicVCA = "vca:/Music";
            audio.sfxVCA = "vca:/SFX";
            audio.ambienceVCA = "vca:/Ambience";
            audio.allSoundOffSnapshot = Ev("snapshot:/AllSoundOff");
            audio.musicOffSnapshot = Ev("snapshot:/MusicOff");
            audio.sfxOffSnapshot = Ev("snapshot:/SFXOff");
            audio.ambiencesOffSnapshot = Ev("snapshot:/AmbiencesOff");
            audio.pauseSnapshot = Ev("snapshot:/Pause");
            (audio.flashScreen, audio.buttonHover, audio.buttonPress) = (Ev("event:/UI/FlashScreen"), Ev("event:/UI/ButtonHover"), Ev("event:/UI/ButtonPress"));
            (audio.pickupXP, audio.endRunMusic) = (Ev("event:/UI/PickupXP"), Ev("event:/Music/EndRun"));
            audio.endScreenSoundCue = Ev("event:/Music/EndScreen");
            // This object holds no components here. It is passed as audioListener to the
            // sanctuary, the settlement and any manager whose listener field is still null.
            var listener = new GameObject("FmodListener");
            listener.transform.SetParent(world, false);

            // Settlement's trigger at x -20 is returned for the managers' settlement fields.
            var settlement = CameraTrigger("Region_Settlement", world, -20, WorldRegions.Settlement);
            // The Region_Elsewhere trigger lies far west at x -500 with region None. Every camera
            // trigger field not starting with "settlement" is pointed at it.
            var elsewhere = CameraTrigger("Region_Elsewhere", world, -500, WorldRegions.None);
            // West of the start: a torch and the end of the run.
            var torch = Add<S_FMOD_Torch>("Torch", world);
            // The torch stands at x -40, west of the settlement's trigger, and its distance
            // threshold is 10.
            torch.transform.position = new Vector3(-40, 0, 0);
            torch.torchSound = Ev("event:/World/Torch");
            torch.distanceThreshold = 10;
            // The run ends at x -60, the westmost trigger on the way.
            Trigger<S_FMOD_EndRunTrigger>("EndRunTrigger", world, -60, new Vector3(1, 4, 8));
            var sanctuary = Add<S_COTF_FmodAudioManager>("COTF_AudioManager", world);
            Set(sanctuary, "musicCue", Ev("event:/Music/Sanctuary"));
            Set(sanctuary, "ambience", Ev("event:/Ambience/Sanctuary"));
            Set(sanctuary, "sanctuarySnapshot", Ev("snapshot:/Sanctuary"));
            Set(sanctuary, "firstCrossingStinger", Ev("event:/Music/FirstCrossingStinger"));
            Set(sanctuary, "audioListener", listener);
            // The sanctuary's areas: its outer edge at x 24-26 and its inner area at x 26-34 (entered from the west); on the road
            // west to the settlement its inner area at x -1 to -9 and its outer edge at x -9 to -11 (left westward).
            Trigger<S_FMOD_AreaChanger_SOTF_Outer>("Sanctuary_Outer", world, 25, new Vector3(2, 4, 8));
            // The inner area at x 30 with size 8 covers x 26 to 34, next to the outer edge's x 24
            // to 26.
            Trigger<S_FMOD_AreaChanger_SOTF_Inner>("Sanctuary_Inner", world, 30, new Vector3(8, 4, 8));
            Trigger<S_FMOD_AreaChanger_SOTF_Inner>("Sanctuary_Inner_West", world, -5, new Vector3(8, 4, 8));
            Trigger<S_FMOD_AreaChanger_SOTF_Outer>("Sanctuary_Outer_West", world, -10, new Vector3(2, 4, 8));
            var fs = Add<S_FMOD_FS_AudioManager>("FS_AudioManager", world);
            Set(fs, "musicCue", Ev("event:/Music/Settlement"));
            Set(fs, "ambience", Ev("event:/Ambience/Settlement"));
            Set(fs, "audioListener", listener);
            foreach (var manager in new Component[] { fs, Add<S_FMOD_Gutters_AudioManager>("Gutters_AudioManager", world),
                Add<S_FMOD_College_AudioManager>("College_AudioManager", world), Add<S_FMOD_Estate_AudioManager>("Estate_AudioManager", world),
                Add<S_FMOD_DA_AudioManager>("DA_AudioManager", world), Add<S_FMOD_Transition_SoTF_FS>("Transition_SoTF_FS", world) })
            {
                // Contains is case-sensitive, so matching "ameraTriggerObject" catches both camera
                // and Camera spellings. Only public instance fields of type GameObject are filled,
                // and fields whose names start with "settlement" get the settlement trigger.
                foreach (var f in manager.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.FieldType == typeof(GameObject) && f.Name.Contains("ameraTriggerObject"))
                        f.SetValue(manager, f.Name.StartsWith("settlement") ? settlement : elsewhere);
                // The pattern match skips managers without an audioListener field. The null check
                // keeps a listener that was already set, such as the one fs got at 336.
                if (manager.GetType().GetField("audioListener") is FieldInfo l && l.GetValue(manager) == null) l.SetValue(manager, listener);
                // Wire runs after the reflection pass, so it sees the filled trigger fields.
                Wire(manager);
            }
            var snapshots = Add<S_FMOD_CameraTrigger_SnapshotChange>("Catacombs_Snapshot", world);
            // Both trigger fields point at the far-west Region_Elsewhere trigger.
            snapshots.cameraTriggerObject_01 = snapshots.cameraTriggerObject_02 = elsewhere;
            snapshots.mixSnapshot = Ev("snapshot:/Catacombs");
            // _shared is indexed by component type. This finds the Gutters manager that Add
            // created in the loop and gives it the catacombs snapshot object.
            Set(_shared[typeof(S_FMOD_Gutters_AudioManager)], "catacombsSnapshotGameObject", snapshots.gameObject);
            Set(_shared[typeof(S_FMOD_DA_AudioManager)], "ambience", Ev("event:/Ambience/DarknessArena"));
            Set(_shared[typeof(S_FMOD_DA_AudioManager)], "darknessArenaSnapshot", Ev("snapshot:/DarknessArena"));
            // The staircase logic gets its own object under world, and the estate manager holds
            // that object.
            Set(_shared[typeof(S_FMOD_Estate_AudioManager)], "mainStaircaseObject", Add<S_FMOD_Estate_MainStaircaseLogic>("Estate_MainStaircase", world).gameObject);
        }

        /// <summary>
        /// Returns the GameObject rather than the trigger component, which is the type the
        /// managers' camera trigger fields hold.
        /// </summary>
        static GameObject CameraTrigger(string name, Transform world, float x, WorldRegions region) =>
            Trigger<S_CameraTrigger>(name, world, x, new Vector3(1, 4, 8), t => Set(t, "Region", region)).gameObject;
    }
}
