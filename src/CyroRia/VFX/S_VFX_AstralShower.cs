/*
 * Timed effect with a delayed impact. Play(delay) stores the delay as the base _duration and in
 * the graph's Delay property, and a coroutine raises OnImpact once the delay elapses. The base
 * timer waits the same delay and raises OnExpired, then waits lifetime before disposing. For
 * example, delay 1.5 and lifetime 1 give the impact at 1.5 s and disposal at 2.5 s.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.VFX
{
    public class S_VFX_AstralShower : S_VFX_TimedEffect
    {
        public UnityEvent OnImpact;

        private const string DELAY = "Delay";

        private Coroutine _delayedHitIE;


        public void Play(float delay)
        {
            _duration = delay;
            _effect.SetFloat(DELAY, _duration);
            Play();
        }
        

        public override void Init()
        {
            base.Init();
            OnImpact = new UnityEvent();
        }


        public override void Play()
        {
            base.Play();
            // Listeners are cleared on every Play, so subscribe to OnImpact after calling Play.
            OnImpact.RemoveAllListeners();
            if (_delayedHitIE != null)
            {
                StopCoroutine(_delayedHitIE);
            }

            _delayedHitIE = StartCoroutine(DelayedHitIE());
        }


        private IEnumerator DelayedHitIE()
        {
            yield return new WaitForSeconds(_duration);
            _delayedHitIE = null;
            OnImpact.Invoke();
        }


        public override void Dispose()
        {
            // Detaching first keeps the pooled object from staying under, or being destroyed with,
            // its former parent.
            transform.SetParent(null);
            
            if (_delayedHitIE != null)
            {
                StopCoroutine(_delayedHitIE);
            }
            
            base.Dispose();
        }
    }
}
