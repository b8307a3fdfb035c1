/*
 * Fades a set of renderers out over time by driving a "_Visibility" shader float on per-object
 * copies of their materials, then destroys the object. Start clones the materials. StartFading
 * resets the value to 1 and arms Update, which lowers it every frame and schedules destruction
 * five seconds after it reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_Fader : MonoBehaviour
    {
        [SerializeField]
        private float fadeSpeed = 0.5f;

        [SerializeField]
        private Renderer[] renderers;
        private const string VISIBILITY = "_Visibility";

        /// <summary>
        /// Every cloned material from all renderers, kept in one flat list so Update can set the
        /// shader value without walking the renderers again.
        /// </summary>
        private List<Material> _matInstances;

        private bool _active;
        private float _fadeValue;

        private void Start()
        {
            _matInstances = new List<Material>();
            for (int r = 0; r < renderers.Length; r++)
            {
                Material[] _mats = new Material[renderers[r].sharedMaterials.Length];
                for (int s = 0; s < _mats.Length; s++)
                {
                    // Copying each shared material and assigning the copies back means the fade
                    // changes only these renderers, not other objects using the same material
                    // asset.
                    _mats[s] = new Material(renderers[r].sharedMaterials[s]);
                    _matInstances.Add(_mats[s]);
                }

                renderers[r].sharedMaterials = _mats;
            }
            _active = false;
            _fadeValue = 1;
        }

        public void StartFading()
        {
            _fadeValue = 1;
            _active = true;
        }

        private void Update()
        {
            if (_active)
            {
                if (_fadeValue > 0)
                {
                    // With the default fadeSpeed of 0.5, the value falls from 1 to 0 in about two
                    // seconds. The clamp below makes the last value written exactly 0.
                    _fadeValue -= Time.deltaTime * fadeSpeed;
                    if (_fadeValue < 0) _fadeValue = 0;
                    foreach (Material material in _matInstances)
                    {
                        material.SetFloat(VISIBILITY, _fadeValue);
                    }
                }
                else
                {
                    // Clearing the flag first keeps the delayed Destroy from being scheduled again
                    // on later frames.
                    _active = false;
                    Destroy(gameObject, 5);
                }
            }
        }
    }
}
