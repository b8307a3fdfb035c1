/*
 * Runs a timed state. EnterState fades the panel in and starts a coroutine that raises OnFinished
 * through LeaveState after two seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.MainMenu {
    public class S_MM_GameStarting : MonoBehaviour, IMMState {
        [SerializeField] private S_UI_FadeInOut _holder;
        public UnityEvent OnFinished;

        public S_MM_Manager.State ScreenState() { return S_MM_Manager.State.GameStarting; }

        public void Init() { OnFinished ??= new UnityEvent(); }

        public void EnterState() {
            _holder.FadeIn();

            StartCoroutine(DelayedLoadIE());
        }

        private IEnumerator DelayedLoadIE() {
            // WaitForSeconds follows Time.timeScale, so a time scale of 0 holds the state here.
            yield return new WaitForSeconds(2f);

            LeaveState();
        }

        public void LeaveState() { OnFinished.Invoke(); }

        public UnityEvent OnStateFinished() { return OnFinished; }
    }
}
