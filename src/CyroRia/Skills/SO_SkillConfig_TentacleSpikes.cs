/*
 * Adds a missile type, an attack index and a spike count to SO_SkillConfig, and makes the asset
 * creatable from the editor's create menu.
 */
namespace CyroRia.Skills {

    using UnityEngine;

    [CreateAssetMenu(fileName = "SO_SkillConfig_TentacleSpikes", menuName = "Scriptable Objects/SO_SkillConfig_TentacleSpikes")]
    public class SO_SkillConfig_TentacleSpikes : SO_SkillConfig {
        public MissileType MissileType;

        public int AttackIndex;
        public int SpikesCount;
    }
}
