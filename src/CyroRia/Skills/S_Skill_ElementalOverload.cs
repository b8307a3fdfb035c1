/*
 * Builds fire, frost and lightning stacks from the owner's direct damage to others and turns full
 * stacks into a damaging nova around the owner. OnDamageDealt counts each hit under its dominant
 * element and mirrors the count on a per-element self-buff. Tick releases novas for every element
 * at or past the threshold once the short internal cooldown has passed. A nova's own damage gives
 * the owner a barrier instead of stacks. The three buff instances are created in the constructor
 * only when an owner exists, and every method that uses them first returns early without an owner.
 */
using System;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_ElementalOverload : S_SkillInstance
    {
        /// <summary>
        /// Buff instances whose CurrentStacks shows the stored count for each element on the owner.
        /// </summary>
        private S_BaseBuffInstance _fireBuff, _frostBuff, _lightningBuff;

        private S_DamageRange _fireNovaDamage, _frostNovaDamage, _lightningNovaDamage;
        private VFXEffect _VFXFireNova = VFXEffect.FireNova;
        private VFXEffect _VFXFrostNova = VFXEffect.FrostNova;
        private VFXEffect _VFXLightningNova = VFXEffect.LightningNova;

        private float _bonusDamagePerCharacterLevel = 0.5f;

        /// <summary>
        /// Live stack counts; the buffs' CurrentStacks mirror these, and novas consume them.
        /// </summary>
        private int _fireStacks, _frostStacks, _lightningStacks;

        private float _areaOfEffect = 6f;
        private int _stacksToProc;

        private float _cooldown;
        private float _cooldownTimer;
        
        public S_Skill_ElementalOverload(S_Character character, SO_SkillConfig_ElementalOverload config, int desiredLevel) :
            base(character, config, desiredLevel)
        {
            _VFXFireNova = config.VFXFireNova;
            _VFXFrostNova = config.VFXFrostNova;
            _VFXLightningNova = config.VFXLightningNova;
            
            _fireNovaDamage = config.FireNovaDamage.Clone();
            _frostNovaDamage = config.FrostNovaDamage.Clone();
            _lightningNovaDamage = config.LightningNovaDamage.Clone();
            _bonusDamagePerCharacterLevel = config.BonusDamagePerCharacterLevel;

            _areaOfEffect = config.AreaOfEffect;
            _stacksToProc = config.StacksToProc;
            // Fixed half-second gap between nova releases, not read from the config.
            _cooldown = 0.5f;
            _cooldownTimer = 0f;

            if (OwnerCharacter != null)
            {
                _fireBuff = config.FireBuff.GetBuffInstance(SkillType.ElementalOverload, OwnerCharacter, OwnerCharacter);
                _frostBuff =
                    config.FrostBuff.GetBuffInstance(SkillType.ElementalOverload, OwnerCharacter, OwnerCharacter);
                _lightningBuff =
                    config.LightningBuff.GetBuffInstance(SkillType.ElementalOverload, OwnerCharacter, OwnerCharacter);
            }
        }

        public override void SubscribeActions()
        {
            if (OwnerCharacter == null)
                return;
            
            base.SubscribeActions();
            OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);

            //Catch-up on buffs if we had stacks from a previous instance but no longer have a buff.
            if (_fireBuff.CurrentStacks > 0 && !OwnerCharacter.HasBuff(_fireBuff))
                _fireBuff.ApplyBuff();

            if (_frostBuff.CurrentStacks > 0 && !OwnerCharacter.HasBuff(_frostBuff))
                _frostBuff.ApplyBuff();

            if (_lightningBuff.CurrentStacks > 0 && !OwnerCharacter.HasBuff(_lightningBuff))
                _lightningBuff.ApplyBuff();
        }

        public override void UnsubscribeActions()
        {
            if (OwnerCharacter == null)
                return;
            
            base.UnsubscribeActions();
            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);

            // Buffs come off the owner on unsubscribe, but the stack counts are kept for a later
            // resubscribe.
            _fireBuff.RemoveBuff();
            _frostBuff.RemoveBuff();
            _lightningBuff.RemoveBuff();
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            // The timer advances by CalculateTimeDelta, not raw time, so modifiers on that method
            // change how fast novas can repeat.
            _cooldownTimer += CalculateTimeDelta(timeDelta);

            SetFillAmount(_cooldownTimer / _cooldown);
            // The check is made once per Tick, so all three elements can release novas in the same
            // frame even though each resets the timer.
            if (_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);

                if (_fireStacks >= _stacksToProc)
                {
                    TriggerNova(DamageType.Fire);

                    // Only one threshold's worth is consumed per release. With _stacksToProc = 10
                    // and 23 fire stacks, one nova fires and 13 remain on the buff, so the next
                    // nova waits for another cooldown.
                    _fireStacks -= _stacksToProc;

                    if (_fireStacks == 0)
                    {
                        _fireBuff.RemoveBuff();
                    }
                    else
                    {
                        _fireBuff.CurrentStacks = _fireStacks;
                    }

                    _cooldownTimer = 0;
                }

                if (_frostStacks >= _stacksToProc)
                {
                    TriggerNova(DamageType.Frost);

                    _frostStacks -= _stacksToProc;

                    if (_frostStacks == 0)
                    {
                        _frostBuff.RemoveBuff();
                    }
                    else
                    {
                        _frostBuff.CurrentStacks = _frostStacks;
                    }

                    _cooldownTimer = 0;
                }

                if (_lightningStacks >= _stacksToProc)
                {
                    TriggerNova(DamageType.Lightning);

                    _lightningStacks -= _stacksToProc;

                    if (_lightningStacks == 0)
                    {
                        _lightningBuff.RemoveBuff();
                    }
                    else
                    {
                        _lightningBuff.CurrentStacks = _lightningStacks;
                    }

                    _cooldownTimer = 0;
                }
            }
            else
            {
                SetIsReady(false);
            }
        }

        private void OnDamageDealt(S_Damage damageInstance,  Characters.S_Character target, float totalAmount)
        {
            // Self-damage never adds stacks or barrier.
            if (target == OwnerCharacter)
                return;

            if (damageInstance.OwnerSkill == SkillType.ElementalOverload)
            {
                // Nova hits on others give barrier equal to 25% of the damage dealt: a 40-point
                // nova hit adds 10 barrier.
                OwnerCharacter.Stats.AddBarrier(totalAmount * 0.25f);
                return;
            }

            // Damage over time, reflected damage and non-stacking damage never add stacks.
            if ((damageInstance.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.NonStacking)) != 0)
                return;

            // Only the dominant damage type counts, and types other than the three elements are
            // ignored.
            switch (damageInstance.GetDominantType())
            {
                case DamageType.Fire:
                    _fireStacks++;
                    if (!OwnerCharacter.HasBuff(_fireBuff))
                        _fireBuff.ApplyBuff(); //Apply the buff on the first attack.
                    _fireBuff.CurrentStacks = _fireStacks; //Otherwise just update the instance

                    break;

                case DamageType.Frost:
                    _frostStacks++;
                    if (!OwnerCharacter.HasBuff(_frostBuff))
                        _frostBuff.ApplyBuff();
                    _frostBuff.CurrentStacks = _frostStacks;

                    break;

                case DamageType.Lightning:
                    _lightningStacks++;
                    if (!OwnerCharacter.HasBuff(_lightningBuff))
                        _lightningBuff.ApplyBuff();
                    _lightningBuff.CurrentStacks = _lightningStacks;

                    break;
            }
        }

        private void TriggerNova(DamageType novaType)
        {
            // Any novaType other than the three elements leaves this null; Tick only passes those
            // three.
            S_DamageRange damageToApply = null;
            VFXEffect vfxEffect = VFXEffect.FireNova;
            SetInUse(true);
            switch (novaType)
            {
                case DamageType.Fire:
                    vfxEffect = _VFXFireNova;
                    damageToApply = _fireNovaDamage;
                    break;

                case DamageType.Frost:
                    vfxEffect = _VFXFrostNova;
                    damageToApply = _frostNovaDamage;
                    break;

                case DamageType.Lightning:
                    vfxEffect = _VFXLightningNova;
                    damageToApply = _lightningNovaDamage;
                    break;
            }

            // Flat bonus from character level: at 0.5 per level, a level-10 owner adds 5 through
            // the range's + operator.
            float levelMultiplier = _bonusDamagePerCharacterLevel * OwnerCharacter.Stats.Level;
            damageToApply += levelMultiplier;
            
            Transform t = OwnerCharacter.transform;
            S_VFXManager.PlayEffect(vfxEffect, t.position + Vector3.up * 0.4f, _areaOfEffect, OwnerCharacter.IsPlayer);

            var grow = S_CombatManager.GetAreaGrow();

            // NonStacking here, plus the ElementalOverload owner skill, keeps nova damage from
            // feeding the stacks.
            DamageFlag flags = DamageFlag.Skill | DamageFlag.NonStacking | DamageFlag.AreaOfEffect;
            var scaledDamageRanges = OwnerCharacter.Stats.ScaleDamageWithStats(damageToApply, false, flags);
            var damageInstance = new S_Damage(OwnerCharacter, scaledDamageRanges, 0f, t.position, true, flags, SkillType.ElementalOverload);
                    
            // The area grows from 0 out to _areaOfEffect over 0.25 time units, the same radius the
            // visual uses.
            grow.Init(t.position, 0f, _areaOfEffect, 0.25f, OwnerCharacter, damageInstance);
        }

        /// <summary>
        /// The tooltip adds three nova damage strings, fire, frost and lightning, after the base
        /// strings.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                var ret = new System.Collections.Generic.List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                ret.Add(_fireNovaDamage.ToStringWithDamageType().ColorToNewLevel());
                ret.Add(_frostNovaDamage.ToStringWithDamageType().ColorToNewLevel());
                ret.Add(_lightningNovaDamage.ToStringWithDamageType().ColorToNewLevel());
                return ret.ToArray();
            }

            var list = new System.Collections.Generic.List<string>(base.FormatCurrentLevelLocalization(includeBonuses));

            // Same level bonus as TriggerNova, multiplied by each element's damage increase, so
            // the tooltip follows the nova damage formula.
            float levelMultiplier = _bonusDamagePerCharacterLevel * OwnerCharacter.Stats.Level;
            S_DamageRange fireDamage = (_fireNovaDamage + levelMultiplier) *
                                       OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_fireNovaDamage.Type);
            S_DamageRange frostDamage = (_frostNovaDamage + levelMultiplier) *
                                        OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_frostNovaDamage.Type);
            S_DamageRange lightningDamage = (_lightningNovaDamage + levelMultiplier) *
                                            OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(
                                                _lightningNovaDamage.Type);

            list.Add(fireDamage.ToStringWithDamageType().ColorToNewLevel());
            list.Add(frostDamage.ToStringWithDamageType().ColorToNewLevel());
            list.Add(lightningDamage.ToStringWithDamageType().ColorToNewLevel());
            return list.ToArray();
        }
    }
}
