/*
 * Shows a panel announcing a newly unlocked character. ShowCharacter builds the localized name and
 * class terms from the enum's name, picks the sprite at the enum's integer value, and then
 * activates the panel; Init and Finished hide it again.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_CharacterUnlockedDisplay : MonoBehaviour
    {
        [SerializeField] private Localize _newCharacterUnlocked_Name;
        [SerializeField] private Localize _newCharacterUnlocked_Class;
        [SerializeField] private Image _newCharacterUnlockedImage;
        [SerializeField] private Sprite[] _characterSprites;

        public void Init()
        {
            gameObject.SetActive(false);
        }

        public void ShowCharacter(PlayerCharacter character)
        {
            _newCharacterUnlocked_Name.SetTerm("Characters/Name_" + character.ToString());
            _newCharacterUnlocked_Class.SetTerm("Characters/Class_" + character.ToString());
            // _characterSprites must be ordered to match PlayerCharacter's integer values, and any
            // value at or past the array length throws IndexOutOfRangeException.
            _newCharacterUnlockedImage.sprite = _characterSprites[(int)character];
            gameObject.SetActive(true);
        }

        public void Finished()
        {
            gameObject.SetActive(false);
        }
    }
}
