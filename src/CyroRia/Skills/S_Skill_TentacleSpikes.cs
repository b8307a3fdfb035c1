/*
 * Fires a fan of spike missiles from the owner's head when the owner makes the configured attack,
 * each aimed at a random point near the facing target and marked by a radius indicator. A
 * dictionary ties each missile to its indicator. Tick fills each indicator by how far its missile
 * has travelled, and a missile's hit deals the attack's area damage, completes and stops its
 * indicator, and drops the pair.
 */
using System.Collections.Generic;

using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;
using CyroRia.Stats;
using UnityEngine;
using UnityEngine.AI;

namespace CyroRia.Skills
{
    public class S_Skill_TentacleSpikes : S_SkillInstance
    {
        private const string AOE = "AOE";
        private const string FILL = "Fill";

        private int _attackIndex;
        private MissileType _missileType;
        private int _spikesCount;

        /// <summary>
        /// Created on the first attack and cleared at each new volley, so indicators for earlier
        /// missiles stop receiving Tick updates.
        /// </summary>
        private Dictionary<S_Missile, S_VFX_StoppableEffect> _activeRadiuses;

        public S_Skill_TentacleSpikes(S_Character character, SO_SkillConfig_TentacleSpikes config, int desiredLevel) :
            base(character, config, desiredLevel)
        {
            _missileType = config.MissileType;
            _attackIndex = config.AttackIndex;
            _spikesCount = config.SpikesCount;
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

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            if (_activeRadiuses == null)
                return;
            foreach (var kvp in _activeRadiuses)
            {
                // FILL follows the missile's PathTraveledRatio, filling the indicator as the
                // missile nears its target.
                kvp.Value.SetFloat(FILL, kvp.Key.PathTraveledRatio);
            }
        }

        private void OnAttack()
        {
            if (_activeRadiuses == null)
                _activeRadiuses = new Dictionary<S_Missile, S_VFX_StoppableEffect>(_spikesCount);
            
            // Only the configured attack index launches spikes; other attacks leave the current
            // indicators alone.
            if(OwnerCharacter.Stats.CurrentAttack.Index != _attackIndex)
                return;
            _activeRadiuses.Clear();
            var attack = OwnerCharacter.Stats.GetAttack(_attackIndex);
            var areaOfEffect = attack.GetSubattack(0).AreaOfEffect;
            Vector3 facingPos = OwnerCharacter.FacingCharacter != null ? OwnerCharacter.FacingTarget.transform.position :  OwnerCharacter.transform.position + OwnerCharacter.transform.forward * 8f;
            Vector3 origin = OwnerCharacter.Head.position;
            var baseDirection = -OwnerCharacter.transform.forward;
            int angleStep = 20;
            // Fan angles are 20 degrees apart: 3 spikes give a start of -20 and angles of -20, 0
            // and 20.
            int startAngle = -(_spikesCount - 1) / 2 * angleStep;
            for (int i = 0; i < _spikesCount; i++)
            {
                // Picks a random point within 4 units of the facing position, moved onto the
                // NavMesh if one is found within 5.
                Vector3 targetPos = facingPos + Random.onUnitSphere * 4f;
                if(NavMesh.SamplePosition(targetPos, out NavMeshHit hit, 5f, NavMesh.AllAreas))
                {
                    targetPos = hit.position;
                }
                var radiusInst = S_VFXManager.GetFirstAvailable(VFXEffect.AdjustableRadiusIndicator) as S_VFX_StoppableEffect;
                radiusInst.transform.position = targetPos;
                radiusInst.SetFloat(AOE, areaOfEffect);
                radiusInst.SetFloat(FILL, 0);
                radiusInst.Play();
                int angle = startAngle + i * angleStep;
                // Launched backward from the owner's facing, turned by the fan angle and tilted up
                // by adding Vector3.up.
                var direction = Quaternion.Euler(0, angle, 0) * baseDirection + Vector3.up;
                var flags = DamageFlag.Attack | DamageFlag.Skill | DamageFlag.Projectile;
                S_DamageRange rangeDamage = attack.DamageRanges[0].Clone();
                var calculatedDamageRange = OwnerCharacter.Stats.ScaleDamageWithStats(rangeDamage, false, flags);
                var dmgInst = new S_Damage(OwnerCharacter, calculatedDamageRange, 0, origin, false, flags, SkillType);
                var missile = S_CombatManager.LaunchMissile(_missileType, dmgInst, origin, targetPos, OwnerCharacter.Collider, OwnerCharacter.Stats.CurrentAttackRange) as S_Missile;
                missile.transform.forward = direction;
                // Forward and velocity are set after launch, replacing the launch direction.
                missile.RB.linearVelocity = direction * missile.ForwardSpeed;
                _activeRadiuses[missile] = radiusInst;
                missile.OnHit.AddListener((target) =>
                {
                    OwnerCharacter.OnAttackLanded.Invoke();
                    Vector3 position = target != null ?  target.transform.position : missile.Transform.position;
                    // Impact deals the attack's first subattack area damage at the target, or at
                    // the missile when no target is given.
                    attack.DealAreaDamageWithAttack(position, attack.GetSubattack(0));
                    radiusInst.SetFloat(FILL, 1f);
                    radiusInst.Stop();
                    _activeRadiuses.Remove(missile);
                });
            }
        }
    }
}
