/*
 * Missile with a serialized flight curve; its AdjustVelocity override only calls S_Missile's
 * version.
 */
using UnityEngine;

namespace CyroRia.Combat
{
    public class S_CurveBasedMissile : S_Missile
    {
        [SerializeField]
        protected AnimationCurve FlightCurve;

        protected override void AdjustVelocity(float deltaTime)
        {
            base.AdjustVelocity(deltaTime);
        }
    }
}
