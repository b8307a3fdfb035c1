/*
 * Keeps a self-applied damage-absorption buff that acts as a charged shield while the owner, cast
 * to a player character, has a shield equipped. Tick refills a cooldown and applies the buff when
 * the cooldown is full. CanBlockDamageInstance decides which hits can be blocked, by their
 * direction and damage flags. On a block, ReactToDirectHit spends the charge on an area sweep with
 * block-force damage and restarts the cooldown. A block with no charge instead advances the
 * recharge. Unsubscribing, or losing the shield, removes the buff.
 */
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.Stats;
using CyroRia.VFX;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_ShieldBash : S_SkillInstance, IBlockingSkill
    {
        float _range;
        float _angle;
        float _blockForceMultiplier;
        VFXEffect _vfxEffect;
        float _cooldown;
        float _cooldownReductionOnDamage;
        /// <summary>
        /// Rises toward _cooldown; reaching it applies the buff.
        /// </summary>
        float _cooldownTimer;

        S_DamageAbsorptionBuffInstance _buffInstance;

        public S_Skill_ShieldBash(S_Character character, SO_SkillConfig_ShieldBash config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _blockForceMultiplier = config.BlockForceMultiplier;
            _range = config.Range;
            _angle = config.Angle;
            _vfxEffect = config.VfxEffect;
            _cooldownReductionOnDamage = config.CooldownReductionOnDamage;
            _cooldown = config.Cooldown;
            // Starting full lets the first Tick with a shield apply the buff at once.
            _cooldownTimer = _cooldown;

            if(OwnerCharacter != null)
            {
                // The buff is created once, targeting the owner itself, and is linked back to this
                // skill through BlockingSkill. With no owner, no buff instance exists.
                _buffInstance = config.ShieldBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter) as S_DamageAbsorptionBuffInstance;
                _buffInstance.BlockingSkill = this;
            }
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter?.OnDamageReceived.AddListener(OnDamageTaken);
            OwnerCharacter?.OnBlock.AddListener(OnBlock);
        }
        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter?.OnDamageReceived.RemoveListener(OnDamageTaken);
            OwnerCharacter?.OnBlock.RemoveListener(OnBlock);

            // RemoveBuff runs only while the buff is actually on the owner.
            if(OwnerCharacter != null && _buffInstance != null && OwnerCharacter.HasBuff(_buffInstance))
                _buffInstance.RemoveBuff();
        }

        /// <summary>
        /// Handles three states: shield equipped and charging, shield equipped and charged, or no
        /// shield. While charging, the fill is _cooldownTimer / _cooldown, so 6 of 10 shows 0.6.
        /// The timer is clamped to _cooldown before the buff is applied.
        /// </summary>
        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            var playerCharacter = OwnerCharacter as S_Player_Character;
            if(playerCharacter.Inventory.HasShield)
            {
                if (!OwnerCharacter.HasBuff(_buffInstance))
                {
                    _cooldownTimer += CalculateTimeDelta(timeDelta);
                    SetFillAmount(_cooldownTimer / _cooldown);

                    if (_cooldownTimer >= _cooldown)
                    {
                        _cooldownTimer = _cooldown;
                        _buffInstance.ApplyBuff(); //activate                
                    }
                }
                else
                {
                    SetFillAmount(1f);
                    SetIsReady(true);
                }
            }
            else
            {
                // Without a shield the buff is stripped, and the icon shows full but not ready.
                if(OwnerCharacter.HasBuff(_buffInstance))
                    _buffInstance.RemoveBuff();

                SetFillAmount(1f);
                SetIsReady(false);
            }               
        }

        private void OnDamageTaken(S_Damage instance, float amount)
        {
        }

        private void OnBlock()
        {
            ReactToDirectHit();
        }

        private void ReactToDirectHit()
        {
            // With a charge up, the hit consumes it. The buff is removed first, so a following
            // block takes the else branch instead of sweeping again.
            if (OwnerCharacter.HasBuff(_buffInstance))
            {
                _buffInstance.RemoveBuff();

                SetInUse(true);
                Transform ownerTransform = OwnerCharacter.transform;
                S_AreaSweep sweep = S_CombatManager.GetAreaSweep();
                bool oneHandedWeapon = (OwnerCharacter as S_Player_Character).Inventory.CurrentWeaponSet == WeaponSet.OneHanded;

                DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
                // Damage is a flat physical value from CalculateDamage, with min and max equal,
                // then scaled by the owner's stats.
                float skillDamage = CalculateDamage();

                S_DamageRange initialDamageRange = new S_DamageRange(DamageType.Physical)
                {
                    MinValue = skillDamage,
                    MaxValue = skillDamage
                };

                S_DamageRange[] scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(initialDamageRange, false, damageFlags);
                S_Damage newDamage = new S_Damage(OwnerCharacter, scaledRanges, 0, ownerTransform.position, flag: damageFlags, ownerSkill: this.SkillType);

                // One-handed sweeps go forwards and two-handed backwards, toward the block cones in
                // CanBlockDamageInstance.
                sweep.Init(ownerTransform, oneHandedWeapon ? Direction.Forward : Direction.Backward, _range, _angle, 0.25f, OwnerCharacter, newDamage);

                // When no effect is free, only the visuals are skipped; the sweep still deals
                // damage.
                S_VFX_AreaStrike vfx = S_VFXManager.GetFirstAvailable(_vfxEffect) as S_VFX_AreaStrike;

                if (vfx != null)
                {
                    vfx.Transform.position = ownerTransform.position + (Vector3.up * 0.4f);
                    sweep.AssignVFX(vfx);

                    vfx.Play(_range, true);
                }

                //shield reset
                SetIsReady(false);
                // A zero timer makes Tick start recharging from empty.
                _cooldownTimer = 0;
            }
            else
            {
                // Without a charge, a block advances the timer by CalculateTimeDelta of
                // _cooldownReductionOnDamage. With a cooldown of 10, a timer at 7 and a returned
                // value of 4, the timer clamps at 10 and the buff is reapplied at once.
                float totalCooldown = _cooldown;

                _cooldownTimer += CalculateTimeDelta(_cooldownReductionOnDamage);
                SetFillAmount(_cooldownTimer / totalCooldown);

                if(_cooldownTimer >= totalCooldown)
                {
                    _cooldownTimer = totalCooldown;
                    SetIsReady(true);
                    _buffInstance.ApplyBuff(); //activate                
                }
            }
        }

        /// <summary>
        /// Returns false for hits with no source or carrying AreaOfEffect or Harvest. Otherwise a
        /// hit is blockable when the direction to its origin has a dot product above 0.35 with the
        /// owner's forward (one-handed) or backward (two-handed). That is a cone of about 69.5
        /// degrees either side. A hit originating exactly at the owner normalizes to zero and is
        /// not blocked.
        /// </summary>
        public bool CanBlockDamageInstance(S_Damage damage)
        {
            if (damage.Source == null)
                return false;

            var flags = damage.Flags;
            if ((flags & (DamageFlag.AreaOfEffect | DamageFlag.Harvest)) != 0)
                return false;

            bool oneHanded = (OwnerCharacter as S_Player_Character).Inventory.CurrentWeaponSet == WeaponSet.OneHanded;

            if(oneHanded && Vector3.Dot((damage.DamageOrigin - OwnerCharacter.transform.position).normalized, OwnerCharacter.transform.forward) > 0.35f)
                return true;
            else if(!oneHanded && Vector3.Dot((damage.DamageOrigin - OwnerCharacter.transform.position).normalized, -OwnerCharacter.transform.forward) > 0.35f)
                return true;
            else
                return false;
        }

        /// <summary>
        /// With no owner, returns a preview value of 20 times the multiplier. Without a shield, or
        /// with a one-handed set, returns the BlockForce stat times the multiplier. With a shield
        /// and another set, the first BlockForce entry in the off-hand item's base stats and in its
        /// enchanted stats are each added first. For example, stat 30, base 15, enchanted 5 and a
        /// multiplier of 1.5 give 75.
        /// </summary>
        private float CalculateDamage()
        {
            if(OwnerCharacter == null)
                return 20 * _blockForceMultiplier;

            var playerCharacter = OwnerCharacter as S_Player_Character;

            if(playerCharacter.Inventory.HasShield)
            {
                var inventory = playerCharacter.Inventory;
                if(inventory.CurrentWeaponSet == WeaponSet.OneHanded)
                {
                    return OwnerCharacter.Stats.GetStatAmount(StatType.BlockForce) * _blockForceMultiplier;
                }
                else
                {
                    // Takes the first item returned for the off-hand slot.
                    var slot = inventory.GetItemAtSlot(InventorySlots.OffHand)[0];
                    float totalBlockingStrength = OwnerCharacter.Stats.GetStatAmount(StatType.BlockForce);

                    if (slot.BaseStats != null)
                    {
                        for (int i = 0; i < slot.BaseStats.Length; i++)
                        {
                            if (slot.BaseStats[i].Type == StatType.BlockForce)
                            {
                                totalBlockingStrength += slot.BaseStats[i].Amount;
                                break;
                            }
                        }
                    }

                    if (slot.EnchantedStats != null)
                    {
                        for (int i = 0; i < slot.EnchantedStats.Length; i++)
                        {                        
                            if (slot.EnchantedStats[i].Type == StatType.BlockForce)
                            {
                                totalBlockingStrength += slot.EnchantedStats[i].Amount;
                                break;
                            }
                        }
                    }                    

                    return totalBlockingStrength * _blockForceMultiplier;
                }
            }
            
            return OwnerCharacter.Stats.GetStatAmount(StatType.BlockForce) * _blockForceMultiplier;
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            List<string> formattedCurrentLevel = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            S_DamageInstance damageInstance = new S_DamageInstance()
            {
                Amount = CalculateDamage(),
                Type = DamageType.Physical
            };

            // The preview amount is scaled only when an owner exists.
            if(OwnerCharacter != null)
                OwnerCharacter.Stats.ScaleDotDamageInstance(ref damageInstance, DamageFlag.Skill);

            // Appends the scaled cooldown and then the damage after the base strings.
            formattedCurrentLevel.Add(string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel());
            formattedCurrentLevel.Add(damageInstance.ToStringWithDamageType());
            return formattedCurrentLevel.ToArray();
        }
    }
}
