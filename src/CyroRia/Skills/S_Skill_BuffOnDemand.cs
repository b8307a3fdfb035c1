/*
 * Casts a self-buff on request. DemandExecution starts a spell cast if the skill is ready and not
 * already casting. When the owner's OnSpellCast event fires, the buff is applied to the owner, a
 * VFX plays at the chest and the cooldown starts. Tick advances the timer until it reaches the
 * cooldown and then marks the skill ready again.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_BuffOnDemand : S_SkillInstance
    {
        private VFXEffect _vfxEffect;
        private SO_BaseBuff _buff;
        private float _cooldown;
        private float _cooldownTimer;
        private bool _casting;
        
        public S_Skill_BuffOnDemand(S_Character character, SO_SkillConfig_BuffOnDemand config, int desiredLevel = 1) : 
            base(character, config, desiredLevel)
        {
            _vfxEffect = config.VFXEffect;
            _buff = config.Buff;
            _cooldown = config.Cooldown;
            // The timer starts full, so the first use is available at once.
            _cooldownTimer = _cooldown;
            SetIsReady(true);
        }   
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnSpellCast.AddListener(OnSpellCast);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnSpellCast.RemoveListener(OnSpellCast);
        }
        
        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            // The timer stops at the cooldown. Between a demand and the cast landing it is not
            // reset, so Tick leaves IsReady false during the cast.
            if (_cooldownTimer < _cooldown)
            {
                _cooldownTimer += timeDelta;
                if (_cooldownTimer >= _cooldown)
                {
                    SetIsReady(true);
                }
            }
        }

        public override void DemandExecution()
        {
            // The _casting flag blocks a second cast request until OnSpellCast clears it.
            if (_casting)
            {
                return;
            }
            
            if (!IsReady)
            {
                return;
            }
            
            OwnerCharacter.CastSpell(0);
            SetIsReady(false);
            _casting = true;
        }
        
        /// <summary>
        /// This runs on every OnSpellCast event of the owner. It clears _casting and applies the
        /// buff each time.
        /// </summary>
        private void OnSpellCast()
        {
            _casting = false;
            var instance = _buff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
            instance.ApplyBuff();
            S_VFXManager.PlayEffect(_vfxEffect, OwnerCharacter.Chest.position);
            
            // With zero cooldown the skill becomes ready again as soon as the cast lands.
            if (_cooldown > 0.0f)
            {
                // Example: with a 10-second cooldown, Tick makes the skill ready again after 10
                // seconds of accumulated time.
                _cooldownTimer = 0.0f;
                SetIsReady(false);
            }
            else
            {
                SetIsReady(true);
            }
        }
    }
}
