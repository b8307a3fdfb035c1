/*
 * A pooled hit volume that grows a box forward from an origin over a set duration and reports what
 * it touches. Init stores the start and end width and length, and FixedUpdate lerps both by the
 * elapsed share of lifetime. Each physics step queries only the slice of length added since the
 * previous step, so the box acts like a moving front. Visible enemy characters take damage and
 * raise OnCharacterHit, other targets raise OnTargetHit, and destructibles in the slice are
 * destroyed. When the lifetime reaches the duration, or Stop is called, the object deactivates,
 * returns itself to S_CombatManager's box-sweep pool and releases any assigned VFX.
 */
using CyroRia.Characters;
using CyroRia.Enviroment;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Combat
{
    public class S_BoxSweep : S_Sweep
    {
        /// <summary>
        /// Box size at lifetime zero and at _duration; FixedUpdate lerps between each pair by
        /// _currentLifetime / _duration.
        /// </summary>
        protected float startWidth;
        protected float endWidth;
        protected float startLength;
        protected float endLength;

        /// <summary>
        /// Optional effect moved along with the sweep every frame and stopped when the sweep ends;
        /// _vfxOffset holds its position relative to the sweep object.
        /// </summary>
        protected IPoolableVFX _vfx;
        protected Vector3 _vfxOffset;
        /// <summary>
        /// Assigns a VFX to the boxsweep, so that the VFX will turn off when the boxsweep ends and position, rotaiton follow the boxsweep.
        /// Assign before initializing the boxsweep so that the offset can be calculated and applied correctly.
        /// </summary>
        /// <param name="vfx"></param>
        public void AssignVFX(IPoolableVFX vfx)
        {
            _vfx = vfx;
            if (vfx != null)
            {
                // The offset is measured from where the VFX sits when it is assigned, and
                // CurrentPosition keeps adding it, so the effect keeps that placement relative to
                // the sweep.
                _vfxOffset = _vfx.Transform.position - transform.position;

                vfx.Transform.position = transform.position + _vfxOffset;
                vfx.Transform.forward = transform.forward;
            }
        }

        /// <summary>
        /// Fixed-origin start with no parent to follow. lastLifetime is reset first because a
        /// pooled instance still holds the last value from its previous sweep, and the first slice
        /// must start from startLength.
        /// </summary>
        public void Init(Vector3 origin, Vector3 forward, float startWidth, float endWidth, float startLength, float endLength, float duration,
            S_Character owner, S_Damage damageOnHit = null, S_Character[] excludeTargets = null)
        {
            lastLifetime = 0;

            Init(owner, null, origin, forward, duration, damageOnHit, excludeTargets);

            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.startLength = startLength;
            this.endLength = endLength;

        }

        /// <summary>
        /// Parent-following start; parent must be non-null because its position and forward are
        /// read at once.
        /// </summary>
        public void Init(Transform parent, float startWidth, float endWidth, float startLength, float endLength, float duration,
            S_Character owner, S_Damage damageOnHit, S_Character[] excludeTargets = null)
        {
            lastLifetime = 0;

            // The parent is kept so the box follows it every physics step.
            Init(owner, parent, parent.position, parent.forward, duration, damageOnHit, excludeTargets);

            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.startLength = startLength;
            this.endLength = endLength;
        }

        /// <summary>
        /// Ends the sweep early with the same teardown FixedUpdate does at the natural end.
        /// </summary>
        public void Stop()
        {
            OnFinished.Invoke();
            gameObject.SetActive(false);
            S_CombatManager.DisposeBoxSweep(gameObject);

            if(_vfx != null)
            {
                _vfx.Transform.SetParent(null);
                _vfx.Stop();
                _vfx = null;
            }
        }


        /// <summary>
        /// Lifetime at the previous physics step; each step's slice spans the length between this
        /// value and _currentLifetime.
        /// </summary>
        float lastLifetime;

        private void FixedUpdate()
        {
            // While a parent is set, origin and direction are refreshed before the slice is
            // computed, so each slice is measured from where the parent is now.
            if(_parent != null)
            {
                transform.position = _parent.position;
                transform.forward = _parent.forward;
                _origin = transform.position;
                _forward = transform.forward;
            }

            _currentLifetime += Time.fixedDeltaTime;
            //since fixed update might run faster than lifetime then some frames get skipped, so this is needed.
            if (_currentLifetime > _duration)
            {
                _currentLifetime = _duration;
            }

            //Length is lerped to find the sweep box and center point of box
            float lastLength = Mathf.Lerp(startLength, endLength, lastLifetime / _duration);
            float curLength = Mathf.Lerp(startLength, endLength, _currentLifetime / _duration);
            // The box is centred halfway between the previous and current lengths. Example: start
            // 0, end 6, duration 1, step 0.02: lastLength 0, curLength 0.12, centre at origin +
            // forward * 0.06, box length 0.12.
            Vector3 sweepOrigin = _origin + _forward * (curLength + lastLength) / 2;
            //Width is lerped to get current width
            float curWidth = Mathf.Lerp(startWidth, endWidth, _currentLifetime / _duration);

            lastLifetime = _currentLifetime;

            // No query runs when no length was added, for example when startLength equals
            // endLength, so a box of constant length hits nothing.
            if (curLength != lastLength)
            {
                // The final 3 is the box's full height.
                var hitTargets = S_CombatManager.GetObjectsInBox<ITarget>(sweepOrigin, _forward, curWidth, curLength - lastLength, 3);

                foreach (var target in hitTargets)
                {
                    if (target is S_Character)
                    {
                        S_Character hitCharacter = target as S_Character;

                        // Invisible characters are not recorded as hit, so a later slice can still
                        // hit them.
                        if (!hitCharacter.IsVisible)
                            continue;

                        // Only enemies of the owner are damaged. A character is recorded before
                        // damage is applied, so a parried or dodged enemy is not tried again by
                        // this sweep.
                        if (!_alreadyHitTargets.Contains(target) && _owner.IsEnemyOf(hitCharacter))
                        {
                            _alreadyHitTargets.Add(target);

                            // With no damage set, every new enemy counts as a hit. Otherwise a hit
                            // counts only if TakeDamage returned true and the hit was neither
                            // parried nor dodged.
                            bool hitSuccess = true;
                            if (_damageOnHit != null)
                            {
                                var tookDamgae = hitCharacter.TakeDamage(_damageOnHit, out bool dead, out bool parried, out bool dodged);
                                hitSuccess = !parried && !dodged && tookDamgae;
                            }

                            if(hitSuccess)
                                OnCharacterHit.Invoke(hitCharacter);
                        }
                    }

                    else if (!_alreadyHitTargets.Contains(target))
                    {
                        _alreadyHitTargets.Add(target);
                        OnTargetHit.Invoke(target);
                    }
                }

                // Destructibles are not recorded, so each one found in a slice is destroyed again
                // with no owner check.
                var hitDestructibles = S_CombatManager.GetObjectsInBox<S_Destructible>(sweepOrigin, _forward, curWidth, curLength - lastLength, 3);

                foreach (var destructible in hitDestructibles)
                    destructible.DestroyDestructible();
            }

            if (_currentLifetime >= _duration)
            {
                OnFinished.Invoke();
                gameObject.SetActive(false);
                S_CombatManager.DisposeBoxSweep(gameObject);

                if (_vfx != null)
                {
                    _vfx.Transform.SetParent(null);
                    _vfx.Stop();
                    _vfx = null;
                }
            }
        }

        /// <summary>
        /// Runs every rendered frame so the effect follows smoothly between physics steps.
        /// </summary>
        private void Update()
        {
            if(_vfx != null)
            {
                _vfx.Transform.position = CurrentPosition;
                _vfx.Transform.rotation = transform.rotation;
            }
        }

        /// <summary>
        /// Leave null is no vfx has been assigned.
        /// </summary>
        public IPoolableVFX AssignedVFX { get { return _vfx; } }
        public Vector3 CurrentPosition
        {
            get
            {
                // Advances by the elapsed share of the total length change, tracking the growing
                // front edge. Example: start 1, end 7, halfway through the lifetime gives 3 units
                // ahead of the sweep object plus the offset.
                return transform.position + _vfxOffset + _forward * ((_currentLifetime / _duration) * (endLength - startLength));
            }
        }
    }
}
