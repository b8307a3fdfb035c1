/*
 * Timed area effect that sizes its particle systems and VFX graph to a radius and sets the allied
 * flag. It then plays through S_VFX_TimedEffect and notifies an optional FMOD sound script.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.VFX
{
    public class S_VFX_AreaStrike : S_VFX_TimedEffect
    {
        [SerializeField] private ParticleSystem rangeSystem;
        [SerializeField] private ParticleSystem followUpSystem;
        public S_FMOD_SpellCast_VFX fmodScript;
        
        
        /// <summary>
        /// The particle systems are scaled uniformly, so radius 3 gives local scale (3,3,3). The
        /// graph gets the radius only if it exposes AOE.
        /// </summary>
        private void SetRadius(float newRadius)
        {
            if (rangeSystem != null)
            {
                rangeSystem.transform.localScale = Vector3.one * newRadius;
            }
            
            if (followUpSystem != null)
            {
                followUpSystem.transform.localScale = Vector3.one * newRadius;
            }
            
            if (_effect != null && _effect.HasFloat("AOE"))
            {
                _effect.SetFloat("AOE", newRadius);
            }
        }


        public override void Play(float radius, bool allied)
        {
            if (_effect != null && _effect.HasBool("Allied"))
            {
                _effect.SetBool("Allied", allied);
            }
            
            SetRadius(radius);
            base.Play();
            if (fmodScript != null)
            {
                fmodScript.OnSoundPlayed();
            }
        }
        
        /// <summary>
        /// SetDuration must come first, because the lifetime coroutine that base Play starts reads
        /// _duration as soon as it starts.
        /// </summary>
        public void Play(float radius, float duration, bool allied)
        {
            SetDuration(duration);
            Play(radius, allied);
        }
    }
}
