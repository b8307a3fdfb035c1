/*
 * Hit target that breaks only when every configured filter passes: damage type, instigator enemy
 * type and skill type, with an empty array meaning no restriction. Breaking fires OnDestroyed,
 * plays the destroyed effect, hides visuals and the collider, then stops the stoppable effect or
 * schedules the object's destruction. Init resets it for reuse and Expire retires it without
 * firing OnDestroyed.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_DestructibleRock : MonoBehaviour, ITarget
    {
        [SerializeField] private EnemyType[] _canBeDestroyedBy;
        [SerializeField] private DamageType[] _allowedDamageTypes;
        [SerializeField] private SkillType[] _allowedSkillTypes;

        [SerializeField] private ParticleSystem _onDestroyedVFX;
        [SerializeField] private ParticleSystem _onExpiredVFX;
        [SerializeField] private GameObject _visualsToHideOnDestroyed;
        [SerializeField] private Collider _colliderToTurnOffOnDestroy;
        [SerializeField] private S_VFX_StoppableEffect _effect;

        public UnityEvent OnDestroyed;

        private bool _destroyed;

        public void Init()
        {
            _destroyed = false;
            // Replaces the event, so listeners added before Init, including ones set in the
            // inspector, are dropped.
            OnDestroyed = new UnityEvent();
            _visualsToHideOnDestroyed.SetActive(true);
            _colliderToTurnOffOnDestroy.enabled = true;
        }

        public void OnHit(S_Character instigator, DamageType dominantDamageType, SkillType skillType = SkillType.None)
        {
            if (_destroyed)
                return;

            //Checar as condições da pedra
            if (_allowedDamageTypes.Length > 0 && !_allowedDamageTypes.Contains<DamageType>(dominantDamageType))
                return;

            if (_canBeDestroyedBy.Length > 0)
            {
                // Instigators that are not enemies, such as the player, pass only if
                // EnemyType.Unspecified is listed.
                if (instigator is S_Character_EnemyBase)
                {
                    S_Character_EnemyBase enemy = instigator as S_Character_EnemyBase;
                    if (!_canBeDestroyedBy.Contains<EnemyType>(enemy.EnemyType))
                        return;
                }
                else
                {
                    if (!_canBeDestroyedBy.Contains<EnemyType>(EnemyType.Unspecified))
                        return;
                }
            }

            if (_allowedSkillTypes.Length > 0 && !_allowedSkillTypes.Contains<SkillType>(skillType))
                return;

            OnDestroyed.Invoke();

            if (_onDestroyedVFX != null)
                _onDestroyedVFX.Play();

            _visualsToHideOnDestroyed.SetActive(false);
            _colliderToTurnOffOnDestroy.enabled = false;

            // With an effect the object is left in place; without one it is removed after 5
            // seconds.
            if(_effect != null)
                _effect.Stop();
            else
                Destroy(gameObject, 5f);
            _destroyed = true;
        }

        public void Expire()
        {
            PlayExpireVFX();
            _visualsToHideOnDestroyed.SetActive(false);
            _colliderToTurnOffOnDestroy.enabled = false;
            // Unlike OnHit, Expire neither fires OnDestroyed nor stops the effect or destroys the
            // object.
            _destroyed = true;
        }

        /// <summary>
        /// Called by Expire and public for playing the expire effect alone; does nothing without an
        /// effect assigned.
        /// </summary>
        public void PlayExpireVFX()
        {
            if (_onExpiredVFX != null)
                _onExpiredVFX.Play();
        }
    }
}
