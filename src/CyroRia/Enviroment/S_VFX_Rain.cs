/*
 * Moves this object onto the player about once a second. It sets the rain VFX "Rate" from the
 * player's distance to where this object stood at Start: full _maxIntensity inside
 * _fullIntensityRange, a linear fade to zero across _rangeFalloff, and zero beyond. When
 * S_EnvironmentSettings reports a blend layer below -2, the rate is zero.
 */
using CyroRia.Characters;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.Enviroment
{
    public class S_VFX_Rain : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        Transform _anchor = default;
        [SerializeField]
        float _fullIntensityRange = default;
        [SerializeField]
        float _rangeFalloff = default;
        [SerializeField]
        float _maxIntensity = 100f;
        [SerializeField]
        VisualEffect _vfx = default;

        Vector3 _anchorPos;
        #endregion

        // Start is called before the first frame update
        void Start()
        {
            // The anchor position is captured before the object starts following the player; the
            // _anchor field is only used by the gizmos.
            _anchorPos = transform.position;


            StartCoroutine(TickIE());
        }

        IEnumerator TickIE()
        {
            yield return new WaitForSeconds(1f);

            Vector3 pos = S_Player_Character.instance.transform.position;
            transform.position = pos;


            int currentBlendingLayer = S_EnvironmentSettings.GetDesiredBlendLayer();
            float targetRate = 0f;

            if (currentBlendingLayer >= -2)
            {
                // For example, with range 10, falloff 5 and distance 12, the lerp factor is (12 -
                // 10) / 5 = 0.4, giving a rate of 60 at _maxIntensity 100. The component stays
                // enabled up to twice the outer radius, which here means under 30.
                float dist = (_anchorPos - pos).magnitude;
                float extreme = _fullIntensityRange + _rangeFalloff;
                _vfx.enabled = dist < extreme * 2;

                if (dist < _fullIntensityRange)
                {
                    targetRate = _maxIntensity;
                }
                else if (dist < _fullIntensityRange + _rangeFalloff)
                {
                    targetRate = Mathf.Lerp(_maxIntensity, 0f, (dist - _fullIntensityRange) / _rangeFalloff);
                }
                else
                {
                    targetRate = 0f;
                }
            }

            _vfx.SetFloat("Rate", targetRate);

            // Each pass starts the next one, which waits a second first, so the loop runs until
            // the object is disabled or destroyed.
            StartCoroutine(TickIE());
        }

        private void OnDrawGizmosSelected()
        {
            if (_anchor == null) return;

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(_anchor.position, _fullIntensityRange);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_anchor.position, _fullIntensityRange + _rangeFalloff);
        }


    }
}
