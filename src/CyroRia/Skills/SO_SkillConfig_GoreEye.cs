/*
 * Configures a damage-over-time skill whose description reports damage per second, scaled by the
 * player's level when a player exists.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "SO_SkillConfig_GoreEye", menuName = "Scriptable Objects/SO_SkillConfig_GoreEye")]
    public class SO_SkillConfig_GoreEye : SO_SkillConfig
    {
        [SerializeField] public S_DamageInstance BaseDamagePerTick;
        [SerializeField] public S_DamageInstance DamagePerLevel;
        [SerializeField] public SO_BaseBuff BuffToApply;
        [SerializeField] public float TickInterval;

        public override string[] GetDescriptionDetails()
        {
            // Converts the tick interval to ticks per second, so 0.5 gives 2; a zero interval
            // gives float infinity.
            float ticksInASecond = 1 / TickInterval;

            if (S_Player_Character.instance != null)
            {
                // Damage per second is base damage plus per-level damage times level, each scaled
                // by ticks per second: base 10, per level 2, level 5 and 2 ticks give 20 + 20.
                S_DamageInstance totalDamageInASecond = (BaseDamagePerTick * ticksInASecond) + (DamagePerLevel * S_Player_Character.instance.StatsController.Level * ticksInASecond);

                return new string[1]
                {
                    totalDamageInASecond.ToStringWithDamageType()
                };
            }

            // Without a player instance the level term is dropped, and only base damage per second
            // is shown.
            return new string[1]
            {
               (BaseDamagePerTick * ticksInASecond).ToStringWithDamageType()
            };
        }
    }
}
