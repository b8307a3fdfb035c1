/*
 * Keeps a character's numeric stats in a dictionary keyed by StatType and turns them into combat
 * numbers: outgoing damage ranges, crit data, proc chances, and the defensive factors used when
 * damage arrives. TakeDamage is the central path. It may forward to a proxy controller, then runs
 * absorption buffs, dodge, per-range block, armor or resistance, barrier and HP loss, and finally
 * death, thorns and on-hit statuses. Tick must run every frame: its first call marks the
 * controller initialized, which TakeDamage requires, and it recomputes max HP, regenerates HP,
 * decays barrier, recovers poise and drives the attack list. Current HP, barrier and poise live in
 * fields shared by all of these, and UnityEvents report changes to HP, max HP and stats, and
 * death.
 */
using UnityEngine;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using CyroRia.UI;

namespace CyroRia.Stats
{
    /// <summary>
    /// Base stats controller; GetDamageRanges and Heal check whether the instance is an
    /// S_StatsController_Player and behave differently for it.
    /// </summary>
    public class S_StatsController
    {
        #region Fields and Properties
        /// <summary>
        /// Holds one S_Stat per type. AddStat and RemoveStat insert a missing type on demand, but
        /// the methods that index Stats directly throw KeyNotFoundException for a type that was
        /// never added.
        /// </summary>
        public Dictionary<StatType, S_Stat> Stats { get; protected set; }

        /// <summary>
        /// Raised by Tick whenever the recalculated max HP differs from the stored one.
        /// </summary>
        public UnityEvent OnMaxHPorEPChanged;

        /// <summary>
        /// Raised after TakeDamage, Heal and SetCurrentHp, and by Tick when regeneration, a max HP
        /// change or barrier decay touched the values.
        /// </summary>
        public UnityEvent OnHPChanged;

        /// <summary>
        /// Raised by Die with the death details.
        /// </summary>
        public UnityEvent<EnemyDeathData> OnDeath;

        /// <summary>
        /// Raised with the changed type after each AddStat or RemoveStat, including the temporary
        /// modifiers TakeDamage adds and removes.
        /// </summary>
        public UnityEvent<StatType> OnStatsChanged;

        /// <summary>
        /// Divisor and scale of ConvertToPointOnCurve; with both at 100 the curve maps x to
        /// 100x/(100+x).
        /// </summary>
        protected const float statsCurveBias = 100f;
        protected const float statsCurveRange = 100f;

        /// <summary>
        /// Character these stats belong to; buffs, statuses and blocking are read from it in
        /// TakeDamage unless a proxy redirects the hit.
        /// </summary>
        protected S_Character _owner;

        /// <summary>
        /// Overwritten in the first constructor with ConvertToPointOnCurve(10), which gives
        /// 10/100/1.1*100 ≈ 9.091.
        /// </summary>
        protected float startingValueFromCurve = 9.091f;

        /// <summary>
        /// Returned as is by the movement properties; nothing in this class writes them.
        /// </summary>
        protected float walkSpeed;
        protected float runSpeed;
        protected float acceleration;

        /// <summary>
        /// Current and cached max HP. Tick compares currentMaxHP with CalculateMaxHP each frame and
        /// rescales or clamps currentHP when they differ.
        /// </summary>
        protected float currentHP;
        protected float currentMaxHP;

        /// <summary>
        /// Poise pool drained by Poise-type damage; HandlePoise stuns the owner when currentPoise
        /// reaches zero and then enlarges the pool.
        /// </summary>
        protected float currentMaxPoise = 0;
        protected float currentPoise;
        protected float currentPoiseRecovery;

        /// <summary>
        /// False until the first Tick; TakeDamage ignores every hit until then.
        /// </summary>
        protected bool initialized;

        /// <summary>
        /// Set through the Set methods. invulnerable makes TakeDamage return null, and destroyer on
        /// an attacker's stats forces each range to at least the target's current HP.
        /// </summary>
        private bool invulnerable;
        private bool destroyer;
        private bool ghost;

        /// <summary>
        /// When set, TakeDamage forwards every hit to this controller and passes itself along, so
        /// the proxy still targets this controller's owner.
        /// </summary>
        private S_StatsController _proxyController;

        /// <summary>
        /// Set by TakeDamage on a killing hit: true if the target was at 99% or more of max HP
        /// before that hit. Die copies it into the death data.
        /// </summary>
        protected bool _oneShotFromDamage;

        #endregion

        #region Starting
        /// <summary>
        /// Builds a full stat table for a character and reads the barrier cap from
        /// S_CombatManager.GeneralCombatStats.
        /// </summary>
        public S_StatsController(S_Character character)
        {
            _owner = character;

            startingValueFromCurve = ConvertToPointOnCurve(10f);

            // Uses the number of enum names and maps index i to value i+1, so entries are created
            // for the StatType values 1 through that count.
            int statsCount = System.Enum.GetNames(typeof(StatType)).Length;
            Stats = new Dictionary<StatType, S_Stat>(statsCount);
            for (int i = 0; i < statsCount; ++i)
            {
                StatType type = (StatType)(i + 1);
                if (!Stats.ContainsKey(type))
                {
                    Stats.Add(type, new S_Stat(type));
                }
            }
            
            OnMaxHPorEPChanged = new UnityEvent();
            OnHPChanged = new UnityEvent();
            OnDeath = new UnityEvent<EnemyDeathData>();
            OnStatsChanged = new UnityEvent<StatType>();

            // Seeds the poise pool only if Poise is already nonzero at this point; pools gained
            // later are filled by HandlePoise while currentMaxPoise is still zero or below.
            if (GetStatAmount(StatType.Poise) > 0)
            {
                currentPoise = GetStatAmount(StatType.Poise);
                currentMaxPoise = GetStatAmount(StatType.Poise);
                currentPoiseRecovery = GetStatAmount(StatType.PoiseRecovery);
            }

            // Stored as a fraction: a configured 50 becomes 0.5, which caps barrier at half of max
            // HP in AddBarrier.
            maxBarrierPercentage = S_CombatManager.GeneralCombatStats.MaxBarrierPercentage / 100f;
        }

        /// <summary>
        /// Pass null to stop redirecting damage.
        /// </summary>
        public void SetProxyStats(S_StatsController newProxy)
        {
            _proxyController = newProxy;
        }

        /// <summary>
        /// Stores the given S_Stat objects themselves, so AddStat and RemoveStat change the
        /// caller's instances. A repeated Type makes Dictionary.Add throw ArgumentException.
        /// _owner, the barrier cap and the poise fields keep their default values.
        /// </summary>
        public S_StatsController(S_Stat[] stats)
        {
            Stats = new Dictionary<StatType, S_Stat>(stats.Length);
            for (int i = 0; i < stats.Length; ++i)
            {
                Stats.Add(stats[i].Type, stats[i]);
            }

            OnMaxHPorEPChanged = new UnityEvent();
            OnHPChanged = new UnityEvent();
            OnDeath = new UnityEvent<EnemyDeathData>();
            OnStatsChanged = new UnityEvent<StatType>();
        }
        #endregion

        #region Damaging
        /// <summary>
        /// Zeroes HP and raises OnDeath. The one-shot flag is whatever TakeDamage last set, and the
        /// statuses come from the owner's active list.
        /// </summary>
        public virtual void Die(SkillType skillType = SkillType.None, DamageType damageType = DamageType.Physical)
        {
            currentHP = 0;
            OnDeath.Invoke(new EnemyDeathData() { EnemyType = EnemyType.Unspecified, KilledBySkill = skillType, KilledByDamageType = damageType, Tags = new EnemyTags[0], StatusEffects = _owner.GetActiveStatuses(), OneShot = _oneShotFromDamage });
        }

        /// <summary>
        /// Turns each Physical range into an Armor stat whose amount is minus this controller's
        /// ArmorPenetration, so two Physical ranges give two entries and other types give none. If
        /// such entries reach a target's AddStats, they lower its Armor, which CalculateMultiplier
        /// floors at zero.
        /// </summary>
        public S_Stat[] GetDamageStatModifiers(S_DamageRange[] ranges, DamageFlag flags)
        {
            List<S_Stat> modifiers = new List<S_Stat>();
            for (int i = 0; i < ranges.Length; ++i)
            {
                if (ranges[i].Type == DamageType.Physical)
                {
                    float armorPenetration = Stats[StatType.ArmorPenetration].Amount;
                    modifiers.Add(new S_Stat(StatType.Armor) { Amount = -armorPenetration });
                    continue;
                }
            }

            return modifiers.ToArray();
        }

        public S_CritData CalculateCritData()
        {
            // Chance is turned from a percent into a 0–1 fraction to match the Random.value roll
            // in TakeDamage: 25 becomes 0.25.
            return new S_CritData(Stats[StatType.CriticalStrikeChance].Amount / 100f, CalculateCriticalMultiplier());
        }

        /// <summary>
        /// Both overloads and CalculateAttackDamage funnel into GetDamageRanges; only
        /// CalculateAttackDamage always includes the stat bonus damage.
        /// </summary>
        public virtual S_DamageRange[] ScaleDamageWithStats(S_DamageRange[] damageRanges, bool includeAttackBonuses, DamageFlag flags = DamageFlag.None)
        {
            return GetDamageRanges(damageRanges.ToList(), includeAttackBonuses, flags);
        }

        public virtual S_DamageRange[] ScaleDamageWithStats(S_DamageRange damageRange, bool includeAttackBonuses, DamageFlag flags = DamageFlag.None)
        {
            return GetDamageRanges(new List<S_DamageRange> { damageRange }, includeAttackBonuses, flags);
        }

        public virtual S_DamageRange[] CalculateAttackDamage(S_DamageRange[] baseDamage, DamageFlag flags)
        {
            return GetDamageRanges(baseDamage.ToList(), true, flags);
        }

        /// <summary>
        /// Builds outgoing damage in three passes: flat bonus damage per type from stats, then the
        /// given ranges merged in by type, then every type scaled by multipliers. The result holds
        /// at most one range per DamageType.
        /// </summary>
        public virtual S_DamageRange[] GetDamageRanges(List<S_DamageRange> attackDamageRanges, bool includeAttackBonusDamage, DamageFlag flags = DamageFlag.None)
        {
            Dictionary<DamageType, S_DamageRange> playerDamage = new Dictionary<DamageType, S_DamageRange>();

            if (includeAttackBonusDamage)
            {
                foreach (DamageType type in System.Enum.GetValues(typeof(DamageType)))
                {
                    // Don't let it add any bonus damage to "true" damage type.
                    if (type == DamageType.True)
                    {
                        continue;
                    }

                    // Types without their own case in GetAttackBonusStat read BonusPhysicalDamage.
                    // For a player the per-level bonus is added as well: 2 per level at level 10
                    // gives +20.
                    float bonusDamage = GetAttackBonusStat(type).Amount;
                    if (this is S_StatsController_Player)
                    {
                        S_Stat perLevelBonusDamage = GetPerLevelAttackBonusStat(type);
                        if (perLevelBonusDamage != null)
                        {
                            bonusDamage += perLevelBonusDamage.Amount * (this as S_StatsController_Player).Level;
                        }
                    }
                    // Bonuses of 0.5 or less, including zero and negatives, add no range.
                    if (bonusDamage > 0.5f)
                    {
                        if (playerDamage.ContainsKey(type))
                        {
                            playerDamage[type] += bonusDamage;
                        }
                        else
                        {
                            playerDamage.Add(type, new S_DamageRange(type, bonusDamage));
                        }
                    }
                }
            }
            
            // Ranges that share a type with a bonus or an earlier range are combined with the +
            // operator, so each type ends up as a single range.
            foreach (S_DamageRange damage in attackDamageRanges)
            {
                DamageType type = damage.Type;
                if (playerDamage.ContainsKey(type))
                {
                    playerDamage[type] += damage;
                }
                else
                {
                    playerDamage.Add(type, damage.Clone());
                }
            }

            // Scale the damage.
            foreach (DamageType type in playerDamage.Keys.ToArray())
            {
                S_DamageRange damage = playerDamage[type];
                DamageType damageType = damage.Type;
                damage *= CalculateDamageIncreaseMultiplier(damageType);
                // Flags are bit tests, so one damage value can pick up Projectile, Dot and Skill
                // multipliers together.
                if ((flags & DamageFlag.Projectile) > 0)
                {
                    damage *= CalculateMultiplier(StatType.ProjectileDamage);
                }
                if ((flags & DamageFlag.Dot) > 0)
                {
                    damage *= CalculateMultiplier(StatType.IncreasedDamageOverTime);
                }
                if ((flags & DamageFlag.Skill) > 0)
                {
                    damage *= CalculateMultiplier(StatType.IncreasedSkillDamage);
                }
                playerDamage[type] = damage;
            }


            return playerDamage.Values.ToArray();
        }

        /// <summary>
        /// Scales an already rolled damage-over-time instance by its type factor times
        /// IncreasedDamageOverTime, plus IncreasedSkillDamage when the Skill flag is set; the Dot
        /// flag itself is not checked.
        /// </summary>
        public void ScaleDotDamageInstance(ref S_DamageInstance instance, DamageFlag flags)
        {
            instance.Amount *= CalculateDamageIncreaseMultiplier(instance.Type) * CalculateMultiplier(StatType.IncreasedDamageOverTime);
            if ((flags & DamageFlag.Skill) > 0)
            {
                instance.Amount *= CalculateMultiplier(StatType.IncreasedSkillDamage);
            }
        }

        /// <summary>
        /// ref on each array element lets the scaled instance be written back into the caller's
        /// array.
        /// </summary>
        public void ScaleDotDamageInstances(ref S_DamageInstance[] instances, DamageFlag flags)
        {
            for (int i = 0; i < instances.Length; ++i)
            {
                ScaleDotDamageInstance(ref instances[i], flags);
            }
        }

        /// <summary>
        /// Adds the type-specific factor from CalculateMultiplier to IncreasedDamageDealt as a flat
        /// fraction. Fire 20, elemental 10 and dealt 15 give 1 + 0.30 + 0.15 = 1.45. True damage
        /// uses only IncreasedDamageDealt, and types without a case, such as Poise, get 1.
        /// </summary>
        public float CalculateDamageIncreaseMultiplier(DamageType type)
        {
            switch (type)
            {
                case DamageType.Physical:
                    return CalculateMultiplier(StatType.IncreasedPhysicalDamage) + (GetStatAmount(StatType.IncreasedDamageDealt) / 100f);
                case DamageType.Fire:
                    return CalculateMultiplier(StatType.IncreasedFireDamage) + (GetStatAmount(StatType.IncreasedDamageDealt) / 100f);
                case DamageType.Frost:
                    return CalculateMultiplier(StatType.IncreasedFrostDamage) + (GetStatAmount(StatType.IncreasedDamageDealt) / 100f);
                case DamageType.Lightning:
                    return CalculateMultiplier(StatType.IncreasedLightningDamage) + (GetStatAmount(StatType.IncreasedDamageDealt) / 100f);
                case DamageType.Decay:
                    return CalculateMultiplier(StatType.IncreasedDecayDamage) + (GetStatAmount(StatType.IncreasedDamageDealt) / 100f);
                case DamageType.Magic:
                    return CalculateMultiplier(StatType.IncreasedMagicDamage) + (GetStatAmount(StatType.IncreasedDamageDealt) / 100f);
                case DamageType.True:
                    return CalculateMultiplier(StatType.IncreasedDamageDealt);
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// AttackSpeed 25 gives 1.25.
        /// </summary>
        public float CalculateAttackSpeed()
        {
            return CalculateMultiplier(StatType.AttackSpeed);
        }

        /// <summary>
        /// Base 1.5 plus CriticalStrikeDamage as a fraction: 50 gives 2.0.
        /// </summary>
        public virtual float CalculateCriticalMultiplier()
        {
            return 1.5f + (GetStatAmount(StatType.CriticalStrikeDamage) / 100f);
        }

        /// <summary>
        /// The result is a percent clamped to 0–100: base 20 with IncreasedProcChance 50 gives 30.
        /// </summary>
        public virtual float CalculateProcChance(float baseValue)
        {
            return Mathf.Clamp(baseValue * CalculateMultiplier(StatType.IncreasedProcChance), 0, 100);
        }

        /// <summary>
        /// Random.value * 100 spans 0–100, so a chance of 30 succeeds about 30% of the time and a
        /// chance of 0 never does.
        /// </summary>
        public virtual bool ShouldProc(float baseValue)
        {
            return (Random.value * 100) < CalculateProcChance(baseValue);
        }

        /// <summary>
        /// Converts a percentage stat into a factor, and a type missing from Stats gives 1. Each
        /// branch below has its own rule for its family of stats; the fallback is 1 + amount/100,
        /// so 20 gives 1.2.
        /// </summary>
        public virtual float CalculateMultiplier(StatType type)
        {
            if (!Stats.ContainsKey(type))
            {
                return 1f;
            }
    
            float modifier = GetStatAmount(type);
            // Positive speed adds linearly and negative speed divides: +50 gives 1.5 and -50 gives
            // 1/1.5 ≈ 0.667, so the factor stays above zero for any negative amount.
            if (type == StatType.MovementSpeed)
            {
                if (modifier >= 0)
                {
                    return 1 + (modifier / 100f);
                }
                return 1 / (1 - modifier / 100f);
            }

            // Armor is a defense based stat - don't let it go negative.
            if (type == StatType.Armor)
            {
                if (modifier < 0)
                {
                    modifier = 0;
                }
                // The result is a damage-taken factor: 100 Armor halves damage, 300 cuts it to a
                // quarter, and 0 or less leaves it at 1.
                return 1 / (1 + (modifier / 100f));
            }

            // Resistances are defense based stats as well but you can go negative in resistance.
            if (type == StatType.FireResistance ||
                type == StatType.FrostResistance ||
                type == StatType.LightningResistance ||
                type == StatType.DecayResistance ||
                type == StatType.MagicResistance)
            {
                // AllResistances is added to the specific resistance. Positive totals shrink
                // damage (50 gives 0.667) and negative totals raise it linearly (-50 gives 1.5).
                modifier += GetStatAmount(StatType.AllResistances);
                if (modifier >= 0)
                {
                    return 1 / (1 + (modifier / 100f));
                }
                return 1 - (modifier / 100f);
            }

            if (type == StatType.BlockForce || 
                type == StatType.MagicBlockForce ||
                type == StatType.CooldownReduction)
            {
                // The factor shrinks as the stat grows and is clamped to 0–1: 30 gives 0.7, 100 or
                // more gives 0, and negatives give 1. GetStatAmount already clamps
                // CooldownReduction to -100..75, so its factor never drops below 0.25.
                return 1 - Mathf.Clamp01(modifier / 100f);
            }

            if (type == StatType.IncreasedFireDamage ||
                type == StatType.IncreasedFrostDamage ||
                type == StatType.IncreasedLightningDamage)
            {
                // Fire, Frost and Lightning also add IncreasedElementalDamage: 20 plus 10 gives
                // 1.3.
                return 1 + ((modifier + GetStatAmount(StatType.IncreasedElementalDamage)) / 100f);
            }

            return 1 + (modifier / 100f);
        }

        /// <summary>
        /// Adds barrier, capped at max HP times the configured fraction, and restarts a 3 second
        /// buffer during which Tick does not decay it. With 200 max HP and a 0.5 fraction, barrier
        /// cannot exceed 100.
        /// </summary>
        public void AddBarrier(float amount)
        {
            currentBarrier += amount;
            currentBarrier = Mathf.Min(currentBarrier, MaxHitPoints * maxBarrierPercentage);

            currentBarrierBufferTime = 3f;
        }

        /// <summary>
        /// A null array is ignored; each entry goes through AddStat and raises OnStatsChanged once.
        /// </summary>
        public void AddStats(S_Stat[] stats)
        {
            if (stats == null)
            {
                return;
            }

            for (int i = 0; i < stats.Length; ++i)
            {
                S_Stat stat = stats[i];
                AddStat(stat);
            }
        }

        public void RemoveStats(S_Stat[] stats)
        {
            if (stats == null)
            {
                return;
            }

            for (int i = 0; i < stats.Length; ++i)
            {
                S_Stat stat = stats[i];
                RemoveStat(stat);
            }
        }

        /// <summary>
        /// A missing type is created as a new S_Stat holding the amount, so the passed object is
        /// never stored; an existing entry is incremented.
        /// </summary>
        public virtual void AddStat(S_Stat stat)
        {
            if (!Stats.ContainsKey(stat.Type))
            {
                Stats.Add(stat.Type, new S_Stat(stat.Type) { Amount = stat.Amount });
            }
            else
            {
                Stats[stat.Type].Amount += stat.Amount;
            }

            OnStatsChanged.Invoke(stat.Type);
        }

        /// <summary>
        /// A missing type is created with the negated amount, so a later AddStat of the same stat
        /// brings it back to zero.
        /// </summary>
        public virtual void RemoveStat(S_Stat stat)
        {
            if (!Stats.ContainsKey(stat.Type))
            {
                Stats.Add(stat.Type, new S_Stat(stat.Type) { Amount = -stat.Amount });
            }
            else
            {
                Stats[stat.Type].Amount -= stat.Amount;
            }

            OnStatsChanged.Invoke(stat.Type);
        }

        /// <summary>
        /// Resolves one incoming hit and returns the instances applied to HP. It returns null when
        /// there has been no Tick yet, when invulnerable, or when a buff absorbs the hit, and an
        /// empty array when the hit is dodged. crit, blocked and dodged are assigned before any
        /// return.
        /// </summary>
        public virtual S_DamageInstance[] TakeDamage(S_Damage damage, out bool crit, out bool blocked, out bool dodged, S_StatsController fromProxy = null)
        {
            // When another controller forwards here through its proxy, statuses, blocking and the
            // death report use that controller's owner, while HP, armor and barrier come from this
            // controller.
            S_Character characterToTarget = fromProxy != null ? fromProxy._owner : _owner;


            crit = false;
            blocked = false;
            dodged = false;

            if (!initialized)
            {
                return null;
            }

            if (invulnerable)
            {
                return null;
            }

            // The redirect happens before any roll, passing this controller as fromProxy so the
            // proxy targets this owner.
            if (_proxyController != null)
            {
                return _proxyController.TakeDamage(damage, out crit, out blocked, out dodged, this);
            }

            dodged = false;
            List<S_DamageInstance> instancesTakenList = new List<S_DamageInstance>();

            // Base damage-taken factor: IncreasedDamageTaken 20 gives 1.2, while zero or negative
            // values give exactly 1.
            float damageTakenIncreasePercent = GetStatAmount(StatType.IncreasedDamageTaken) <= 0 ? 1f : 1f + (GetStatAmount(StatType.IncreasedDamageTaken) / 100f);

            #region Buffs
            // Only the first absorption buff is checked. If it can absorb this hit, the whole
            // damage is dropped, and the out flags report blocked or dodged according to its
            // CountsAs setting.
            if (characterToTarget.HasDamageAbsorbtionBuffs())
            {
                S_DamageAbsorptionBuffInstance absorbtionBuff = characterToTarget.GetFirstDamageAbsorbtionBuff();
                if (absorbtionBuff.CanAbsorbInstance(damage))
                {
                    if (absorbtionBuff.CountsAs == SO_DamageAbsorptionBuff.DamageAbsorptionType.Blocked)
                    {
                        blocked = true;
                    }
                    if (absorbtionBuff.CountsAs == SO_DamageAbsorptionBuff.DamageAbsorptionType.Dodged)
                    {
                        dodged = true;
                    }

                    return null;
                }
            }

            // The attacker's bonuses against the target's states and tags add to the same factor:
            // with IncreasedDamageTaken 20 and DamageToChilledEnemies 10 on a chilled target it
            // becomes 1.3.
            if (damage.Source != null)
            {
                if (characterToTarget.IsChilled || characterToTarget.IsFrozen)
                {
                    float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToChilledEnemies);
                    damageTakenIncreasePercent += bonus / 100f;
                }
                if (characterToTarget.IsBurning)
                {
                    float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToBurningEnemies);
                    damageTakenIncreasePercent += bonus / 100f;
                }
                if (characterToTarget.IsBleeding)
                {
                    float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToBleedingEnemies);
                    damageTakenIncreasePercent += bonus / 100f;
                }
                if (characterToTarget.IsBlind)
                {
                    float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToBlindedEnemies);
                    damageTakenIncreasePercent += bonus / 100f;
                }
                if (characterToTarget is S_Character_EnemyBase)
                {
                    S_Character_EnemyBase enemy = characterToTarget as S_Character_EnemyBase;
                    if ((characterToTarget as S_Character_EnemyBase).HasTag(EnemyTags.Husk))
                    {
                        float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToHusks);
                        damageTakenIncreasePercent += bonus / 100f;
                    }
                    if (enemy.HasTag(EnemyTags.Beast))
                    {
                        float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToBeasts);
                        damageTakenIncreasePercent += bonus / 100f;
                    }
                    if (enemy.HasTag(EnemyTags.Boss))
                    {
                        float bonus = damage.Source.Stats.GetStatAmount(StatType.DamageToBosses);
                        damageTakenIncreasePercent += bonus / 100f;
                    }
                }
            }

            #endregion

            #region Dodging
            // DoT, reflected and environment damage cannot be dodged.
            if ((damage.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.Environment)) == 0)
            {
                // Random.Range with ints yields 0–99, and GetStatAmount clamps DodgeChance to
                // 0–60, so a dodge of 25 succeeds on 25 of the 100 values.
                dodged = Random.Range(0, 100) < GetStatAmount(StatType.DodgeChance);
                // A blind attacker's direct hit gets an extra, independent 33% miss roll on top of
                // the normal dodge.
                if (damage.Source != null && damage.Source.IsBlind && (damage.Flags & DamageFlag.OnlyDirect) > 0)
                {
                    dodged = dodged || Random.value < 0.33f;
                }
                if (dodged)
                {
                    blocked = false;
                    return new S_DamageInstance[0];
                }
            }
            #endregion

            // Modifiers carried by the damage are added here and removed by RemoveStats at the end
            // of the method. No return lies in between, so they affect only this hit's reductions;
            // each add and remove raises OnStatsChanged.
            AddStats(damage.StatModifiers);

            int numberBlocked = 0;


            // Captured before any damage is applied, so a kill from 99% or more of max HP can be
            // flagged as a one-shot.
            bool overkill = currentHP >= MaxHitPoints * 0.99f;

            // Crit is rolled once for the whole hit and applies to every range.
            if (damage.CritData.Chance > Mathf.Epsilon && Random.value < damage.CritData.Chance)
            {
                crit = true;
            }

            // Each Shocked stack adds one flat point to the first range below.
            int stacksOfShocked = characterToTarget.HasBuffOfType(BuffType.Shocked) ? characterToTarget.GetBuffOfType(BuffType.Shocked).CurrentStacks : 0;

            for (int i = 0; i < damage.Ranges.Length; ++i)
            {
                // A range that rolls below epsilon is skipped entirely, so it adds no instance and
                // gets no Shocked bonus.
                float amountToDamage = (damage.Ranges[i].GetRandomValue());
                if (amountToDamage < Mathf.Epsilon)
                {
                    continue;
                }

                // Add extra elemental damage to the base damage from the shocked effect.
                if (i == 0)
                {
                    amountToDamage += stacksOfShocked;
                }
                if (crit)
                {
                    amountToDamage *= damage.CritData.Multiplier;
                }

                // True and Poise damage bypass both block and armor or resistance.
                if (damage.Ranges[i].Type != DamageType.True && damage.Ranges[i].Type != DamageType.Poise)
                {
                    #region Block
                    if ((damage.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.Environment)) == 0)
                    {
                        // Blocking needs the attacker's position, or the damage origin when there
                        // is no source, to lie in front of the target, and it is cancelled while
                        // the target is attacking.
                        if (characterToTarget.IsBlocking)
                        {
                            if (characterToTarget.PointInFrontOfCharacter(damage.Source != null ? damage.Source.transform.position : damage.DamageOrigin))
                            {
                                // Block subtracts a flat amount from each range: block force 20
                                // against a Fire range of 30 removes 20 × 0.6 = 12, leaving 18.
                                float blockAmount = GetBlockForce(damage.Ranges[i].Type);
                                if (characterToTarget.IsAttacking)
                                {
                                    blockAmount = 0;
                                }
                                if (blockAmount > 0.5f)
                                {
                                    amountToDamage = Mathf.Max(0, amountToDamage - blockAmount);
                                    numberBlocked++;
                                }
                            }
                        }
                    }
                    #endregion

                    // Physical uses Armor and each element its resistance: 30 physical against 100
                    // Armor becomes 15.
                    StatType reductionStat = GetReductionStat(damage.Ranges[i].Type).Type;
                    float reduction = CalculateMultiplier(reductionStat);
                    amountToDamage *= reduction;
                }

                // Applied to every type, including True and Poise.
                amountToDamage *= damageTakenIncreasePercent;

                // Raises the range to just above current HP, so the HP loss exceeds current HP
                // unless barrier absorbs part of it.
                if (damage.Source != null && damage.Source.Stats.IsDestroyer)
                {
                    amountToDamage = Mathf.Max(amountToDamage, currentHP + 0.1f);
                }

                // Poise damage drains only the poise pool, and only when the target has a Poise
                // stat and is neither stunned nor unstunnable. Otherwise it goes through the
                // barrier and HP path like other types.
                if (!characterToTarget.IsStunned && !characterToTarget.IsUnstunnable && damage.Ranges[i].Type == DamageType.Poise)
                {
                    if (GetStatAmount(StatType.Poise) != 0)
                    {
                        currentPoise -= amountToDamage;
                    }
                }
                else
                {
                    // Barrier absorbs non-True damage first: barrier 10 against 25 leaves 15 for
                    // HP, while barrier 40 against 25 leaves 15 barrier and no HP loss.
                    if (currentBarrier > 0 && damage.Ranges[i].Type != DamageType.True)
                    {
                        if (currentBarrier <= amountToDamage)
                        {
                            amountToDamage -= currentBarrier;
                            currentBarrier = 0;
                        }
                        else
                        {
                            currentBarrier -= amountToDamage;
                            amountToDamage = 0;
                        }
                    }

                    currentHP -= amountToDamage;
                    // The recorded amount is the HP loss after barrier, which can be 0.
                    instancesTakenList.Add(new S_DamageInstance() { Type = damage.Ranges[i].Type, Amount = amountToDamage });

                    #region Over Killing Corpses
                    if (currentHP <= 0)
                    {
                        // Once HP is gone, the remaining ranges are neither applied nor recorded.
                        break;
                    }
                    #endregion
                }
            }

            S_DamageInstance[] instancesTaken = instancesTakenList.ToArray();

            OnHPChanged.Invoke();
            if (currentHP <= 0)
            {
                // HP is clamped to zero before the death handling.
                currentHP = 0;
                SkillType skillType = damage.OwnerSkill;
                // A crit kill with no owning skill is credited to DeathsGamble if the attacker has
                // that skill.
                if (damage.OwnerSkill == SkillType.None && crit && damage.Source != null && damage.Source.Skills.HasSkillOfType(SkillType.DeathsGamble))
                {
                    skillType = SkillType.DeathsGamble;
                }

                if (overkill)
                {
                    _oneShotFromDamage = true;
                }
                else
                {
                    _oneShotFromDamage = false;
                }

                // Die raises OnDeath first, then the attacker's OnEnemyKilled is invoked with the
                // target.
                Die(skillType, damage.GetDominantType());
                if (damage.Source != null)
                {
                    damage.Source.OnEnemyKilled.Invoke(characterToTarget);
                }
            }

            // Environment damage never reports OnDamageDealt.
            if ((damage.Flags & DamageFlag.Environment) == 0 && damage.Source != null)
            {
                damage.Source.OnDamageDealt.Invoke(damage, characterToTarget, instancesTaken.Total());
            }

            // True if at least one range was reduced by block.
            blocked = numberBlocked > 0;

            #region Apply Thorns/Reflected ATK
            // Thorns sends a flat Physical hit of the Thorns amount back to the attacker. That hit
            // carries the Reflected flag, so the attacker's own thorns cannot bounce it back.
            if ((damage.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.Environment)) == 0 && damage.Source != null)
            {
                float thorns = GetStatAmount(StatType.Thorns);
                if (thorns > 0.1f)
                {
                    damage.Source.TakeDamage(new S_Damage(characterToTarget, new S_DamageRange(DamageType.Physical, thorns), 0f, Vector3.zero, false, DamageFlag.Reflected, SkillType.None));
                }
            }
            #endregion

            // Status effects run after HP loss, so TryToApplyOnAttackEffects can check whether the
            // target survived.
            TryToApplyOnAttackEffects(damage, characterToTarget);
            TryToApplyDamageTypeEffects(damage, characterToTarget);

            // Removes the temporary modifiers added before the range loop.
            RemoveStats(damage.StatModifiers);

            return instancesTaken;
        }

        /// <summary>
        /// Runs only for damage with the OnlyDirect flag. The attacker heals by its LifeGainPerHit;
        /// then, if the target is still alive, poison and each chance-based status are rolled
        /// independently. Chances are percents multiplied by the attacker's proc factor: a chance
        /// of 10 with IncreasedProcChance 50 fires when Random.value*100 is below 15.
        /// </summary>
        public void TryToApplyOnAttackEffects(S_Damage damage, S_Character owner)
        {
            // Apply special effect stats only if the damage is not DoT, reflected damage or environmental damage.
            if ((damage.Flags & DamageFlag.OnlyDirect) > 0)
            {
                if (damage.Source != null)
                {
                    // Life gain per hit.
                    damage.Source.Heal(damage.Source.Stats.GetStatAmount(StatType.LifeGainPerHit));
                }

                // Do some processing only if the enemy who received the hit is alive.
                if (owner.Alive && damage.Source != null)
                {
                    // Apply poisonous.
                    float poisonousAttacksStacks = damage.Source.Stats.GetStatAmount(StatType.PoisonousAttacks);
                    // Poison applies only when the amount is above 1, and deals that amount as
                    // Decay over a 5 second duration.
                    if (poisonousAttacksStacks > 1)
                    {
                        S_DotInstance poison = new S_DotInstance()
                        {
                            Damage = new S_DamageInstance() { Amount = poisonousAttacksStacks, Type = DamageType.Decay },
                            DotDuration = 5,
                        };
                        (S_CombatManager.GetBuffOfType(BuffType.DotPoison) as SO_DamageDebuff).GetBuffInstance(SkillType.None, damage.Source, owner, poison).ApplyBuff();
                    }

                    // Chilling attacks.
                    float chillingAttackChance = damage.Source.Stats.GetStatAmount(StatType.ChillingAttacks);
                    if (Random.value * 100 < (chillingAttackChance * damage.Source.Stats.CalculateMultiplier(StatType.IncreasedProcChance)))
                    {
                        S_CombatManager.GetBuffOfType(BuffType.Chilled).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                    }

                    // Burning attacks.
                    float burningAttackChance = damage.Source.Stats.GetStatAmount(StatType.BurningAttacks);
                    if (Random.value * 100 < (burningAttackChance * damage.Source.Stats.CalculateMultiplier(StatType.IncreasedProcChance)))
                    {
                        S_CombatManager.GetBuffOfType(BuffType.Burning).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                    }

                    // Blind attacks.
                    float blindEnemiesChance = damage.Source.Stats.GetStatAmount(StatType.ChanceToBlindEnemies);
                    if (Random.value * 100 < (blindEnemiesChance * damage.Source.Stats.CalculateMultiplier(StatType.IncreasedProcChance)))
                    {
                        S_CombatManager.GetBuffOfType(BuffType.Blind).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                    }

                    // Bleed attacks.
                    float bleedChance = damage.Source.Stats.GetStatAmount(StatType.ChanceToBleed);
                    if (Random.value * 100 < (bleedChance * damage.Source.Stats.CalculateMultiplier(StatType.IncreasedProcChance)))
                    {
                        S_CombatManager.GetBuffOfType(BuffType.Bleeding).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                    }
                }
            }
        }

        /// <summary>
        /// Rolls one status per range by damage type, using base chances from GeneralCombatStats
        /// plus per-status extras on the damage, scaled by the attacker's proc factor. Two Fire
        /// ranges give two Burning rolls. Magic always applies Exposed without a roll, and
        /// Physical, True and types without a case do nothing.
        /// </summary>
        public void TryToApplyDamageTypeEffects(S_Damage damage, S_Character owner)
        {
            // Apply special effect stats only if the damage is not DoT, reflected damage or environmental damage.
            if ((damage.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.Environment)) > 0 || damage.Source == null)
            {
                return;
            }

            S_GeneralCombatStats stats = S_CombatManager.GeneralCombatStats;
            float procChanceMultiplier = damage.Source.Stats.CalculateMultiplier(StatType.IncreasedProcChance);

            foreach (S_DamageRange range in damage.Ranges)
            {
                DamageType type = range.Type;
                switch (type)
                {
                    case DamageType.Physical:
                    case DamageType.True:
                        break;
                    case DamageType.Fire:
                        float burningStatusChance = stats.FireDamageEffectChance;
                        if (damage.AdditionalChanceToApplyStatus.ContainsKey(StatusEffect.Burning))
                        {
                            burningStatusChance += damage.AdditionalChanceToApplyStatus[StatusEffect.Burning];
                        }
                        burningStatusChance *= procChanceMultiplier;
                        if ((Random.value * 100) < burningStatusChance)
                        {
                            S_CombatManager.GetBuffOfType(BuffType.Burning).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                        }
                        break;
                    case DamageType.Frost:
                        float chilledStatusChance = stats.FrostDamageEffectChance;
                        if (damage.AdditionalChanceToApplyStatus.ContainsKey(StatusEffect.Chilled))
                        {
                            chilledStatusChance += damage.AdditionalChanceToApplyStatus[StatusEffect.Chilled];
                        }
                        chilledStatusChance *= procChanceMultiplier;
                        if ((Random.value * 100) < chilledStatusChance)
                        {
                            S_CombatManager.GetBuffOfType(BuffType.Chilled).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                        }
                        break;
                    case DamageType.Lightning:
                        float shockedStatusChance = stats.LightningDamageEffectChance;
                        if (damage.AdditionalChanceToApplyStatus.ContainsKey(StatusEffect.Shocked))
                        {
                            shockedStatusChance += damage.AdditionalChanceToApplyStatus[StatusEffect.Shocked];
                        }
                        shockedStatusChance *= procChanceMultiplier;
                        if ((Random.value * 100) < shockedStatusChance)
                        {
                            S_CombatManager.GetBuffOfType(BuffType.Shocked).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                        }
                        break;
                    case DamageType.Magic:
                        S_CombatManager.GetBuffOfType(BuffType.Exposed).GetBuffInstance(SkillType.None, damage.Source, owner).ApplyBuff();
                        break;
                }
            }
        }

        /// <summary>
        /// Indexes Stats directly; types without a case, including True, map to
        /// BonusPhysicalDamage.
        /// </summary>
        public S_Stat GetAttackBonusStat(DamageType type)
        {
            switch (type)
            {
                case DamageType.Physical:
                    return Stats[StatType.BonusPhysicalDamage];
                case DamageType.Fire:
                    return Stats[StatType.BonusFireDamage];
                case DamageType.Frost:
                    return Stats[StatType.BonusFrostDamage];
                case DamageType.Lightning:
                    return Stats[StatType.BonusLightningDamage];
                case DamageType.Decay:
                    return Stats[StatType.BonusDecayDamage];
                case DamageType.Magic:
                    return Stats[StatType.BonusMagicDamage];
                case DamageType.Poise:
                    return Stats[StatType.BonusPoiseDamage];
                default:
                    return Stats[StatType.BonusPhysicalDamage];
            }
        }

        /// <summary>
        /// Only Physical and Frost have per-level bonuses; the rest get null, which GetDamageRanges
        /// checks for.
        /// </summary>
        public S_Stat GetPerLevelAttackBonusStat(DamageType type)
        {
            switch (type)
            {
                case DamageType.Physical:
                    return Stats[StatType.PhysicalDamagePerLevel];
                case DamageType.Frost:
                    return Stats[StatType.FrostDamagePerLevel];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Types without a case fall back to Armor; TakeDamage never calls this for True or Poise.
        /// </summary>
        public S_Stat GetReductionStat(DamageType type)
        {
            switch (type)
            {
                case DamageType.Physical:
                    return Stats[StatType.Armor];
                case DamageType.Fire:
                    return Stats[StatType.FireResistance];
                case DamageType.Frost:
                    return Stats[StatType.FrostResistance];
                case DamageType.Lightning:
                    return Stats[StatType.LightningResistance];
                case DamageType.Decay:
                    return Stats[StatType.DecayResistance];
                case DamageType.Magic:
                    return Stats[StatType.MagicResistance];
                default:
                    return Stats[StatType.Armor];
            }
        }

        /// <summary>
        /// Fractions of BlockForce that GetBlockForce uses against elemental and magic ranges.
        /// </summary>
        public const float ELEMENTAL_BLOCK_MULTIPLIER = 0.60f;
        public const float MAGIC_BLOCK_MULTIPLIER = 0.30f;

        /// <summary>
        /// Returns a flat amount from the raw BlockForce stat, not its CalculateMultiplier factor:
        /// the full amount for Physical and types without a case, 60% for Fire, Frost and
        /// Lightning, 30% for Magic, and none for Decay.
        /// </summary>
        private float GetBlockForce(DamageType type)
        {
            switch (type)
            {
                case DamageType.Physical:
                    return GetStatAmount(Stats[StatType.BlockForce].Type);
                case DamageType.Fire:
                case DamageType.Frost:
                case DamageType.Lightning:
                    return GetStatAmount(Stats[StatType.BlockForce].Type) * ELEMENTAL_BLOCK_MULTIPLIER;
                case DamageType.Magic:
                    return GetStatAmount(Stats[StatType.BlockForce].Type) * MAGIC_BLOCK_MULTIPLIER;
                case DamageType.Decay:
                    return 0;
                default:
                    return GetStatAmount(Stats[StatType.BlockForce].Type);
            }
        }

        /// <summary>
        /// Sums the remaining damage of every DoT debuff on the owner and expresses it as a
        /// fraction of current HP, clamped to 0–1, with current HP below 1 treated as 1. 30 pending
        /// at 120 HP gives 0.25.
        /// </summary>
        public float GetPercentageOfReservedHP()
        {
            float total = 0;
            for (int i = 0; i < _owner.ActiveBuffs.Count; i++)
            {
                S_BaseBuffInstance buff = _owner.ActiveBuffs[i];
                if (buff is S_DamageDebuffInstance)
                {
                    total += (buff as S_DamageDebuffInstance).GetDamageRemaining().Total();
                }
            }

            return Mathf.Clamp01(total / Mathf.Max(1, currentHP));
        }

        /// <summary>
        /// Fraction of the barrier cap that is filled; zero max HP returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public float GetPercentageOfBarrier()
        {
            if (MaxHitPoints < Mathf.Epsilon)
            {
                return 0f;
            }

            return Mathf.Clamp01(currentBarrier / (MaxHitPoints * maxBarrierPercentage));
        }

        /// <summary>
        /// HitPoints 200 with HitPointsPercentage 25 gives 250.
        /// </summary>
        protected float CalculateMaxHP()
        {
            return GetStatAmount(StatType.HitPoints) * CalculateMultiplier(StatType.HitPointsPercentage);
        }
        #endregion

        #region Utility
        public void SetInvulnerable(bool invulnerable)
        {
            this.invulnerable = invulnerable;
        }

        public bool GetInvulnerable()
        {
            return invulnerable;
        }

        public void SetDestroyer(bool destroyer)
        {
            this.destroyer = destroyer;
        }

        public bool GetDestroyer()
        {
            return destroyer;
        }

        public void SetGhost(bool ghost)
        {
            this.ghost = ghost;
        }

        /// <summary>
        /// Sets HP without clamping it to max, then notifies listeners.
        /// </summary>
        public void SetCurrentHp(float hp)
        {
            currentHP = hp;
            OnHPChanged.Invoke();
        }

        /// <summary>
        /// Per-frame update whose first call sets initialized, which TakeDamage needs before it
        /// accepts hits. Order: barrier decay, poise, max HP and regeneration, events, then
        /// attacks.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (!initialized)
            {
                initialized = true;
            }

            bool barrierChanged = false;
            // Barrier holds for the buffer set by AddBarrier, then drains at 3 per second until it
            // reaches zero.
            if (currentBarrierBufferTime > 0)
            {
                currentBarrierBufferTime -= deltaTime;
            }
            if (currentBarrier > 0 && currentBarrierBufferTime <= 0)
            {
                currentBarrier -= deltaTime * 3;
                if (currentBarrier < 0)
                {
                    currentBarrier = 0;
                }

                barrierChanged = true;
            }

            HandlePoise(deltaTime);

            #region Set Hit Points.
            bool hpMax = false;
            bool hpChanged = false;
            // Max HP is recomputed from stats every frame, so stat changes reach HP on the next
            // Tick.
            float maxHP = CalculateMaxHP();
            if (currentMaxHP != maxHP)
            {
                if (maxHP > currentMaxHP)
                {
                    if (currentHP > 0)
                    {
                        // A growing max keeps the HP fraction: 100 of 200 becomes 150 of 300.
                        if (currentMaxHP > 0)
                        {
                            float hpRatio = currentHP / currentMaxHP;
                            currentMaxHP = maxHP;
                            currentHP = currentMaxHP * hpRatio;
                            hpChanged = true;
                        }
                        else
                        {
                            // With a stored max of zero and HP above zero, only the max is
                            // updated.
                            currentMaxHP = maxHP;
                        }
                    }
                    else
                    {
                        // With HP at zero or below, a rise in max refills HP; on a fresh
                        // controller, the first Tick sets HP to full this way.
                        currentMaxHP = maxHP;
                        currentHP = maxHP;
                        hpChanged = true;
                    }
                }
                else
                {
                    // A player who has just swapped inventory keeps the HP fraction when max
                    // drops; otherwise HP is only clamped down to the new max.
                    bool recentlySwapped = false;
                    if (_owner is S_Player_Character && (_owner as S_Player_Character).Inventory.RecentlySwapped)
                    {
                        recentlySwapped = true;
                    }

                    if (recentlySwapped)
                    {
                        float hpRatio = currentHP / currentMaxHP;
                        currentMaxHP = maxHP;
                        currentHP = currentMaxHP * hpRatio;
                    }
                    else
                    {
                        currentMaxHP = maxHP;
                        if (currentHP > currentMaxHP)
                        {
                            currentHP = currentMaxHP;
                        }
                    }
                    hpChanged = true;
                }
                hpMax = true;
            }
            if (currentHP < currentMaxHP)
            {
                // Regeneration is per second: HitPointsRegeneration 5 over a 0.02 s frame adds
                // 0.1, capped at max.
                currentHP = Mathf.Min(currentMaxHP, currentHP + (GetStatAmount(StatType.HitPointsRegeneration) * deltaTime));
                hpChanged = true;
            }
            #endregion

            if (hpMax)
            {
                OnMaxHPorEPChanged.Invoke();
            }

            if (hpChanged || barrierChanged)
            {
                OnHPChanged.Invoke();
            }

            // When the owner is stunned, every attack is force-stopped instead of ticked; null
            // entries are skipped.
            if (_availableAttacks != null)
            {
                bool stunned = _owner.IsStunned;
                foreach (S_Attack attack in _availableAttacks)
                {
                    if (attack != null)
                    {
                        if (stunned)
                        {
                            attack.ForceStop();
                        }
                        else
                        {
                            attack.Tick(Time.deltaTime);
                        }
                    }
                }
            }
        }

        public void HealToMaxHealth()
        {
            HealPercent(1f);
        }

        /// <summary>
        /// The percent is a fraction of max HP: 0.25 on a 200 max heals 50.
        /// </summary>
        public virtual void HealPercent(float percentToHeal)
        {
            Heal(currentMaxHP * percentToHeal);
        }

        /// <summary>
        /// Healing that would reach or pass max is trimmed to the gap, so healing 50 at 180 of 200
        /// adds 20. Floating text appears for heals over 5, or for any player heal, with the amount
        /// truncated to an int.
        /// </summary>
        public virtual void Heal(float amount)
        {
            float healAmt = amount;
            float healCheckValue = currentHP + healAmt;
            if (healCheckValue >= currentMaxHP && currentHP != currentMaxHP)
            {
                healAmt = currentMaxHP - currentHP;
                currentHP += healAmt;
            }
            else if (healCheckValue < currentMaxHP)
            {
                currentHP += healAmt;
            }

            if (healAmt > 5 || this is S_StatsController_Player)
            {
                S_UI_FloatingDisplaysController.ShowHealText(_owner.DamageNumberAnchorPosition, (int)healAmt);
            }

            OnHPChanged.Invoke();
        }

        /// <summary>
        /// Saturating curve 100x/(100+x): 10 gives about 9.09 and 100 gives 50, and for positive x
        /// the result approaches but never reaches 100.
        /// </summary>
        protected float ConvertToPointOnCurve(float amount)
        {
            return amount / statsCurveBias / (1f + (amount / statsCurveBias)) * statsCurveRange;
        }

        public bool HasStat(StatType type)
        {
            return Stats.ContainsKey(type);
        }

        /// <summary>
        /// Returns 0 for a missing type. CooldownReduction is clamped to -100..75 and DodgeChance
        /// to 0..60; other stats are returned raw.
        /// </summary>
        public float GetStatAmount(StatType type)
        {
            if (!HasStat(type))
            {
                return 0f;
            }

            switch (type)
            {
                case StatType.CooldownReduction:
                    return Mathf.Clamp(Stats[type].Amount, -100, 75);
                case StatType.DodgeChance:
                    return Mathf.Clamp(Stats[type].Amount, 0f, 60);
                default:
                    return Stats[type].Amount;
            }
        }

        /// <summary>
        /// Rounds the raw amount, without the clamps that GetStatAmount applies.
        /// </summary>
        public int GetStatRoundedAmount(StatType type)
        {
            if (!HasStat(type))
            {
                return 0;
            }

            return Mathf.RoundToInt(Stats[type].Amount);
        }

        /// <summary>
        /// Changes the stat directly, ignores a missing type, and raises no OnStatsChanged, unlike
        /// AddStat.
        /// </summary>
        public void ModifyStatAmount(StatType type, int amount)
        {
            if (!HasStat(type))
            {
                return;
            }

            Stats[type].Amount += amount;
        }

        /// <summary>
        /// Returns 0 for a missing type.
        /// </summary>
        public int GetStatSpecifier(StatType type)
        {
            if (!HasStat(type))
            {
                return 0;
            }

            return Stats[type].Specifier;
        }

        /// <summary>
        /// The flat bonus is added before scaling: base 10, BonusKnockbackForce 5 and
        /// IncreasedKnockbackForce 20 give 18.
        /// </summary>
        public float CalculateKnockbackForce(float baseValue)
        {
            return (Stats[StatType.BonusKnockbackForce].Amount + baseValue) * CalculateMultiplier(StatType.IncreasedKnockbackForce);
        }

        /// <summary>
        /// Returns the fraction left after resistance: 30 gives 0.7, and 100 or more gives 0.
        /// </summary>
        public virtual float CalculateKnockbackResistance()
        {
            return Mathf.Clamp01(1 - (GetStatAmount(StatType.KnockbackResistance) / 100f));
        }

        /// <summary>
        /// Does nothing for characters whose Poise stat is zero. When the pool is empty, it stuns
        /// the owner for 1.75 seconds and resets the pool larger; poise then regenerates at
        /// PoiseRecovery per second, only while not stunned, up to the max.
        /// </summary>
        public virtual void HandlePoise(float deltaTime)
        {
            if (GetStatAmount(StatType.Poise) == 0)
            {
                return;
            }
            // Poise gained after construction (items, buffs) starts full.
            if (currentMaxPoise <= 0)
            {
                currentPoise = currentMaxPoise = GetStatAmount(StatType.Poise);
            }

            if (currentPoise <= 0)
            {
                // The stun is applied with the owner as both its source and its target.
                S_BaseBuffInstance stunnedInstance = S_CombatManager.GetBuffOfType(BuffType.Stunned).GetBuffInstance(SkillType.None, _owner, _owner);
                stunnedInstance.OverrideDuration(1.75f);
                stunnedInstance.ApplyBuff();
                ResetPoise();
            }

            if (!_owner.IsStunned)
            {
                currentPoise += GetStatAmount(StatType.PoiseRecovery) * deltaTime;
                currentPoise = Mathf.Min(currentPoise, currentMaxPoise);
            }
        }

        /// <summary>
        /// Each break grows the pool by 20% and refills it: 100 becomes 120, then 144.
        /// </summary>
        public virtual void ResetPoise()
        {
            currentMaxPoise *= 1.2f;
            currentPoiseRecovery *= 1.2f;
            currentPoise = currentMaxPoise;
        }
        #endregion

        #region Properties
        public virtual bool IsInvulnerable
        {
            get { return invulnerable; }
        }

        public virtual bool IsDestroyer
        {
            get { return destroyer; }
        }

        public virtual bool IsGhost
        {
            get { return ghost; }
        }

        public virtual float CurrentRunSpeed
        {
            get
            {
                return runSpeed;
            }
        }
        public float CurrentWalkSpeed
        {
            get
            {
                return walkSpeed;
            }
        }

        public virtual float CurrentAcceleration
        {
            get
            {
                return acceleration;
            }
        }
        public float CurrentMovementAngularSpeed
        {
            get
            {
                return 0;
            }
        }

        public float MaxHitPoints
        {
            get { return currentMaxHP; }
        }
        public float CurrentHP
        {
            get { return currentHP; }
        }
        public float CurrentBarrier
        {
            get { return currentBarrier; }
        }
        /// <summary>
        /// Current HP over max; it is 1 at full health.
        /// </summary>
        public float HPRatio
        {
            get { return currentHP / currentMaxHP; }
        }

        public float MaxPoise
        {
            get { return currentMaxPoise; }
        }
        public float CurrentPoise
        {
            get { return currentPoise; }
        }
        public float PoisePercent
        {
            get { return currentPoise / currentMaxPoise; }
        }

        public float SkillRangeMultiplier
        {
            get { return CalculateMultiplier(StatType.IncreasedSkillRange); }
        }

        /// <summary>
        /// Base controllers report level 1; GetDamageRanges reads Level only through
        /// S_StatsController_Player.
        /// </summary>
        public virtual int Level
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Reads _currentAttack directly, so a current attack must have been set.
        /// </summary>
        public virtual bool CurrentAttackReady
        {
            get { return _currentAttack.Ready; }
        }

        public virtual bool AttackReady(int index)
        {
            return _availableAttacks[index].Ready;
        }

        public virtual bool AnyAttackReady()
        {
            foreach (S_Attack _availableAttack in _availableAttacks)
            {
                if (_availableAttack != null)
                {
                    if (_availableAttack.Ready)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// True while any attack reports Ongoing; a null attack list gives false.
        /// </summary>
        public virtual bool IsAttacking
        {
            get
            {
                if (_availableAttacks != null)
                {
                    foreach (S_Attack _availableAttack in _availableAttacks)
                    {
                        if (_availableAttack != null)
                        {
                            if (_availableAttack.Ongoing)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Adds AttackRange to the current attack's range, or to 2 when there is no current attack.
        /// </summary>
        public virtual float CurrentAttackRange
        {
            get
            {
                if (_currentAttack != null)
                {
                    return _currentAttack.Range + GetStatAmount(StatType.AttackRange);
                }

                return 2 + GetStatAmount(StatType.AttackRange);
            }
        }

        public virtual float AttackRange(int index)
        {
            return GetAttack(index).Range + GetStatAmount(StatType.AttackRange);
        }

        /// <summary>
        /// Starts the current attack only if it is ready.
        /// </summary>
        public void StartAttack()
        {
            if (_currentAttack.Ready)
            {
                _currentAttack.StartAttack();
            }
        }

        /// <summary>
        /// Makes the attack current only when it is ready, so a failed start keeps the previous
        /// current attack.
        /// </summary>
        public void StartAttack(int index)
        {
            if (_availableAttacks[index].Ready)
            {
                _currentAttack = _availableAttacks[index];
                _availableAttacks[index].StartAttack();
            }
        }

        /// <summary>
        /// Same as StartAttack(int), except that it passes false to the attack's StartAttack.
        /// </summary>
        public void StartAttackNoAnimation(int index)
        {
            if (_availableAttacks[index].Ready)
            {
                _currentAttack = _availableAttacks[index];
                _availableAttacks[index].StartAttack(false);
            }
        }

        #endregion

        #region Attacks
        /// <summary>
        /// Attack slots ticked by Tick and looked up by index; Tick and IsAttacking check for a
        /// null array.
        /// </summary>
        protected S_Attack[] _availableAttacks;
        protected S_Attack _currentAttack;
        
        public S_Attack CurrentAttack
        {
            get { return _currentAttack; }
        }

        public S_Attack GetAttack(int index)
        {
            return _availableAttacks[index];
        }

        #endregion

        #region Barrier
        /// <summary>
        /// Barrier cap as a fraction of max HP, the current barrier, and the seconds left before
        /// decay starts.
        /// </summary>
        protected float maxBarrierPercentage;
        protected float currentBarrier = 0;
        protected float currentBarrierBufferTime = 0;
        #endregion
    }
}
