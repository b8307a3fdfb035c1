/*
 * Grows an area of effect over its duration. Each physics step the radius is interpolated from a
 * start range to an end range, and S_CombatManager is queried for everything inside, either as a
 * full circle or as a cone around a forward direction. Destructibles in range are destroyed, and
 * other targets go into the inherited hit set so none is handled twice. Enemies take the
 * configured damage, and allies raise OnAllyHit.
 */
using UnityEngine;

using CyroRia.Characters;
using CyroRia.Enviroment;

namespace CyroRia.Combat
{
    public class S_AreaGrow : S_Sweep
    {
        /// <summary>
        /// Every Init overload creates a new event, so listeners added before the last Init are
        /// dropped.
        /// </summary>
        public UnityCharacterEvent OnAllyHit;

        private float startRange;
        private float endRange;

        bool angleAware;
        private float angle;

        /// <summary>
        /// Circle mode: Vector3.forward is passed only to satisfy the base Init, since with
        /// angleAware false the queries take no direction.
        /// </summary>
        public void Init(Vector3 origin, float startRange, float endRange, float duration, S_Character owner, S_Damage damageOnHit = null, S_Character[] excludeTargets = null)
        {
            this.startRange = startRange;
            this.endRange = endRange;

            OnAllyHit = new UnityCharacterEvent();

            angleAware = false;

            Init(owner, null, origin, Vector3.forward, duration, damageOnHit, excludeTargets);
        }

        /// <summary>
        /// Cone mode: angle is handed unchanged to GetObjectsInRangeWithinAngle, the same query
        /// that S_AreaSweep feeds with half its slice width.
        /// </summary>
        public void Init(Vector3 origin, Vector3 direction, float startRange, float endRange, float angle, float duration, S_Character owner, S_Damage damageOnHit, S_Character[] excludeTargets = null)
        {
            this.startRange = startRange;
            this.endRange = endRange;

            OnAllyHit = new UnityCharacterEvent();

            angleAware = true;
            this.angle = angle;

            Init(owner, null, origin, direction, duration, damageOnHit, excludeTargets);
        }

        /// <summary>
        /// parent is dereferenced here to seed the origin and direction, so it must not be null.
        /// </summary>
        public void Init(Transform parent, float startRange, float endRange, float duration, S_Character owner, S_Damage damageOnHit, S_Character[] excludeTargets = null)
        {
            this.startRange = startRange;
            this.endRange = endRange;

            OnAllyHit = new UnityCharacterEvent();

            angleAware = false;

            // The parent is kept so the area follows it every physics step.
            Init(owner, parent, parent.position, parent.forward, duration, damageOnHit, excludeTargets);
        }

        public void Stop()
        {
            OnFinished.Invoke();

            gameObject.SetActive(false);
            S_CombatManager.DisposeAreaGrow(gameObject);
        }

        void FixedUpdate()
        {
            if(_parent != null)
            {
                transform.position = _parent.position;
                transform.forward = _parent.forward;

                _origin = transform.position;
                _forward = transform.forward;
            }

            _currentLifetime += Time.fixedDeltaTime;

            // Clamping lets the final step use exactly the end range and makes the finishing check
            // below succeed.
            if (_currentLifetime > _duration)
            {
                _currentLifetime = _duration;
            }

            // For example, startRange 1, endRange 5 and duration 0.5 give a radius of 3 once 0.25
            // seconds have passed.
            float range = Mathf.Lerp(startRange, endRange, _currentLifetime / _duration);

            ITarget[] hitObjects;
            S_Destructible[] hitDestructibles;

            if(angleAware)
            {
                hitObjects = S_CombatManager.GetObjectsInRangeWithinAngle<ITarget>(_origin, _forward, range, angle);
                hitDestructibles = S_CombatManager.GetObjectsInRangeWithinAngle<S_Destructible>(_origin, _forward, range, angle);
            }
            else
            {
                hitObjects = S_CombatManager.GetObjectsInRange<ITarget>(_origin, range);
                hitDestructibles = S_CombatManager.GetObjectsInRange<S_Destructible>(_origin, range);
            }

            foreach(S_Destructible destructable in hitDestructibles)
            {
                destructable.DestroyDestructible();
            }

            for (int i = 0; i < hitObjects.Length; ++i)
            {
                ITarget target = hitObjects[i];

                if(target is S_Character)
                {
                    S_Character character = target as S_Character;

                    // Invisible characters are neither handled nor recorded, so they can still be
                    // hit on a later step if they become visible while in range.
                    if(character.IsVisible && !_alreadyHitTargets.Contains(target))
                    {
                        // The target is recorded before the faction check, so allies and blocked
                        // or parried enemies are never processed again either.
                        _alreadyHitTargets.Add(target);

                        if (_owner.IsEnemyOf(character))
                        {
                            if (_damageOnHit != null)
                            { 
                                bool damaged = character.TakeDamage(_damageOnHit, out bool hitAbsorbed, out bool wasBlocked, out bool wasParried);

                                // OnCharacterHit fires only when TakeDamage reports damage and the
                                // hit was neither blocked nor parried.
                                if (!wasBlocked && !wasParried && damaged)
                                {
                                    OnCharacterHit.Invoke(character);
                                }
                            }
                            else
                            {
                                // Without damage configured, every enemy reached is reported as
                                // hit.
                                OnCharacterHit.Invoke(character);
                            }
                        }
                        else
                        {
                            OnAllyHit.Invoke(character);
                        }
                    }
                }
                else
                {
                    if (!_alreadyHitTargets.Contains(target))
                    {
                        _alreadyHitTargets.Add(target);

                        OnTargetHit.Invoke(target);
                    }
                }
            }

            // This is checked after the hits, so the last step at full range is still applied
            // before the area ends.
            if (_currentLifetime >= _duration)
            {
                OnFinished.Invoke();

                gameObject.SetActive(false);
                S_CombatManager.DisposeAreaGrow(gameObject);
            }
        }
    }
}
