/*
 * Billboard for a quest indicator. At Start it caches the main camera and gives every child
 * renderer its own copies of its materials. Each frame it turns to face the camera. SetBlendLayer
 * writes blending shader properties on those copies, and SetZOffset slides the indicator along its
 * local z axis.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.VFX
{
    public class S_VFX_QuestBubble : MonoBehaviour
    {
        private const string BLENDABLE = "_Blendable";
        private const string BLENDING_LAYER = "_BlendingLayer";

        [SerializeField] private Transform _questIndicatorTransform;

        private Transform _mainCamTransform;
        private List<Material> _matInstances;

        // Start is called before the first frame update
        void Start()
        {
            // Grad the main camera transform
            if (_mainCamTransform == null)
            {
                _mainCamTransform = Camera.main.transform;
            }
            
            CreateMaterialInstances();
        }
        
        private void CreateMaterialInstances()
        {
            // The null check makes the copying run only once, whether Start or an earlier
            // SetBlendLayer triggers it.
            if (_matInstances != null)
            {
                return;
            }
            
            _matInstances = new List<Material>();
            
            // Create instances of all materials so as not to change their references in the assets
            Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer ren in allRenderers)
            {
                // sharedMaterials returns a new array, so the copies reach the renderer only when
                // the array is assigned back below.
                Material[] mats = ren.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material original = mats[i];
                    mats[i] = new Material(original);
                    // The suffix tells the copies apart from the asset materials when inspecting
                    // them.
                    mats[i].name += " (Spawned Instance)";
                    _matInstances.Add(mats[i]);
                }
                
                ren.materials = mats;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Look at the camera
            transform.LookAt(_mainCamTransform);
        }


        public void SetZOffset(float offset)
        {
            _questIndicatorTransform.localPosition = new Vector3(0f, 0f, offset);
        }


        public void SetBlendLayer(bool blendable, float blendLayer)
        {
            // Called here as well, because SetBlendLayer can run before Start has made the copies.
            // The bool goes to the shader as int 1 or 0.
            CreateMaterialInstances();
            for (int i = 0; i < _matInstances.Count; i++)
            {
                _matInstances[i].SetInt(BLENDABLE, blendable ? 1 : 0);
                _matInstances[i].SetFloat(BLENDING_LAYER, blendLayer);
            }
        }
    }
}
