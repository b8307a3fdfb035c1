/*
 * A config asset with an area, a status effect and a proc chance. GetDescriptionDetails returns
 * only the proc chance, formatted with plain ToString.
 */
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Cinderstrike", menuName = "Skills/Fixed/Cinderstrike Config")]
    public class SO_SkillConfig_Cinderstrike : SO_SkillConfig{
        [SerializeField] public float AreaOfEffect;
        [SerializeField] public StatusEffect StatusEffect;
        [SerializeField] public float ProcChance;

        public override string[] GetDescriptionDetails(){
            return new[]{ProcChance.ToString()};
        }
    }
}
