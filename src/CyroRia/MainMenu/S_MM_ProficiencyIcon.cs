/*
 * An icon that shows one equipment proficiency and a hover panel describing it. SetProficiency
 * stores the level and shows the badge only for HighlyProficient. Selecting the icon builds
 * localized title and description texts, moves the hover holder, then raises OnHovered.
 * Deselecting raises OnLostFocus.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyroRia.MainMenu
{
    public class S_MM_ProficiencyIcon : S_MM_Button
    {
        [SerializeField] private GameObject _highlyProficientBadge;
        [SerializeField] private RectTransform _hoveredHolder;
        [SerializeField] private TextMeshProUGUI _masteryNameText;
        [SerializeField] private TextMeshProUGUI _masteryDescriptionText;
        
        public HoldableType HoldableType;
        public ArmorType ArmorType;
        public WeaponProficiency WeaponType;
        private ProficiencyType _proficiency;

        public UnityEvent OnHovered;
        public UnityEvent OnLostFocus;

        public void SetProficiency(ProficiencyType proficiency)
        {
            _highlyProficientBadge.SetActive(proficiency == ProficiencyType.HighlyProficient);
            _proficiency = proficiency;
        }

        protected override void Start()
        {
            base.Start();
        }

        public void SetHoverDescription()
        {
            // Proficient uses the Adept keys; any other value, including HighlyProficient, uses
            // the Master keys.
            string typeStr = _proficiency == ProficiencyType.Proficient ? LocalizationManager.GetTranslation("MainMenu/Proficiency_Adept") : LocalizationManager.GetTranslation("MainMenu/Proficiency_Master");
            string descriptionStr = _proficiency == ProficiencyType.Proficient ? LocalizationManager.GetTranslation("MainMenu/Proficiency_Adept_Description") : LocalizationManager.GetTranslation("MainMenu/Proficiency_Master_Description");
            string proficiencyIdentifier = "Proficiency_";
            // The first of HoldableType, ArmorType and WeaponType that is not None names the key,
            // in that order. For ArmorType X with the other two None the key is "Proficiency_X";
            // with all three None it stays "Proficiency_".
            if(HoldableType != HoldableType.None)
            {
                proficiencyIdentifier += HoldableType.ToString();
            }
            else if(ArmorType != ArmorType.None)
            {
                proficiencyIdentifier += ArmorType.ToString();
            }
            else if(WeaponType != WeaponProficiency.None)
            {
                proficiencyIdentifier += WeaponType.ToString();
            }

            proficiencyIdentifier = LocalizationManager.GetTranslation(proficiencyIdentifier);
            // The translated texts are used as format strings, and the translated proficiency name
            // fills their {0} placeholder.
            typeStr = string.Format(typeStr, proficiencyIdentifier);
            descriptionStr = string.Format(descriptionStr, proficiencyIdentifier);
            _masteryNameText.text = typeStr;
            _masteryDescriptionText.text = descriptionStr;
            
            // Position the hovered description holder above the icon
            RectTransform rect = this.GetComponent<RectTransform>();
            // For anchoredPosition (100, 20) and height 80 the holder goes to (100, 60).
            _hoveredHolder.anchoredPosition = rect.anchoredPosition + (Vector2.up * rect.sizeDelta.y / 2);
        }

        public override void Select()
        {
            base.Select();
            // The texts are filled before OnHovered fires, so its listeners see the new
            // description.
            SetHoverDescription();
            OnHovered.Invoke();
        }

        public override void Deselect()
        {
            base.Deselect();
            OnLostFocus.Invoke();
        }
    }
}
