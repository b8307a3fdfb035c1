/*
 * Configures a spike skill and builds its description values from its own fields.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "SO_SkillConfig_Porcupine", menuName = "Scriptable Objects/SO_SkillConfig_Porcupine")]
    public class SO_SkillConfig_Porcupine : SO_SkillConfig
    {
        /// <summary>
        /// Returns the spike count and then the damage per armor point, so the defaults give "5"
        /// and the formatted 0.5; AngleBetweenSpikes is not included.
        /// </summary>
        public override string[] GetDescriptionDetails()
        {
            return new string[]
            {
                SpikesCount.ToString(),
                DamagePerPointOfArmor.FormatDecimalValue()
            };
        }

        [SerializeField] public int SpikesCount = 5;
        [SerializeField] public float AngleBetweenSpikes = 20;
        [SerializeField] public float DamagePerPointOfArmor = 0.5f;
    }
}
