/*
 * On each direct hit the owner deals to another character, has a chance to fire a stab at that
 * character. The stab deals a multiple of the owner's current attack damage in a box reaching out
 * from the owner. OnDamageDealt filters the triggering hit and rolls the proc chance. Fire plays
 * the stab effect and starts a box sweep that carries the damage. Range, area and effect come from
 * the config, while proc chance and damage multiplier follow the skill level.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Impact : S_SkillInstance
    {
        private VFXEffect _vfxEffect;

        private float _procChance;

        private float _range;

        private float _area;

        private float _attackDamageMultiplier;

        public S_Skill_Impact(S_Character character, SO_SkillConfig_Impact config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _vfxEffect = config.VfxEffect;
            _range = config.Range;
            _area = config.Area;
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            SO_SkillConfig_Impact.ImpactLevel nextLevel = _currentLevel as SO_SkillConfig_Impact.ImpactLevel;
            _procChance = nextLevel.ProcChance;
            _attackDamageMultiplier = nextLevel.DamageMultiplier;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
        }

        private void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount)
        {
            // Damage the owner deals to itself never procs.
            if(target == OwnerCharacter)
            {
                return;
            }

            // Fire's own damage carries OnHit, so this filter keeps the stab's hits from setting
            // off more stabs; damage-over-time and reflected hits are excluded as well.
            if(damageInstance.Flags.HasFlag(DamageFlag.Dot) || damageInstance.Flags.HasFlag(DamageFlag.Reflected) || damageInstance.Flags.HasFlag(DamageFlag.OnHit))
            {
                return;
            }

            // The base chance is passed to the owner's stats, which make the roll.
            if (OwnerCharacter.Stats.ShouldProc(_procChance))
            {
                Fire(target);
                SetInUse(true);
            }
        }

        public void Fire(S_Character target)
        {
            if(target == null)
            {
                return;
            }

            Transform owner = OwnerCharacter.transform;
            // The normalized direction runs from owner to target, and both effect and sweep start
            // at the owner, so the stab reaches _range along it whatever the target's distance.
            Vector3 direction = (target.transform.position - owner.position).normalized;

            S_VFX_StabAttack stabAttack = S_VFXManager.GetFirstAvailable(_vfxEffect) as S_VFX_StabAttack;
            stabAttack.Play(owner.position + Vector3.up * .6f, direction, _range, _area, .4f);

            S_BoxSweep sweep = S_CombatManager.GetBoxSweep();
            DamageFlag flags = DamageFlag.Skill | DamageFlag.OnHit;
            // The current attack's ranges are scaled by stats first and then by the multiplier; if
            // CalculateAttackDamage yields 10–20 and the multiplier is 1.5, the sweep carries
            // 15–30.
            S_DamageRange[] totalDamage = OwnerCharacter.Stats.CalculateAttackDamage(OwnerCharacter.Stats.CurrentAttack.DamageRanges, flags).Scale(_attackDamageMultiplier);
            S_Damage damage = new S_Damage(OwnerCharacter, totalDamage, 0, OwnerCharacter.transform.position, true, flags, SkillType);                 
            sweep.Init(owner.position, direction, _area, _area, 0, _range, .4f, OwnerCharacter, damage);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            string[] localization = base.FormatCurrentLevelLocalization(includeBonuses);
            // The first line shows the proc chance as adjusted by the owner's stats instead of the
            // base chance.
            localization[0] = OwnerCharacter.Stats.CalculateProcChance(_procChance).FormatStringPercentage().ColorToNewLevel();

            return localization;
        }
    }
}
