/*
 * Forwards a SplineAnimate's completion as OnAnimationComplete. It can also snap a transform under
 * this object so it rides the spline. With notifyCamera set and the player out of combat, it
 * registers itself with the camera controller for the ride and unregisters when the animation
 * completes.
 */
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;
using CyroRia.Controllers;

namespace CyroRia.Enviroment
{
    public class S_SplineAnimateEvents : MonoBehaviour
    {
        [SerializeField]
        SplineAnimate splineAnimate = default;

        [SerializeField]
        bool notifyCamera = default;

        [SerializeField]
        Transform transformToAttach = default;

        [SerializeField]
        string firstTimeCompletedName = default;

        public UnityEvent OnAnimationComplete;

        void Start()
        {
            splineAnimate.Completed += AnimationComplete;

            if (transformToAttach != null)
            {
                transformToAttach.SetParentAndSnap(transform);
            }

            // When firstTimeCompletedName is set, camera registration happens only the first time
            // ever, because the name is stored in the account's permanent completed list before
            // registering.
            if (notifyCamera && !S_Player_Character.instance.InCombat)
            {
                if (!string.IsNullOrEmpty(firstTimeCompletedName))
                {
                    if (S_AccountManager.IsCompletedPermanently(firstTimeCompletedName)) return;
                    S_AccountManager.AddToPermanentCompletedList(firstTimeCompletedName);
                }

                S_CameraController.RegisterTransform(transform, 1f);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the SplineAnimate from calling back into a destroyed component.
            splineAnimate.Completed -= AnimationComplete;
        }

        void AnimationComplete()
        {
            OnAnimationComplete.Invoke();

            if (notifyCamera)
            {
                S_CameraController.UnregisterTransform(transform);
            }
        }
    }
}
