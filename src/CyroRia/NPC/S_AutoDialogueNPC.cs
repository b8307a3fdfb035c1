/*
 * Starts a dialogue automatically when a non-trigger player collider enters. It picks the first
 * list entry whose Preventing consequence is absent and whose Required consequence is present,
 * skipping either check when its string is empty. The camera focuses on a set transform until
 * dialogue ends, and compendium progress is added afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Compendium;
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.UI;
using UnityEngine;

namespace CyroRia.NPC
{
    public class S_AutoDialogueNPC : MonoBehaviour
    {
        [SerializeField]
        private Transform transformToFocusOnWhileDialogueIsRunning;

        [SerializeField, HideInInspector]
        private SO_DialogueDescriptor[] dialogueToStartOnEnter;

        [SerializeField]
        private SO_CompendiumConfig _compendiumConfig;

        /// <summary>
        /// Nothing here records that a dialogue played, so re-entering starts one again unless its
        /// consequences have changed.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if(other.isTrigger)
                return;
            if(other.CompareTag("Player"))
            {
                for (int i = 0; i < dialogueToStartOnEnter.Length; i++)
                {
                    var dialogue = dialogueToStartOnEnter[i];
                    bool result = true;

                    if (result && dialogue.Preventing != string.Empty)
                        result = !S_AccountManager.ConsequenceExists(dialogue.Preventing);

                    if (result && dialogue.Required != string.Empty)
                        result = S_AccountManager.ConsequenceExists(dialogue.Required);

                    if (result)
                    {
                        S_CameraController.RegisterTransform(transformToFocusOnWhileDialogueIsRunning);
                        S_UI_DialogueController.StartDialogue(dialogueToStartOnEnter[i]);
                        StartCoroutine(WaitToFinish());

                        return;
                    }
                }
            }
        }

        private IEnumerator WaitToFinish()
        {
            yield return new WaitUntil(() =>
            {
                return !S_UI_DialogueController.DialogueRunning;
            });
            S_CameraController.UnregisterTransform(transformToFocusOnWhileDialogueIsRunning);

            // Runs after each finished dialogue, so every entry that plays adds another compendium
            // step.
            S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);
        }
    }
}
