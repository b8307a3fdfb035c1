/*
 * Applies the player's post-processing choices to a Volume. Start clones the shared profile so
 * edits stay off the asset and records the authored vignette and bloom intensities as their "on"
 * values. It then applies the current settings and subscribes to settings changes so they are
 * applied again.
 */
using CyroRia.MainMenu;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace CyroRia.Enviroment
{
    public class S_PostProcessingVolumeController : MonoBehaviour
    {
        [SerializeField] private Volume _volume;
        private VolumeProfile _profileInst;
        private Vignette _vignette;
        private Bloom _bloom;
        private float _vignetteIntensity;
        private float _bloomIntensity;

        void Start()
        {
            _profileInst = Instantiate(_volume.sharedProfile);

            _profileInst.TryGet(out Vignette vg);
            _vignette = vg;
            _vignetteIntensity = _vignette.intensity.value;

            _profileInst.TryGet(out Bloom bm);
            _bloom = bm;
            _bloomIntensity = _bloom.intensity.value;

            _volume.profile = _profileInst;

            UpdateValues();

            S_MM_Settings.OnPPSettingsChanged.AddListener(UpdateValues);
        }

        private void OnDestroy()
        {
            S_MM_Settings.OnPPSettingsChanged.RemoveListener(UpdateValues);
        }

        private void UpdateValues()
        {
            // A missing master key counts as enabled. Each effect is overridden only when its own
            // key exists: its authored intensity if both its flag and the master are 1, else 0.
            // Example: master 0 and bloom 1 set bloom to 0.
            bool ppOn = true;

            if (PlayerPrefs.HasKey("PostProcessingEnabled"))
            {
                ppOn = PlayerPrefs.GetInt("PostProcessingEnabled") == 1;
            }

            if (PlayerPrefs.HasKey("PostProcessing_Bloom"))
            {
                _bloom.intensity.Override((PlayerPrefs.GetInt("PostProcessing_Bloom") == 1 & ppOn) ? _bloomIntensity : 0);
            }

            if (PlayerPrefs.HasKey("PostProcessing_Vignette"))
            {
                _vignette.intensity.Override((PlayerPrefs.GetInt("PostProcessing_Vignette") == 1 & ppOn) ? _vignetteIntensity : 0);
            }
        }
    }
}
