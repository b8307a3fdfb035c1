/*
 * Dissolves and removes the throne. Start shows the corporeal material and prepares a private copy
 * of the dissolve material. Dissapear swaps that copy onto the mesh and starts the timer. Update
 * then advances _DissolveAmount along Curve until the normalised time reaches 1, and destroys the
 * GameObject.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_MatronThrone : MonoBehaviour
    {
        #region Private Variables
        [SerializeField] private AnimationCurve Curve;
        [SerializeField] private float AnimationDuration = 1;
        [SerializeField] private MeshRenderer Mesh;
        [SerializeField] private Material _corporealMaterial;
        [SerializeField] private Material _dissolveMaterial;

        private Material _matInst;
        private float _timer;
        private bool _isAnimating;
        #endregion

        private void Start(){
            Mesh.sharedMaterial = _corporealMaterial;

            _matInst = new Material(_dissolveMaterial);
        }

        private void Update()
        {
            if (!_isAnimating)
                return;

            _timer += Time.deltaTime;

            float tNorm = _timer / AnimationDuration;
            float swipeProgress = Curve.Evaluate(tNorm);

            _matInst.SetFloat("_DissolveAmount", swipeProgress);


            if (tNorm >= 1)
            {
                _isAnimating = false;
                // The object is destroyed in the same frame the curve reaches its end.
                Destroy(gameObject);
            }
        }

        public void Dissapear()
        {
            // Repeated calls during the dissolve are ignored, so the timer is not restarted.
            if (_isAnimating)
                return;

            Mesh.sharedMaterial = _matInst;
            
            _isAnimating = true;
            _timer = 0;
            _matInst.SetFloat("_DissolveAmount", 0);
        }
    }
}
