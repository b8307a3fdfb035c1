/*
 * Renders a visual effect through its own camera into a 256 by 384 render texture exposed as RT.
 * Init must run before Activate so the camera has a target. Activate shows the object, plays the
 * effect and hides the object again after three seconds of real time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;

namespace CyroRia.UI
{
    public class S_UI_ProphecyFlashOverlayRenderer : MonoBehaviour
    {
        [SerializeField]
        private Camera _cam = null;

        [SerializeField]
        private VisualEffect _vfx = null;

        private RenderTexture _rt = null;

        public RenderTexture RT
        {
            get
            {
                return this._rt;
            }
        }

        public void Init()
        {
            // The third argument is the depth buffer bit count.
            this._rt = new RenderTexture(128 * 2, 128 * 3, 16);
            _cam.targetTexture = _rt;
        }

        public void Activate()
        {
            this.gameObject.SetActive(true);
            _vfx.Play();
            this.StartCoroutine(BehaveIE());
        }

        /// <summary>
        /// Hides the effect after three seconds of real time, as it plays while the game is paused.
        /// </summary>
        private IEnumerator BehaveIE()
        {
            yield return new WaitForSecondsRealtime(3f);
            this.gameObject.SetActive(false);
        }
    }
}
