/*
 * Sweeps a sector around its parent over a fixed duration. Forward and Backward keep the full
 * angle and grow the reach from zero to the range. The other directions keep the full range and
 * query only the thin slice of angle crossed since the previous physics step, so the sector is
 * covered edge to edge. Each step destroys destructibles in the queried area and handles enemies
 * and other targets once each through the inherited hit set. An optional VFX object follows at a
 * fixed offset.
 */
using UnityEngine;
using UnityEngine.Events;

using CyroRia.Characters;
using CyroRia.VFX;
using CyroRia.Enviroment;

namespace CyroRia.Combat
{
    public class S_AreaSweep : S_Sweep
    {
        private Direction direction;
        private float range;
        private float angleRange;
        /// <summary>
        /// This holds the lifetime at the previous step, so each slice starts where the last one
        /// ended and consecutive steps tile the arc without gaps.
        /// </summary>
        private float lastLifetime;
        private IPoolableVFX _vfx;
        private Vector3 _vfxOffset;

        /// <summary>
        /// The offset is captured from where the effect is at assignment time and is reapplied in
        /// Update, together with this object's rotation.
        /// </summary>
        public void AssignVFX(IPoolableVFX vfx)
        {
            _vfx = vfx;
            _vfxOffset = _vfx.Transform.position - transform.position; 
            _vfx.Transform.position = transform.position + _vfxOffset;
            _vfx.Transform.forward = transform.forward;
        }

        public void Init(Transform parent, Direction direction, float range, float angle, float duration, S_Character owner, S_Damage damageOnHit = null, S_Character[] excludeTargets = null)
        {
            lastLifetime = 0;

            this.direction = direction;
            this.range = range;
            // angle is the full width, so the sweep runs from -angle/2 to +angle/2;
            // counter-clockwise flips the sign so the lerp below runs from +angle/2 to -angle/2.
            angleRange = angle / 2;

            if(this.direction == Direction.CounterClockwise)
            {
                angleRange = -angleRange;
            }

            Init(owner, parent, parent.position, direction == Direction.Backward ? -parent.forward : parent.forward, duration, damageOnHit, excludeTargets);                   
        }

        /// <summary>
        /// Unparents the effect so it does not stay a child of this object once this object is
        /// deactivated and handed to S_CombatManager.
        /// </summary>
        public void Stop()
        {
            if(_vfx != null)
            { 
                _vfx.Transform.SetParent(null);
            }
            
            OnFinished.Invoke();

            gameObject.SetActive(false);
            S_CombatManager.DisposeSweep(gameObject);
        }

        void FixedUpdate()
        {
            // Only the position follows the parent; the rotation used for the sweep is not updated
            // here.
            if(_parent != null)
            {
                transform.position = _parent.position;
                _origin = transform.position;
            }

            _currentLifetime += Time.fixedDeltaTime;

            if(_currentLifetime > _duration)
            {
                _currentLifetime = _duration;
            }

            float angleStart = -angleRange;
            float angleEnd = angleRange;

            float distance = range;

            if(direction != Direction.Forward && direction != Direction.Backward)
            {
                // Example: angle 90 (angleRange 45), duration 0.4, previous lifetime 0.08 and
                // current lifetime 0.1 give a slice from -27 to -22.5 degrees.
                angleStart = Mathf.Lerp(-angleRange, angleRange, lastLifetime / _duration);
                angleEnd = Mathf.Lerp(-angleRange, angleRange, _currentLifetime / _duration);
            }
            else
            {
                distance = Mathf.Lerp(0, range, _currentLifetime / _duration);
            }

            lastLifetime = _currentLifetime;

            // Equal bounds mean a zero-width query, as with an angle of 0, so nothing is queried
            // on that step.
            if (angleStart != angleEnd)
            {
                // Queries the centre of the current slice with half its width, as the query takes a half-angle.
                Vector3 currentForward = Quaternion.Euler(0.0f, (angleStart + angleEnd) / 2f, 0.0f) * transform.forward;
                ITarget[] hitObjects = S_CombatManager.GetObjectsInRangeWithinAngle<ITarget>(_origin, currentForward, distance, Mathf.Abs(angleEnd - angleStart) / 2f);

                S_Destructible[] hitDestructibles = S_CombatManager.GetObjectsInRangeWithinAngle<S_Destructible>(_origin, currentForward, distance, Mathf.Abs(angleEnd - angleStart) / 2f);

                foreach (S_Destructible destructable in hitDestructibles)
                {
                    destructable.DestroyDestructible();
                }

                for (int i = 0; i < hitObjects.Length; ++i)
                {
                    ITarget target = hitObjects[i];

                    if(target is S_Character)
                    {
                        S_Character character = target as S_Character;

                        // Invisible characters are skipped without being recorded, so they can
                        // still be hit later in the sweep.
                        if(!character.IsVisible)
                        {
                            continue;
                        }

                        // Allies are never recorded, so only enemies are damaged or reported.
                        if (!_alreadyHitTargets.Contains(target) && _owner.IsEnemyOf(character))
                        {
                            _alreadyHitTargets.Add(target);

                            if (_damageOnHit != null)
                            {
                                bool damaged = character.TakeDamage(_damageOnHit, out bool hitAbsorbed, out bool wasBlocked, out bool wasParried);

                                if (!wasBlocked && !wasParried && damaged)
                                {
                                    OnCharacterHit.Invoke(character);
                                }
                            }
                            else
                            {
                                OnCharacterHit.Invoke(character);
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
            }

            // Stop runs after the final step's hits, so the last slice reaching the far edge is
            // still processed.
            if(_currentLifetime >= _duration)
            {
                Stop();
            }
        }

        private void Update()
        {
            if(_vfx != null)
            {
                _vfx.Transform.position = transform.position + _vfxOffset;
                _vfx.Transform.rotation = transform.rotation;
            }
        }
    }
}
