// Scene 1's run content: the run manager's prefabs, configs, starts, camera and floor, as the scene file holds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyroRia;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Controllers;
using CyroRia.Enviroment;
using CyroRia.Inventory;
using CyroRia.ProphecyCards;
using CyroRia.Shop;
using CyroRia.Skills;
using CyroRia.Stars;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The run's prefabs, for the other hooks of scene 1 to fill (they run after RunContent).
        static S_WorldManager WorldManagerPrefab;
        static S_CombatManager CombatManagerPrefab;
        static S_VFXManager VfxManagerPrefab;
        static S_ItemGenerator ItemGeneratorPrefab;
        static S_SkillsGenerator SkillsGeneratorPrefab;
        static S_ShopManager ShopManagerPrefab;
        static S_PropheciesManager PropheciesManagerPrefab;
        static S_StarsManager StarsManagerPrefab;
        static S_UI_IngameUI IngameUIPrefab;
        static S_DarknessArenaController DarknessArenaPrefab;
        /// <summary>
        /// Indexed by (int)PlayerCharacter; RunContent skips PlayerCharacter.Random, so that slot
        /// stays null.
        /// </summary>
        static S_Player_Character[] HeroPrefabs;

        /// <summary>A prefab holding T, its empty references wired.</summary>
        static T RunPrefab<T>(string name, Action<T> setup = null) where T : Component
        {
            // The component goes on a fresh prefab object, and setup runs before Wire, so Wire
            // meets the fields that setup has already assigned.
            var c = StandInEngine.NewPrefab(name).AddComponent<T>();
            setup?.Invoke(c);
            Wire(c);
            return c;
        }

        /// <summary>The component each prefab field's prefab carries (the code instantiates it and takes that component).</summary>
        static readonly Dictionary<string, Type> PrefabTypes = new Dictionary<string, Type>
        {
            ["S_UI_IngameUI.NavigationTabPrefab"] = typeof(S_UI_NavigationBar),
            ["S_UI_IngameUI.StarsCanvasPrefab"] = typeof(S_UI_WellOfStars), ["S_UI_IngameUI.CharacterDisplayControllerPrefab"] = typeof(S_UI_CharacterDisplayController),
            ["S_UI_IngameUI.PropheciesCanvasPrefab"] = typeof(S_UI_PropheciesController), ["S_UI_IngameUI.IngameSettingsCanvasPrefab"] = typeof(S_UI_IngameSettingsDisplay),
            ["S_UI_IngameUI.StatusBarPrefab"] = typeof(S_UI_StatusBar), ["S_UI_IngameUI.FloatingDisplaysControllerPrefab"] = typeof(S_UI_FloatingDisplaysController),
            ["S_UI_IngameUI.RegionNameCanvasPrefab"] = typeof(S_UI_RegionNameCanvas), ["S_UI_IngameUI.OnscreenMessagesCanvasPrefab"] = typeof(S_UI_OnscreenMessagesCanvas),
            ["S_UI_IngameUI.IngameCombatVignettePrefab"] = typeof(S_UI_CombatVignette), ["S_UI_IngameUI.RewardsDisplayControllerPrefab"] = typeof(S_UI_ItemRewardsController),
            ["S_UI_IngameUI.LevelupDisplayControllerPrefab"] = typeof(S_UI_LevelUpController), ["S_UI_IngameUI.DialogueCanvasPrefab"] = typeof(S_UI_DialogueController),
            ["S_UI_IngameUI.RunCompletedCanvasPrefab"] = typeof(S_UI_RunCompletedScreen), ["S_UI_IngameUI.CompletionThanksCanvasPrefab"] = typeof(S_UI_CompletionThanksCanvas),
            ["S_UI_IngameUI.ShopPrefab"] = typeof(S_UI_Shop), ["S_UI_IngameUI.TutorialPrefab"] = typeof(S_UI_Tutorial), ["S_UI_IngameUI.RuinPrefab"] = typeof(S_UI_Ruin),
            ["S_UI_StatusBar.buffPrefab"] = typeof(S_UI_BuffIcon), ["S_UI_StatusBar.healthGlobeRendererPrefab"] = typeof(S_UI_HealthGlobeCamera),
            ["S_UI_StatusBar.skillIconPrefab"] = typeof(S_UI_SkillIcon), ["S_UI_StatusBar.skillFromItemIconPrefab"] = typeof(S_UI_SkillIcon),
            ["S_UI_CharacterDisplayController.statPrefab"] = typeof(S_UI_StatDisplay), ["S_UI_LevelUpController.skillPrefab"] = typeof(S_UI_DetailedSkillDescription),
            ["S_UI_EnemyHPDisplay.NotchPrefab"] = typeof(RectTransform),
            ["S_UI_PropheciesController._hoverBorderAnimated"] = typeof(S_UI_ProphecyCardTravelingBorder),
            ["S_UI_PropheciesController._vfxOverlayFlashPrefab"] = typeof(S_UI_ProphecyFlashOverlayRenderer), ["S_UI_WellOfStars._starsCamPrefab"] = typeof(S_StarsGlobeCam),
            ["S_UI_Shop._SkillPrefab"] = typeof(S_UI_ListSkillCard), ["S_UI_FloatingDisplaysController.healthBarPrefab"] = typeof(S_UI_EnemyHPDisplay),
            ["S_UI_FloatingDisplaysController.damagePrefab"] = typeof(S_UI_IngameTextDisplay),
            ["S_UI_FloatingDisplaysController.selectionReticlePrefab"] = typeof(S_UI_SelectionReticle),
            ["S_UI_FloatingDisplaysController.interactionActionPrefab"] = typeof(S_UI_InteractionActionDisplay),
            ["S_UI_FloatingDisplaysController.dialogueBarkPrefab"] = typeof(S_UI_DialogueBark),
            ["S_VFXManager.XPDropPrefab"] = typeof(S_XP_Drop), ["S_VFXManager.GoldDropPrefab"] = typeof(S_Coin_Drop),
            ["S_VFXManager.ItemDropPrefab"] = typeof(S_ItemRewardDrop), ["S_VFXManager.QuestBubblePrefab"] = typeof(S_VFX_QuestBubble),
            ["S_UI_OnscreenMessagesCanvas._prophecyNotificationPrefab"] = typeof(S_UI_ProphecyUnlockedDisplay),
            ["S_UI_OnscreenMessagesCanvas._currencyNotificationPrefab"] = typeof(S_UI_ProphecyUnlockedDisplay),
            ["S_UI_OnscreenMessagesCanvas._itemCleansedNotificationPrefab"] = typeof(S_UI_ItemCleansedDisplay),
        };
        /// <summary>Prefabs whose code takes the components of their children: a row of four.</summary>
        static readonly Dictionary<string, Type> RowPrefabTypes = new Dictionary<string, Type>
        {
            ["S_UI_PropheciesController._cardsRowPrefab"] = typeof(S_UI_ProphecyCardThumbnail),
        };

        /// <summary>For a GameObject field that the table names: a prefab carrying its component, else null.</summary>
        static UnityEngine.Object PrefabFor(Type owner, FieldInfo f, int depth)
        {
            // Only GameObject fields are looked up. The key is the owner type's name, a dot and
            // the field's name: for example "S_UI_StatusBar.buffPrefab", which the table maps to
            // S_UI_BuffIcon.
            if (f.FieldType != typeof(GameObject)) return null;
            string key = owner.Name + "." + f.Name;
            // A single-component prefab is built one level deeper, so each nested prefab level
            // passes a depth one higher to its own wiring.
            if (PrefabTypes.TryGetValue(key, out var t)) return RunPrefab(t, f.Name, depth + 1).gameObject;
            if (!RowPrefabTypes.TryGetValue(key, out t)) return null;
            // The row object drops leading underscores from the field name, so "_cardsRowPrefab"
            // becomes "cardsRowPrefab".
            var row = StandInEngine.NewPrefab(f.Name.TrimStart('_'));
            // Four children are parented to the row without keeping world positions. Each is named
            // after t and carries one wired t, so code that reads the row's child components finds
            // four of them.
            for (int i = 0; i < 4; i++)
            {
                var child = new GameObject(t.Name);
                child.transform.SetParent(row.transform, false);
                Wire(child.AddComponent(t), depth + 1);
            }
            return row;
        }

        /// <summary>
        /// Looks the type up before adding it, so a component the new object already carries, such
        /// as its transform, is reused rather than added a second time. Leading underscores are
        /// trimmed from the name as in PrefabFor.
        /// </summary>
        static Component RunPrefab(Type t, string name, int depth = 0)
        {
            var go = StandInEngine.NewPrefab(name.TrimStart('_'));
            var c = go.GetComponent(t) ?? go.AddComponent(t);
            Wire(c, depth);
            return c;
        }

        /// <summary>A config whose empty config fields hold plain configs in turn, as assets referencing assets.</summary>
        static T Asset<T>(Action<T> setup = null, int depth = 0) where T : ScriptableObject
        {
            // setup runs before Fill, and Fill only fills null fields, so any config reference
            // that setup assigns is kept rather than replaced.
            var so = ScriptableObject.CreateInstance<T>();
            setup?.Invoke(so);
            Fill(so, depth);
            return so;
        }

        static void Fill(ScriptableObject so, int depth)
        {
            // Walks from the concrete type up through each base class, stopping before
            // ScriptableObject itself; DeclaredOnly makes each field come up once, at the class
            // that declares it. The depth check sits in the loop condition, so at depth 3 nothing
            // is filled. Asset at depth 0 creates configs at depths 1, 2 and 3, and those at depth
            // 3 keep their config fields null.
            for (var t = so.GetType(); depth < 3 && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(ScriptableObject).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(so) == null
                        && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                    {
                        // Reached only for a null, non-abstract config field that is public or
                        // marked [SerializeField]. The new instance is filled one level deeper
                        // before it is stored, so its whole subtree is complete when it is
                        // assigned.
                        var inner = ScriptableObject.CreateInstance(f.FieldType);
                        Fill(inner, depth + 1);
                        f.SetValue(so, inner);
                    }
        }

        /// <summary>Children of owner holding one component each, wired, set as owner's array field.</summary>
        static void Kids<T>(Component owner, string field, params Type[] types) where T : Component
        {
            // One array slot per requested type; types[i] decides what child i carries, so
            // children of different subclasses can share one array field.
            var kids = new T[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                // Children are named from the field without leading underscores plus their index:
                // "_skillCards" gives "skillCards0" to "skillCards5".
                var go = new GameObject(field.TrimStart('_') + i);
                go.transform.SetParent(owner.transform, false);
                // The cast to T throws InvalidCastException if a listed type is not a T.
                kids[i] = (T)go.AddComponent(types[i]);
                Wire(kids[i]);
            }
            // The array is stored only after every child is made and wired.
            Set(owner, field, kids);
        }

        /// <summary>
        /// Every entry is typeof(T), via ConvertAll over an empty Type array of that length; count
        /// 4 gives four T children.
        /// </summary>
        static void Kids<T>(Component owner, string field, int count) where T : Component =>
            Kids<T>(owner, field, Array.ConvertAll(new Type[count], _ => typeof(T)));

        /// <summary>A child of parent under the given name, holding T; inactive when it is a fade holder the code shows.</summary>
        static T Child<T>(string name, Component parent, bool active = true) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            // The active state is set before the component is added, so a component added to an
            // inactive holder does not run Awake until the holder is activated.
            go.SetActive(active);
            // For Transform, the object's own transform is found and returned; other types are
            // added.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>A localized text: the term's Localize on a text object.</summary>
        static Localize LocText(string name, Component parent)
        {
            // The text object is made first. Find then returns the first child of parent with this
            // name, so Localize lands on the new text only when no earlier child of parent has the
            // same name.
            Child<TextMeshProUGUI>(name, parent);
            return parent.transform.Find(name).gameObject.AddComponent<Localize>();
        }

        static S_TriggerEvent RunTrigger(string name, Transform root, float z)
        {
            var trigger = Add<S_TriggerEvent>(name, root);
            // World position (0, 0, z). The 20 by 4 by 1 box spans x from -10 to 10 and is one
            // unit deep along z, so a player moving along z passes through it.
            trigger.transform.position = new Vector3(0, 0, z);
            var box = trigger.gameObject.AddComponent<BoxCollider>();
            (box.isTrigger, box.size) = (true, new Vector3(20, 4, 1));
            return trigger;
        }

        /// <summary>SetTransmogPanel(true) as a call on the panel, which Instantiate points at the panel's clone.</summary>
        static void Open(this S_UI_Transmog panel) => panel.SetTransmogPanel(true);

        /// <summary>The death screen's canvas: the death banner under a hidden holder, the black overlay.</summary>
        static GameObject MessagesPrefab() => RunPrefab<S_UI_OnscreenMessagesCanvas>("OnscreenMessagesCanvas", m =>
        {
            // The holder starts inactive. The death holder and its localized text are nested
            // inside it, so hiding the holder hides the banner too.
            var holder = Child<S_UI_FadeInOut>("Holder", m, false);
            var death = Child<Transform>("DeathHolder", holder);
            Set(m, "holder", holder);
            Set(m, "deathHolder", death.gameObject);
            Set(m, "_deathMessageText", LocText("DeathMessage", death));
            var messages = Child<S_UI_FadeInOut>("MessagesHolder", m, false);
            Set(m, "_messagesHolder", messages);
            Set(m, "_messagesLocalize", LocText("Message", messages));
            Set(m, "blackOverlay", Child<S_UI_FadeInOut>("BlackOverlay", m));
            // The first and subsequent crossing messages both start inactive; only the subsequent
            // one has a text child that the canvas stores.
            Set(m, "_firstCrossingMessage", Child<Transform>("FirstCrossingMessage", m, false).gameObject);
            var next = Child<Transform>("SubsequentCrossingMessage", m, false);
            Set(m, "_subsequentCrossingMessage", next.gameObject);
            Set(m, "_subsequentCrossingText", Child<TextMeshProUGUI>("CrossingText", next));
            var unlocked = Child<S_UI_CharacterUnlockedDisplay>("CharacterUnlocked", m);
            // One null sprite slot per PlayerCharacter value, so indexing by (int)character stays
            // in range. The array is set before Wire(unlocked) runs.
            Set(unlocked, "_characterSprites", new Sprite[Enum.GetValues(typeof(PlayerCharacter)).Length]);
            Wire(unlocked);
            Set(m, "_characterUnlockedDisplay", unlocked);
        }).gameObject;

        /// <summary>The run's end screen, hidden until shown, with its continue button.</summary>
        static GameObject RunCompletedPrefab() => RunPrefab<S_UI_RunCompletedScreen>("RunCompletedCanvas", r =>
        {
            // The holder starts inactive, which keeps the screen hidden. The continue button lives
            // under it, so it appears only with the holder.
            var holder = Child<S_UI_FadeInOut>("Holder", r, false);
            Set(r, "_holder", holder);
            // Six skill cards named "skillCards0" to "skillCards5", placed directly under the
            // screen rather than under the holder.
            Kids<S_UI_ListSkillCard>(r, "_skillCards", 6);
            var next = Child<Button>("ContinueButton", holder);
            next.onClick.AddListener(r.ContinueToMainMenu); // scene: the continue button's onClick calls ContinueToMainMenu
        }).gameObject;

        static partial void RunContent(Transform root)
        {
            // The run manager is taken from _shared under its own type and cast.
            var run = (S_RunManager)_shared[typeof(S_RunManager)];
            // A bare instance: unlike Asset, Fill is not called, so its config fields stay
            // unfilled.
            Set(run, "config", ScriptableObject.CreateInstance<SO_RunConfig>());
            // The player start is parented without keeping world position, so it sits at root's
            // local origin.
            var start = new GameObject("PlayerStart");
            start.transform.SetParent(root, false);
            Set(run, "playerStart", start);
            var hub = new GameObject("HubPlayerStart");
            hub.transform.SetParent(root, false);
            // The hub start is placed at (40, 0, 40) in world space. The "Hub" teleport place
            // below reads this same position.
            hub.transform.position = new Vector3(40, 0, 40);
            Set(run, "hubPlayerStart", hub);
            Set(run, "hubPlayerStartRequiredConsequence", "HubUnlocked");
            // The places `teleporttolocation` names (by the object's name without spaces): the hub, Absalom, the enemy presets.
            var places = new[] { ("Hub", hub.transform.position), ("Absalom", new Vector3(95, 0, 0)), ("Enemy Presets", new Vector3(190, 0, 0)) };
            // ConvertAll builds one GameObject per entry, in list order, each under root at its
            // position; the run manager receives the resulting GameObject array.
            Set(run, "_teleportLocations", Array.ConvertAll(places, p =>
            {
                var go = new GameObject(p.Item1);
                go.transform.SetParent(root, false);
                go.transform.position = p.Item2;
                return go;
            }));

            var region = Add<S_CameraTrigger>("ChurchRegionTrigger", root); // the start stands in the Church region
            // The region box is a trigger 20 wide, 10 high and 20 deep, larger than the run
            // triggers' 20 by 4 by 1.
            var regionBox = region.gameObject.AddComponent<BoxCollider>();
            (regionBox.isTrigger, regionBox.size) = (true, new Vector3(20, 10, 20));
            Set(region, "Region", WorldRegions.Church);

            // North of the start: the crossing's message, then the run's end.
            RunTrigger("RunInformationTrigger", root, 30).OnPlayerEnter.AddListener(run.ShowRunInformation); // scene: the trigger's OnPlayerEnter calls ShowRunInformation
            // Both run triggers are 1 unit deep, at z = 30 and z = 60, so they lie 30 units apart
            // along the path.
            RunTrigger("RunEndTrigger", root, 60).OnPlayerEnter.AddListener(run.ShowRunCompleted); // scene: the trigger's OnPlayerEnter calls ShowRunCompleted

            var floor = new GameObject("Floor");
            floor.transform.SetParent(root, false);
            // The 1000 by 1 by 1000 box is centred at y = -0.5, so its top face is at y = 0, the
            // height that the starts and teleport places use.
            floor.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
            floor.transform.position = new Vector3(0, -0.5f, 0);

            var environment = Add<S_EnvironmentSettings>("EnvironmentSettings", root);
            // SetSiblingIndex(0) makes the environment settings the first child of root, ahead of
            // everything added before it.
            environment.transform.SetSiblingIndex(0);
            // One preset, built by Asset so its config fields are filled, is set before
            // Wire(environment).
            Set(environment, "EnvironmentPresets", new[] { Asset<SO_EnvironmentPreset>() });
            Wire(environment);

            // The run's global volume: its profile's vignette and bloom, which the post-processing settings turn on and off.
            var volume = new GameObject("PostProcessingVolume").AddComponent<Volume>();
            volume.transform.SetParent(root, false);
            var vignette = ScriptableObject.CreateInstance<Vignette>();
            vignette.intensity.value = 0.3f;
            var bloom = ScriptableObject.CreateInstance<Bloom>();
            bloom.intensity.value = 0.8f;
            // A fresh profile goes into sharedProfile, and the vignette and bloom are added to its
            // component list directly.
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.components.AddRange(new VolumeComponent[] { vignette, bloom });
            // The controller on the same object reaches the volume through its _volume field.
            Set(volume.gameObject.AddComponent<S_PostProcessingVolumeController>(), "_volume", volume);

            var camera = Add<S_CameraController>("PlayerCamera", root);
            Set(run, "playerCamera", camera.gameObject);
            // The curve has keys at 50 and 60 with the default flat tangents, so it eases from 50
            // at 0 to 60 at 1 and gives 55 at 0.5.
            Set(camera, "cameraSettings", Asset<SO_CameraSettings>(c => c.ScrollAngleCurve = new AnimationCurve(new Keyframe(0, 50), new Keyframe(1, 60))));
            Wire(camera);

            // Each manager prefab is built before the run manager's prefab fields are set below;
            // the static fields keep them for the scene's later hooks.
            WorldManagerPrefab = RunPrefab<S_WorldManager>("WorldManager");
            // LayerMask value 1 is bit 0 alone, so the walking mask covers layer 0 only.
            CombatManagerPrefab = RunPrefab<S_CombatManager>("CombatManager", c => Set(c, "WalkingMask", (LayerMask)1));
            VfxManagerPrefab = RunPrefab<S_VFXManager>("VFXManager");
            // Six rarity colours, all the default Color (0, 0, 0, 0).
            ItemGeneratorPrefab = RunPrefab<S_ItemGenerator>("ItemGenerator", g => Set(g, "itemRarityColors", new Color[6]));
            // The dash config's SkillType is set in setup, before Fill fills its empty config
            // fields.
            var dash = Asset<SO_SkillConfig_Dash>(d => d.SkillType = SkillType.Dash);
            SkillsGeneratorPrefab = RunPrefab<S_SkillsGenerator>("SkillsGenerator", g => Set(g, "dashConfig", dash));
            ShopManagerPrefab = RunPrefab<S_ShopManager>("ShopManager");
            PropheciesManagerPrefab = RunPrefab<S_PropheciesManager>("PropheciesManager"); // its cards: ItemsContent and WorldContent
            StarsManagerPrefab = RunPrefab<S_StarsManager>("StarsManager");
            IngameUIPrefab = RunPrefab<S_UI_IngameUI>("IngameUI", ui =>
            {
                Set(ui, "IngameSettingsCanvasPrefab", IngameSettingsPrefab());
                Set(ui, "CompendiumScreenPrefab", Compendium(StandInEngine.NewPrefab("CompendiumScreen")).gameObject);
                Set(ui, "OnscreenMessagesCanvasPrefab", MessagesPrefab());
                Set(ui, "RunCompletedCanvasPrefab", RunCompletedPrefab());
                Set(ui, "CharacterDisplayControllerPrefab", RunPrefab<S_UI_CharacterDisplayController>("CharacterDisplay", d =>
                {
                    d.gameObject.AddComponent<RectTransform>(); // a canvas: the holder's layout reads its parent's rect
                    // Eleven slot icons. The transmog step below indexes this array by (int)slot,
                    // so each listed slot's value has to be below 11.
                    Kids<S_UI_ItemIcon>(d, "slotIcons", 11);
                    Kids<S_UI_BaseStatDisplay>(d, "baseStatDisplays", 4);
                    Set(d, "_proficiencyIcons", ProficiencyIcons(d));
                    // A transmog panel under each worn slot's icon (Opulence unlocks it), its elements clicked by their own button.
                    Set(d, "_transmogCard", Card<SO_ProphecyCard>(ProphecyCardType.Opulence, default));
                    // One element prefab, with its own Button in _button, is shared by all five
                    // panels.
                    var element = RunPrefab<S_UI_Transmog_Element>("TransmogElement", e => Set(e, "_button", e.gameObject.AddComponent<Button>())).gameObject;
                    Set(d, "_transmogPanels", Array.ConvertAll(new[] { InventorySlots.Helmet, InventorySlots.Armor, InventorySlots.Gloves, InventorySlots.Boots, InventorySlots.Cape }, slot =>
                    {
                        var icon = ((S_UI_ItemIcon[])Get(d, "slotIcons"))[(int)slot];
                        // The icon's current button, read through Get, is destroyed with its whole
                        // GameObject at once, not at frame end. A Button is then added to the
                        // icon's own object and stored in its place.
                        UnityEngine.Object.DestroyImmediate(((Button)Get(icon, "button")).gameObject);
                        var button = icon.gameObject.AddComponent<Button>(); // the icon's own button, clicked by its name
                        Set(icon, "button", button);
                        // Each panel is a child of its icon named "Transmog" plus the slot, such
                        // as "TransmogHelmet". Its slot and element are set before Wire.
                        var panel = Child<S_UI_Transmog>("Transmog" + slot, icon);
                        panel.InventorySlot = slot;
                        Set(panel, "TransmogElement", element);
                        Wire(panel);
                        button.onClick.AddListener(panel.Open); // scene: the slot icon's onClick calls SetTransmogPanel(true) on its panel
                        return panel;
                    }));
                }).gameObject);
                // Five navigation buttons, named "navigationButtons0" to "navigationButtons4". The
                // first is the compendium subclass and the other four are plain
                // S_UI_NavigationButton.
                Set(ui, "NavigationTabPrefab", RunPrefab<S_UI_NavigationBar>("NavigationTab", n => Kids<S_UI_NavigationButton>(n, "_navigationButtons",
                    typeof(S_UI_NavigationButton_Compendium), typeof(S_UI_NavigationButton), typeof(S_UI_NavigationButton), typeof(S_UI_NavigationButton), typeof(S_UI_NavigationButton))).gameObject);
            });
            // Each skill icon's stack count stands inside its holder, hidden with it: the status bar's own icons and its icon prefabs'.
            var statusBar = ((GameObject)Get(IngameUIPrefab, "StatusBarPrefab")).GetComponent<S_UI_StatusBar>();
            // The status bar comes from IngameUIPrefab's StatusBarPrefab field, so this step must
            // follow the ingame UI's construction. GetComponentsInChildren(true) also takes icons
            // on inactive children, and the icons of the two prefab fields are appended. Each
            // stacksText is then reparented under its stacksHolder, keeping local values.
            foreach (var icon in statusBar.GetComponentsInChildren<S_UI_SkillIcon>(true).Concat(new[] { "skillIconPrefab", "skillFromItemIconPrefab" }
                .Select(field => ((GameObject)Get(statusBar, field)).GetComponent<S_UI_SkillIcon>())))
                ((Component)Get(icon, "stacksText")).transform.SetParent(((GameObject)Get(icon, "stacksHolder")).transform, false);
            DarknessArenaPrefab = RunPrefab<S_DarknessArenaController>("DarknessArena", a =>
            {
                // The darkness camera is a child of the arena; only its transform is stored.
                Set(a, "_darknessCamera", Child<Camera>("DarknessCamera", a).transform);
                Child<Transform>("FmodDarknessOffset", a); // the arena's audio listener mark
            });
            // The run manager receives GameObjects, not components, and these assignments come
            // only after every prefab above is built.
            Set(run, "worldManagerPrefab", WorldManagerPrefab.gameObject);
            Set(run, "combatManagerPrefab", CombatManagerPrefab.gameObject);
            Set(run, "vfxManagerPrefab", VfxManagerPrefab.gameObject);
            Set(run, "itemGeneratorPrefab", ItemGeneratorPrefab.gameObject);
            Set(run, "skillsGeneratorPrefab", SkillsGeneratorPrefab.gameObject);
            Set(run, "shopManagerPrefab", ShopManagerPrefab.gameObject);
            Set(run, "prophecyManagerPrefab", PropheciesManagerPrefab.gameObject);
            Set(run, "starsManagerPrefab", StarsManagerPrefab.gameObject);
            Set(run, "ingameUIPrefab", IngameUIPrefab.gameObject);
            Set(run, "DarknessArenaPrefab", DarknessArenaPrefab.gameObject);

            // One stats asset and one scaling asset are shared by every hero prefab below.
            var stats = ScriptableObject.CreateInstance<SO_CharacterStats>();
            stats.BaseStats = new S_BaseStat[4];
            stats.BaseStatsPerLevel = new S_BaseStat[4];
            // Four base stats and four per-level stats, typed by casting 0 to 3 to BaseStatType,
            // so their order follows that enum's values.
            for (int i = 0; i < 4; i++)
            {
                stats.BaseStats[i] = new S_BaseStat((BaseStatType)i);
                stats.BaseStatsPerLevel[i] = new S_BaseStat((BaseStatType)i);
            }
            Proficiencies(stats);
            stats.StartingStats = new[] { new S_Stat(StatType.HitPoints) { Amount = 100 }, new S_Stat(StatType.DashCount) { Amount = 1 } };
            var scaling = ScriptableObject.CreateInstance<SO_StatScaling>();
            scaling.LevelCurve = new AnimationCurve(new Keyframe(1, 10), new Keyframe(30, 300)); // XP needed per level
            var heroes = Enum.GetValues(typeof(PlayerCharacter));
            // Both arrays are sized to the count of PlayerCharacter values and indexed by (int)pc,
            // which holds only while those values run from 0 without gaps.
            HeroPrefabs = new S_Player_Character[heroes.Length];
            var prefabs = new GameObject[heroes.Length];
            foreach (PlayerCharacter pc in heroes)
            {
                // Random gets no prefab, so its slot stays null in both HeroPrefabs and the
                // spawner's array.
                if (pc == PlayerCharacter.Random) continue;
                HeroPrefabs[(int)pc] = RunPrefab<S_Player_Character>(pc.ToString(), h =>
                {
                    h.gameObject.tag = "Player";
                    Set(h, "character", pc);
                    Set(h, "StartingStats", stats);
                    Set(h, "StatScalingConfig", scaling);
                    // Resources.Load gives null when no asset of that type is at "Items/Sword";
                    // that null then goes into the array.
                    Set(h, "StartingHoldables", new[] { Resources.Load<SO_HoldableBaseDefinition>("Items/Sword") });
                    // The Rigidbody and capsule collider sit on the hero object itself; the
                    // animator, animation controller and visuals sit on the "Model" child.
                    Set(h, "rb", h.gameObject.AddComponent<Rigidbody>());
                    Set(h, "capsuleCollider", h.gameObject.AddComponent<CapsuleCollider>());
                    var model = Child<Animator>("Model", h);
                    Set(h, "animationController", model.gameObject.AddComponent<S_AnimationController_Player>());
                    Set(h, "visuals", model.gameObject.AddComponent<S_CharacterVisuals>());
                    // Both MonoBehaviours on the model, the animation controller and the visuals,
                    // are wired only after both exist.
                    foreach (var c in model.GetComponents<MonoBehaviour>()) Wire(c);
                    var dashCircle = Child<MeshRenderer>("DashCircle", h);
                    dashCircle.sharedMaterial = new Material((Shader)null);
                    Set(h, "dashCircle", dashCircle.transform);
                });
                // The spawner's array gets each hero's GameObject at the same index as
                // HeroPrefabs.
                prefabs[(int)pc] = HeroPrefabs[(int)pc].gameObject;
            }
            // The spawner, holding the per-character array with Random's null slot, is handed to
            // the run manager as a GameObject.
            var spawner = Add<S_CharacterSpawner>("PlayerCharacterSpawner", root);
            Set(spawner, "characterPrefabs", prefabs);
            Set(run, "playerCharacterSpawner", spawner.gameObject);
        }
    }
}
