/*
 * Config asset for the dash: a damage-absorption buff, plus range, cooldown, out-of-combat
 * cooldown multiplier and dash duration. Each of the four numbers has an initializer that serves
 * as the default for a new asset.
 */
namespace CyroRia.Skills
{
    [UnityEngine.CreateAssetMenu(fileName = "Skill_Dash", menuName = "Skills/Fixed/Dash Config")]
    public class SO_SkillConfig_Dash : SO_SkillConfig
    {
        [UnityEngine.SerializeField] public CyroRia.Buffs.SO_DamageAbsorptionBuff DashBuff;
        [UnityEngine.SerializeField] public float Range = 2.5f;
        [UnityEngine.SerializeField] public float Cooldown = 4f;
        [UnityEngine.SerializeField] public float OutOfCombatCooldownMultiplier = 3f;
        [UnityEngine.SerializeField] public float DashDuration = 0.3f;
    }
}
