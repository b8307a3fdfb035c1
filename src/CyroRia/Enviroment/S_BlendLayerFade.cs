/*
 * Raises a shader blending value on per-renderer copies of the listed renderers' materials, from
 * the environment's desired blend layer toward a target, one frame at a time. Fade picks the
 * target and starts the coroutine, which first moves each renderer onto its own material copy and
 * then steps the value up until it reaches the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.Enviroment
{

    public class S_BlendLayerFade : MonoBehaviour
    {
        [SerializeField] private Renderer[] renderers;
        [SerializeField] private bool blendToFixedLevel;
        [SerializeField] private int fixedLevel;

        private float _targetBlendValue;
        private float _currentBlendValue;

        public void Fade()
        {
            // With blendToFixedLevel the target is fixedLevel; otherwise it sits two above the
            // desired layer, so at the rate below the fade lasts about one second.
            if (blendToFixedLevel)
                _targetBlendValue = fixedLevel;
            else
                _targetBlendValue = S_EnvironmentSettings.GetDesiredBlendLayer() + 2f;

            StartCoroutine(FadeDestroyedElements());
        }

        private IEnumerator FadeDestroyedElements()
        {
            float time = 0;
            List<Material> materials = new List<Material>();

            float layer = S_EnvironmentSettings.GetDesiredBlendLayer();
            _currentBlendValue = layer;
            foreach (var rend in renderers)
            {
                // Each renderer gets its own copy, so other objects sharing the material keep
                // their blend value.
                Material mat = new Material(rend.material);

                mat.SetInt("_Blendable", 1);
                mat.SetFloat("_BlendingLayer", layer);

                materials.Add(mat);

                rend.material = mat;
            }

            // A target at or below the starting layer skips the loop, leaving the copies at the
            // starting layer.
            while(_currentBlendValue < _targetBlendValue)
            {
                time += Time.deltaTime;
                // Adds 2 per second of frame time; at 60 fps that is about 0.033 per frame.
                _currentBlendValue += (Time.deltaTime / 1.0f * 2.0f);
                for(int i = 0 ; i < materials.Count ; i++)
                {
                    materials[i].SetFloat("_BlendingLayer", _currentBlendValue);
                }
                if(_currentBlendValue >= _targetBlendValue)
                    _currentBlendValue = _targetBlendValue;

                yield return null;
            }
        }
    }
}
