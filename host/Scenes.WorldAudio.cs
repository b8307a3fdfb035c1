// Scene 1's world sound pieces, as the scene file holds them: west of the start the settlement's edge, its city gate, the bridge to
// the college and the stairs to the estate, the gutters south of the settlement, each border with its region's area changers and
// set-area scripts; the ambient players, the church's bell, a tree, a brazier and a fountain; the sounds of the well, the lift,
// the coin, XP and item drops, the bosses' placeholder music and the missiles' flight and hit.
using System.Linq;
using CyroRia;
using CyroRia.Audio;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Enviroment;
using CyroRia.Inventory;
using CyroRia.Stars;
using CyroRia.VFX;
using CyroRia.World;
using FMODUnity;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Where the gutters' road leaves the settlement southward.</summary>
        const float GuttersRoadX = -23;

        static partial void WorldAudioContent(Transform root)
        {
            var world = new GameObject("WorldAudio").transform;
            world.SetParent(root, false);
            var fs = (S_FMOD_FS_AudioManager)_shared[typeof(S_FMOD_FS_AudioManager)];
            var listener = fs.audioListener;
            var triggers = root.GetComponentsInChildren<S_CameraTrigger>(true);
            var settlement = triggers.First(t => t.name == "Region_Settlement");

            // The settlement's edge, entered from the east: its outer band at x -12, its inner band from -13 to -19.
            Trigger<S_FMOD_AreaChanger_FS_Outer>("Settlement_Outer", world, -12, new Vector3(2, 4, 8));
            Trigger<S_FMOD_AreaChanger_FS_Inner>("Settlement_Inner", world, -16, new Vector3(6, 4, 8));
            // The city gate around the settlement's camera trigger (x -20): outside it the distance to the gate drives the mix.
            var gate = Trigger<S_FMOD_SettlementThreshold_Outer>("SettlementThreshold_Outer", world, -20, new Vector3(2, 4, 8));
            Trigger<S_FMOD_SettlementThreshold_Inner>("SettlementThreshold_Inner", world, -23, new Vector3(4, 4, 8));
            fs.distanceReference = gate.gameObject;
            Sound<S_FMOD_Brazier>(Place("Brazier", world, new Vector3(-24, 0, 5)), s => { s.brazierSound = Ev("event:/World/Brazier"); s.distanceThreshold = 10; });
            var fountain = Emitter(Place("Fountain", world, new Vector3(-26, 0, -3)), "event:/World/Fountain", EmitterGameEvent.ObjectStart);
            Sound<S_FMOD_GetPlayerDistance>(fountain, s => s.fmodSound = fountain);

            // West of the settlement: the bridge to the college (x -25 to -29), the college from x -30, the stairs to the estate
            // at -45 and the estate from -48.
            Trigger<S_FMOD_Transition_FS_College>("Transition_FS_College", world, -27, new Vector3(4, 4, 8), t => t.bridgeSnapshot = Ev("snapshot:/Bridge"));
            var college = Border("Region_College", world, -30, WorldRegions.College);
            Sound<S_FMOD_College_SetArea>(college, s => { s.cameraTrigger = college; s.collegeArea = 1; });
            var collegeStairs = Border("Region_College_Stairs", world, -45, WorldRegions.College);
            Sound<S_FMOD_College_SetArea>(collegeStairs, s => { s.cameraTrigger = collegeStairs; s.collegeArea = 2; });
            var estate = Border("Region_Estate", world, -48, WorldRegions.Estate);
            Sound<S_FMOD_Estate_SetArea>(estate, s => { s.cameraTrigger = estate; s.estateArea = 1; s.dryWet = 1; });
            Sound<S_FMOD_College_AmbientSoundPlayer>(Place("College_Ambience", world, new Vector3(-36, 0, 0)), s =>
                (s.soundCue, s.audioListener, s.isAmbientSound) = (Ev("event:/Ambience/CollegeCourtyard"), listener, true));
            Sound<S_FMOD_Estate_AmbientSoundPlayer>(Place("Estate_Ambience", world, new Vector3(-53, 0, 0)), s =>
                (s.soundCue, s.audioListener, s.isAmbientSound) = (Ev("event:/Ambience/EstateGarden"), listener, true));
            var collegeManager = (S_FMOD_College_AudioManager)_shared[typeof(S_FMOD_College_AudioManager)];
            (collegeManager.collegeMusic, collegeManager.collegeAmbience) = (Ev("event:/Music/College"), Ev("event:/Ambience/College"));
            collegeManager.collegeCameraTriggerObject_matronGate = college.gameObject;
            collegeManager.settlementCameraTriggerObject_matronGate = settlement.gameObject;
            collegeManager.collegeCameraTriggerObject_estateStairs = collegeStairs.gameObject;
            collegeManager.estateCameraTriggerObject_estateStairs = estate.gameObject;
            var estateManager = (S_FMOD_Estate_AudioManager)_shared[typeof(S_FMOD_Estate_AudioManager)];
            (estateManager.estateMusic, estateManager.estateAmbience) = (Ev("event:/Music/Estate"), Ev("event:/Ambience/Estate"));
            estateManager.estateCameraTriggerObject_settlementEntrance = estate.gameObject;
            estateManager.settlementCameraTriggerObject_settlementEntrance = settlement.gameObject;

            // South of the settlement at x -23: its lower city's camera trigger (z -5), the gutters' outer band (z -7), inner band
            // (z -8 to -14) with their border at z -11, and the catacombs from z -15, whose far side sets the gutters' second area.
            var lowerCity = South<S_CameraTrigger>("Region_Settlement_LowerCity", world, -5, 1, t => Set(t, "Region", WorldRegions.Settlement));
            South<S_FMOD_AreaChanger_Gutters_Outer>("Gutters_Outer", world, -7, 2);
            South<S_FMOD_AreaChanger_Gutters_Inner>("Gutters_Inner", world, -11, 6);
            var gutters = South<S_CameraTrigger>("Region_Gutters", world, -11, 1, t => Set(t, "Region", WorldRegions.Gutters));
            Sound<S_FMOD_Gutters_SetArea>(gutters, s => { s.cameraTrigger = gutters; s.guttersArea = 1; });
            South<S_FMOD_Gutters_CameraTriggerExit>("Catacombs_Exit", world, -17, 4, t => t.guttersArea = 2);
            var guttersManager = (S_FMOD_Gutters_AudioManager)_shared[typeof(S_FMOD_Gutters_AudioManager)];
            (guttersManager.guttersMusic, guttersManager.guttersAmbience) = (Ev("event:/Music/Gutters"), Ev("event:/Ambience/Gutters"));
            guttersManager.guttersCameraTriggerObject_river = guttersManager.guttersCameraTriggerObject_lowerCity = guttersManager.guttersCameraTriggerObject_mainSquare = gutters.gameObject;
            guttersManager.settlementCameraTriggerObject_river = guttersManager.settlementCameraTriggerObject_lowerCity = lowerCity.gameObject;
            fs.settlementCameraTriggerObject_guttersEntrance_01 = fs.settlementCameraTriggerObject_guttersEntrance_02 = lowerCity.gameObject;
            var catacombs = (S_FMOD_CameraTrigger_SnapshotChange)_shared[typeof(S_FMOD_CameraTrigger_SnapshotChange)];
            Sound<S_FMOD_GuttersAreaChanger>(catacombs, s => { s.triggerScript = catacombs; s.guttersArea_01 = 1; s.guttersArea_02 = 2; });

            // Near the start: the church's bell, a tree's leaves, a crow flock that takes off as the hero passes, and the church's
            // trigger that dries the mix again on the way back.
            Sound<S_Fmod_ChurchBell>(Place("ChurchBell", world, new Vector3(5, 0, 12)), s => { s.bellCue = Ev("event:/World/ChurchBell"); s.bellObject = s.gameObject; });
            Sound<S_FMOD_TreeLeaves>(Place("Tree", world, new Vector3(-8, 0, 6)), s => { s.treeSound = Ev("event:/World/TreeLeaves"); s.distanceThreshold = 10; });
            Trigger<S_FMOD_TriggerBasic>("Crows_TakeOff", world, -6, new Vector3(1, 4, 8), t => t.triggeredSound = Emitter(t, "event:/World/CrowsTakeOff", EmitterGameEvent.None));
            var church = triggers.First(t => t.name == "Region_Church");
            Sound<S_FMOD_SetWetDry>(church, s => { s.cameraTrigger = church; s.isWet = 0; });

            var well = (S_WellOfStars)_shared[typeof(S_WellOfStars)];
            Sound<S_Fmod_WellOfStars>(well, s => { s.well = well; s.wellSound = Ev("event:/World/WellOfStars"); s.wellUseSound = Ev("event:/World/WellOfStarsUse"); s.distanceThreshold = 15; });
            Sound<S_FMOD_Lift>(root.GetComponentsInChildren<S_Lift>(true).First(), s => (s.liftStartSound, s.liftStopSound) = (Ev("event:/World/LiftStart"), Ev("event:/World/LiftStop")));

            // The drops: the coin's one-shot, the XP orb's emitter playing from its start, the item's emitter that its script plays.
            var coin = ((GameObject)FieldOf(typeof(S_VFXManager), "GoldDropPrefab").GetValue(VfxManagerPrefab)).GetComponent<S_Coin_Drop>();
            Sound<S_FMOD_CoinPickup>(coin, s => (s.thisCoin, s.coinSound) = (coin, Ev("event:/World/CoinPickup")));
            var xp = ((GameObject)FieldOf(typeof(S_VFXManager), "XPDropPrefab").GetValue(VfxManagerPrefab)).GetComponent<S_XP_Drop>();
            Sound<S_FMOD_XP_Pickup>(xp, s => (s.thisXP, s.xpSound) = (xp, Emitter(xp, "event:/World/XPPickup", EmitterGameEvent.ObjectStart)));
            var item = ((GameObject)FieldOf(typeof(S_VFXManager), "ItemDropPrefab").GetValue(VfxManagerPrefab)).GetComponent<S_ItemRewardDrop>();
            Sound<S_FMOD_ItemPickup>(item, s => (s.thisItem, s.itemPickupSound) = (item, Emitter(item, "event:/World/ItemPickup", EmitterGameEvent.None)));

            // The bosses without music of their own play the placeholder boss music in combat.
            foreach (var boss in ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab)).Select(e => e.GetComponent<S_Character_EnemyBase>())
                .Concat(_roots.SelectMany(r => r.GetComponentsInChildren<S_Character_EnemyBase>(true))))
                if (new[] { "RatKing", "Headmaster", "Istwan" }.Contains(boss.Config.CharacterName))
                    Sound<S_FMOD_PlaceholderBossMusic>(boss, s => (s.thisEnemy, s.bossMusic) = (boss, Ev("event:/Music/BossPlaceholder")));

            // Each missile's own sounds, on the missile of its name.
            foreach (var missile in (GameObject[])FieldOf(typeof(S_CombatManager), "MisslePrefabs").GetValue(CombatManagerPrefab))
                switch (missile.GetComponent<IMissile>().Type)
                {
                    case MissileType.Boulder:
                        Sound<S_Fmod_Projectile_Boulder>(missile.transform, s => (s.projectileLaunchSound, s.projectileHitSound) = (Ev("event:/Projectiles/BoulderFlight"), Ev("event:/Projectiles/BoulderHit")));
                        break;
                    case MissileType.CausticBomb:
                        Sound<S_Fmod_Projectile_CausticBomb>(missile.transform, s => (s.projectileLaunchSound, s.projectileHitSound) = (Ev("event:/Projectiles/CausticBombFlight"), Ev("event:/Projectiles/CausticBombHit")));
                        break;
                    case MissileType.IceSpear:
                        Sound<S_Fmod_Projectile_IceSpear>(missile.transform, s => (s.thisSpear, s.spearSound) = (missile.GetComponent<S_Missile>(), Ev("event:/Projectiles/IceSpear")));
                        break;
                    case MissileType.ArcaneSpherePebble:
                        Sound<S_Fmod_Projectile_ArcaneSpherePebble>(missile.transform, s => (s.thisMissile, s.missileSound) = (missile.GetComponent<S_Missile>(), Ev("event:/Projectiles/ArcaneSpherePebble")));
                        break;
                    case MissileType.Rock:
                        Sound<S_Fmod_Projectile_Rock>(missile.transform, s => (s.thisMissile, s.missileLaunchSound, s.missileHitSound) = (missile.GetComponent<S_Missile>(), Ev("event:/Projectiles/RockFlight"), Ev("event:/Projectiles/RockHit")));
                        break;
                }
        }

        /// <summary>A region's camera trigger across the west road at x.</summary>
        static S_CameraTrigger Border(string name, Transform parent, float x, WorldRegions region) =>
            Trigger<S_CameraTrigger>(name, parent, x, new Vector3(1, 4, 8), t => Set(t, "Region", region));

        /// <summary>A trigger volume across the gutters' road at z, depth deep along it.</summary>
        static T South<T>(string name, Transform parent, float z, float depth, System.Action<T> setup = null) where T : Component
        {
            var c = Trigger(name, parent, GuttersRoadX, new Vector3(8, 4, depth), setup);
            c.transform.position = new Vector3(GuttersRoadX, 0, z);
            return c;
        }

        static Transform Place(string name, Transform parent, Vector3 position)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.position = position;
            return t;
        }

        static StudioEventEmitter Emitter(Component on, string path, EmitterGameEvent play)
        {
            var emitter = on.gameObject.AddComponent<StudioEventEmitter>();
            (emitter.EventReference, emitter.PlayEvent) = (Ev(path), play);
            return emitter;
        }
    }
}
