/*
 * A passive skill that adds its level's stats to the owner while subscribed and removes them on
 * unsubscribe. Changing the level swaps in a fresh clone of that level's stats. Unsubscribing
 * removes whichever array _stats holds at that moment.
 */
using CyroRia.Characters;
using CyroRia.Stats;

namespace CyroRia.Skills {
    public class S_Skill_Ricochet : S_SkillInstance {
        private S_Stat[] _stats;

        public S_Skill_Ricochet(S_Character character, SO_SkillConfig_PassiveStatIncrease config, int desiredLevel) : base(character, config, desiredLevel) {
            _stats = config.Levels[0].Stats.CloneStats();
        }
        public override void SubscribeActions() {
            base.SubscribeActions();
            OwnerCharacter.Stats.AddStats(_stats);
        }
        public override void UnsubscribeActions() {
            base.UnsubscribeActions();
            OwnerCharacter.Stats.RemoveStats(_stats);
        }
        public override void SetCurrentSkillLevel(int level) {
            base.SetCurrentSkillLevel(level);
            _stats = ((SO_SkillConfig_PassiveStatIncrease.PassiveStatLevel)_currentLevel).Stats.CloneStats();
        }
    }
}
