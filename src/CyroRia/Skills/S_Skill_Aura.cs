/*
 * While its owner is in combat, grants a configured buff to allies within a radius and re-scans
 * every half second. A dictionary records each buffed ally so that no ally gets a second instance
 * from this aura. The first scan also starts a caster VFX attached to the owner. Entering combat
 * triggers a scan. When the owner dies or the skill is unsubscribed, every recorded buff is
 * removed, the map is cleared and the VFX is stopped.
 */
using System.Collections.Generic;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Aura : S_SkillInstance
    {
        private VFXEffect _casterVFX;
        private float _radius;
        private SO_BaseBuff _buff;
        private EnemyType[] _allowedEnemyTypes;
        
        private float _tickTimer;

        /// <summary>
        /// Entries are only added during scans and only dropped in OnAuraEnd. An ally that leaves
        /// the radius keeps its buff until the aura ends.
        /// </summary>
        private Dictionary<S_Character, S_BaseBuffInstance> _buffs;
        private IPoolableVFX _activeVFX;

        public S_Skill_Aura(S_Character character, SO_SkillConfig_Aura config, int desiredLevel) 
            : base(character, config, desiredLevel)
        {
            _casterVFX = config.VFXEffect;
            _radius = config.Radius;
            _buff = config.Buff;
            _allowedEnemyTypes = config.AllowedEnemyTypes;
            _buffs = new Dictionary<S_Character, S_BaseBuffInstance>();
            
            SetBaseLevel(desiredLevel);
            SetCurrentSkillLevel(desiredLevel);
            SetIsReady(true);
            UpdateIconVisuals();
        }
        
        /// <summary>
        /// The aura has no cooldown or stacks, so the icon is always shown as ready, full and at
        /// zero stacks.
        /// </summary>
        private void UpdateIconVisuals()
        {
            SetIsReady(true);
            SetFillAmount(1.0f);
            SetTotalStacks(0);
        }
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnCombatEnter.AddListener(OnAuraStart);
            OwnerCharacter.OnDeath.AddListener(OnAuraEnd);
        }
        
        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnCombatEnter.RemoveListener(OnAuraStart);
            OwnerCharacter.OnDeath.RemoveListener(OnAuraEnd);    
            // Buffs are removed here so they do not outlive the skill. _activeVFX is cleared after
            // being stopped so that a later ApplyInRange requests a fresh effect.
            OnAuraEnd();
            _activeVFX = null;
        }

        private void OnAuraStart()
        {
            ApplyInRange();
            _tickTimer = 0.0f;
        }

        private void OnAuraEnd()
        {
            foreach (var pair in _buffs)
            {
                pair.Value.RemoveBuff();
            }
            
            _buffs.Clear();
            
            if (_activeVFX != null)
            {
                _activeVFX.Stop();
            }
        }

        private void ApplyInRange()
        {
            var allies = S_CombatManager.GetAlliesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _radius);
            foreach (var ally in allies)
            {
                if (!_buffs.ContainsKey(ally))
                {
                    var buffValid = true;
                    // Characters of the enemy base type are buffed only if their EnemyType is in
                    // the allowed list. All other characters pass this check.
                    if (ally is S_Character_EnemyBase enemyBase)
                    {
                        buffValid = _allowedEnemyTypes.Contains(enemyBase.EnemyType);
                    }

                    // An ally that already has a buff of this type, from any source, is skipped
                    // and left out of the map, so it is checked again on every later scan.
                    if (ally.HasBuffOfType(_buff.BuffType))
                    {
                        buffValid = false;
                    }
                    
                    if (buffValid)
                    {
                        var instance = _buff.GetBuffInstance(SkillType, OwnerCharacter, ally);
                        instance.ApplyBuff();
                        _buffs.Add(ally, instance);
                    }
                }
            }

            // The caster effect is started once and parented to the owner so that it moves with
            // them.
            if (_activeVFX == null)
            {
                _activeVFX = S_VFXManager.PlayEffect(_casterVFX, OwnerCharacter.transform.position);
                _activeVFX.Transform.parent = OwnerCharacter.transform;
            }
        }
        
        /// <summary>
        /// The timer uses a strict greater-than check against 0.5 seconds and resets even outside
        /// combat. At about 60 frames per second, allies are re-scanned roughly every 30 frames.
        /// </summary>
        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            _tickTimer += timeDelta;
            if (_tickTimer > 0.5f)
            {
                if (OwnerCharacter.InCombat)
                {
                    ApplyInRange();
                }
                _tickTimer = 0.0f;
            }
        }
    }
}
