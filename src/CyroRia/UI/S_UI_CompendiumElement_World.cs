/*
 * Compendium element that shows a localized name in place of an icon and sets no rarity border.
 * Its Init repeats the base version's button and event wiring. Clicks, new-entry events and
 * threshold progress therefore drive the marker and the unlock state exactly as in the base
 * element.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroRia.Compendium;
using CyroRia.Inventory;
using TMPro;
using I2.Loc;

namespace CyroRia.UI
{
    public class S_UI_CompendiumElement_World : S_UI_CompendiumElement
    {
        [SerializeField] private TextMeshProUGUI _nameText;

        /// <summary>
        /// Replaces the base Init entirely, so the base Icon and Border are never set for this
        /// element.
        /// </summary>
        public override void Init(SO_CompendiumConfig config)
        {
            _name = config.Name;
            _config = config;
            _nameText.text = LocalizationManager.GetTranslation(config.Name);
            bool hideNewSprite = !S_AccountManager.IsNewCompendiumInfoAvailable(_name);
            SetIndicatorState(!hideNewSprite);

            Button.onClick.AddListener(() =>
            {
                S_AccountManager.CompendiumInfoSeen(_name);
                SetIndicatorState(false);
                S_CompendiumEvents.ElementSelected(config);
                S_UI_CompendiumScreen.RemoveNewEntry(_name);
            });

            S_CompendiumEvents.SubscribeToNewEntry((name ) =>
            {
                if (name == _name)
                {
                    SetIndicatorState(true);
                    SetUnlocked();
                }
            });

            S_CompendiumEvents.SubscribeToCompendiumEntryUpdated((name, progress) =>
            {
                if(name == _name)
                {
                    // As in the base element, index 0 is skipped and only an exact threshold match
                    // sets the marker.
                    for(int i = 1; i < config.Description.Length; i++)
                    {
                        if (progress == config.Description[i].Threshold)
                        {
                            S_AccountManager.SetCompendiumInfoAvailable(_name);
                            SetIndicatorState(true);
                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Shows the name text where the base element shows the icon; SetLocked hides it again and
        /// shows the placeholder.
        /// </summary>
        public override void SetUnlocked()
        {
            _isUnlocked = true;
            IconEmpty.gameObject.SetActive(false);
            _nameText.gameObject.SetActive(true);
            Button.interactable = true;
        }

        public override void SetLocked()
        {
            _isUnlocked = false;
            IconEmpty.gameObject.SetActive(true);
            _nameText.gameObject.SetActive(false);
            Button.interactable = false;
        }
    }
}
