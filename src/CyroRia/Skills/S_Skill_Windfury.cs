/*
 * On each hit the owner lands on another character, except damage-over-time or reflected hits,
 * Windfury rolls its proc chance. A success queues a strike 0.25 seconds later at a random
 * horizontal offset around the target's position. Tick counts the queue down, and Fire plays the
 * VFX and starts an area damage effect scaled by the owner's stats at fire time. Death listeners
 * stop pending effects if the owner dies, and they are removed again when each effect ends.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Windfury : S_SkillInstance
    {
        private float _area;
        private float _procChance;
        private S_DamageRange _damageRange;
        private VFXEffect _vfxEffect;
        /// <summary>
        /// Parallel to _queue: index i holds the strike position for timer i. Both lists are added
        /// to and removed from together.
        /// </summary>
        private List<float> _queue;
        private List<Vector3> _positionQueue;
        
        public S_Skill_Windfury(S_Character character, SO_SkillConfig_Windfury config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _area = config.Area;
            _vfxEffect = config.VfxEffect;
            _queue = new List<float>();
            _positionQueue = new List<Vector3>();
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

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            // The level data is cast to WindfuryLevel, so this config's levels must be of that
            // type. The damage range is cloned so the stat scaling done in Fire works on this
            // instance's copy.
            SO_SkillConfig_Windfury.WindfuryLevel windfuryLevel = (SO_SkillConfig_Windfury.WindfuryLevel) _currentLevel;
            _procChance = windfuryLevel.ChanceToApplyOnHit;
            _damageRange = windfuryLevel.DamageRange.Clone();
        }


        private void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount)
        {
            if (target == OwnerCharacter) return;
            // Either flag set skips the proc roll, so damage-over-time ticks and reflected damage
            // cannot trigger further strikes.
            if ((damageInstance.Flags & (DamageFlag.Dot | DamageFlag.Reflected)) != 0) return;
            if (OwnerCharacter.Stats.ShouldProc(_procChance))
            {
                _queue.Add(0.25f);
                // Projecting a random unit-sphere point onto the horizontal plane gives an offset
                // of at most 1 unit, with no vertical component, around the target.
                _positionQueue.Add(target.transform.position 
                                   + Vector3.ProjectOnPlane(Random.onUnitSphere, Vector3.up));
                SetInUse(true);
            }
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            // When a timer expires, the strike fires and both entries are removed. The i-- keeps
            // the loop from skipping the entry that shifts into slot i. For example, with timers
            // [0.05, 0.1] and a 0.1 second delta, both fire in one Tick.
            for (int i = 0; i < _queue.Count; i++)
            {
                _queue[i] -= timeDelta;
                if (_queue[i] <= 0f)
                {
                    Fire(_positionQueue[i]);
                    _queue.RemoveAt(i);
                    _positionQueue.RemoveAt(i);
                    i--;
                }
            }
        }

        public void Fire(Vector3 position)
        {
            Transform transform = OwnerCharacter.transform;
            // The VFX sits 0.1 units above the strike position, sized by _area. The final argument
            // tells the VFX manager whether the owner is the player.
            IPoolableVFX windfuryVFX = S_VFXManager.PlayEffect(_vfxEffect, position + Vector3.up * 0.1f, _area, OwnerCharacter.IsPlayer);
            var grow = S_CombatManager.GetAreaGrow();
            var damageFlag = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            // Damage is scaled with the owner's stats at fire time, not when the proc was rolled.
            var scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, damageFlag);
            // The damage instance's position is the owner's, while the area itself is placed at
            // the queued strike position.
            var damageInstance = new S_Damage(OwnerCharacter,
                                              scaledRanges,
                                              0f,
                                              transform.position,
                                              flag: damageFlag,
                                              ownerSkill: global::SkillType.Windfury);
            grow.Init(position, 0f, _area,0.25f, OwnerCharacter, damageInstance);
            // If the owner dies, these listeners stop the area and the VFX. They are removed when
            // the area finishes or the VFX is disposed, so they do not pile up on OnDeath across
            // procs.
            OwnerCharacter.OnDeath.AddListener(grow.Stop);
            OwnerCharacter.OnDeath.AddListener(windfuryVFX.Stop);
            grow.OnFinished.AddListener(() =>
            {
                OwnerCharacter.OnDeath.RemoveListener(grow.Stop);
            });
            windfuryVFX.OnDisposed.AddListener(() =>
            {
                OwnerCharacter.OnDeath.RemoveListener(windfuryVFX.Stop);
            });
            SetInUse(true);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            // With bonuses requested, this returns exactly two entries: the stat-adjusted proc
            // chance as a percentage and the damage range multiplied by the owner's damage
            // increase for its type. Otherwise, or without an owner, the base level values are
            // used.
            if (!includeBonuses || OwnerCharacter == null)
                return base.FormatCurrentLevelLocalization(includeBonuses);
            
            S_DamageRange scaledDamageWithStats = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);
            return new[]
            {
                OwnerCharacter.Stats.CalculateProcChance(_procChance).FormatStringPercentage().ColorToNewLevel(),
                scaledDamageWithStats.ToStringWithDamageType().ColorToNewLevel()
            };
        }
    }
}
