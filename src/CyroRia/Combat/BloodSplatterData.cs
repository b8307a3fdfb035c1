/*
 * Serializable data saying whether a blood splatter has a world-space direction.
 */
using UnityEngine;

namespace CyroRia.Combat
{
    [System.Serializable]
    public class BloodSplatterData
    {
        public bool IsDirectional;
        public Vector3 WorldDirection;
    }
}
