/*
 * Moves a gate mesh between a closed and an open pose. It either slides the mesh along local down
 * or up, or rotates it about Y, driven by a 0 to 1 progress value shaped by separate open and
 * close curves. OpenGate and CloseGate switch the target state at once, toggle the blocking
 * collider, can save the state by object name through S_WorldManager, and can pull camera focus.
 * Update then steps progress toward the target and calls Reposition each frame. Start restores the
 * saved state, unless OpenGateInstant already ran, and snaps the mesh to its resting pose.
 */
using CyroRia.Characters;
using CyroRia.Controllers;
using CyroRia.World;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_Gate : MonoBehaviour
    {
        [SerializeField]
        private bool InitiallyOpen = false;
        [SerializeField]
        private float travelDepth = 1;
        [SerializeField]
        private float openAngle = 90;

        [SerializeField]
        private AnimationCurve openCurve;
        [SerializeField]
        private AnimationCurve closeCurve;

        [SerializeField]
        private float openSpeed = 1;

        [SerializeField]
        private bool traverse = false;

        [SerializeField]
        private bool reverseDirection = false;

        [SerializeField]
        private Collider gateCollider;

        [SerializeField]
        private Transform gateMesh;

        [SerializeField]
        private ParticleSystem openedSystem;

        [SerializeField]
        private bool notifyCamera = false;

        [SerializeField]
        private float cameraNotifyWeight = 0.3f;

        [SerializeField]
        private CinemachineCamera virtualCamera; // if you have a camera at gate already use this

        /// <summary>
        /// When set, the open state is written and read under the GameObject's name, so saved gates
        /// sharing a name share one entry.
        /// </summary>
        [SerializeField]
        private bool saveStateInRun;

        private bool open;
        /// <summary>
        /// Current animation progress, from 0 (closed pose) to 1 (open pose). open is the target
        /// this value moves toward.
        /// </summary>
        private float opening;
        /// <summary>
        /// Set by OpenGateInstant so that a later Start does not overwrite the instant open with
        /// the initial or saved state.
        /// </summary>
        private bool _externallyOpened;

        public UnityEvent OnLoadOpened, gateOpened, gateClosed, OnCameraReleased;

        private void Start()
        {
            if (!_externallyOpened)
            {
                open = InitiallyOpen;
                if (saveStateInRun)
                {
                    if (S_WorldManager.GateSaved(gameObject.name))
                    {
                        open = S_WorldManager.IsGateOpen(gameObject.name);
                        if (open)
                        {
                            OnLoadOpened.Invoke();
                        }
                    }
                }
            }

            // Snaps progress to the end that matches the state, so the gate appears at rest on
            // load with no animation.
            opening = open ? 1 : 0;
            Reposition();

            // The collider blocks passage only while the gate is closed.
            gateCollider.enabled = !open;
        }

        public void OpenGateWithDelay()
        {
            StartCoroutine(OpenGateWithDelayIE());
        }

        private System.Collections.IEnumerator OpenGateWithDelayIE()
        {
            yield return new WaitForSeconds(3);
            OpenGate();
        }

        public void OpenGate()
        {
            if (!open)
            {
                if (openedSystem != null)
                {
                    openedSystem.Play();
                }

                if (notifyCamera)
                {
                    // Uses the gate's own virtual camera when one is assigned and the player is
                    // not in combat. Otherwise it registers the gate with the camera controller,
                    // and during combat this happens only for weights under 0.5. For example, the
                    // default 0.3 still registers in combat.
                    if (virtualCamera != null && !S_Player_Character.instance.InCombat)
                    {
                        virtualCamera.gameObject.SetActive(true);
                    }
                    else if (!S_Player_Character.instance.InCombat || cameraNotifyWeight < 0.5f)
                    {
                        S_CameraController.RegisterTransform(transform, cameraNotifyWeight);
                    }
                }
                // Only the target flips here; the mesh moves over the following frames in Update.
                // The collider is disabled immediately, before the motion finishes.
                open = true;
                gateCollider.enabled = !open;
                if (saveStateInRun)
                {
                    S_WorldManager.SaveGateState(gameObject.name, open);
                }
                gateOpened.Invoke();
            }
        }

        public void OpenGateInstant()
        {
            open = true;
            gateCollider.enabled = !open;

            // Positions the mesh at the fully open pose immediately and sets opening to its end.
            opening = 1;
            float depth = openCurve.Evaluate(1);

            if (traverse)
            {
                gateMesh.localPosition = (reverseDirection ? Vector3.up : Vector3.down) * depth * travelDepth;
            }
            else
            {
                gateMesh.localRotation = Quaternion.Euler(0, (reverseDirection ? -openAngle : openAngle) * depth, 0);
            }
            if (saveStateInRun)
            {
                S_WorldManager.SaveGateState(gameObject.name, open);
            }
            // This path plays no particles, takes no camera focus and does not invoke gateOpened.
            _externallyOpened = true;
        }

        public void CloseGate()
        {
            if (open)
            {

                if (openedSystem != null)
                {
                    openedSystem.Play();
                }

                if (notifyCamera)
                {
                    if (virtualCamera != null && !S_Player_Character.instance.InCombat)
                    {
                        virtualCamera.gameObject.SetActive(true);
                    }
                    else if (!S_Player_Character.instance.InCombat || cameraNotifyWeight < 0.5f)
                    {
                        S_CameraController.RegisterTransform(transform, cameraNotifyWeight);
                    }
                }
                open = false;
                gateCollider.enabled = !open;
                if (saveStateInRun)
                {
                    S_WorldManager.SaveGateState(gameObject.name, open);
                }
                gateClosed.Invoke();

            }
        }

        private void Reposition()
        {
            float depth = 0;

            if (open)
            {
                // The curve is picked by the target state, so opening and closing can ease
                // differently. Both are read with the same progress value, where 1 means fully
                // open.
                depth = openCurve.Evaluate(opening);
            }
            else
            {
                depth = closeCurve.Evaluate(opening);
            }

            if (traverse)
            {
                // For example, a depth of 0.5 with travelDepth 2 gives a localPosition of (0, -1,
                // 0), or (0, 1, 0) when reversed.
                gateMesh.localPosition = (reverseDirection ? Vector3.up : Vector3.down) * depth * travelDepth;
            }
            else
            {
                gateMesh.localRotation = Quaternion.Euler(0, (reverseDirection ? -openAngle : openAngle) * depth, 0);
            }
        }

        private void Update()
        {
            if (open)
            {
                if (opening < 1)
                {
                    // With openSpeed 1, a full open or close takes one second.
                    opening += Time.deltaTime * openSpeed;
                    if (opening >= 1)
                    {
                        opening = 1;
                        if (openedSystem != null)
                        {
                            openedSystem.Stop();
                        }
                        // At the end of the motion, the camera focus taken in OpenGate or
                        // CloseGate is released and OnCameraReleased fires, but only when
                        // notifyCamera is set.
                        if (notifyCamera)
                        {
                            if (virtualCamera != null)
                            {
                                virtualCamera.gameObject.SetActive(false);
                            }
                            S_CameraController.UnregisterTransform(transform);
                            OnCameraReleased.Invoke();
                        }
                    }
                    Reposition();
                }
            }
            else if (opening > 0)
            {
                // Closing runs the same progress backwards. A close that starts mid-opening
                // therefore reverses from the current pose instead of jumping.
                opening -= Time.deltaTime * openSpeed;
                if (opening <= 0)
                {
                    opening = 0;
                    if (openedSystem != null)
                    {
                        openedSystem.Stop();
                    }
                    if (notifyCamera)
                    {
                        if (virtualCamera != null)
                        {
                            virtualCamera.gameObject.SetActive(false);
                        }
                        S_CameraController.UnregisterTransform(transform);
                        OnCameraReleased.Invoke();
                    }
                }
                Reposition();
            }
        }
    }
}
