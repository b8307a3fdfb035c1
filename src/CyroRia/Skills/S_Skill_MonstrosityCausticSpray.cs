/*
 * Each time the owner casts a spell, throws a caustic bomb toward a random point near the player.
 * When it lands, a damaging cloud trap is planted that lasts as long as the cloud's
 * damage-over-time. Tick only advances the cooldown timer and sets readiness from it. ThrowBomb
 * and ProjectileImpact are public, so a bomb can also be thrown or landed directly.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine.AI;
using System.Collections.Generic;
using UnityEngine.Events;


namespace CyroRia.Skills
{
    public class S_Skill_MonstrosityCausticSpray : S_SkillInstance
    {
        MissileType _missileType;

        float _cloudAreaOfEffect;
        S_DotInstance _cloudDamage;

        float _cooldown;
        float _cooldownTimer;

        List<S_Trap> _placedTraps;

        public S_Skill_MonstrosityCausticSpray(
            S_Character character, 
            SO_SkillConfig_MonstrostiyCausticSpray config, 
            int desiredLevel
        ) : base(character, config, desiredLevel)
        {
            _missileType = config.MissileType;

            _cloudAreaOfEffect = config.CloudAreaOfEffect;

            _cloudDamage = config.CloudDamage;

            _placedTraps = new List<S_Trap>();

            _cooldown = config.Cooldown;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnSpellCast.AddListener(Trigger);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnSpellCast.RemoveListener(Trigger);
        }

        public override void Tick(float timeDelta)
        {            
            base.Tick(timeDelta);

            float cooldown = CalculateCooldown(_cooldown);
            _cooldownTimer += timeDelta;

            if (_cooldownTimer >= cooldown)
            {
                SetIsReady(true);
            }
            else
            {
                SetIsReady(false);
            }
        }

        void Trigger()
        {
            Vector3 randomTargetPosition = S_Player_Character.instance.transform.position;
            // Projecting a vector of length 3 onto the ground plane gives a horizontal offset of
            // at most 3 units around the player.
            randomTargetPosition += Vector3.ProjectOnPlane(Random.onUnitSphere * 3.0f, Vector3.up);
            // The point is snapped to the nearest NavMesh position within 5 units. If there is
            // none, the raw offset point is used.
            if(NavMesh.SamplePosition(randomTargetPosition, out var hitResult, 5, NavMesh.AllAreas))
            {
                randomTargetPosition = hitResult.position;
            }
            // The small upward offset keeps the landing point just above the sampled ground.
            ThrowBomb(OwnerCharacter.Chest.position, randomTargetPosition + Vector3.up * 0.1f);
        }

        public void ThrowBomb(Vector3 originPosition, Vector3 targetPosition)
        {
            (S_CombatManager.LaunchProjectile(_missileType, originPosition, targetPosition, _cloudAreaOfEffect, OwnerCharacter.IsPlayer) as S_Projectile).OnLanded.AddListener(ProjectileImpact);
        }

        public void ProjectileImpact(Vector3 position)
        {
            // The trap lasts for exactly the cloud's DotDuration.
            S_CombatManager.PlantTrap(position, _cloudDamage, _cloudAreaOfEffect, 0.5f, _cloudDamage.DotDuration, true, TrapType.CausticBomb, OwnerCharacter, SkillType.CausticBomb);
        }
    }
}
