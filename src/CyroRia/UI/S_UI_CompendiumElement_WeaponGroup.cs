/*
 * Header for a group of weapons; SetTitle shows the translation of "Proficiency_" joined with the
 * weapon type's enum name.
 */
using UnityEngine;
using CyroRia;
using TMPro;

namespace CyroRia.UI
{
    public class S_UI_CompendiumElement_WeaponGroup : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Title;
        public GameObject Content;
        [HideInInspector]
        public CompendiumWeaponType WeaponType;

        public void SetTitle(CompendiumWeaponType weaponType)
        {
            Title.text = ("Proficiency_"+weaponType).GetTranslation();
        }
    }
}
