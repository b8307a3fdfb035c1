/*
 * Character description panel that adds progress-gated lore after the base's tier 0 text.
 */
using I2.Loc;
using CyroRia.Compendium;
using CyroRia.Skills;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_Description_Characters : S_UI_CompendiumCategory_Description
    {
        public override void SetDescription(SO_CompendiumConfig config)
        {
            base.SetDescription(config);
            
            // Types other than friendly and enemy leave this empty, so a locked tier then shows
            // just ": " and the count.
            string lockedDescription = "";
            switch (config.Type)
            {
                case ECompendiumConfigType.CharacterFriendly:
                    lockedDescription = "Compendium/DescriptionLocked_Friendly".GetTranslation();
                    break;
                case ECompendiumConfigType.CharacterEnemy:
                    lockedDescription = "Compendium/DescriptionLocked_Enemy".GetTranslation();
                    break;
            }
            // Progress is keyed by the config's Name.
            int playerProgress = S_AccountManager.GetCompendiumEntryProgress(config.Name);

            // Tiers from index 1 are appended while progress meets their Threshold; the first
            // locked tier shows how many remain and stops. With progress 7 and thresholds 0, 5,
            // 10, 20, tiers 0 and 1 show, then the locked label with 3.
            for (int i = 1; i < config.Description.Length; i++)
            {
                if (playerProgress >= config.Description[i].Threshold)
                {
                    Description.text += "\n\n" + LocalizationManager.GetTranslation(config.Description[i].Description, true);
                }
                else
                {
                    int TotalToUnlock = config.Description[i].Threshold - playerProgress;
                    Description.text += "\n\n" + lockedDescription + ": " + TotalToUnlock.ToString();
                    break;
                }
            }
        }
    }
}
