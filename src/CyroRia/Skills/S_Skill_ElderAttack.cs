/*
 * Makes the owner's first attack bounce: each projectile that lands re-fires the same attack at
 * the player from just above the impact point. The bounce count is refilled each time an attack
 * animation starts and is spent one per landing.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;

namespace CyroRia.Skills
{
    public class S_Skill_ElderAttack : S_SkillInstance
    {
        private int _totalJumps;
        private int _jumpsRemaining;
        
        public S_Skill_ElderAttack(S_Character character, SO_SkillConfig_ElderAttack config, int desiredLevel) : base(character, config, desiredLevel)
        {
            // Only the total is set here. _jumpsRemaining stays zero until the first attack
            // animation.
            _totalJumps = config.Jumps;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.AnimationController.OnAttackAnim.AddListener(OnAttackAnim);
            // Hooks attack slot 0 only; missiles from other attacks never bounce.
            OwnerCharacter.Stats.GetAttack(0).OnMissileFired.AddListener(OnMissileFired);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.AnimationController.OnAttackAnim.RemoveListener(OnAttackAnim);
            OwnerCharacter.Stats.GetAttack(0).OnMissileFired.RemoveListener(OnMissileFired);
        }

        private void OnAttackAnim(SwingType attackAnim)
        {
            _jumpsRemaining = _totalJumps;
        }

        private void OnMissileFired(IMissile missile)
        {
            ((missile as S_Projectile).OnLanded).AddListener(OnMissileLanded);
        }

        private void OnMissileLanded(Vector3 impactPoint)
        {
            // With 2 jumps, a swing lands three projectiles in a row: the original plus two
            // bounces, each spending one jump.
            if (_jumpsRemaining > 0)
            {
                _jumpsRemaining--;

                S_Player_Character player = S_Player_Character.instance;

                if (player.Alive)
                {
                    S_Attack attack = OwnerCharacter.Stats.GetAttack(0);
                    // The target override only covers this one shot and is cleared straight after,
                    // so normal attacks pick their own targets again.
                    attack.OverrideTarget(player);
                    attack.OnAttackShoot(impactPoint + Vector3.up, attack.MissileType);
                    attack.OverrideTarget(null);
                }
            }
        }
    }
}
