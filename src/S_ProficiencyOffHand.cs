/*
 * Serializable proficiency entry that pairs the inherited proficiency with a holdable type.
 */
using UnityEngine;

[System.Serializable]
public class S_ProficiencyOffHand : S_ProficiencyBase
{
    public HoldableType HoldableType;
}
