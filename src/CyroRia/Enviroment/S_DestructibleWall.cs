/*
 * Hit target that shatters like a prop when at least one permission matches: allowed damage type,
 * instigator enemy type, the player's equipped weapon base, or allowed skill type. A hit with no
 * match shows a translated floating message and leaves the wall intact and hittable. A successful
 * hit fires OnDestroyed, hides the intact objects, shows the broken parts, throws each rigidbody,
 * and runs a delayed fade that deletes the pieces. _destroyed makes later hits do nothing.
 */
#region

using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.UI;
using UnityEngine;

#endregion

namespace CyroRia.Enviroment
{
    public class S_DestructibleWall : MonoBehaviour, Combat.ITarget
    {
        private const string TOO_HARD = "UI/TooHard";

        [SerializeField] private EnemyType[] _canBeDestroyedBy;
        [SerializeField] private DamageType[] _allowedDamageTypes;
        [SerializeField] private SkillType[] _allowedSkillTypes;

        [SerializeField] private Inventory.SO_ItemBaseDefinition[] _canBeDestroyedByWeapons;

        [SerializeField] private float _force = 1f;
        [SerializeField] private float _randomFactor = 1f;
        [SerializeField] private float _torque = 90f;
        /// <summary>
        /// Seconds before thrown pieces turn kinematic again; the fade waits the same time before
        /// starting.
        /// </summary>
        [SerializeField] private float _timeToSetKinetic = 4f;
        [SerializeField] private GameObject _destructedPartsHolder;
        [SerializeField] private GameObject[] _hideableObjects;
        [SerializeField] private Rigidbody[] _rigidbodies;
        [SerializeField] private Collider _collider;

        private List<Renderer> _renderers;
        private float _currentBlendValue;

        public UnityEngine.Events.UnityEvent OnDestroyed;

        private bool _destroyed;

        private void Start()
        {
            _destroyed = false;
            foreach (var rb in _rigidbodies)
            {
                // Pieces stay frozen until a successful hit.
                rb.isKinematic = true;
            }

            _renderers = new List<Renderer>();
        }

        public void OnHit(S_Character instigator, DamageType dominantDamageType, SkillType skillType = SkillType.None)
        {
            if (_destroyed)
                return;

            // Starts false and any single match below sets it, so the checks combine with OR and
            // an empty array simply never matches.
            bool canBeDestroyed = false;
            if (_allowedDamageTypes.Contains<DamageType>(dominantDamageType))
                canBeDestroyed = true;

            if (_canBeDestroyedBy.Length > 0)
            {
                if (instigator is S_Character_EnemyBase)
                {
                    S_Character_EnemyBase enemy = instigator as S_Character_EnemyBase;
                    if (_canBeDestroyedBy.Contains<EnemyType>(enemy.EnemyType))
                        canBeDestroyed = true;
                }
                else
                {
                    // Non-enemy instigators count as EnemyType.Unspecified.
                    if (_canBeDestroyedBy.Contains<EnemyType>(EnemyType.Unspecified))
                        canBeDestroyed = true;
                }
            }

            // Reads the equipped weapon from the player singleton, not from the instigator, once
            // the instigator is known to be a player.
            if (_canBeDestroyedByWeapons.Length > 0 && instigator is S_Player_Character &&
                S_Player_Character.instance.Inventory.CurrentlyEquipedWeapon.ComesFromWeaponBases(_canBeDestroyedByWeapons))
                canBeDestroyed = true;

            if (_allowedSkillTypes.Contains<SkillType>(skillType))
                canBeDestroyed = true;

            if (canBeDestroyed == false)
            {
                // The wall stays unbroken, so later hits run the checks again.
                S_UI_FloatingDisplaysController.ShowTextMessage(transform.position, TOO_HARD.GetTranslation());
                return;
            }

            // Set before OnDestroyed so listeners that hit the wall again return at the top.
            _destroyed = true;
            OnDestroyed.Invoke();
            HideHideableObjects();
            _destructedPartsHolder.SetActive(true);
            foreach (var rb in _rigidbodies)
            {
                _renderers.Add(rb.GetComponent<Renderer>());
                ApplyForce(rb);
                StartCoroutine(SetKineticAfterTime(_timeToSetKinetic, rb, true));
            }

            StartCoroutine(FadeDestroyedElements());
            _collider.enabled = false;
        }

        private void ApplyForce(Rigidbody rb)
        {
            rb.isKinematic = false;
            // A random unit vector plus twice the wall's forward keeps pieces flying mostly
            // forward; the sum's length lies between 1 and 3 before scaling by _force, e.g. a
            // sample along minus forward still leaves forward times 1.
            rb.AddForce((Random.onUnitSphere + transform.forward * 2f) * _force, ForceMode.Impulse);
            rb.AddTorque(new Vector3(Random.Range(-_torque, _torque), Random.Range(-_torque, _torque),
                Random.Range(-_torque, _torque)), ForceMode.Impulse);
        }

        private System.Collections.IEnumerator SetKineticAfterTime(float time, Rigidbody rb, bool isKinematic)
        {
            yield return new WaitForSeconds(time);
            rb.isKinematic = isKinematic;
        }

        private void HideHideableObjects()
        {
            if(_hideableObjects.Length > 0)
            {
                foreach (var obj in _hideableObjects)
                {
                    obj.SetActive(false);
                }
            }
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
                // Each renderer gets its own material copy so the blend change stays on the
                // pieces.
                Material mat = new Material(rend.material);

                mat.SetInt("_Blendable", 1);
                mat.SetFloat("_BlendingLayer", layer);

                materials.Add(mat);

                rend.material = mat;
            }

            yield return new WaitForSeconds(_timeToSetKinetic);
            // After the kinematic delay, the blend value climbs by deltaTime/5 each frame for 5
            // seconds, about 1 in total, before the pieces are deleted.
            while (time < fadeDuration)
            {
                time += Time.deltaTime;
                _currentBlendValue += (Time.deltaTime / fadeDuration);
                for (int i = 0; i < materials.Count; i++)
                {
                    materials[i].SetFloat("_BlendingLayer", _currentBlendValue);
                }

                yield return null;
            }

            foreach (var rend in _renderers)
            {
                // Destroys the runtime material copy along with the piece's object.
                Destroy(rend.material);
                Destroy(rend.gameObject);
            }
        }
    }
}
