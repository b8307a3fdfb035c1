/*
 * Once its cooldown has run out and the owner is in combat, scans every half second for enemies
 * within _area. When any are found, the configured debuff is applied to each, extended with
 * IncreasedDamageTaken and given the level's duration. A successful cast resets the cooldown and
 * plays the effect. SetCurrentSkillLevel supplies the duration and damage-taken values.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_SoulDecay : S_SkillInstance
    {
        VFXEffect _vfxEffect;
        float _area;
        SO_BaseBuff _debuff;
        float _cooldown;
        float _cooldownTimer;
        float _damageTakenIncrease;
        float _duration;
        const float TICK_INTERVAL = 0.5f;
        float _tickTimer;

        public S_Skill_SoulDecay(S_Character character, SO_SkillConfig_SoulDecay config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _vfxEffect = config.VfxEffect;
            _area = config.Area;
            _cooldown = config.Cooldown;
            _debuff = config.SoulDecayBuff;
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            SO_SkillConfig_SoulDecay.SoulDecayLevel l = (_currentLevel as SO_SkillConfig_SoulDecay.SoulDecayLevel);
            _duration = l.WeakDuration;
            _damageTakenIncrease = l.WeakDamageTaken;
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            _cooldownTimer += CalculateTimeDelta(timeDelta);

            if (_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);
                if (!OwnerCharacter.InCombat)
                    return;

                // _tickTimer drops by the raw timeDelta, not CalculateTimeDelta, so the scan rate
                // ignores cooldown scaling. Adding TICK_INTERVAL keeps any overshoot: a timer at
                // -0.1 becomes 0.4.
                if (_tickTimer > 0)
                {
                    _tickTimer -= timeDelta;
                    return;
                }
                else
                {
                    _tickTimer += TICK_INTERVAL;
                }

                var chars = S_CombatManager.GetEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _area);

                // With no enemies, the cooldown stays spent and scanning repeats every
                // TICK_INTERVAL.
                if (chars.Length > 0)
                {
                    // The debuff's own stats are cloned so the asset keeps its list, and
                    // IncreasedDamageTaken is appended on top.
                    List<S_Stat> stats = _debuff.AppliedStats.CloneStats().ToList();
                    stats.Add(new S_Stat(StatType.IncreasedDamageTaken) { Amount = _damageTakenIncrease });
                    S_Stat[] finalStats = stats.ToArray();

                    foreach (var item in chars)
                    {
                        S_BaseBuffInstance buffInst = _debuff.GetBuffInstance(SkillType, OwnerCharacter, item);
                        buffInst.OverrideDuration(_duration, false);
                        buffInst.OverrideStats(finalStats);
                        buffInst.ApplyBuff();
                    }

                    _cooldownTimer = 0;
                    S_VFXManager.PlayEffect(_vfxEffect, OwnerCharacter.transform.position, _area, OwnerCharacter.IsPlayer);
                    
                    SetInUse(true);
                }
            }
            else SetIsReady(false);

            // _cooldownTimer is not clamped, so while waiting for targets the fill ratio can pass
            // 1, e.g. 9 / 8 = 1.125.
            SetFillAmount(_cooldownTimer / _cooldown);
        }

        /// <summary>
        /// Without bonuses, appends the base cooldown. With bonuses, the first base string is
        /// replaced by the duration times the IncreasedSkillDuration multiplier, and the scaled
        /// cooldown is appended. Both paths call the base with false.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                List<string> stringsToFormat = new List<string>(base.FormatCurrentLevelLocalization(false));
                stringsToFormat.Add(string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), _cooldown.FormatDecimalValue()));

                return stringsToFormat.ToArray();
            }
            else
            {
                List<string> stringsToFormat = new List<string>(base.FormatCurrentLevelLocalization(false));

                stringsToFormat[0] = string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), (_duration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration)).FormatDecimalValue()).ColorToNewLevel();
                stringsToFormat.Add(string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel());

                return stringsToFormat.ToArray();
            }
        }
    }
}
