/*
 * Materialises a bridge with a dissolve effect. Start gives the renderer its own copy of its
 * shared material at full dissolve and disables the colliders. Appear enables collision at once
 * and lets Update drive _DissolveAmount along Curve over AnimationDuration. A coroutine then swaps
 * in the corporeal material and releases the camera focus.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Controllers;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_MagicBridge : MonoBehaviour
    {
        #region Private Variables
        [SerializeField] private AnimationCurve Curve;
        [SerializeField] private MeshRenderer Mesh;
        [SerializeField] private float AnimationDuration = 1;
        [SerializeField] private GameObject CollisionsHolder;
        [SerializeField] private Material _corporealMaterial;

        private Material _matInst;
        private float _timer;
        private bool _isAnimating;
        private bool _activated = false;
        #endregion

        private void Start()
        {
            CreateMatInstances();

            // _activated is only set by Appear, so the colliders stay on if Appear ran before
            // Start.
            if (!_activated)
            {
                CollisionsHolder.SetActive(false);
            }
        }

        private void CreateMatInstances()
        {
            // The guard lets both Start and Appear call this without creating a second copy.
            if (_matInst != null) return;
            _matInst = new Material(Mesh.sharedMaterial);
            Mesh.sharedMaterial = _matInst;
            _matInst.SetFloat("_DissolveAmount", 1);
        }

        private void Update()
        {
            if (!_isAnimating)
                return;

            _timer += Time.deltaTime;

            // Example: AnimationDuration 1 and 0.5 s elapsed give tNorm 0.5, sampling Curve
            // halfway; animating stops once tNorm reaches 1.
            float tNorm = _timer / AnimationDuration;
            float swipeProgress = Curve.Evaluate(tNorm);

            _matInst.SetFloat("_DissolveAmount", swipeProgress);


            if (tNorm >= 1)
                _isAnimating = false;
        }

        public void Appear()
        {
            // Calls during a running animation are ignored, so the timer is not restarted.
            if (_isAnimating)
                return;

            _isAnimating = true;
            _activated = true;
            _timer = 0;
            CreateMatInstances();
            _matInst.SetFloat("_DissolveAmount", 0);
            CollisionsHolder.SetActive(true);
            StartCoroutine(SetMaterialToCoporeal());

            // Camera focus is requested only when the player is not in combat.
            if (!S_Player_Character.instance.InCombat)
            {
                S_CameraController.RegisterTransform(transform, 1f);
            }
        }

        /// <summary>
        /// Waits out the dissolve, replaces the animated instance with the final material, then
        /// after another second unregisters the camera target.
        /// </summary>
        private System.Collections.IEnumerator SetMaterialToCoporeal()
        {
            yield return new WaitForSeconds(AnimationDuration);
            Mesh.sharedMaterial = _corporealMaterial;

            yield return new WaitForSeconds(1f);

            S_CameraController.UnregisterTransform(transform);
        }
    }
}
