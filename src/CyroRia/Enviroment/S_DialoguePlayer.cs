/*
 * Starts a configured dialogue now or after a delay, fires OnDialogueStarted, then watches the
 * dialogue controller until it reports no dialogue running, pointing the camera at an optional
 * hint point meanwhile and firing OnDialogueCompleted at the end.
 */
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{

    public class S_DialoguePlayer : MonoBehaviour
    {
        [SerializeField] private SO_DialogueDescriptor targetDialogueOnPrompt;
        [SerializeField] private Transform cameraHintPoint;

        public UnityEvent OnDialogueStarted;
        public UnityEvent OnDialogueCompleted;

        private Coroutine _delayedStartC;

        public void StartDialogueWithDelay(float delay)
        {
            // A new delayed request replaces a pending one, so only the latest delay counts.
            if (_delayedStartC != null)
                StopCoroutine(_delayedStartC);

            _delayedStartC = StartCoroutine(DelayedStartIE(delay));
        }

        private IEnumerator DelayedStartIE(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Cleared so the handle refers only to a delay that is still pending.
            _delayedStartC = null;
            StartDialogue();
        }

        public void StartDialogue()
        {
            OnDialogueStarted?.Invoke();

            S_UI_DialogueController.StartDialogue(targetDialogueOnPrompt);

            StartCoroutine(DelayedInteractIE());
        }

        IEnumerator DelayedInteractIE()
        {
            if (cameraHintPoint != null)
                S_CameraController.RegisterTransform(cameraHintPoint, 0.3f);

            // Polled each frame until the controller's running flag is false.
            yield return new WaitUntil(() => { return S_UI_DialogueController.DialogueRunning == false; });

            if (cameraHintPoint != null)
                S_CameraController.UnregisterTransform(cameraHintPoint);

            OnDialogueCompleted?.Invoke();
        }
    }
}
