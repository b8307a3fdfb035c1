using UnityEngine;

namespace CyroRia.Characters
{
    /// <summary>
    /// Jump with a fixed duration that starts moving only when the owner's attack windup event
    /// fires.
    /// </summary>
    [CreateAssetMenu(menuName = "Enemies/Fixed Jump Trajectory")]
    public class SO_EventBasedJump : ScriptableObject
    {
        public AnimationCurve JumpCurve;
        public float HeightMultiplier = 0.5f;
        public float JumpTime = 1;

        /// <summary>
        /// The instance subscribes to the owner's windup event, so the owner must have an animation
        /// controller.
        /// </summary>
        public S_JumpTrajectoryInstance CreateInstance(S_Character owner, Vector3 origin, Vector3 destination)
        {
            return new S_JumpTrajectoryInstance(this, owner, origin, destination);
        }
    }
}
