/*
 * On every attack by the owner, fires a fan of thorn missiles behind the owner. Each missile seeks
 * a random enemy from those within 13 units, plus the character the owner faces. SubscribeActions
 * and UnsubscribeActions attach and detach the OnAttack handler. Each missile's damage is the
 * owner's Thorns stat times the configured per-point value, then scaled by the owner's stats.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Rosethorn : S_SkillInstance
    {
        private float _damagePerPointOfThorns;
        private int _spikesCount;

        public S_Skill_Rosethorn(S_Character character, SO_SkillConfig_Rosethorn config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _damagePerPointOfThorns = config.DamagePerPointOfThorns;
            _spikesCount = config.ThornsCount;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter?.OnAttack.AddListener(OnAttack);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter?.OnAttack.RemoveListener(OnAttack);
        }

        private void OnAttack()
        {
            SetInUse(true);
            Transform ownerTransform = OwnerCharacter.transform;
            var enemies = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, 13f);

            // The faced character joins the target pool even when it lies outside the 13-unit
            // search, so it can still be picked.
            if(OwnerCharacter.FacingCharacter != null && !enemies.Contains(OwnerCharacter.FacingCharacter))
            {
                var enemiesList = new List<S_Character>(enemies);
                enemiesList.Add(OwnerCharacter.FacingCharacter);

                enemies = enemiesList.ToArray();
            }

            // SetInUse has already run, so an attack with no targets still marks the skill in use
            // but launches nothing.
            if(enemies.Length == 0)
                return;

            Vector3 origin = ownerTransform.position + Vector3.up;
            // The negated forward makes the fan open behind the owner.
            Vector3 forward = -ownerTransform.forward;
            int angleBetweenSpikes = 20;
            // Integer division centres the fan for odd counts: 5 spikes give (5-1)/2 = 2, a first
            // angle of -40 and angles -40, -20, 0, 20, 40; 4 spikes give 1, so -20, 0, 20, 40.
            int firstAngle = -((_spikesCount - 1) / 2) * angleBetweenSpikes;
            
            for (int i = 0; i < _spikesCount; i++)
            {
                int angle = firstAngle + (i * angleBetweenSpikes);
                // Adding Vector3.up tilts each spike upward; dir is not normalized, so the launch
                // speed below is 20 times its length.
                Vector3 dir = Quaternion.Euler(0, angle, 0) * forward + Vector3.up;

                DamageFlag damageFlags = DamageFlag.Attack | DamageFlag.Skill | DamageFlag.Projectile;
                float skillDamage = _damagePerPointOfThorns * OwnerCharacter.Stats.GetStatAmount(StatType.Thorns);
                S_DamageRange initialDamageRange = new S_DamageRange(DamageType.Physical)
                {
                    MinValue = skillDamage,
                    MaxValue = skillDamage
                };

                S_DamageRange[] scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(initialDamageRange, false, damageFlags);
                S_Damage newDamage = new S_Damage(OwnerCharacter, scaledRanges, 0, ownerTransform.position, flag: damageFlags, ownerSkill: this.SkillType);

                // Each spike draws its own random target, so several spikes can seek the same
                // enemy.
                var missile = S_CombatManager.LaunchMissile(MissileType.Thorn, newDamage, origin, enemies.GetRandomItem(), OwnerCharacter.Collider, OwnerCharacter.Stats.CurrentAttackRange) as S_Missile;
                missile.transform.forward = dir * 5;
                missile.RB.linearVelocity = dir * 20;
            }            
        }
    }

}
