/*
 * Timed effect that raises OnImpact a fixed, serialized _impactDelay after each Play, independent
 * of its lifetime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.VFX
{
    public class S_VFX_Meteor : S_VFX_TimedEffect
    {
        [SerializeField] protected float _impactDelay;
        public UnityEvent OnImpact;


        public override void Init()
        {
            base.Init();
            OnImpact = new UnityEvent();
        }


        public override void Play()
        {
            base.Play();
            // Play clears earlier listeners, so subscribe afterwards. base.Play activates the
            // object first, which StartCoroutine requires.
            OnImpact.RemoveAllListeners();
            StartCoroutine(DelayedHitIE());
        }


        private IEnumerator DelayedHitIE()
        {
            yield return new WaitForSeconds(_impactDelay);
            OnImpact.Invoke();
        }
    }
}
