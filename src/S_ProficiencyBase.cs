/*
 * Serializable base holding a proficiency kind; the subclasses add an equipment category.
 */
using UnityEngine;

[System.Serializable]
public class S_ProficiencyBase
{
    public ProficiencyType Proficiency;
}
