/*
 * Counts the owner's critical hits as stacks and, once the configured number is reached, sends a
 * delayed astral shard at every registered enemy in range and at the character the owner faces.
 * SubscribeActions hooks OnCrit to the owner's crit event, and UnsubscribeActions removes it.
 * SetCurrentSkillLevel refreshes the per-level shard damage, which both Fire and the tooltip read.
 * Damage lands only when each shard's VFX reports impact, so hits arrive after a short random
 * delay.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_AstralShower : S_SkillInstance
    {
        private S_DamageRange _damageRange;
        private float _range;
        private int _critsThreshold;
        
        public S_Skill_AstralShower(S_Character character, SO_SkillConfig_AstralShower config, int desiredLevel = 1) 
            : base(character, config, desiredLevel)
        {
            _range = config.Range;
            // OnCrit compares the stack total against this value. A threshold of 1 fires on every
            // crit.
            _critsThreshold = config.CritsToTrigger;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnCritScored.AddListener(OnCrit);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnCritScored.RemoveListener(OnCrit);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            var castedConfig = _currentLevel as SO_SkillConfig_AstralShower.AstralShowerLevel;
            // Fire clones this range again before scaling it, so the value stored here stays the
            // unscaled per-level damage.
            _damageRange = castedConfig.ShardDamage.Clone();
        }

        private void OnCrit()
        {
            // With a threshold of 5, the fifth crit fires and resets the stacks. The icon is then
            // refreshed from zero stacks, so it is never shown as full after a volley.
            AddStack(0);
            if (TotalStacks >= _critsThreshold)
            {
                Fire();
                ResetStacks();
            }

            UpdateIconVisuals();
        }

        private void UpdateIconVisuals()
        {
            SetIsReady(TotalStacks >= _critsThreshold);
            // Example: 3 stacks with a threshold of 5 gives a fill of 0.6.
            SetFillAmount(Mathf.Clamp01(TotalStacks / (float)_critsThreshold));
        }

        private void Fire()
        {
            var enemiesInRange = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _range);

            // The faced character is added when it lies outside the range search, so the current
            // target is always struck even when it is farther away than _range. The array is
            // copied into a list because arrays cannot grow.
            if (OwnerCharacter.FacingCharacter != null && !enemiesInRange.Contains(OwnerCharacter.FacingCharacter))
            {
                var listWithFacingChar = new List<S_Character>(enemiesInRange);
                listWithFacingChar.Add(OwnerCharacter.FacingCharacter);
                enemiesInRange = listWithFacingChar.ToArray();
            }
            
            foreach (var enemy in enemiesInRange)
            {
                var flags = DamageFlag.Skill;
                var maxDmgRange = _damageRange.Clone( );
                var maxDmgs = OwnerCharacter.Stats.ScaleDamageWithStats(maxDmgRange, false, flags);
                // need separate damage instances, cant pool them because we need to not deal damage to dead units
                var dmgInstance = new S_Damage(OwnerCharacter, maxDmgs, 0.0f, enemy.transform.position, false, flags, SkillType);
                // Each shard VFX is parented one unit above its enemy so it follows that enemy. It
                // is played with a random value between 0.2 and 0.6, and the enemy takes the
                // prepared damage only when that shard's OnImpact fires.
                var vfxComp = S_VFXManager.GetFirstAvailable(VFXEffect.AstralShower) as S_VFX_AstralShower;
                vfxComp.transform.SetParent(enemy.transform);
                vfxComp.transform.localPosition = Vector3.up;
                vfxComp.Play(Random.Range(0.2f, 0.6f));
                vfxComp.OnImpact.AddListener(() => enemy.TakeDamage(dmgInstance));
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }
            
            // With bonuses requested, the tooltip shows the level's range multiplied by the
            // owner's damage increase multiplier for its damage type. Without an owner, it falls
            // back to base formatting.
            var modifiedDamageRange = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);
            var params1 = modifiedDamageRange.ToStringWithDamageType().ColorToNewLevel();
            return new[] {params1};
        }
    }
}
