/*
 * Breaks a prop apart when any character collides with it or DestroyDestructible is called. Start
 * freezes the pieces as kinematic, randomly shows or hides decorative props, and hides the
 * destructed-parts holder; destruction hides the intact objects, shows the holder, throws each
 * piece with a random impulse, and fades the pieces on cloned materials before deleting them. The
 * renderer list is filled during destruction and read by the fade coroutine.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

#endregion

namespace CyroRia.Enviroment
{
    public class S_Destructible : MonoBehaviour
    {
        [SerializeField] private float _force = 1f;
        [SerializeField] private float _randomFactor = 1f;
        [SerializeField] private float _torque = 90f;
        /// <summary>
        /// Seconds until thrown pieces turn kinematic again; the fade also waits this long before
        /// starting.
        /// </summary>
        [SerializeField] private float _timeToSetKinetic = 4f;

        [SerializeField] private bool _hasDestructedParts;
        [SerializeField] private GameObject _destructedPartsHolder;
        [SerializeField] private GameObject[] _hideableObjects;
        [SerializeField] private GameObject[] _randomizedProps;
        [SerializeField] private Rigidbody[] _rigidbodies;
        [SerializeField] private Collider _collider;

        private List<Renderer> _renderers;
        private float _currentBlendValue;
        private bool _alreadyDestroyed;

        public UnityEngine.Events.UnityEvent OnDestroyed;

        private void Start()
        {
            foreach (var rb in _rigidbodies)
            {
                if (rb == null)
                    continue;

                // Pieces stay frozen until ApplyForce releases them.
                rb.isKinematic = true;
            }
            
            InitRandomProps();

            _renderers = new List<Renderer>();

            if (_hasDestructedParts)
            {
                _destructedPartsHolder.SetActive(false);
            }
        }

        private void InitRandomProps()
        {
            if (_randomizedProps.Length == 0)
                return;
            
            foreach (var prop in _randomizedProps)
            {
                if (prop == null)
                    continue;

                // Random.Range with int bounds excludes the upper bound, so each prop has a 50%
                // chance to be shown.
                prop.SetActive(Random.Range(0, 2) == 0);
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            if (other.collider.isTrigger)
                return;
            if (other.collider.GetComponent<Characters.S_Character>() != null)
            {
                DestroyDestructible();
            }
        }

        public void DestroyDestructible()
        {
            // Guard against repeated collisions or calls re-throwing pieces and starting further
            // fades.
            if (_alreadyDestroyed)
                return;

            _alreadyDestroyed = true;
            HideHideableObjects();


            if (_hasDestructedParts)
                _destructedPartsHolder.SetActive(true);


            foreach (var rb in _rigidbodies)
            {
                if (rb == null)
                    continue;

                // Collected before the fade starts, which reads this list; a piece without a
                // Renderer adds null, which the fade skips.
                _renderers.Add(rb.GetComponent<Renderer>());

                ApplyForce(rb);
                StartCoroutine(SetKineticAfterTime(_timeToSetKinetic, rb, true));
            }

            StartCoroutine(FadeDestroyedElements());
            // Disabled so the intact shape no longer blocks characters.
            _collider.enabled = false;
            OnDestroyed.Invoke();
        }

        private void ApplyForce(Rigidbody rb)
        {
            rb.isKinematic = false;
            // Horizontal components span plus or minus _randomFactor and the vertical one 0 to
            // _randomFactor, so pieces never get a downward push; e.g. factor 1 and force 3 give
            // up to 3 units of impulse on each axis.
            rb.AddForce(
                new Vector3(Random.Range(-_randomFactor, _randomFactor), Random.Range(0f, _randomFactor),
                    Random.Range(-_randomFactor, _randomFactor)) * _force, ForceMode.Impulse);
            // Each torque axis is drawn independently in plus or minus _torque and applied as an
            // instant impulse.
            rb.AddTorque(new Vector3(Random.Range(-_torque, _torque), Random.Range(-_torque, _torque),
                Random.Range(-_torque, _torque)), ForceMode.Impulse);
        }

        private void HideHideableObjects()
        {
            if (_hideableObjects.Length == 0)
                return;
            foreach (var obj in _hideableObjects)
            {
                if (obj == null)
                    continue;

                obj.SetActive(false);
            }
        }

        private System.Collections.IEnumerator SetKineticAfterTime(float time, Rigidbody rb, bool isKinematic)
        {
            yield return new WaitForSeconds(time);
            rb.isKinematic = isKinematic;
        }

        private System.Collections.IEnumerator FadeDestroyedElements()
        {
            float fadeDuration = 5f;
            float time = 0;
            List<Material> materials = new List<Material>();
            
            float layer = S_EnvironmentSettings.GetDesiredBlendLayer();
            _currentBlendValue = layer;
            foreach (var rend in _renderers)
            {
                if (rend == null)
                    continue;

                // Clones the material so the blend change affects this piece alone.
                Material mat = new Material(rend.material);

                mat.SetInt("_Blendable", 1);
                mat.SetFloat("_BlendingLayer", layer);

                materials.Add(mat);

                rend.material = mat;
            }

            yield return new WaitForSeconds(_timeToSetKinetic);
            // Over 5 seconds the blend value rises by about 1 in total, since each frame adds
            // deltaTime/5.
            while (time < fadeDuration)
            {
                time += Time.deltaTime;
                _currentBlendValue += (Time.deltaTime / fadeDuration);
                for(int i = 0 ; i < materials.Count ; i++)
                {
                    materials[i].SetFloat("_BlendingLayer", _currentBlendValue);
                }

                yield return null;
            }

            foreach (var rend in _renderers)
            {
                if (rend == null)
                    continue;

                // Destroys the per-piece material copy as well as the piece, since material copies
                // made at runtime are separate assets.
                Destroy(rend.material);
                Destroy(rend.gameObject);
            }
        }
    }
}
