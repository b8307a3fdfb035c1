/*
 * Asset describing an item set: its name, an item cap and two bonus lists, each entry keyed by the
 * number of items it requires and granting base attributes and stats.
 */
using UnityEngine;
using CyroRia.Stats;

[CreateAssetMenu(fileName = "Set", menuName = "Items/Set Definition")]
public class SO_SetDefinition : ScriptableObject
{
    [System.Serializable]
    public class SetBonus
    {
        public int ItemsRequired;

        public CyroRia.Stats.S_BaseStat[] BaseAttributes;
        public CyroRia.Stats.S_Stat[] Stats;
        public SkillType Skill;
    }

    /// <summary>
    /// Same threshold and stat arrays as SetBonus, but with no skill.
    /// </summary>
    [System.Serializable]
    public class ItemSetBonus
    {
        public int ItemsRequired;

        public CyroRia.Stats.S_BaseStat[] BaseAttributes;
        public CyroRia.Stats.S_Stat[] Stats;
    }

    [SerializeField]
    public int MaxItems;
    [SerializeField]
    public string SetName;

    [SerializeField]
    public SetBonus[] SetBonuses;

    [SerializeField]
    public ItemSetBonus[] ItemSetBonuses;
}
