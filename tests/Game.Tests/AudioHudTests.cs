using System;
using System.Linq;
using System.Reflection;
using CyroRia.Audio;
using CyroRia.VFX;
using FMOD.Studio;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AudioHudTests
    {
        /// <summary>The game's component on an object built inactive, its serialized fields set, then activated.</summary>
        internal static T Make<T>(string name, params (string field, object value)[] fields) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            foreach (var (field, value) in fields) SetField(c, field, value);
            go.SetActive(true);
            return c;
        }

        internal static void SetField(object target, string name, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(name);
        }

        static EventReference Ev(string path) => new EventReference { Path = path };

        static StandInEvent Last(string path) => RuntimeManager.Events.LastOrDefault(e => e.Path == path);

        static GameObject Box(string name, Vector3 at, Vector3 size)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = true;
            return go;
        }

        [Fact]
        public void SavedVolumeAndMuteReachTheVcaAndSnapshot()
        {
            Booted.Scene(0, 0.1f);
            PlayerPrefs.SetFloat("Sound_Volume_Music", 0.3f);
            PlayerPrefs.SetInt("Sound_Music", 0);
            var audio = Make<S_FMOD_MM_AudioSettings>("Audio", ("musicVCA", "vca:/Test/Music"), ("musicOffSnapshot", Ev("snapshot:/Test/MusicOff")));
            Host.Program.Wait(1);
            RuntimeManager.GetVCA("vca:/Test/Music").getVolume(out float volume);
            Assert.Equal(0.3f, volume, 3);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("snapshot:/Test/MusicOff").State);
            audio.onMusicVolumeChanged(0.8f);
            RuntimeManager.GetVCA("vca:/Test/Music").getVolume(out volume);
            Assert.Equal(0.8f, volume, 3);
            PlayerPrefs.DeleteKey("Sound_Volume_Music");
            PlayerPrefs.DeleteKey("Sound_Music");
        }

        [Fact]
        public void CrossingIntoTheSanctuaryStartsItsMusicAndLeavingStopsIt()
        {
            Booted.Scene(0, 0.1f);
            var listener = new GameObject("Listener");
            var cameraTriggers = Enumerable.Range(0, 4).Select(i => new GameObject("CamTrigger" + i).AddComponent<S_CameraTrigger>().gameObject).ToArray();
            Make<S_FMOD_FS_AudioManager>("FS", ("audioListener", listener),
                ("settlementCameraTriggerObject_guttersEntrance_01", cameraTriggers[0]), ("settlementCameraTriggerObject_guttersEntrance_02", cameraTriggers[1]),
                ("settlementCameraTriggerObject_collegeEntrance", cameraTriggers[2]), ("settlementCameraTriggerObject_estateEntrance", cameraTriggers[3]));
            var sanctuary = Make<S_COTF_FmodAudioManager>("COTF", ("audioListener", listener), ("musicCue", Ev("event:/Test/SanctuaryMusic")), ("ambience", Ev("event:/Test/SanctuaryAmbience")));
            Box("Outer", new Vector3(2, 0, 0), new Vector3(4, 4, 4)).AddComponent<S_FMOD_AreaChanger_SOTF_Outer>();
            Box("Inner", new Vector3(6, 0, 0), new Vector3(8, 4, 4)).AddComponent<S_FMOD_AreaChanger_SOTF_Inner>();
            var hero = new GameObject("Hero") { tag = "Player" };
            hero.AddComponent<CapsuleCollider>().radius = 0.3f;
            hero.AddComponent<Rigidbody>().isKinematic = true;
            hero.transform.position = new Vector3(-5, 0, 0);
            Host.Program.Frames(3);

            for (float x = -5; x <= 7; x += 0.5f) { hero.transform.position = new Vector3(x, 0, 0); Host.Program.Frames(2); }
            Assert.True(sanctuary.isInSanctuary);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Test/SanctuaryMusic").State);
            Assert.Equal(listener.transform, Last("event:/Test/SanctuaryAmbience").AttachedTo);
            Assert.Equal("Sanctuary", S_FMOD_FS_AudioManager.instance.previousArea);

            for (float x = 7; x >= -5; x -= 0.5f) { hero.transform.position = new Vector3(x, 0, 0); Host.Program.Frames(2); }
            Assert.False(sanctuary.isInSanctuary);
            Assert.Equal(PLAYBACK_STATE.STOPPED, Last("event:/Test/SanctuaryMusic").State);
            Assert.Equal(1, RuntimeManager.Events.Count(e => e.Path == "event:/Test/SanctuaryMusic"));
        }

        [Fact]
        public void TermsTranslateThroughTheManagerAndTheLanguageToggles()
        {
            Booted.Scene(0, 0.1f);
            var source = new LanguageSourceData();
            source.Languages.Add(new LanguageData { Name = "English", Code = "en" });
            source.Languages.Add(new LanguageData { Name = "French", Code = "fr" });
            source.Terms.Add(new TermData { Term = "Color/Red", Languages = new[] { "Red", "Rouge" } });
            source.Terms.Add(new TermData { Term = "Test/Greeting", Languages = new[] { "Hail {PLAYER_COLOR} and {PLAYER_COLOR}", "" } });
            LocalizationManager.Sources.Add(source);
            try
            {
                LocalizationManager.CurrentLanguage = "English";
                Assert.Equal("Red", "Color/Red".GetTranslation());
                Assert.Equal("Test/NoSuchTerm", "Test/NoSuchTerm".GetTranslation());

                // Scene wiring: the label's Localize event calls CallbackNotification.OnModifyLocalization.
                var label = new GameObject("Label");
                label.SetActive(false);
                var text = label.AddComponent<TMPro.TextMeshProUGUI>();
                var localize = label.AddComponent<Localize>();
                localize.LocalizeEvent.AddListener(label.AddComponent<CallbackNotification>().OnModifyLocalization);
                label.SetActive(true);
                localize.SetTerm("Test/Greeting");
                Assert.Equal("Hail Red and Red", text.text);

                new GameObject("Toggle").AddComponent<ToggleLanguage>();
                Host.Program.Wait(3.2f);
                Assert.Equal("French", LocalizationManager.CurrentLanguage);
                Assert.Equal("Rouge", "Color/Red".GetTranslation());
                Assert.Equal("Test/Greeting", text.text);
                Host.Program.Wait(3f);
                Assert.Equal("English", LocalizationManager.CurrentLanguage);
            }
            finally
            {
                LocalizationManager.CurrentLanguage = "English";
                LocalizationManager.Sources.Remove(source);
            }
        }

        [Fact]
        public void AnEffectPlaysFromItsPoolAndReturnsWhenItEnds()
        {
            Booted.Scene(0, 0.1f);
            var effect = StandInEngine.NewPrefab("AreaStrikeVFX");
            var timed = effect.AddComponent<S_VFX_TimedEffect>();
            SetField(timed, "type", VFXEffect.AreaStrike);
            SetField(timed, "lifetime", 0.5f);
            var manager = Make<S_VFXManager>("VFXManager", ("VFXPrefabs", new[] { effect }),
                ("XPDropPrefab", StandInEngine.NewPrefab("XP")), ("GoldDropPrefab", StandInEngine.NewPrefab("Gold")),
                ("ItemDropPrefab", StandInEngine.NewPrefab("Item")), ("QuestBubblePrefab", StandInEngine.NewPrefab("Bubble")));
            manager.Init();

            var first = S_VFXManager.PlayEffect(VFXEffect.AreaStrike, new Vector3(1, 0, 2));
            Assert.False(first.Available);
            Assert.Equal(new Vector3(1, 0, 2), first.Transform.position);
            var second = S_VFXManager.PlayEffect(VFXEffect.AreaStrike, Vector3.zero);
            Assert.NotSame(first, second);
            Host.Program.Wait(0.7f);
            Assert.True(first.Available);
            Assert.Equal(manager.transform, first.Transform.parent);
            Assert.Contains(S_VFXManager.PlayEffect(VFXEffect.AreaStrike, Vector3.zero), new[] { first, second });
            Assert.Null(S_VFXManager.PlayEffect(VFXEffect.None, Vector3.zero));
        }
    
        [Fact]
        public void TheFlashOverlayHidesAfterThreeSecondsWhileTheGameIsPaused()
        {
            Booted.Scene(0, 0.1f);
            var flash = Make<CyroRia.UI.S_UI_ProphecyFlashOverlayRenderer>("Flash", ("_cam", new GameObject("Cam").AddComponent<Camera>()),
                ("_vfx", new GameObject("Vfx").AddComponent<UnityEngine.VFX.VisualEffect>()));
            flash.Init();
            Time.timeScale = 0;
            try
            {
                flash.Activate();
                Host.Program.Wait(2.5f);
                Assert.True(flash.gameObject.activeSelf);
                Host.Program.Wait(1f);
                Assert.False(flash.gameObject.activeSelf);
            }
            finally { Time.timeScale = 1; }
        }
    }
}
