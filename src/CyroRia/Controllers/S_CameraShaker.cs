/*
 * Models one camera shake as a unit direction spinning at a random speed and sign. Its offset is
 * scaled by a looping period curve, a falloff curve over scaled lifetime and an intensity.
 * S_CameraController calls Tick once per frame and reads Offset only while Tick returns true.
 */
using UnityEngine;

namespace CyroRia.Controllers
{
    public class S_CameraShaker
    {
        private AnimationCurve _periodCurve;
        private AnimationCurve _falloffCurve;
        private float _lifetime;
        private float _rotationSpeed;
        private Vector2 _directionVector;
        private float _intensityMultiplier;
        private float _periodSpeed;
        private float _falloffSpeed;

        public S_CameraShaker(SO_CameraSettings settings, float intensity = 1, float lifetime = 1)
        {
            _periodCurve = settings.ShakingPeriodCurve;
            _falloffCurve = settings.ShakingFalloff;
            _lifetime = 0;
            _directionVector = Random.insideUnitCircle.normalized;
            // The speed is 75–125% of AxisRotationSpeed with a random sign; a setting of 1080
            // gives 810 to 1350 degrees per second.
            _rotationSpeed = (Random.value < 0.5f ? 1 : -1)* Random.Range(settings.AxisRotationSpeed * 0.75f, settings.AxisRotationSpeed * 1.25f);
            _intensityMultiplier = settings.IntensityMultiplier * intensity;
            _periodSpeed = settings.PeriodSpeed;
            // Longer shakes run the falloff curve more slowly. With FaloffSpeed 2 and a lifetime
            // of 0.5, the rate is 4 per second.
            _falloffSpeed = settings.FaloffSpeed / lifetime;
        }

        public bool Tick(float deltaTime)
        {
            _lifetime += deltaTime * _falloffSpeed;
            // The shake ends once the scaled lifetime passes the time of the falloff curve's last
            // key.
            if(_lifetime > _falloffCurve.keys[_falloffCurve.length - 1].time)
            {
                return false;
            }
            
            _directionVector = Quaternion.Euler(0, 0, deltaTime * _rotationSpeed) * _directionVector;
            return true;
        }

        /// <summary>
        /// The period curve is sampled on the fractional part of Time.time times PeriodSpeed. It
        /// therefore repeats every 1/PeriodSpeed seconds, and all shakes share that phase.
        /// </summary>
        public Vector2 Offset => _directionVector * _periodCurve.Evaluate(Time.time * _periodSpeed % 1) * _falloffCurve.Evaluate(_lifetime) * _intensityMultiplier;
    }
}
