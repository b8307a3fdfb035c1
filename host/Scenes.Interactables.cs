// Scene 1's other world pieces, as the scene file holds them: along a side road south of the start (z = -30), eastward from x = 10.
using System.Linq;
using CyroRia;
using CyroRia.Buffs;
using CyroRia.Compendium;
using CyroRia.Enviroment;
using CyroRia.NPC;
using CyroRia.Stats;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

namespace Host
{
    public static partial class Scenes
    {
        static readonly Vector3 SideRoad = new Vector3(0, 0, -30);

        static partial void InteractablesContent(Transform root)
        {
            var road = new GameObject("SideRoad").transform;
            road.SetParent(root, false);
            // A switch kept in the run's save and as an account consequence; the bridge further on appears when it is on.
            var bridge = Road<S_MagicBridge>("MagicBridge", road, 110, b =>
            {
                Set(b, "Curve", Ramp());
                Set(b, "Mesh", Drawn(b));
                Set(b, "_corporealMaterial", new Material((Shader)null));
                var walkway = Child<BoxCollider>("Walkway", b);
                walkway.size = new Vector3(2, 1, 8);
                Set(b, "CollisionsHolder", walkway.gameObject);
            });
            var toggle = Road(Interactable<S_Interractor>("Switch_Bridge", road, 10, s =>
            {
                Set(s, "saved", true);
                Set(s, "permanent", true);
                Set(s, "premanentConsequence", "SideBridgeRaised");
            }));
            // Scene wiring: the switch raises the bridge when pulled and when it loads already on.
            toggle.OnActivated.AddListener(bridge.Appear);
            toggle.OnLoadActivation.AddListener(bridge.Appear);

            Road(Interactable<S_GateInteractable>("Door", road, 20, d =>
            {
                Set(d, "activationCurve", Ramp());
                var hinge = Child<Transform>("DoorHinge", d);
                Child<Transform>("DoorEdge", hinge).localPosition = new Vector3(2, 0, 0);
                Set(d, "gate", hinge);
            }));

            // A lift at its lower stop, the trigger on its platform that boards the hero.
            var lift = Road<S_Lift>("Lift", road, 30, l => Set(l, "liftOffset", 0.5f));
            Road(Trigger<S_LiftTrigger>("LiftPlatform", road, 30, new Vector3(2, 4, 2), t => Set(t, "_lift", lift)));

            Road<S_Destructible>("Crate", road, 40, d =>
            {
                Set(d, "_collider", d.gameObject.AddComponent<BoxCollider>());
                Set(d, "_hideableObjects", new[] { Child<Transform>("CrateWhole", d).gameObject });
                Set(d, "_hasDestructedParts", true);
                var pieces = Child<Transform>("CratePieces", d);
                Set(d, "_destructedPartsHolder", pieces.gameObject);
                Set(d, "_rigidbodies", new[] { Child<Rigidbody>("Piece", pieces) });
            });
            // The rock and the wall stand on a layer that the combat mask holds, so that blows find them.
            var rock = Road<S_DestructibleRock>("Rock", road, 50, r =>
            {
                r.gameObject.layer = LayerMask.NameToLayer("Enemies");
                Set(r, "_colliderToTurnOffOnDestroy", r.gameObject.AddComponent<BoxCollider>());
                Set(r, "_allowedDamageTypes", new[] { DamageType.Physical });
            });
            Set(rock, "_effect", null);   // a rock standing in the world is no part of a pooled boulder effect: broken, it is destroyed
            Road<S_DestructibleWall>("Wall", road, 60, w =>
            {
                w.gameObject.layer = LayerMask.NameToLayer("Enemies");
                Set(w, "_collider", w.gameObject.AddComponent<BoxCollider>());
                Set(w, "_allowedDamageTypes", new[] { DamageType.Physical });
                Set(w, "_hideableObjects", new[] { Child<Transform>("WallWhole", w).gameObject });
                var pieces = Child<Transform>("WallPieces", w, false);
                Set(w, "_destructedPartsHolder", pieces.gameObject);
                var piece = Child<Rigidbody>("Piece", pieces);
                Drawn(piece);
                Set(w, "_rigidbodies", new[] { piece });
            });

            Road(Interactable<S_Guillotine>("Guillotine", road, 70, g =>
            {
                var animator = g.gameObject.AddComponent<Animator>();
                // The Execute clip and its events: interaction off as it starts, the blood at the cut, interaction back at its end.
                animator.runtimeAnimatorController = new RuntimeAnimatorController { clipEvents = new (string, float, string, object)[] {
                    ("Execute", 0f, "DisableInteract", null), ("Execute", 1f, "BloodSplatter", null), ("Execute", 2f, "EnableInteract", null) } };
                Set(g, "animator", animator);
                Set(g, "bloodEffect", Child<UnityEngine.VFX.VisualEffect>("Blood", g, false));
            }));

            Road<S_EnvironmentTrap>("SpikeTrap", road, 80, t =>
            {
                t.gameObject.tag = "Trap";
                t.gameObject.AddComponent<BoxCollider>();
                var config = ScriptableObject.CreateInstance<SO_TrapConfig>();
                config.TrapDamage = new S_DamageRange(DamageType.Physical, 20);
                config.TrapKnockbackForce = 5;
                Set(t, "config", config);
            });
            // A pit beside the road, past the trap.
            Road(Trigger<S_FallKillZone>("Pit", road, 90, new Vector3(4, 4, 4))).transform.position += new Vector3(0, 0, -10);
            Road(Trigger<S_SoftLandingZone>("HayPile", road, 100, new Vector3(2, 4, 8)));

            // A seal that opens on the consequence the shrine's dialogue gives.
            Road<S_Seal>("Seal", road, 120, s => Set(s, "_alwaysOpenOnConsequence", "SealWhispered"));
            Road(Interactable<S_Telescope>("Telescope", road, 130));
            Road<S_RuinLevelActivator>("RuinShrine", road, 140, r => Set(r, "RequiredRuinLevel", 1));

            // An endless arena that its gate trigger switches on; it starts its waves a second later.
            var endless = Road<S_EndlessArenaController>("EndlessArena", road, 155, a =>
            {
                var husk = ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab))[0];
                var invasion = ScriptableObject.CreateInstance<SO_InvasionDefinition>();
                invasion.Waves = new[] { 1, 1 }.Select(n => { var w = ScriptableObject.CreateInstance<SO_EnemyWave>(); w.CountEnemiesToSpawn = n; w.EnemyPool = new[] { husk }; return w; }).ToArray();
                Set(a, "invasion", invasion);
                Set(a, "spawnPoints", new[] { Child<Transform>("EndlessSpawn", a) });
                a.gameObject.SetActive(false);
            });
            // Scene wiring: the gate trigger switches the endless arena's object on.
            Enter("EndlessArena_Gate", road, 150, () => endless.gameObject.SetActive(true));

            // Scene wiring: triggers that give coins, drop an item, play a dialogue and add a buff.
            var purse = Road<S_WorldDropCurrency>("Purse", road, 170);
            Enter("Purse_Trigger", road, 170, () => purse.AddCurrency(25));
            var offering = Road<S_DropWorldItem>("Offering", road, 180, d =>
            {
                d.ItemDefinition = Resources.Load<CyroRia.Inventory.SO_ItemBaseDefinition>("Items/Chestplate");
                d.DropPoint = Child<Transform>("DropPoint", d).gameObject;
            });
            Enter("Offering_Trigger", road, 180, offering.DropItem);
            var shrine = Road<S_DialoguePlayer>("Shrine", road, 190, d =>
                Set(d, "targetDialogueOnPrompt", Dialogue("Dialogue_Shrine", Node("0", "Dialogue/Shrine/0", "", "SealWhispered"))));
            Enter("Shrine_Trigger", road, 190, shrine.StartDialogue);
            var blessing = Road<S_AddBuffEvent>("Blessing", road, 200, b =>
            {
                var buff = ScriptableObject.CreateInstance<SO_BaseBuff>();
                buff.Duration = 30;
                buff.MaxStacks = 1;
                buff.AppliedStats = new[] { new S_Stat(StatType.HitPoints) { Amount = 50 } };
                Set(b, "buffConfig", buff);
            });
            Enter("Blessing_Trigger", road, 200, blessing.AddBuffToPlayer);

            // The vacuum's bounds around x 210; scene wiring: leaving them east pulls the hero back to their middle.
            var vacuum = Road<S_CombatVacuum>("CombatVacuum", road, 210, v =>
            {
                var bounds = v.gameObject.AddComponent<BoxCollider>();
                (bounds.isTrigger, bounds.size) = (true, new Vector3(6, 4, 8));
                Set(v, "bounds", new Collider[] { bounds });
                Set(v, "possibleTeleportLocations", new[] { Child<Transform>("VacuumCentre", v) });
            });
            Enter("CombatVacuum_Edge", road, 216, vacuum.VacuumPlayer);

            // Objects kept or removed by the hero chosen, a consequence, a completed and a started prophecy.
            Road<S_CharacterDestroy>("WarriorBanner", road, 220, c => Set(c, "character", PlayerCharacter.Warrior));
            Road<S_ConsequenceDestroy>("ShrineRubble", road, 225, c => Set(c, "consequenceId", "SealWhispered"));
            Road<S_ProphecyCardDestroy>("HuntersTrophy", road, 230, c => { Set(c, "cardID", ProphecyCardType.Exterminator); Set(c, "disableOnly", true); });
            Road<S_ProphecyStartedDestroy>("HeartsAltar", road, 235, c => { Set(c, "cardID", ProphecyCardType.CollectorOfHearts); Set(c, "disableOnly", true); });

            // A husk off the road that the perception trigger tells of the hero; scene wiring: it stands at its post once the hero comes near.
            var sentry = Object.Instantiate(((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab))[0], road);
            sentry.name = "Sentry";
            sentry.transform.position = new Vector3(245, 0, -55);
            sentry.GetComponent<CyroRia.Characters.S_Character_EnemyBase>().CharacterID = "Sentry_Husk";
            sentry.SetActive(false);
            Enter("SentryPost", road, 237, () => sentry.SetActive(true));
            Road(Trigger<S_ProxyPerceptionTrigger>("SentryAlarm", road, 240, new Vector3(1, 4, 8), t => Set(t, "characterToNotify", sentry.GetComponent<CyroRia.Characters.S_Character>())));

            // A cart that rides its spline once its trigger switches it on; the camera follows it the first time ever.
            var cart = Road<S_SplineAnimateEvents>("Cart", road, 255, s =>
            {
                Set(s, "splineAnimate", s.gameObject.AddComponent<UnityEngine.Splines.SplineAnimate>());
                Set(s, "notifyCamera", true);
                Set(s, "firstTimeCompletedName", "CartRide");
                s.gameObject.SetActive(false);
            });
            // Scene wiring: the trigger switches the cart's object on.
            Enter("Cart_Trigger", road, 250, () => cart.gameObject.SetActive(true));

            // The archer: its dialogue, barks, trigger and light on once the first prophecy is completed.
            var archer = Road(Interactable<S_PromptedDialogue>("Archer", road, 260, d =>
            {
                Set(d, "_trigger", d.GetComponent<Collider>());
                Set(d, "targetDialogueOnPrompt", Dialogue("Dialogue_Archer", Node("0", "Dialogue/Archer/0")));
            }));
            var timed = archer.gameObject.AddComponent<S_TimedBarks>();
            Set(timed, "_barksPool", new[] { "Barks/Archer_1" });
            Set(timed, "_waitDelay", new FloatRange { Min = 20, Max = 20 });
            Wire(timed);
            var archerNpc = archer.gameObject.AddComponent<S_ArcherNPC>();
            Set(archerNpc, "dialogue", archer);
            Set(archerNpc, "barks", timed);
            Set(archerNpc, "trigger", archer.GetComponent<SphereCollider>());
            Set(archerNpc, "_compendiumConfig", Entry(ECompendiumConfigType.CharacterFriendly, "NPC_Archer"));
            Wire(archerNpc);
            // Scene wiring: the archer's finished dialogue adds his compendium entry.
            archer.OnDialogueCompleted.AddListener(archerNpc.AddToCompendium);

            // A hermit who talks as the hero comes near (his dialogues are serialized, hidden in the inspector).
            Road(Trigger<S_AutoDialogueNPC>("Hermit", road, 270, new Vector3(1, 4, 8), h =>
            {
                Set(h, "dialogueToStartOnEnter", new[] { Dialogue("Dialogue_Hermit", Node("0", "Dialogue/Hermit/0")) });
                Set(h, "_compendiumConfig", Entry(ECompendiumConfigType.CharacterFriendly, "NPC_Hermit"));
            }));
        }

        /// <summary>A piece at x on the side road, with its collider set up by setup.</summary>
        static T Road<T>(string name, Transform road, float x, System.Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(road, false);
            go.transform.position = new Vector3(x, 0, 0) + SideRoad;
            var c = go.AddComponent<T>();
            setup?.Invoke(c);
            Wire(c);
            return c;
        }

        /// <summary>A piece made by the main road's helpers, moved onto the side road.</summary>
        static T Road<T>(T c) where T : Component
        {
            c.transform.position += SideRoad;
            return c;
        }

        static void Enter(string name, Transform road, float x, UnityAction action) =>
            Road(Trigger<S_TriggerEvent>(name, road, x, new Vector3(1, 4, 8), t => t.OnPlayerEnter.AddListener(action)));

        static MeshRenderer Drawn(Component on)
        {
            var mesh = on.gameObject.AddComponent<MeshRenderer>();
            mesh.sharedMaterial = new Material((Shader)null);
            return mesh;
        }
    }
}
