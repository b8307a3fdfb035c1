/*
 * Sets up a character model for the main menu. Init finds the player character and visuals
 * components on the same object, equips the initial gear and sets the fade speed. After that,
 * FadeIn, FadeOut and Update pass their calls to the visuals when a visuals component was found.
 * StartingSkills reads the character field, so it must not be read before Init has run.
 */
using CyroRia.Characters;
using CyroRia.Skills;
using UnityEngine;

namespace CyroRia.MainMenu {
    public class S_MM_Character : MonoBehaviour {
        private S_CharacterVisuals visuals;
        private S_Player_Character character;

        public SO_SkillConfig[] StartingSkills => character.ClassStartingSkills;

        public void Init() {
            character = GetComponent<S_Player_Character>();
            if (character != null) {
                character.EquipInitialGear(null);
            }

            visuals = GetComponent<S_CharacterVisuals>();
            if (visuals != null) {
                visuals.SetFadeSpeed(2.0f);
                // The visuals are initialised here only when the object has no player character
                // component.
                if (character == null) {
                    visuals.Init(null, false);
                }
            }
        }

        public void FadeIn() {
            if (visuals != null) {
                visuals.FadeIn();
            }
        }

        public void FadeOut() {
            if (visuals != null) {
                visuals.FadeOutInstantly();
            }
        }

        private void Update() {
            if (visuals != null) {
                visuals.Tick(Time.deltaTime);
            }
        }
    }
}
