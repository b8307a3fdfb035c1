/*
 * Serializable saved state of one skill: its type, level, kill count, damage done, extra float
 * data and whether it is active.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.World
{
    [System.Serializable]
    public struct S_SkillSaveData
    {
        public SkillType Type;
        public int Level;
        public int Kills;
        public float DamageDone;
        public float[] StoredData;
        public bool CurrentlyActive;
    }
}
