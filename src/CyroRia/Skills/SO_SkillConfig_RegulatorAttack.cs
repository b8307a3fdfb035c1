/*
 * Adds a delay (default 0.5) and a visual effect choice to SO_SkillConfig.
 */
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills {
    public class SO_SkillConfig_RegulatorAttack : SO_SkillConfig {

        public float Delay = 0.5f;
        public VFXEffect VFXEffect = VFXEffect.Windfury;
    }
}
