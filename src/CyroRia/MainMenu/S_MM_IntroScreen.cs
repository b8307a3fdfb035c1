/*
 * Runs the intro as a state. EnterState fades the logos in and back out over three seconds, and
 * LeaveState raises OnFinished.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.MainMenu {
    public class S_MM_IntroScreen : MonoBehaviour, IMMState {
        [SerializeField] private S_UI_FadeInOut   _holder;
        [SerializeField] private S_UI_FadeInOut   _logosHolder;
        public                   UnityEvent OnFinished;

        public S_MM_Manager.State ScreenState() { return S_MM_Manager.State.Intro; }

        public void Init() { OnFinished ??= new UnityEvent(); }

        public void EnterState() { _logosHolder.FadeInAndOutOver(3f); }

        public void LeaveState() { OnFinished.Invoke(); }

        public void HideWithoutEvents() {
            // RemoveAllListeners drops only listeners added from code, so listeners set in the
            // Inspector still run on a later LeaveState.
            OnFinished.RemoveAllListeners();
            _holder.FadeOut();
        }

        public UnityEvent OnStateFinished() { return OnFinished; }
    }
}
