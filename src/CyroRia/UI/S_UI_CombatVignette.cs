/*
 * Drives a screen vignette's material intensity from player damage and health. Init gives the
 * image its own material copy, and RegisterCharacter subscribes to damage events. Each hit raises
 * a target intensity, which Update decays by one unit per second but never below a floor based on
 * missing health. Init and RegisterCharacter must both run before Update, because Update reads the
 * material copy and the player.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_CombatVignette : MonoBehaviour
    {
        [SerializeField] private Image mainImage;
        [SerializeField] private AnimationCurve intensityCurve;
        [SerializeField] private AnimationCurve intensityMapping;
        [SerializeField] private AnimationCurve constantMapping;

        private const string INTENSITY = "_Intensity";

        private float _desiredIntensity;

        private S_Player_Character _player;
        private Material _matInst;

        public void Init()
        {
            // Working on a copy means setting _Intensity does not change the shared material used
            // by other images.
            _matInst = new Material(mainImage.material);
            mainImage.material = _matInst;
            _desiredIntensity = 0;
            _matInst.SetFloat(INTENSITY, _desiredIntensity);
        }

        public void RegisterCharacter(S_Player_Character player)
        {
            _player = player;
            _player.OnDamageReceived.AddListener(DamageTaken);
        }

        private void DamageTaken(S_Damage damage, float amount)
        {
            if (!_player.Alive)
            {
                return;
            }

            // Damage is measured against max HP, scaled up as health falls (HPRatio floored at
            // 0.1) and multiplied by 4, then clamped to 0..1. For example, 10 damage with 100 max
            // at half health gives 10/100/0.5*4 = 0.8.
            float damageRatio = Mathf.Clamp01(amount / _player.Stats.MaxHitPoints / Mathf.Max(0.1f, _player.Stats.HPRatio) * 4f);

            if (!damage.Flags.HasFlag(DamageFlag.Dot))
            {
                // Any hit that is not damage over time produces at least half strength.
                damageRatio = Mathf.Max(damageRatio, 0.5f);
            }

            _desiredIntensity = intensityMapping.Evaluate(damageRatio);
        }

        private void Update()
        {
            _matInst.SetFloat(INTENSITY, intensityCurve.Evaluate(_desiredIntensity));
            _desiredIntensity -= Time.deltaTime;

            // At full health the floor is constantMapping at 0, and it rises as HPRatio drops.
            float hpIntens = constantMapping.Evaluate(1f - _player.Stats.HPRatio);
            if (_desiredIntensity < hpIntens)
            {
                _desiredIntensity = hpIntens;
            }
        }
    } 
}
