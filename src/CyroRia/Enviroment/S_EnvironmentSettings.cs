/*
 * Drives global shader state for the scene from a single static instance. Awake registers the
 * instance, resets the fade layer and installs the serialized render pipeline, and enabling or
 * validating pushes colours, textures and the current fog preset at once. Each frame, Update moves
 * the blend level linearly toward the requested layer and eases every fog parameter toward the
 * current preset. Preset selection by world region starts only with the first SetDesiredBlendLayer
 * call, which subscribes to S_WorldManager's region changes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

using CyroRia.World;

namespace CyroRia.Enviroment
{
    public class S_EnvironmentSettings : MonoBehaviour
    {
        /// <summary>
        /// This is assigned in Awake with no check, so the last instance to wake is the one the
        /// static members use.
        /// </summary>
        private static S_EnvironmentSettings _instance;

        #region Shader Parameters
        private const string HIT_FLASH_COLOR = "_HitFlashColor";
        private const string ATTACK_INDICATOR_COLOR = "_AttackIndicatorColor";

        private const string HEIGHT_FOG_COLOR = "_HeightFogColor";
        private const string HEIGHT_FOG_START_HEIGHT = "_HeightFogStartHeight";
        private const string HEIGHT_FOG_SCALE = "_HeightFogHeightScale";
        private const string HEIGHT_FOG_POWER = "_HeightFogHeightPower";
        private const string DISTANCE_FOG_START_DISTANCE = "_DistanceFogStartDistance";
        private const string DISTANCE_FOG_SCALE = "_DistanceFogScale";
        private const string DISTANCE_FOG_POWER = "_DistanceFogPower";
        private const string HEIGHT_FOG_DENSITY = "_HeightFogDensity";
        private const string MAX_FOG_DENSITY = "_MaxFogDensity";
        private const string DITHER_MASK = "_DitherMask";
        private const string CURRENT_BLEND_LAYER = "_CurrentFadeLayer";

        private const string BURNING_TEXTURE = "_BurningTex";
        private const string CHILLED_TEXTURE = "_ChilledTex";
        private const string POISON_TEXTURE = "_PoisonTex";
        #endregion

        [SerializeField]
        private RenderPipelineAsset sceneRenderPipeline;
        [SerializeField]
        private Color HitFlashColor = Color.white;
        [SerializeField]
        private Color AttackIndicatorColor = Color.red;

        [SerializeField]
        private Light MainDirectionalLight;

        [Space()]
        [SerializeField]
        private float FogDensity = .5f;

        [SerializeField]
        private Texture2D DitherMask;

        [Space()]
        [SerializeField]
        private Texture2D BurningTexture;
        [SerializeField]
        private Texture2D ChilledTexture;
        [SerializeField]
        private Texture2D PoisonTexture;

        [SerializeField]
        private SO_EnvironmentPreset[] EnvironmentPresets;

        /// <summary>
        /// These are the requested and displayed fade layers; the displayed value chases the
        /// requested one in Update and is written to _CurrentFadeLayer.
        /// </summary>
        private float _desiredBlendLevel;
        private float _currentBlendLevel;

        private UnityEvent<int> _onBlendingLayerChanged;
        private SO_EnvironmentPreset _currentPreset;
        /// <summary>
        /// Ensures that the region subscription in SetDesiredBlendLayer is made only once.
        /// </summary>
        private bool _regionSet;

        /// <summary>
        /// Reads _instance without a null check, so Awake must have run first.
        /// </summary>
        public static UnityEvent<int> OnBlendingLayerChanged { get { return _instance._onBlendingLayerChanged; } }


        private void Awake()
        {
            _instance = this;

            _desiredBlendLevel = 0;
            _currentBlendLevel = 0;
            // Global shader values persist beyond this component, so the fade layer is reset to 0
            // here and again in OnDisable.
            Shader.SetGlobalFloat(CURRENT_BLEND_LAYER, _currentBlendLevel);
            QualitySettings.renderPipeline = sceneRenderPipeline;
            _onBlendingLayerChanged = new UnityEvent<int>();
        }

        /// <summary>
        /// The first preset that matches the region wins. Otherwise the WorldRegions.None preset is
        /// used, and First throws if there is none.
        /// </summary>
        private void OnRegionChanged(WorldRegions newRegion)
        {
            for (int i = 0; i < EnvironmentPresets.Length; ++i)
            {
                if (EnvironmentPresets[i].AssociatedRegion == newRegion)
                {
                    _currentPreset = EnvironmentPresets[i];

                    return;
                }
            }

            _currentPreset = EnvironmentPresets.First(x => x.AssociatedRegion == WorldRegions.None);
        }

        /// <summary>
        /// Unity calls this when inspector values change in the editor, so edits to colours,
        /// textures and fog show at once.
        /// </summary>
        private void OnValidate()
        {
            UpdateGlobalParameters(true);
            Shader.SetGlobalTexture(DITHER_MASK, DitherMask);
            Shader.SetGlobalTexture(BURNING_TEXTURE, BurningTexture);
            Shader.SetGlobalTexture(CHILLED_TEXTURE, ChilledTexture);
            Shader.SetGlobalTexture(POISON_TEXTURE, PoisonTexture);
        }

        private void OnEnable()
        {
            UpdateGlobalParameters(true);

            Shader.SetGlobalTexture(DITHER_MASK, DitherMask);
            Shader.SetGlobalTexture(BURNING_TEXTURE, BurningTexture);
            Shader.SetGlobalTexture(CHILLED_TEXTURE, ChilledTexture);
            Shader.SetGlobalTexture(POISON_TEXTURE, PoisonTexture);
        }

        private void OnDisable()
        {
            Shader.SetGlobalFloat(CURRENT_BLEND_LAYER, 0.0f);
        }

        /// <summary>
        /// With instant set, the preset's values are written directly; otherwise each value is
        /// eased toward its target, starting from what the shader currently holds.
        /// </summary>
        private void UpdateGlobalParameters(bool instant)
        {
            //Just in case
            if(_currentPreset == null)
            {
                _currentPreset = EnvironmentPresets.FirstOrDefault(x => x.AssociatedRegion == WorldRegions.None);
            }

            Shader.SetGlobalColor(HIT_FLASH_COLOR, HitFlashColor);
            Shader.SetGlobalColor(ATTACK_INDICATOR_COLOR, AttackIndicatorColor);

            // Only the instant path sets the main light direction and colour, so later light
            // changes reach shaders only on the next enable or validation.
            if (instant)
            {
                Shader.SetGlobalFloat(HEIGHT_FOG_DENSITY, _currentPreset.FogDensity);
                Shader.SetGlobalColor(HEIGHT_FOG_COLOR, _currentPreset.FogColor);
                Shader.SetGlobalFloat(HEIGHT_FOG_START_HEIGHT, _currentPreset.HeightFogStart);
                Shader.SetGlobalFloat(HEIGHT_FOG_SCALE, _currentPreset.HeightFogScale);
                Shader.SetGlobalFloat(HEIGHT_FOG_POWER, _currentPreset.HeightFogPower);
                Shader.SetGlobalFloat(DISTANCE_FOG_START_DISTANCE, _currentPreset.DistanceFogStart);
                Shader.SetGlobalFloat(DISTANCE_FOG_SCALE, _currentPreset.DistanceFogScale);
                Shader.SetGlobalFloat(DISTANCE_FOG_POWER, _currentPreset.DistanceFogPower);
                // Uses this component's FogDensity, while the gradual path eases the same
                // parameter toward the preset's MaxFogDensity.
                Shader.SetGlobalFloat(MAX_FOG_DENSITY, FogDensity);

                if (MainDirectionalLight != null)
                {
                    Shader.SetGlobalVector("_MainDirectionalLightDir", MainDirectionalLight.transform.forward);
                    Shader.SetGlobalColor("_MainLightColor", MainDirectionalLight.color);
                }
                else
                {
                    Shader.SetGlobalVector("_MainDirectionalLightDir", Vector4.zero);
                    Shader.SetGlobalColor("_MainLightColor", Color.black);
                }
            }
            else
            {
                // Each frame closes this fraction of the remaining gap, which gives an exponential
                // ease. At 60 frames per second each value closes about 3.3% of the distance per
                // frame, and because Mathf.Lerp clamps t, a frame of 0.5 seconds or longer snaps
                // to the target.
                float deltaTransition = Time.deltaTime * 2f;

                Shader.SetGlobalFloat(HEIGHT_FOG_DENSITY, Mathf.Lerp(Shader.GetGlobalFloat(HEIGHT_FOG_DENSITY), _currentPreset.FogDensity, deltaTransition));
                Shader.SetGlobalColor(HEIGHT_FOG_COLOR, Color.Lerp(Shader.GetGlobalColor(HEIGHT_FOG_COLOR), _currentPreset.FogColor, deltaTransition));
                Shader.SetGlobalFloat(HEIGHT_FOG_START_HEIGHT, Mathf.Lerp(Shader.GetGlobalFloat(HEIGHT_FOG_START_HEIGHT), _currentPreset.HeightFogStart, deltaTransition));
                Shader.SetGlobalFloat(HEIGHT_FOG_SCALE, Mathf.Lerp(Shader.GetGlobalFloat(HEIGHT_FOG_SCALE), _currentPreset.HeightFogScale, deltaTransition));
                Shader.SetGlobalFloat(HEIGHT_FOG_POWER, Mathf.Lerp(Shader.GetGlobalFloat(HEIGHT_FOG_POWER), _currentPreset.HeightFogPower, deltaTransition));
                Shader.SetGlobalFloat(DISTANCE_FOG_START_DISTANCE, Mathf.Lerp(Shader.GetGlobalFloat(DISTANCE_FOG_START_DISTANCE), _currentPreset.DistanceFogStart, deltaTransition));
                Shader.SetGlobalFloat(DISTANCE_FOG_SCALE, Mathf.Lerp(Shader.GetGlobalFloat(DISTANCE_FOG_SCALE), _currentPreset.DistanceFogScale, deltaTransition));
                Shader.SetGlobalFloat(DISTANCE_FOG_POWER, Mathf.Lerp(Shader.GetGlobalFloat(DISTANCE_FOG_POWER), _currentPreset.DistanceFogPower, deltaTransition));
                Shader.SetGlobalFloat(MAX_FOG_DENSITY, Mathf.Lerp(Shader.GetGlobalFloat(MAX_FOG_DENSITY), _currentPreset.MaxFogDensity, deltaTransition));
            }
        }

        /// <summary>
        /// The call is silently ignored before any instance exists. Listeners are invoked before
        /// the new layer is stored, so GetDesiredBlendLayer inside a listener still returns the
        /// previous layer.
        /// </summary>
        public static void SetDesiredBlendLayer(int desiredLayer)
        {
            if (_instance == null)
            { 
                return; 
            }

            OnBlendingLayerChanged.Invoke(desiredLayer);

            _instance._desiredBlendLevel = desiredLayer;

            if(_instance._regionSet)
            {
                return;
            }

            // On the first call only: default to the None preset, subscribe to region changes and
            // apply the current region at once.
            _instance._regionSet = true;
            _instance._currentPreset = _instance.EnvironmentPresets.First(x => x.AssociatedRegion == WorldRegions.None);
            S_WorldManager.OnWorldRegionChanged.AddListener(_instance.OnRegionChanged);
            _instance.OnRegionChanged(S_WorldManager.CurrentWorldRegion);
        }

        public static int GetDesiredBlendLayer()
        {
            // Rounding is exact here, since the value is only ever assigned from an int.
            return Mathf.RoundToInt(_instance._desiredBlendLevel);
        }

        void Update()
        {
            // The level moves six layers per second, so a move from layer 0 to layer 2 takes about
            // a third of a second; it is clamped so it never overshoots.
            float deltaTransition = Time.deltaTime * 6f;

            if(_currentBlendLevel < _desiredBlendLevel)
            {
                _currentBlendLevel += deltaTransition;

                if(_currentBlendLevel > _desiredBlendLevel)
                {
                    _currentBlendLevel = _desiredBlendLevel;
                }

                // The global is written only while the level is still moving.
                Shader.SetGlobalFloat(CURRENT_BLEND_LAYER, _currentBlendLevel);
            }
            else if(_currentBlendLevel > _desiredBlendLevel)
            {
                _currentBlendLevel -= deltaTransition;

                if (_currentBlendLevel < _desiredBlendLevel)
                {
                    _currentBlendLevel = _desiredBlendLevel;
                }

                Shader.SetGlobalFloat(CURRENT_BLEND_LAYER, _currentBlendLevel);
            }

            // Fog is eased toward the current preset every frame, so a region change fades in
            // instead of switching at once.
            UpdateGlobalParameters(false);
        }
    }
}
