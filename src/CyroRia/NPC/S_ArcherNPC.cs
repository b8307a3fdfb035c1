/*
 * Turns the archer's prompted dialogue, timed barks, trigger collider and light on together when
 * the BeginningOfTheEnd prophecy card is completed, and all off otherwise; the check runs once, in
 * Start.
 */
using CyroRia.Compendium;
using CyroRia.Enviroment;
using UnityEngine;

namespace CyroRia.NPC
{
    public class S_ArcherNPC : MonoBehaviour
    {
        [SerializeField]
        private S_PromptedDialogue dialogue;

        [SerializeField]
        private S_TimedBarks barks;

        [SerializeField]
        private SphereCollider trigger;

        [SerializeField]
        private SO_CompendiumConfig _compendiumConfig;

        [SerializeField]
        private GameObject light;
        
        void Start()
        {
            if(S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.BeginningOfTheEnd))
            {
                dialogue.enabled = barks.enabled = trigger.enabled = true;
                light.SetActive(true);
            }
            else
            {
                dialogue.enabled = barks.enabled = trigger.enabled = false;
                light.SetActive(false);
            }
        }

        /// <summary>
        /// Each call advances the configured compendium entry's progress; nothing here limits how
        /// often it runs.
        /// </summary>
        public void AddToCompendium()
        {
            S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);
        }
    }
}
