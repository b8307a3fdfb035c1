/*
 * Serializable proficiency entry that pairs the inherited proficiency with an armor type.
 */
using UnityEngine;

[System.Serializable]
public class S_ProficiencyArmor : S_ProficiencyBase
{
    public ArmorType ArmorType;
}
