/*
 * Clones the renderer's shared materials so the health globe's `_FillAmount` can change without
 * touching shared material assets.
 */
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_HealthGlobeCamera : MonoBehaviour
    {
        [SerializeField] private Renderer _mesh = null;

        private Material[] _instances;

        public void Init()
        {
            // Each clone replaces its source in `sharedMaterials`, so `SetHPRatio` works only
            // after `Init`.
            _instances = new Material[_mesh.sharedMaterials.Length];
            for (int i = 0; i < _mesh.sharedMaterials.Length; i++)
            {
                _instances[i] = new Material(_mesh.sharedMaterials[i]);
            }

            _mesh.sharedMaterials = _instances;
        }

        public void SetHPRatio(float ratio)
        {
            foreach (var m in _instances)
            {
                m.SetFloat("_FillAmount", ratio);
            }
        }
    }
}
