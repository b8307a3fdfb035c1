/*
 * Base compendium description panel that shows the localised text of a config's first description
 * tier. Subclasses override one of the two overloads to append or replace the tiers gated by
 * progress.
 */
using I2.Loc;
using CyroRia.Compendium;
using TMPro;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_Description : MonoBehaviour
    {
        public TextMeshProUGUI Description;

        public virtual void SetDescription(SO_CompendiumConfig config)
        {
            // Reads tier 0 only, so Description must have at least one entry.
            Description.text = LocalizationManager.GetTranslation(config.Description[0].Description, true);
        }

        public virtual void SetDescription(SO_CompendiumConfig_SkillGroup config)
        {
            Description.text = LocalizationManager.GetTranslation(config.Description[0].Description, true);
            
        }
    }
}
