/*
 * Counts the owner's attacks as skill stacks and, on reaching the configured count, breathes fire
 * in a cone in front of the owner. That cone is an area-grow effect that deals stat-scaled damage
 * and applies the configured debuffs to each character it hits. SetCurrentSkillLevel loads the
 * damage and damage-over-time for the current level, so it must run before Fire or the tooltip
 * formatting use them. Listeners on the owner's death stop the cone and its visual early, and each
 * listener is removed when its own effect ends.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using Unity.Services.Analytics;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_DragonsBreath : S_SkillInstance
    {
        private int _attacksToTrigger;
        private float _range;
        private float _angle;

        private S_DamageRange _damageRange;
        private S_DotInstance _dotDamage;
        private VFXEffect _vfxEffect;
        
        /// <summary>
        /// Each entry is cast to SO_DamageDebuff on hit, so every configured buff must be of that
        /// type.
        /// </summary>
        SO_BaseBuff[] _buffsAppliedOnHit;

        public S_Skill_DragonsBreath(S_Character character, SO_SkillConfig_DragonsBreath config, int desiredLevel) : 
            base(character, config, desiredLevel)
        {
            _attacksToTrigger = config.AttacksToTrigger;
            _range = config.Range;
            _angle = config.Angle;
            _vfxEffect = config.VfxEffect;
            _buffsAppliedOnHit = config.BuffsAppliedOnHit;
        }
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnAttack.AddListener(OnAttack);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnAttack.RemoveListener(OnAttack);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            // _currentLevel is set by the base call, so the cast must come after it.
            var currentLevel = (SO_SkillConfig_DragonsBreath.DragonsBreathLevel) _currentLevel;
            _damageRange = currentLevel.DamageRange.Clone();
            _dotDamage = currentLevel.DamageOverTime;
        }

        private void UpdateIconVisuals()
        {
            // Ready shows one attack before firing. With _attacksToTrigger = 4, three stacks make
            // ready true and fill 3 / 3 = 1; the fourth attack fires.
            SetIsReady(TotalStacks + 1 == _attacksToTrigger);
            SetFillAmount((float) TotalStacks / (_attacksToTrigger - 1));
        }

        private void OnAttack()
        {
            // The stack is added before the check, so the attack that reaches the threshold is the
            // one that fires.
            AddStack();

            if (TotalStacks >= _attacksToTrigger)
            {
                Fire();
                ResetStacks();
                SetInUse(true);
            }
            
            // Runs after any reset, so the icon reflects the stacks left after firing.
            UpdateIconVisuals();
        }

        public void Fire()
        {
            Transform t = OwnerCharacter.transform;

            // Raised 0.4 units so the breath starts above the owner's feet, pointing along the
            // owner's facing.
            IPoolableVFX fireBreathVFX =
                S_VFXManager.PlayEffect(_vfxEffect, t.position + Vector3.up * 0.4f, t.forward);

            var grow = S_CombatManager.GetAreaGrow();

            DamageFlag flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            
            var scaledDamageRanges =
                OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
            var damageInstance = new S_Damage(OwnerCharacter, scaledDamageRanges,
                0f, t.position, true, flags, SkillType);
            
            // Cone from the owner's position along forward, from 0 out to _range with spread
            // _angle, growing over 0.5 time units.
            grow.Init(t.position, t.forward, 0, _range, _angle, 0.5f, OwnerCharacter, damageInstance);
            grow.OnCharacterHit.AddListener((hitTarget) =>
            {
                // Every debuff carries this skill's level damage-over-time into the hit target.
                foreach (var buff in _buffsAppliedOnHit)
                {
                    (buff as SO_DamageDebuff).GetBuffInstance(SkillType.DragonsBreath, OwnerCharacter, hitTarget, _dotDamage)
                        .ApplyBuff();
                }
            });
            
            // If the owner dies while the cone is still growing, the cone and its visual stop at
            // once.
            OwnerCharacter.OnDeath.AddListener(grow.Stop);
            OwnerCharacter.OnDeath.AddListener(fireBreathVFX.Stop);
            
            // Each death listener is removed when its own effect finishes or is disposed, so a
            // later death does not stop an object that has already ended.
            grow.OnFinished.AddListener(() => OwnerCharacter.OnDeath.RemoveListener(grow.Stop));
            fireBreathVFX.OnDisposed.AddListener(() => OwnerCharacter.OnDeath.RemoveListener(fireBreathVFX.Stop));


        }

        /// <summary>
        /// Tooltip values with the owner's bonuses. Without bonuses, or with no owner, the base
        /// text is returned unchanged.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
                return base.FormatCurrentLevelLocalization(includeBonuses);
                
            S_DamageRange damageRange = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);
            // Scaling is done on the clone's Damage through ref and written back. The stored
            // _dotDamage is never assigned here.
            S_DotInstance dotInstance = _dotDamage.Clone();
            var damage = dotInstance.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref damage, DamageFlag.Skill);
            dotInstance.Damage = damage;
            
            return new[] {damageRange.ToStringWithDamageType().ColorToNewLevel(), dotInstance.ToStringWithDamageType().ColorToNewLevel()};
        }
    }
}
