/*
 * Builds the localized detailed description for one stat. Init fetches the stat's template and,
 * depending on the stat type, fills it with the raw amount, totals computed from the stat
 * controller, or a localized name chosen by the specifier; types not listed keep the template
 * unformatted. Reduction stats are shown as 100 minus the multiplier percent, and increase stats
 * as the multiplier percent minus 100. For burning and bleeding, GetTotalDotInstance turns the
 * player's debuff into the total damage over one full duration.
 */
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using TMPro;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_DetailedStatDescription : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _descriptionText;
        [SerializeField] private RectTransform _holder;

        public RectTransform RT => _holder;

        public void Init(StatType type, float amount, int specifier, S_StatsController stats)
        {
            string description = LocalizationManager.GetTranslation("Stats/StatDetailedDescription_" + type);

            // Each case matches the number and order of placeholders its template expects; this
            // first group takes only the amount as a decimal.
            switch (type)
            {
                case StatType.HitPointsRegeneration:
                case StatType.BonusPhysicalDamage:
                case StatType.BonusKnockbackForce:
                case StatType.AttackRange:
                case StatType.BonusFireDamage:
                case StatType.BonusFrostDamage:
                case StatType.BonusLightningDamage:
                case StatType.BonusDecayDamage:
                case StatType.BonusMagicDamage:
                case StatType.IncreasedSkillRange:
                case StatType.MagicBlockForce:
                case StatType.Thorns:
                case StatType.LifeGainPerHit:
                case StatType.MeleeAttackerKnockback:
                case StatType.AllSkills:
                case StatType.PoisonousAttacks:
                case StatType.ProjectilesChain:
                case StatType.DashCount:
                case StatType.DashRange:
                case StatType.DashCooldown:
                case StatType.Rerolls:
                case StatType.Banishes:
                case StatType.ArmorPenetration:
                case StatType.BonusXPPerKill:
                case StatType.DamageTakenPerKill:
                case StatType.DarknessLimitBonus:
                case StatType.IncreasedDarknessGain:
                case StatType.BonusHealOnLevelUp:
                {
                    description = string.Format(description, amount.FormatDecimalValue());
                    break;
                }

                case StatType.BlockForce:
                {
                    // Block force shows the full value plus 60% and 30% of it, so an amount of 20
                    // gives 20, 12 and 6.
                    description = string.Format(description, amount.FormatDecimalValue(), (amount * .6f).FormatDecimalValue(), (amount * .3f).FormatDecimalValue());
                    break;
                }

                case StatType.SkillGroup:
                {
                    // The specifier is read as a SkillGroup here and as a SkillType below.
                    // Argument order differs between the two: the group name comes first here, and
                    // the rounded amount comes first for a specific skill.
                    string specifiedTerm = LocalizationManager.GetTranslation("SkillGroupName_" + (SkillGroup)specifier);
                    description = string.Format(description, specifiedTerm, Mathf.RoundToInt(amount).ToString());
                    break;
                }

                case StatType.SpecificSkill:
                {
                    string specifiedTerm = LocalizationManager.GetTranslation("SkillName_" + (SkillType)specifier);
                    description = string.Format(description, Mathf.RoundToInt(amount).ToString(), specifiedTerm);
                    break;
                }

                case StatType.PhysicalDamagePerLevel:
                case StatType.FrostDamagePerLevel:
                {
                    //Has to be casted into player stats because player level is needed
                    string valueAtPlayerLevel = ((stats as S_StatsController_Player).Level * amount).FormatDecimalValue();
                    // The template receives the per-level amount and its total at the current
                    // level; 2 per level at level 5 reads 2 and 10.
                    description = string.Format(description, amount.FormatDecimalValue(), valueAtPlayerLevel);
                    break;
                }

                case StatType.IncreasedPhysicalDamage:
                case StatType.IncreasedKnockbackForce:
                case StatType.AttackSpeed:
                case StatType.IncreasedFireDamage:
                case StatType.IncreasedFrostDamage:
                case StatType.IncreasedLightningDamage:
                case StatType.IncreasedDecayDamage:
                case StatType.IncreasedMagicDamage:
                case StatType.IncreasedDamageTaken:
                case StatType.IncreasedProcChance:
                case StatType.DamageToBurningEnemies:
                case StatType.DamageToBlindedEnemies:
                case StatType.DamageToBleedingEnemies:
                case StatType.IncreasedSkillDamage:
                case StatType.IncreasedElementalDamage:
                case StatType.IncreasedSkillDuration:
                case StatType.ChillingAttacks:
                case StatType.DamageToChilledEnemies:
                case StatType.DamageToBeasts:
                case StatType.DamageToHusks:
                case StatType.DamageToBosses:
                case StatType.IncreasedItemQuantity:
                case StatType.IncreasedItemQuality:
                case StatType.HitPointsPercentage:
                case StatType.DodgeChance:
                case StatType.ProjectileDamage:
                case StatType.IncreasedDamageDealt:
                case StatType.IncreasedDamageOverTime:
                case StatType.ChanceToBlindEnemies:
                {
                    // Uses the controller's total multiplier, not the amount, so a multiplier of
                    // 1.25 shows 25%.
                    description = string.Format(description, (stats.CalculateMultiplier(type) * 100f - 100f).FormatStringPercentage());
                    break;
                }

                case StatType.AllResistances:
                {
                    string directAmount = amount.FormatDecimalValue();
                    // Each element shows its total reduction, so a multiplier of 0.7 shows 30%.
                    string fireResistance = (100f - stats.CalculateMultiplier(StatType.FireResistance) * 100f).FormatStringPercentage();
                    string coldResistance = (100f - stats.CalculateMultiplier(StatType.FrostResistance) * 100f).FormatStringPercentage();
                    string lightningResistance = (100f - stats.CalculateMultiplier(StatType.LightningResistance) * 100f).FormatStringPercentage();
                    string decayResistance = (100f - stats.CalculateMultiplier(StatType.DecayResistance) * 100f).FormatStringPercentage();
                    string magicResistance = (100f - stats.CalculateMultiplier(StatType.MagicResistance) * 100f).FormatStringPercentage();
                    description = string.Format(description, directAmount, fireResistance, coldResistance, lightningResistance, decayResistance, magicResistance);
                    break;
                }

                case StatType.Armor:
                case StatType.FireResistance:
                case StatType.FrostResistance:
                case StatType.LightningResistance:
                case StatType.DecayResistance:
                case StatType.MagicResistance:
                case StatType.KnockbackResistance:
                case StatType.CooldownReduction:
                {
                    // The same reduction form: a multiplier of 0.85 shows 15%.
                    description = string.Format(description, (100f - stats.CalculateMultiplier(type) * 100f).FormatStringPercentage());
                    break;
                }

                case StatType.MovementSpeed:
                {
                    // Movement speed adds the amount to 100, so an amount of 10 shows 110%.
                    description = string.Format(description, (100f + amount).FormatStringPercentage());
                    break;
                }

                case StatType.CriticalStrikeChance:
                case StatType.CriticalStrikeDamage:
                {
                    // Both critical stats show the same pair of totals from the controller,
                    // regardless of the amount passed in.
                    string cc = stats.GetStatAmount(StatType.CriticalStrikeChance).FormatStringPercentage();
                    string cd = stats.GetStatAmount(StatType.CriticalStrikeDamage).FormatStringPercentage();
                    description = string.Format(description, cc, cd);
                    break;
                }

                case StatType.BurningAttacks:
                {
                    // Burning and bleeding show the multiplier increase plus the total damage of
                    // one full application of the player's debuff.
                    SO_DamageDebuff bb = S_CombatManager.GetBuffOfType(BuffType.Burning) as SO_DamageDebuff;

                    S_DotInstance totalDot = GetTotalDotInstance(bb);

                    description = string.Format(description, (stats.CalculateMultiplier(type) * 100f - 100f).FormatStringPercentage(), totalDot.ToStringWithDamageType());
                    break;
                }

                case StatType.ChanceToBleed:
                {
                    SO_DamageDebuff bb = S_CombatManager.GetBuffOfType(BuffType.Bleeding) as SO_DamageDebuff;

                    S_DotInstance totalDot = GetTotalDotInstance(bb);

                    description = string.Format(description, (stats.CalculateMultiplier(type) * 100f - 100f).FormatStringPercentage(), totalDot.ToStringWithDamageType());
                    break;
                }
            }

            _descriptionText.text = description;
        }

        /// <summary>
        /// Builds the player's instance of the debuff and multiplies the per-tick damage by the
        /// number of ticks. For example, 4 per tick over 3 s at a 0.5 s interval gives 4*3/0.5 =
        /// 24. It relies on S_Player_Character.instance being set.
        /// </summary>
        public S_DotInstance GetTotalDotInstance(SO_DamageDebuff debuff)
        {
            S_DamageDebuffInstance dm = debuff.GetBuffInstance(SkillType.None, S_Player_Character.instance, null) as S_DamageDebuffInstance;
            S_DotInstance dotInstance = (debuff.GetBuffInstance(SkillType.None, S_Player_Character.instance, null) as S_DamageDebuffInstance).DotInstance;
            float newDamage = dotInstance.Damage.Amount * dm.Duration / dm.DamageTickInterval;

            // The returned instance carries only the damage type, the total amount and the
            // duration.
            S_DotInstance td = new()
            {
                Damage = new S_DamageInstance
                {
                    Type = dotInstance.Damage.Type,
                    Amount = newDamage
                },
                DotDuration = dm.Duration
            };

            return td;
        }
    } 
}
