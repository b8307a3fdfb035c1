/*
 * Timed thrust effect that sets the optional AOE, Duration and Range graph properties, moves to
 * origin facing direction, then plays.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.VFX
{
    public class S_VFX_StabAttack : S_VFX_TimedEffect
    {
        [SerializeField] private ParticleSystem followUpSystem;
        
        
        public void Play(Vector3 origin, Vector3 direction, float range, float area, float duration)
        {
            if (_effect.HasFloat("AOE"))
            {
                _effect.SetFloat("AOE", area);
            }
            
            // Only the graph's Duration changes here; unlike SetDuration, this leaves the timer's
            // _duration alone. _effect must be assigned, since it is read without a check.
            if (_effect.HasFloat("Duration"))
            {
                _effect.SetFloat("Duration", duration);
            }

            if (_effect.HasFloat("Range"))
            {
                _effect.SetFloat("Range", range);
            }

            transform.position = origin;
            transform.forward = direction;
            
            base.Play();
        }
    }
}
