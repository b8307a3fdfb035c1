// The FMOD components as the scene files hold them: in scene 1 the hero's, the husk's and the arrow missile's sound scripts
// with their events; in scene 0 the menu's audio manager and the sounds of its campfire, corpse and crows, beside the beggars.
using System.Linq;
using CyroRia.Audio;
using CyroRia.Combat;
using CyroRia.MainMenu;
using CyroRia.World;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void CombatAudio(Transform root)
        {
            foreach (var hero in HeroPrefabs)
            {
                if (hero == null) continue;
                var sound = hero.gameObject.AddComponent<S_FMOD_PlayerCharacter>();
                (sound.footstepCue, sound.attackSwingCue, sound.attackHitCue) = (Ev("event:/Player/Footstep"), Ev("event:/Player/AttackSwing"), Ev("event:/Player/AttackHit"));
                (sound.dashCue, sound.hitReceiveCue, sound.levelUpCue) = (Ev("event:/Player/Dash"), Ev("event:/Player/HitReceive"), Ev("event:/Player/LevelUp"));
            }
            var husk = ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab)).First(e => e.name == "Husk").AddComponent<S_FMOD_HuskRaider>();
            (husk.enemySound, husk.enemyAttackSound, husk.enemyFootstepSound) = (Ev("event:/Enemies/Husk"), Ev("event:/Enemies/HuskAttack"), Ev("event:/Enemies/HuskFootstep"));
            foreach (var missile in (GameObject[])FieldOf(typeof(S_CombatManager), "MisslePrefabs").GetValue(CombatManagerPrefab))
            {
                if (missile.GetComponent<IMissile>().Type != MissileType.Arrow) continue;
                var arrow = missile.AddComponent<S_Fmod_Projectile_ArrowBasic>();
                (arrow.missileLaunchSound, arrow.missileHitSound) = (Ev("event:/Projectiles/ArrowFlight"), Ev("event:/Projectiles/ArrowHit"));
            }
        }

        static partial void MenuAudio(Transform root)
        {
            var audio = Add<S_FMOD_MM_AudioManager>("FmodMenuAudioManager", root);
            (audio.musicCue, audio.ambience, audio.ambienceClose) = (Ev("event:/Music/MainMenu"), Ev("event:/Ambience/MainMenu"), Ev("event:/Ambience/MainMenuClose"));
            (audio.flashScreen, audio.buttonHover, audio.buttonPress) = (Ev("event:/UI/FlashScreen"), Ev("event:/UI/ButtonHover"), Ev("event:/UI/ButtonPress"));
            (audio.mainMenuSnapshot, audio.muteMasterSnapshot) = (Ev("snapshot:/MainMenu"), Ev("snapshot:/MuteMaster"));
            audio.audioListener = new GameObject("FmodListener");
            audio.audioListener.transform.SetParent(root, false);
            audio.mainMenuGameObject = _shared[typeof(S_MM_MainMenu)].gameObject;
            var campfire = Add<S_FMOD_MM_CampFire>("Campfire", root);
            campfire.campfireSound = Ev("event:/MainMenu/Campfire");
            audio.ambienceCloseDistanceReference = campfire.gameObject;
            Wire(audio);
            var corpse = Add<S_FMOD_MM_Corpse>("Corpse", root);
            (corpse.corpseSound, corpse.corpseGameObject) = (Ev("event:/MainMenu/Corpse"), corpse.gameObject);
            var crow = Add<S_FMOD_MM_CrowSingle>("Crow", root);
            (crow.crowSingleSound, crow.crowGameObject) = (Ev("event:/MainMenu/CrowSingle"), crow.gameObject);
            Wire(crow.gameObject.AddComponent<S_Crow>());
            var murder = Add<S_FMOD_MM_CrowsMurder>("Crows", root);
            (murder.crowsMurderSound, murder.crowsMurderGameObject) = (Ev("event:/MainMenu/CrowsMurder"), murder.gameObject);
            for (int i = 0; i < 3; i++)
            {
                var flying = New<S_Crow>("FlyingCrow", murder.transform);
                Set(flying, "_isFlying", true);
                Wire(flying);
            }

            // The beggars that shamble past the campfire, one material faded over them all.
            var beggars = Add<S_MainMenu_BeggarsController>("Beggars", root);
            Set(beggars, "materialBase", new Material((Shader)null));
            Set(beggars, "_alphaTransitionCurve", Ramp());
            for (int i = 0; i < 2; i++)
                new GameObject("Beggar", typeof(Animator), typeof(MeshRenderer), typeof(S_MainMenu_Beggar_Shambling)).transform.SetParent(beggars.transform, false);
        }
    }
}
