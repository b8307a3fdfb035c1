/*
 * Skill-group description panel that rebuilds the whole text from progress-gated tiers and does
 * not call the base overload.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Compendium;
using CyroRia.Skills;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_Description_Skills : S_UI_CompendiumCategory_Description
    {
        public override void SetDescription(SO_CompendiumConfig_SkillGroup config)
        {
            // Progress is keyed by "SkillGroup_" followed by the group's name.
            int playerProgress = S_AccountManager.GetCompendiumEntryProgress("SkillGroup_"+config.SkillGroup.ToString());
            List<string> descriptions = new List<string>();
            string lockedDescription = LocalizationManager.GetTranslation("Compendium/DescriptionLocked_Skill");
            // Starts at tier 0, so even the first tier can be locked: with progress 0 and a first
            // threshold of 2, the panel shows only the locked label with 2.
            foreach (DescriptionTier description in config.Description)
            {
                //If unlocked, just display the entry
                if (playerProgress >= description.Threshold)
                {
                    descriptions.Add(LocalizationManager.GetTranslation(description.Description, true));
                }
                //If locked display how many remain to be unlocked
                else
                {
                    int TotalToUnlock = description.Threshold - playerProgress;
                    descriptions.Add(lockedDescription + ": " + TotalToUnlock.ToString());
                    break;
                }
            }
            // Joins the unlocked tiers and any single locked line with blank lines between them;
            // no tiers gives empty text.
            Description.text = string.Join("\n\n", descriptions);
        }
    }
}
