/*
 * Makes a missile that first circles its owner's chest and only homes on an enemy after it has
 * reached that orbit. SetDamage resets the orbit state and gives each servitor a random orbit
 * phase. FixedUpdate either steers along the orbit or steers toward the current seek target. While
 * orbiting, once the orbit is reached and the owner faces an enemy in combat, it relaunches toward
 * that enemy. While homing, it applies damage once within the sweep radius.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.VFX
{
    public class S_Servitor : S_Missile
    {
        float _time;
        bool _touchedBase;

        S_Character _owner;

        public override void SetDamage(S_Damage damage)
        {
            this._touchedBase = false;
            this._time = Random.Range(0f, 10f);
            this._owner = damage.Source;

            base.SetDamage(damage);
        }

        protected override void FixedUpdate()
        {
            // Set non-kinematic on every step so that the velocity written below actually moves
            // the body.
            Rigidbody.isKinematic = false;
            if (alreadyHit)
            {
                return;
            }

            // Any target assigned before the orbit is reached is discarded, so homing only begins
            // after _touchedBase is set.
            if (_seekTarget == null || !_seekTarget.Alive || !_touchedBase)
            {
                _seekTarget = null;

                if (Rigidbody.linearVelocity.magnitude == 0)
                {
                    Rigidbody.linearVelocity = this.transform.forward * ProjectileSpeed;
                }

                _time += Time.fixedDeltaTime;
                // The orbit point sits one unit from the chest, sweeps 180 degrees per second, and
                // bobs 0.35 units up and down.
                var desiredLoc = _owner.Chest.position + Quaternion.Euler(0, _time * 180f, 0) * Vector3.forward + Vector3.up * Mathf.Sin(_time * 10) * 0.35f;
                var desiredDirection = (desiredLoc - this.transform.position).normalized;

                if (!_touchedBase)
                {
                    var distanceToBase = (desiredLoc - this.transform.position).magnitude;
                    if (distanceToBase < 1.5f)
                    {
                        _touchedBase = true;
                    }
                }

                var angleToTarget = Vector3.Angle(desiredDirection, Rigidbody.linearVelocity);

                // The clamped angle in degrees is passed as Slerp's factor, which Unity clamps to
                // 0..1; for example, fixedDeltaTime 0.02 with SeekSteering 30 gives 0.6.
                if (angleToTarget > Time.fixedDeltaTime * SeekSteering)
                {
                    angleToTarget = Time.fixedDeltaTime * SeekSteering;
                }

                Rigidbody.linearVelocity = Vector3.Slerp(Rigidbody.linearVelocity, desiredDirection * ProjectileSpeed, angleToTarget);

                if (Rigidbody.linearVelocity.sqrMagnitude > 0)
                {
                    this.transform.forward = Rigidbody.linearVelocity.normalized;
                }

                if (_touchedBase)
                {
                    if (_owner.FacingCharacter != null && _owner.InCombat)
                    {
                        Launch(this.transform.position, _owner.FacingCharacter, null, this.remainingProjectileChains, 0);
                    }
                }

            }
            else
            {
                var temp = _seekTarget.ColliderCenter;
                var desiredDirection = (temp - this.transform.position).normalized;
                var angleToTarget = Vector3.Angle(desiredDirection, this.Rigidbody.linearVelocity);

                if (angleToTarget > Time.fixedDeltaTime * SeekSteering)
                {
                    angleToTarget = Time.fixedDeltaTime * SeekSteering;
                }

                this.Rigidbody.linearVelocity = Vector3.Slerp(this.Rigidbody.linearVelocity, desiredDirection * ProjectileSpeed, angleToTarget);

                if (this.Rigidbody.linearVelocity.sqrMagnitude > 0)
                {
                    this.transform.forward = this.Rigidbody.linearVelocity.normalized;
                }

                // Hits are resolved here by distance rather than by collision, and alreadyHit
                // stops every later step.
                if ((this.transform.position - temp).magnitude < this.SweepRadius)
                {
                    this.alreadyHit = true;
                    _seekTarget.TakeDamage(this.damage);
                    OnHit.Invoke(_seekTarget);
                    Disable();
                }
            }
        }

        protected override void OnHitTarget(Transform hitTransform)
        {
            var target = hitTransform.GetComponent<S_Character>();

            // The looked-up character is recorded before the null check, and only hits on a
            // character reach the base handler.
            this.targetsAlreadyHit.Add(target);

            if (target != null)
                base.OnHitTarget(hitTransform);
        }
    }
}
