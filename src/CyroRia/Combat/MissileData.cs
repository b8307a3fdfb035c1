/*
 * Bundles a launch origin and direction with the character it belongs to.
 */
using UnityEngine;

namespace CyroRia.Combat
{
    public struct MissileData
    {
        public Vector3 Origin;
        public Vector3 Direction;
        public CyroRia.Characters.S_Character Character;
    }
}
