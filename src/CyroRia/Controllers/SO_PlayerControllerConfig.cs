/*
 * Editor-created asset holding the player's view and interest ranges, three movement speeds and an
 * acceleration value. It stores numbers only and contains no behaviour.
 */
using UnityEngine;

namespace CyroRia.Controllers
{
    [CreateAssetMenu(fileName = "Character Controller Config", menuName = "Config/Character Controller Config", order = 1)]
    public class SO_PlayerControllerConfig : ScriptableObject
    {
        public float ViewRange = 15;
        public float ViewAngle = 360;

        public float LoseInterestRange = 30;

        public float WalkSpeed = 2;
        public float RunSpeed = 5.1f;
        public float OutOfCombatSpeed = 7.0f;

        public float Acceleration = 8.0f;
    }
}
