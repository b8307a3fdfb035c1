/*
 * Turns a jump from an origin to a destination into positions over time. The asset stores the
 * height curve, the height scale and the forward speed, and CreateInstance builds a runtime
 * S_JumpTrajectoryInstance from it. The instance snaps the destination to the nav mesh. Each Tick
 * advances a timer and returns a point on the straight line between the two ends, lifted by the
 * curve. A second constructor takes a fixed jump time and stays idle until the owner's animation
 * controller raises its attack windup event.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace CyroRia.Characters
{
    [CreateAssetMenu(menuName = "Enemies/Jump Trajectory")]
    public class SO_JumpTrajectory : ScriptableObject
    {
        public AnimationCurve JumpCurve;
        public float HeightMultiplier = 0.5f;
        public float JumpForwardVelocity;

        public virtual S_JumpTrajectoryInstance CreateInstance(Vector3 origin, Vector3 destination)
        {
            return new S_JumpTrajectoryInstance(this, origin, destination);
        }
    }

    public class S_JumpTrajectoryInstance
    {
        Vector3 start;
        Vector3 end;
        float _jumpTimer;
        float _jumpTime;
        float _jumpForwardSpeed;
        float _totalDistance;

        float _heightMultiplier;
        AnimationCurve _jumpCurve = null;

        public UnityEvent OnLanded;

        S_Character _owner;
        bool _active;

        /// <summary>
        /// The duration comes from distance divided by speed. For example, 6 units at a
        /// JumpForwardVelocity of 4 gives a 1.5 second jump. This instance starts active, so
        /// movement begins on the first Tick.
        /// </summary>
        public S_JumpTrajectoryInstance(SO_JumpTrajectory jumpTrajectory, Vector3 origin, Vector3 destination)
        {
            start = origin;
            NavMeshHit destinationNavmeshPos;
            // Looks for the nearest nav mesh point within 10 units across all areas and keeps the
            // raw destination when none is found, so landing points stay walkable where possible.
            end = NavMesh.SamplePosition(destination, out destinationNavmeshPos, 10, NavMesh.AllAreas) ? destinationNavmeshPos.position : destination; ;

            _heightMultiplier = jumpTrajectory.HeightMultiplier;
            _jumpForwardSpeed = jumpTrajectory.JumpForwardVelocity;
            _jumpCurve = jumpTrajectory.JumpCurve;
            var dir = (end - start);
            _jumpTimer = 0;
            _totalDistance = dir.magnitude;
            _jumpTime = _totalDistance / _jumpForwardSpeed;
            _active = true;
            OnLanded = new UnityEvent();
        }

        /// <summary>
        /// Here the duration is fixed by the asset and the speed is derived from it. The instance
        /// starts inactive and subscribes Activate to the owner's windup event, so Tick keeps
        /// returning start until the animation reaches that point.
        /// </summary>
        public S_JumpTrajectoryInstance(SO_EventBasedJump jumpTrajectory, S_Character owner, Vector3 origin, Vector3 destination)
        {
            start = origin;
            NavMeshHit destinationNavmeshPos;
            end = NavMesh.SamplePosition(destination, out destinationNavmeshPos, 10, NavMesh.AllAreas) ? destinationNavmeshPos.position : destination; ;

            _heightMultiplier = jumpTrajectory.HeightMultiplier;
            _jumpForwardSpeed = (destination - origin).magnitude / jumpTrajectory.JumpTime;
            _jumpCurve = jumpTrajectory.JumpCurve;
            var dir = (end - start);
            _jumpTimer = 0;
            _totalDistance = dir.magnitude;
            _jumpTime = jumpTrajectory.JumpTime;
            OnLanded = new UnityEvent();
            _active = false;
            _owner = owner;
            _owner.AnimationController.OnAttackWindup.AddListener(Activate);
        }

        /// <summary>
        /// Unsubscribes after the first windup so later windups of the same owner do not touch this
        /// finished jump.
        /// </summary>
        void Activate()
        {
            _active = true;
            _owner.AnimationController.OnAttackWindup.RemoveListener(Activate);
        }

        public float TimeRemaining()
        {
            return _jumpTime - _jumpTimer;
        }

        /// <summary>
        /// The lift scales with the whole jump length. For example, a curve value of 0.5 over 10
        /// units with a multiplier of 0.5 raises the point by 2.5. On any call where the timer has
        /// reached the jump time, OnLanded is invoked and the end point is returned.
        /// </summary>
        public Vector3 Tick(float deltaTime)
        {
            if (_active == false)
            {
                return start;
            }

            _jumpTimer += deltaTime;

            if (_jumpTimer >= _jumpTime)
            {
                OnLanded.Invoke();
                return end;
            }

            var completionPercentage = _jumpTimer / _jumpTime;
            var yOffset = _jumpCurve.Evaluate(completionPercentage) * _totalDistance * _heightMultiplier;
            return (Vector3.Lerp(start, end, completionPercentage) + (Vector3.up * yOffset));
        }

        /// <summary>
        /// Predicts a position the given number of seconds ahead without advancing the timer. The
        /// ratio is not clamped, so times past landing evaluate the curve and the line beyond 1.
        /// </summary>
        public Vector3 GetDestinationAfterTime(float time)
        {
            if (_active == false)
            {
                return start;
            }

            var completionPercentage = (_jumpTimer + time) / _jumpTime;
            var yOffset = _jumpCurve.Evaluate(completionPercentage) * _totalDistance * _heightMultiplier;
            return (Vector3.Lerp(start, end, completionPercentage) + (Vector3.up * yOffset));
        }

        public Vector3 JumpDestination
        {
            get
            {
                return end;
            }
        }
    }
}
