/*
 * Applies a configured buff to the owner when an offhand action starts and removes it when that
 * action ends or when the skill is unsubscribed. Only the most recently applied buff instance is
 * tracked.
 */
using CyroRia.Buffs;
using CyroRia.Characters;

namespace CyroRia.Skills
{
    public class S_Skill_BuffOnChannel : S_SkillInstance
    {
        private SO_BaseBuff buffConfig;
        private S_BaseBuffInstance _activeBuff;
        
        public S_Skill_BuffOnChannel(S_Character character, SO_SkillConfig_BuffOnChannel config, int desiredLevel) : 
            base(character, config, desiredLevel)
        {
            buffConfig = config.BuffToApplyWhileChanneling;
        }
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnOffhandStart.AddListener(AddBuff);
            OwnerCharacter.OnOffhandEnd.AddListener(RemoveBuff);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            RemoveBuff();
            OwnerCharacter.OnOffhandStart.RemoveListener(AddBuff);
            OwnerCharacter.OnOffhandEnd.RemoveListener(RemoveBuff);
        }

        private void AddBuff()
        {
            // Each start creates a new instance and overwrites the reference, so only this latest
            // instance can be removed later.
            _activeBuff = buffConfig.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
            _activeBuff.ApplyBuff();
        }

        private void RemoveBuff()
        {
            // The buff is removed only while the owner still holds this exact instance, so a buff
            // that has already ended is not removed a second time.
            if (OwnerCharacter.HasBuff(_activeBuff))
            {
                _activeBuff.RemoveBuff();
            }
        }
    }
}
