/*
 * Joins two stat arrays into one list of description strings. Each entry is the stat amount
 * formatted with FormatDecimalValue.
 */
using CyroRia.Stats;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_Executioner : SO_SkillConfig
    {
        public S_Stat[] ExecuteHitStats;
        public S_Stat[] StatsToAddPerExecution;

        /// <summary>
        /// The ExecuteHitStats entries fill the first slots, and the StatsToAddPerExecution entries
        /// follow. For example, two hit stats and one per-execution stat give three strings, with
        /// the per-execution value at index 2.
        /// </summary>
        public override string[] GetDescriptionDetails(){
            
            var result = new string[ExecuteHitStats.Length + StatsToAddPerExecution.Length];
            for (int i = 0; i < ExecuteHitStats.Length ; i++){
                result[i] = ExecuteHitStats[i].Amount.FormatDecimalValue();
            }
            for (int j = 0; j < StatsToAddPerExecution.Length ; j++){
                result[j+ExecuteHitStats.Length] = StatsToAddPerExecution[j].Amount.FormatDecimalValue();
            }
            return result;
        }
    }
}
