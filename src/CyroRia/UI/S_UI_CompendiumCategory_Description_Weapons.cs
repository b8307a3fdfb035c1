/*
 * Weapon description panel that appends progress-gated tiers after the base's tier 0 text, under
 * one weapon-specific locked label.
 */
using I2.Loc;
using CyroRia.Compendium;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_Description_Weapons : S_UI_CompendiumCategory_Description
    {
        public override void SetDescription(SO_CompendiumConfig config)
        {
            base.SetDescription(config);
            string lockedDescription = LocalizationManager.GetTranslation("Compendium/DescriptionLocked_Weapon");

            // As with characters, it appends each unlocked tier from index 1 and stops after the
            // first locked one, which shows Threshold minus progress.
            for (int i = 1; i < config.Description.Length; i++)
            {
                int TotalToUnlock = config.Description[i].Threshold - S_AccountManager.GetCompendiumEntryProgress(config.Name);
                //If unlocked, just display the entry
                if (S_AccountManager.GetCompendiumEntryProgress(config.Name) >= config.Description[i].Threshold)
                {
                    Description.text += "\n\n" + LocalizationManager.GetTranslation(config.Description[i].Description, true);
                }
                //If locked display how many remain to be unlocked
                else
                {
                    Description.text += "\n\n" + lockedDescription + ": " + TotalToUnlock.ToString();
                    break;
                }
            }
        }
    }
}
