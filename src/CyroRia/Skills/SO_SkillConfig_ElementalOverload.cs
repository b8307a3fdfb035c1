/*
 * Config for Elemental Overload holding a nova damage range, buff and visual effect for each of
 * fire, frost and lightning. It also holds per-character-level bonus damage (default 0.5), area of
 * effect (default 6) and the stacks needed to proc (default 3).
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Stats;
using UnityEngine;


namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Elemental Overload", menuName = "Skills/Fixed/Elemental Overload Config")]
    public class SO_SkillConfig_ElementalOverload : SO_SkillConfig
    {
        [SerializeField] public S_DamageRange FireNovaDamage;
        [SerializeField] public S_DamageRange FrostNovaDamage;
        [SerializeField] public S_DamageRange LightningNovaDamage;

        [SerializeField] public SO_BaseBuff FireBuff;
        [SerializeField] public SO_BaseBuff FrostBuff;
        [SerializeField] public SO_BaseBuff LightningBuff;

        /// <summary>
        /// Each visual effect field defaults to the matching nova effect.
        /// </summary>
        [SerializeField] public VFXEffect VFXFireNova = VFXEffect.FireNova;
        [SerializeField] public VFXEffect VFXFrostNova = VFXEffect.FrostNova;
        [SerializeField] public VFXEffect VFXLightningNova = VFXEffect.LightningNova;

        [SerializeField] public float BonusDamagePerCharacterLevel = 0.5f;
        [SerializeField] public float AreaOfEffect = 6;
        [SerializeField] public int StacksToProc = 3;
    }
}
