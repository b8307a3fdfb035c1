/*
 * Serializable proficiency entry that pairs the inherited proficiency with a weapon category.
 */
using UnityEngine;

[System.Serializable]
public class S_ProficiencyWeapon : S_ProficiencyBase
{
    public WeaponProficiency WeaponType;
}
