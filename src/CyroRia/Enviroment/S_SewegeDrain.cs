/*
 * Plays a timed eruption on a visual effect: StartEffect shows the radius indicator and runs a
 * coroutine that raises the particle rate over two halves of burstDelay, erupts for burstDuration
 * between the StartEruption and EndEruption events, then sets the rate to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.Enviroment
{

    public class S_SewegeDrain : MonoBehaviour
    {
        [SerializeField] private VisualEffect vfx;
        [SerializeField] private VisualEffect radiusIndicator;
        [SerializeField] private float burstDelay = 5f;
        [SerializeField] private float burstDuration = 5f;

        public UnityEngine.Events.UnityEvent StartEruption;
        public UnityEngine.Events.UnityEvent EndEruption;

        /// <summary>
        /// Exposes the eruption length, the time between StartEruption and EndEruption.
        /// </summary>
        public float Duration => burstDuration;

        public void StartEffect()
        {
            radiusIndicator.Play();
            // Each call starts another coroutine; overlapping runs write the same effect
            // properties.
            StartCoroutine(BurstVFX());
        }

        private IEnumerator BurstVFX()
        {
            vfx.SetFloat("Rate", 1);
            vfx.SetFloat("Size", 1.5f);
            vfx.SetFloat("Force", -9.81f);
            // With burstDelay 5, rate 1 runs 2.5 s, rate 10 another 2.5 s, then the eruption
            // starts.
            yield return new WaitForSeconds(burstDelay / 2f);
            vfx.SetFloat("Rate", 10);
            vfx.SetFloat("Size", 1.5f);
            vfx.SetFloat("Force", -9.81f);
            yield return new WaitForSeconds(burstDelay / 2f);
            StartEruption.Invoke();
            vfx.SetFloat("Rate", 80);
            vfx.SetFloat("Size", 2f);
            vfx.SetFloat("Force", 1.5f);
            yield return new WaitForSeconds(burstDuration);
            EndEruption.Invoke();
            vfx.SetFloat("Rate", 0);
            vfx.SetFloat("Size", 1.5f);
            vfx.SetFloat("Force", -9.81f);
        }
    }
}
