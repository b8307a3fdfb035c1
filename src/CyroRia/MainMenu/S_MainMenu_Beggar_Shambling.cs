/*
 * Gives each main-menu beggar a walk animation variant and a random animation offset when it
 * starts, and lets a controller set the material it shares with the others.
 */
using UnityEngine;

namespace CyroRia.MainMenu {
    public class S_MainMenu_Beggar_Shambling : MonoBehaviour {
        /// <summary>
        /// Static, so all beggars share it and each new one takes the next variant. The first roll
        /// gives 1–4 and is then incremented, with 5 wrapping to 1. For example, a roll of 4
        /// becomes 5, then 1, so WalkForward is 0; the next beggar gets 2, so WalkForward is 1.
        /// </summary>
        private static int walkCycle;

        private void Start() {
            if (walkCycle == 0) {
                walkCycle = Random.Range(1, 5);
            }

            walkCycle++;

            if (walkCycle == 5) {
                walkCycle = 1;
            }

            var animator = GetComponent<Animator>();

            animator.SetInteger("WalkForward", walkCycle - 1);
            animator.SetFloat("Offset", Random.value);
        }
        
        public void AssignMaterial(Material inst) {
            GetComponentInChildren<Renderer>(true).sharedMaterial = inst;
        }

        public void FootL() {
        }

        public void FootR() {
        }
    }
}
