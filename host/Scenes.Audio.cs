// The FMOD components as the scene files hold them: in scene 1 the hero's, the enemies' and the arrow missile's sound scripts
// with their events; in scene 0 the menu's audio manager and the sounds of its campfire, corpse and crows, beside the beggars.
using System.Linq;
using CyroRia.Audio;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.MainMenu;
using CyroRia.VFX;
using CyroRia.World;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Adds a sound script to each hero prefab, to every enemy kind the switch names, to three
        /// effect prefabs and to the arrow missiles. Their cue fields are filled with what Ev
        /// returns for each FMOD path.
        /// </summary>
        static partial void CombatAudio(Transform root)
        {
            foreach (var hero in HeroPrefabs)
            {
                // Empty hero slots are skipped.
                if (hero == null) continue;
                var sound = hero.gameObject.AddComponent<S_FMOD_PlayerCharacter>();
                (sound.footstepCue, sound.attackSwingCue, sound.attackHitCue) = (Ev("event:/Player/Footstep"), Ev("event:/Player/AttackSwing"), Ev("event:/Player/AttackHit"));
                (sound.dashCue, sound.hitReceiveCue, sound.levelUpCue) = (Ev("event:/Player/Dash"), Ev("event:/Player/HitReceive"), Ev("event:/Player/LevelUp"));
            }
            // Each enemy kind's own script where the game has one: on the spawnable prefabs, the lairs' enemies and the inquisitor
            // the headmaster raises; then on the champion's meteor, the matron's ball and the headmaster's sphere.
            var enemies = ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab))
                .Concat(_roots.SelectMany(r => r.GetComponentsInChildren<S_Character_EnemyBase>(true)).Select(e => e.gameObject)).ToList();
            // The gathered enemies must include a headmaster, or First throws. Its private prefab
            // fields are read by reflection here and further down.
            var master = enemies.Select(e => e.GetComponent<S_Character_Boss_Headmaster>()).First(m => m != null);
            // The inquisitor the headmaster raises is added to the list so it gets its own sound
            // script too.
            enemies.Add((GameObject)FieldOf(master.GetType(), "_ghastlyInquisitorPrefab").GetValue(master));
            // The script is chosen by the config's CharacterName, and a name with no case here
            // gets no sound script. Every entry must carry S_Character_EnemyBase, since its Config
            // is read.
            foreach (var enemy in enemies)
                switch (enemy.GetComponent<S_Character_EnemyBase>().Config.CharacterName)
                {
                    case "Husk":
                        var husk = enemy.AddComponent<S_FMOD_HuskRaider>();
                        (husk.enemySound, husk.enemyAttackSound, husk.enemyFootstepSound) = (Ev("event:/Enemies/Husk"), Ev("event:/Enemies/HuskAttack"), Ev("event:/Enemies/HuskFootstep"));
                        break;
                    case "Gargoyle":
                        var gargoyle = enemy.AddComponent<S_FMOD_Gargoyle>();
                        (gargoyle.gargoyleSound, gargoyle.gargoyleMovementSound) = (Ev("event:/Enemies/Gargoyle"), Ev("event:/Enemies/GargoyleMovement"));
                        break;
                    case "Overseer":
                        var overseer = enemy.AddComponent<S_FMOD_Overseer>();
                        (overseer.overseerSound, overseer.overseerMovementSound) = (Ev("event:/Enemies/Overseer"), Ev("event:/Enemies/OverseerMovement"));
                        break;
                    case "EldritchTentacle":
                        enemy.AddComponent<S_FMOD_Tentacle>().tentacleSound = Ev("event:/Enemies/Tentacle");
                        break;
                    case "GhastlyInquisitor":
                        var inquisitor = enemy.AddComponent<S_FMOD_Inquisitor>();
                        (inquisitor.inquisitorSound, inquisitor.inquisitorMovementSound) = (Ev("event:/Enemies/Inquisitor"), Ev("event:/Enemies/InquisitorMovement"));
                        break;
                    // The champion gets two scripts: the sound one holds the boss component, and
                    // the combat one holds the enemy's own object.
                    case "UndyingChampion":
                        var champion = enemy.AddComponent<S_FMOD_UndyingChampion>();
                        (champion.undyingChampion, champion.undyingChampionSound) = (enemy.GetComponent<S_Character_Boss_Champion>(), Ev("event:/Enemies/UndyingChampion"));
                        enemy.AddComponent<S_FMOD_UndyingChampionCombat>().undyingChampionObject = enemy;
                        break;
                    case "Matron":
                        // The matron's sound script is taken from the prefab rather than added, so
                        // the prefab must already carry it.
                        var matron = enemy.GetComponent<S_FMOD_Matron>();
                        (matron.matronBaseSound, matron.matronAttackSound) = (Ev("event:/Enemies/Matron"), Ev("event:/Enemies/MatronAttack"));
                        (matron.matronMovementSound, matron.matronArenaSound) = (Ev("event:/Enemies/MatronMovement"), Ev("event:/Enemies/MatronArena"));
                        break;
                }
            // Effects are found by prefab name, and First throws if the meteor or the ball is
            // missing. Each effect's sound script also gets the effect component on the same
            // object.
            var effects = (GameObject[])FieldOf(typeof(S_VFXManager), "VFXPrefabs").GetValue(VfxManagerPrefab);
            var meteor = effects.First(e => e.name == "MeteorSlower").AddComponent<S_FMOD_Meteor>();
            (meteor.meteorFallSound, meteor.vfxScript) = (Ev("event:/Enemies/MeteorFall"), meteor.GetComponent<S_VFX_TimedEffect>());
            var ball = effects.First(e => e.name == "MatronCrushingBall").AddComponent<S_FMOD_CrushingBall>();
            (ball.crushingBallSound, ball.crushingBallEffect) = (Ev("event:/Enemies/MatronCrushingBall"), ball.GetComponent<S_Skill_MatronCrushingBall_Effect>());
            var sphere = ((GameObject)FieldOf(master.GetType(), "_arcaneSpherePrefab").GetValue(master)).AddComponent<S_FMOD_ArcaneSphere>();
            (sphere.arcaneSphereSound, sphere.arcaneSphereScript) = (Ev("event:/Enemies/ArcaneSphere"), sphere.GetComponent<S_ArcaneSphere_Effect>());
            // Points the sphere's effect script back at its sound script, so the two reference
            // each other.
            sphere.arcaneSphereScript.fmodScript = sphere;
            // Only missiles whose IMissile type is Arrow get the launch and hit sounds; the others
            // are skipped.
            foreach (var missile in (GameObject[])FieldOf(typeof(S_CombatManager), "MisslePrefabs").GetValue(CombatManagerPrefab))
            {
                if (missile.GetComponent<IMissile>().Type != MissileType.Arrow) continue;
                var arrow = missile.AddComponent<S_Fmod_Projectile_ArrowBasic>();
                (arrow.missileLaunchSound, arrow.missileHitSound) = (Ev("event:/Projectiles/ArrowFlight"), Ev("event:/Projectiles/ArrowHit"));
            }
        }

        static partial void MenuAudio(Transform root)
        {
            // Scene 0's menu audio manager, given music, two ambiences, three UI cues and two
            // snapshots.
            var audio = Add<S_FMOD_MM_AudioManager>("FmodMenuAudioManager", root);
            (audio.musicCue, audio.ambience, audio.ambienceClose) = (Ev("event:/Music/MainMenu"), Ev("event:/Ambience/MainMenu"), Ev("event:/Ambience/MainMenuClose"));
            (audio.flashScreen, audio.buttonHover, audio.buttonPress) = (Ev("event:/UI/FlashScreen"), Ev("event:/UI/ButtonHover"), Ev("event:/UI/ButtonPress"));
            (audio.mainMenuSnapshot, audio.muteMasterSnapshot) = (Ev("snapshot:/MainMenu"), Ev("snapshot:/MuteMaster"));
            // A separate listener object placed under root at its local origin, since SetParent is
            // called with worldPositionStays false.
            audio.audioListener = new GameObject("FmodListener");
            audio.audioListener.transform.SetParent(root, false);
            // The main menu is looked up in _shared by its type, so it must be registered there
            // before this runs.
            audio.mainMenuGameObject = _shared[typeof(S_MM_MainMenu)].gameObject;
            var campfire = Add<S_FMOD_MM_CampFire>("Campfire", root);
            campfire.campfireSound = Ev("event:/MainMenu/Campfire");
            // The campfire is created before the manager is wired, so it can serve as the distance
            // reference for the close ambience.
            audio.ambienceCloseDistanceReference = campfire.gameObject;
            Wire(audio);
            // The corpse, the single crow and the crow murder each store their own GameObject in
            // their object field.
            var corpse = Add<S_FMOD_MM_Corpse>("Corpse", root);
            (corpse.corpseSound, corpse.corpseGameObject) = (Ev("event:/MainMenu/Corpse"), corpse.gameObject);
            var crow = Add<S_FMOD_MM_CrowSingle>("Crow", root);
            (crow.crowSingleSound, crow.crowGameObject) = (Ev("event:/MainMenu/CrowSingle"), crow.gameObject);
            // The single crow also gets an S_Crow script.
            Wire(crow.gameObject.AddComponent<S_Crow>());
            var murder = Add<S_FMOD_MM_CrowsMurder>("Crows", root);
            (murder.crowsMurderSound, murder.crowsMurderGameObject) = (Ev("event:/MainMenu/CrowsMurder"), murder.gameObject);
            // Three flying crows go under the murder object, each with _isFlying set to true
            // before it is wired.
            for (int i = 0; i < 3; i++)
            {
                var flying = New<S_Crow>("FlyingCrow", murder.transform);
                Set(flying, "_isFlying", true);
                Wire(flying);
            }

            // The beggars that shamble past the campfire, one material faded over them all.
            var beggars = Add<S_MainMenu_BeggarsController>("Beggars", root);
            // The beggars' shared fade material is built with a null shader, and its alpha follows
            // the Ramp curve.
            Set(beggars, "materialBase", new Material((Shader)null));
            Set(beggars, "_alphaTransitionCurve", Ramp());
            // Two shambling beggars, each with an Animator and a MeshRenderer, are parented under
            // the controller without keeping their world position.
            for (int i = 0; i < 2; i++)
                new GameObject("Beggar", typeof(Animator), typeof(MeshRenderer), typeof(S_MainMenu_Beggar_Shambling)).transform.SetParent(beggars.transform, false);
        }
    }
}
