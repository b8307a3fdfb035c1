/*
 * Holds a camera and a set of character visuals for the UI. On Start it becomes the static
 * instance, sets fog suppression on every child renderer, restarts every child visual effect, and
 * turns the camera off. EnableRenderer and DisableRenderer switch the camera, and the static
 * AddRotationOffset turns the visuals through that instance.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroRia.Controllers;

namespace CyroRia.Characters
{
    public class S_UICharacterRenderer : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; the static rotation call needs it and uses the most recently started
        /// instance.
        /// </summary>
        private static S_UICharacterRenderer _instance;

        #region - Serialized Variables
        [SerializeField] private S_CharacterVisuals visuals;
        [SerializeField] private Camera cam;
        #endregion

        #region - Monobehavior methods
        void Start()
        {
            _instance = this;

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                // Reading .material gives each renderer its own material copy, so the fog value
                // does not touch shared assets.
                renderers[i].material.SetFloat("_FogSupression", 1f);
            }

            UnityEngine.VFX.VisualEffect[] vfx = GetComponentsInChildren<UnityEngine.VFX.VisualEffect>();
            for (int i = 0; i < vfx.Length; i++)
            {
                // Deactivating and reactivating in the same frame runs each effect's disable and
                // enable handling once.
                vfx[i].gameObject.SetActive(false);
                vfx[i].gameObject.SetActive(true);
            }

            // Starts with the camera off; EnableRenderer turns it on.
            DisableRenderer();
        }
        #endregion

        #region - Public Methods
        public void EnableRenderer()
        {
            cam.enabled = true;
        }
        public void DisableRenderer()
        {
            cam.enabled = false;
        }

        public static void AddRotationOffset(float offset)
        {
            // Turns by offset degrees around the visuals' own up axis, adding to the current
            // rotation; e.g. 90 twice gives 180.
            _instance.visuals.transform.Rotate(Vector3.up, offset);
        }
        #endregion

        #region - Getters
        public S_CharacterVisuals Visuals => visuals;
        #endregion
    }
}
