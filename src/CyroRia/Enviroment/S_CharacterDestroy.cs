/*
 * On Awake, compares the account's selected character with the configured one and, depending on
 * characterSelected, fires OnDestroyed and destroys this object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.Enviroment
{
    public class S_CharacterDestroy : MonoBehaviour
    {
        [Tooltip("This object will be destroyed if the character is selected. " +
                 "By settings this checkbox to false, gameobject is deleted player is playing as any other character.")]
        [SerializeField] private bool characterSelected = true;
        [SerializeField] private PlayerCharacter character;

        public UnityEvent OnDestroyed;

        private void Awake()
        {
            bool shouldBeRemoved = S_AccountManager.SelectedCharacter() == character;
            // With characterSelected false the test inverts: the object goes away whenever any
            // other character is selected.
            if (!characterSelected)
                shouldBeRemoved = !shouldBeRemoved;

            if (shouldBeRemoved)
            {
                OnDestroyed?.Invoke();
                Destroy(gameObject);
            }
        }
    }
}
