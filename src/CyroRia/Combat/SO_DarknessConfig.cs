/*
 * Asset menu entry for darkness settings: a tick interval defaulting to 2, per-tick damage and its
 * increment, two boss stat arrays and a consequence string.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Combat
{
    [CreateAssetMenu(fileName = "Darkness Config", menuName = "Darkness Config")]
    public class SO_DarknessConfig : ScriptableObject
    {
        public float TickInterval = 2.0f;
        public S_DamageInstance DamagePerTick;
        public S_DamageInstance DamagePerTickIncrement;
        public S_Stat[] BossStattsIncreasePerEncounter;
        public S_Stat[] BossStattsIncreasePerPlayerLevel;
        public string FirstDarknessEncounterConsequence;
    }
}
