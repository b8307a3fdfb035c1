/*
 * Adds a trigger condition, a reset condition and the stats granted per stack to SO_SkillConfig,
 * and lists those stats as description values.
 */
namespace CyroRia.Skills {

    using CyroRia.Stats;

    public class SO_SkillConfig_StackOnDeath : SO_SkillConfig {
        public enum TriggerCondition { None, OnEnemySlain }
        public enum ResetCondition { None, OnDamageTaken }

        public TriggerCondition StackTrigger;

        public ResetCondition ResetTrigger;

        public S_Stat[] StatsToAddPerStack;


        /// <summary>
        /// Produces one display string per stat, in array order. An empty stat array yields an
        /// empty result.
        /// </summary>
        public override string[] GetDescriptionDetails() {
            string[] details = new string[StatsToAddPerStack.Length];
            for (int i = 0; i < StatsToAddPerStack.Length; i++) {
                details[i] = StatsToAddPerStack[i].GetNumericalDisplay();
            }
            return details;
        }
    }
}
