/*
 * Wraps the shared settings screen as an in-game menu screen, fading it in or out together with
 * the settings' enter and leave state.
 */
using UnityEngine;
using CyroRia.MainMenu;

namespace CyroRia.UI
{
    public class S_UI_IngameSettingsDisplay : MonoBehaviour, IIngameMenuScreen
    {
        [SerializeField] private S_UI_FadeInOut _holder = null;
        [SerializeField] private S_MM_Settings _settings = null;

        public bool AnyPopupActive
        {
            get { return _settings.AnyPopupActive; }
        }

        public void Init()
        {
            _settings.Init();
        }
        
        public void Show()
        {
            _holder.FadeIn();
            _settings.EnterState();
            // Audio settings get their delayed start each time the screen is shown, not only once.
            S_FMOD_AudioSettings.instance.delayedStart();
        }

        public void Hide()
        {
            _holder.FadeOut();
            _settings.LeaveState();
        }
        
        public S_MM_Settings Settings
        {
            get { return _settings; }
        }
    }
}
