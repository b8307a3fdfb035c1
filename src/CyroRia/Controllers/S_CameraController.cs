/*
 * Drives the follow camera. Each frame it eases a focus point toward the player, pulls that point
 * toward registered helper transforms and toward enemies within 15 units, then places the rig
 * behind the focus along its forward axis at the scroll-controlled distance. Init must run first,
 * because it builds the lists and sets the static _instance that every static method goes through.
 * Scrolling also sets the pitch from ScrollAngleCurve and sends a 0..1 distance to FMOD. Shakes
 * are queued as S_CameraShaker objects, and their summed offsets move the child camera object; the
 * audio listener is placed at the player.
 */
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.PlayerInput;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

namespace CyroRia.Controllers
{
    public class S_CameraController : MonoBehaviour
    {
        /// <summary>
        /// Assigned only in Init. Every static method dereferences it, so calling any of them
        /// before Init throws.
        /// </summary>
        public static S_CameraController _instance;
        [SerializeField] private Camera mainCam;
        [SerializeField] private SO_CameraSettings cameraSettings;
        [SerializeField] private Transform anchor;
        [SerializeField] private GameObject audioListener;
        [SerializeField] private Transform cameraObject;
        [SerializeField] private CinemachineCamera mainVC;
        // Distance Looks
        private float relativeFollowValue => (desiredFollowDistance - cameraSettings.MinCameraDistance) /
                                             (cameraSettings.MaxCameraDistance - cameraSettings.MinCameraDistance);

        private Vector3 defaultDesiredLoc;
        private Vector3 desiredLoc;
        private Vector3 desiredVel;
        private Transform target;
        private S_Character _characterTarget;
        private float fmodCameraDistance;
        private List<S_Character> _enemies;
        public List<Transform> _targetTransforms;
        private List<float> _targetTransformsWeight;
        private int enemiesCount;
        /// <summary>
        /// currentFollowDistance eases toward desiredFollowDistance every frame, and scrolling
        /// changes only the desired value.
        /// </summary>
        private float currentFollowDistance, desiredFollowDistance, cameraOffsetLerp;
        /// <summary>
        /// Static, so one proxy is shared across instances. While it exists, Update and
        /// GetCurrentDistanceToTarget use it instead of the target.
        /// </summary>
        private static Transform _playerProxy;
        /// <summary>
        /// Subtracted from the target position each frame when placing the proxy.
        /// </summary>
        private Vector3 _proxyOffset;
        private Vector3 _lastCharacterPosition;
        /// <summary>
        /// Blend from 0 to 1, where 0 gives CameraFOV and 1 gives IdlingCameraFOV, shaped by
        /// FovTransitionCurve.
        /// </summary>
        private float _idlingFovValue;

        /// <summary>
        /// Starts fully zoomed out at MaxCameraDistance. The first focus point is seeded that
        /// distance ahead along the rig's forward axis.
        /// </summary>
        public void Init()
        {
            _instance = this;
            _enemies = new List<S_Character>();
            _shakers = new List<S_CameraShaker>();
            _targetTransforms = new List<Transform>();
            _targetTransformsWeight = new List<float>();
            currentFollowDistance = desiredFollowDistance = cameraSettings.MaxCameraDistance;
            desiredLoc = defaultDesiredLoc = transform.position + transform.forward * currentFollowDistance;
            // The distance starts at the maximum, so relativeFollowValue is 1 here and the pitch
            // is the curve's value at 1.
            desiredInclination = cameraSettings.ScrollAngleCurve.Evaluate(relativeFollowValue);

            // Applied at once so the rig starts at the curve pitch instead of easing there from
            // its scene rotation.
            var rot = Quaternion.Euler(desiredInclination, desiredYrotation, 0);
            transform.rotation = rot;
            S_InputManager.IngameContext.Zoom.performed += OnScroll;
        }
        
        private void OnScroll(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // A positive reading zooms in by 5 units. Zero or negative readings zoom out by 5.
            if (context.ReadValue<float>() > 0)
            {
                // With limits of 40 and 70, zooming in from 42 gives 37, which clamps to 40.
                desiredFollowDistance = 
                    Mathf.Clamp(desiredFollowDistance - 5, cameraSettings.MinCameraDistance, cameraSettings.MaxCameraDistance);
            }
            else
            {
                desiredFollowDistance =
                    Mathf.Clamp(desiredFollowDistance + 5, cameraSettings.MinCameraDistance, cameraSettings.MaxCameraDistance);
            }

            // With limits of 40 and 70, a distance of 55 gives (55-40)/30 = 0.5 as the curve
            // input.
            desiredInclination = cameraSettings.ScrollAngleCurve.Evaluate(relativeFollowValue);

            var distScale = Mathf.InverseLerp(cameraSettings.MinCameraDistance, cameraSettings.MaxCameraDistance, desiredFollowDistance);
            // FMOD receives 0 at MinCameraDistance and 1 at MaxCameraDistance; a distance of 55 in
            // 40..70 sends 0.5.
            fmodCameraDistance = Mathf.Lerp(0, 1, distScale);
            RuntimeManager.StudioSystem.setParameterByName("CameraDistance", fmodCameraDistance);
        }

        /// <summary>
        /// Creates the shared proxy object on first use and otherwise reuses it. In both cases it
        /// snaps the proxy to the current target, so a target must be attached.
        /// </summary>
        public static Transform UsePlayerProxy()
        {
            if (_playerProxy == null)
            {
                var go = new GameObject("PlayerProxy");
                _playerProxy = go.transform;
            }

            _playerProxy.transform.position = _instance.target.position;
            return _playerProxy;
        }

        /// <summary>
        /// Needs an existing proxy. For example, a target at (10,0,0) and a proxy at (4,0,0) store
        /// (6,0,0), and Update then keeps the proxy 6 units behind the target on x.
        /// </summary>
        public static void SetProxyOffset(Vector3 currentTargetPosition)
        {
            _instance._proxyOffset = currentTargetPosition - _playerProxy.position;
        }

        /// <summary>
        /// Needs an existing proxy. After this runs, Update and GetCurrentDistanceToTarget fall
        /// back to the target itself.
        /// </summary>
        public static void ClearProxy()
        {
            Destroy(_playerProxy.gameObject);
            _playerProxy = null;
        }

        /// <summary>
        /// Duplicates are ignored. enemiesCount mirrors the list size because the Update loop
        /// bounds on it.
        /// </summary>
        public static void RegisterEnemy(S_Character enemy)
        {
            if(!_instance._enemies.Contains(enemy))
            {
                _instance._enemies.Add(enemy);
                _instance.enemiesCount = _instance._enemies.Count;
            }
        }

        public static void UnregisterEnemy(S_Character enemy)
        {
            if (_instance._enemies.Contains(enemy))
            {
                _instance._enemies.Remove(enemy);
                _instance.enemiesCount = _instance._enemies.Count;
            }
        }

        /// <summary>
        /// The weight goes into a parallel list at the same index. Registering the same transform
        /// again keeps the first weight.
        /// </summary>
        public static void RegisterTransform(Transform target, float weight = 0.3f)
        {
            if (!_instance._targetTransforms.Contains(target))
            {
                _instance._targetTransforms.Add(target);
                _instance._targetTransformsWeight.Add(weight);
            }
        }

        public static void UnregisterTransform(Transform target)
        {
            if (_instance._targetTransforms.Contains(target))
            {
                // The weight is removed by index before the transform, so both lists stay aligned.
                _instance._targetTransformsWeight.RemoveAt(_instance._targetTransforms.IndexOf(target));
                _instance._targetTransforms.Remove(target);
            }
        }

        /// <summary>
        /// Writes through _instance, so it sets the shared instance's target. When the character
        /// dies, the camera lets go of it and drops all tracked targets.
        /// </summary>
        public void AttachToPlayer(S_Character target)
        {
            _instance.target = target.transform;
            _instance._characterTarget = target;
            target.OnDeath.AddListener(ReleaseFromTarget);
            target.OnDeath.AddListener(ClearAllTargets);
        }

        public void ReleaseFromTarget()
        {
            _instance.target = null;
            _instance._characterTarget = null;
            // The fallback focus is set 10 units back along forward from the last focus. Update
            // eases toward it once the target is null.
            defaultDesiredLoc = desiredLoc - transform.forward * 10;
        }

        /// <summary>
        /// Empties every tracking list and resets the count, so nothing pulls the view until it is
        /// registered again.
        /// </summary>
        public void ClearAllTargets()
        {
            _targetTransforms.Clear();
            _targetTransformsWeight.Clear();
            _enemies.Clear();
            enemiesCount = 0;
        }
        /// <summary>
        /// Pitch in degrees. Init and every scroll overwrite it from ScrollAngleCurve.
        /// </summary>
        private float desiredInclination =  50;
        private void Update()
        {
            if(_characterTarget != null)
            {
                // Idling raises the blend by 1/FovTransitionTime per second, and stopping lowers
                // it at a fixed 1 per second. With a time of 2, reaching the idle FOV takes 2 s
                // and returning takes 1 s.
                if (_characterTarget.AnimationController.Idling)
                {
                    _idlingFovValue += Time.deltaTime / cameraSettings.FovTransitionTime;
                }
                else
                {
                    _idlingFovValue -= Time.deltaTime;
                }
                // Clamped so the curve input stays within 0..1.
                _idlingFovValue = Mathf.Clamp01(_idlingFovValue);
                mainVC.Lens.FieldOfView = Mathf.Lerp(cameraSettings.CameraFOV, cameraSettings.IdlingCameraFOV, cameraSettings.FovTransitionCurve.Evaluate(_idlingFovValue));
            }

            var rot = Quaternion.Euler(desiredInclination, desiredYrotation, 0);
            // Lerping by Time.deltaTime closes a fraction of the remaining angle each frame, so
            // the turn slows as it nears the target instead of running at a fixed speed.
            transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime);
            Vector3 desiredLocation = desiredLoc;
            if (target != null)
            {
                desiredLocation = target.position;
                // A proxy, when present, replaces the target as the follow point.
                if (_playerProxy != null)
                {
                    _playerProxy.transform.position = target.position - _proxyOffset;
                    desiredLocation = _playerProxy.position;
                }
                // Saved before the helper and enemy offsets so the 15-unit enemy check and the
                // velocity lead measure from the player's own spot.
                Vector3 playerLocation = desiredLocation;

                if (_characterTarget != null)
                {
                    // Velocity is smoothed at rate 3 per second. It only feeds the lead used when
                    // enemies are registered.
                    desiredVel = Vector3.Lerp(desiredVel, _characterTarget.Velocity,
                        Time.deltaTime * 3);
                }
                else
                {
                    desiredVel = Vector3.zero;
                }
                
                // The offset from the focus to the average helper position is scaled by the sum of
                // all weights. For example, one helper 10 units east with weight 0.3 shifts the
                // focus 3 east, and two such helpers at 0.3 each shift it 6. With no helpers the
                // offset stays zero.
                Vector3 avrgTargets = new Vector3();
                var targetTransformCount = _targetTransforms.Count;
                float weight = 0;
                for (int i = 0; i < targetTransformCount; i++)
                {
                    avrgTargets += _targetTransforms[i].position;
                    weight += _targetTransformsWeight[i];
                }
                if (targetTransformCount > 0)
                {
                    avrgTargets /= targetTransformCount;
                    avrgTargets -= desiredLocation;
                }
                
                desiredLocation = desiredLocation + avrgTargets * weight;
                if (enemiesCount > 0)
                {
                    if (cameraOffsetLerp > 0)
                    {
                        cameraOffsetLerp -= Time.deltaTime * 0.5f;
                    }
                    else
                    {
                        cameraOffsetLerp = 0;
                    }
                    Vector3 sum = new Vector3();
                    float maxDistFromCenter = 0;
                    int closeEnemiesCount = 0;
                    for (int i = 0; i < enemiesCount; i++)
                    {
                        // Destroyed enemies are removed in place, and i steps back so the next
                        // entry is not skipped.
                        if (_enemies[i] == null)
                        {
                            _enemies.RemoveAt(i);
                            enemiesCount = _enemies.Count;
                            i--;
                            continue;
                        }
                        Vector3 diff = _enemies[i].transform.position - playerLocation;
                        if (diff.magnitude > 15)
                        {
                            continue;
                        }
                        // Each close enemy adds its position plus one frame of its movement. Both
                        // terms are scaled by 1 minus cameraOffsetLerp.
                        sum += _enemies[i].transform.position * (1-cameraOffsetLerp);
                        sum += _enemies[i].Velocity * Time.deltaTime * (1 - cameraOffsetLerp);
                        closeEnemiesCount++;
                        var magnitude = Vector3.Project(diff, transform.right).magnitude;
                        var magnitudeY = Vector3.Project(diff, transform.up).magnitude;
                        if (magnitude > maxDistFromCenter || magnitudeY > maxDistFromCenter)
                        {
                            maxDistFromCenter = Mathf.Max(magnitude, magnitudeY) * (1 - cameraOffsetLerp);
                        }
                    }
                    // The extra 1 counts the focus point itself in the average. For example, two
                    // close enemies give a divisor of 3 over the focus plus both enemies.
                    closeEnemiesCount = Mathf.Max(closeEnemiesCount + 1, 1);
                    // With cameraOffsetLerp at 0, the blend weight is 0.2, so the result is 80% of
                    // that average plus the helper offset and 20% of the pre-enemy focus.
                    desiredLocation = Vector3.Lerp((desiredLocation + sum) / closeEnemiesCount + avrgTargets, desiredLocation, Mathf.Clamp01(cameraOffsetLerp + 0.2f));
                    // Then moves halfway toward a point half the smoothed velocity ahead of the
                    // player.
                    desiredLocation = Vector3.Lerp(desiredLocation, Vector3.Lerp(playerLocation, playerLocation + desiredVel, 0.5f), 0.5f);
                }
            }
            else
            {
                desiredLocation = defaultDesiredLoc;
            }

            // Distance and focus both ease at rate 2 per second. Because the rig sits
            // currentFollowDistance back along its forward axis, zoom and pitch changes move it
            // around the same focus.
            currentFollowDistance = Mathf.Lerp(currentFollowDistance, desiredFollowDistance, Time.deltaTime * 2);
            desiredLoc = Vector3.Lerp(desiredLoc, desiredLocation, Time.deltaTime * 2);
            transform.position = desiredLoc + transform.forward * -currentFollowDistance;
            
            // Shake moves only the child camera object locally, so the rig's follow position is
            // unaffected.
            cameraObject.localPosition = ShakersOffset();
            if (_characterTarget != null)
            {
                // Cached so that ShakeCameraAtLocation can measure from the player's last known
                // position.
                _lastCharacterPosition = _characterTarget.transform.position;
            }
            setAudioListenerPosition();
        }

        /// <summary>
        /// Advances every shaker by one frame and sums the offsets of those still running. Expired
        /// shakers are removed in place, and the index steps back.
        /// </summary>
        private Vector2 ShakersOffset()
        {
            Vector2 offset = Vector2.zero;
            for (int i = 0; i < _shakers.Count; i++)
            {
                bool isAlive = _shakers[i].Tick(Time.deltaTime);
                if (isAlive)
                {
                    offset += _shakers[i].Offset;
                }
                else
                {
                    _shakers.RemoveAt(i);
                    i--;
                }
            }
            return offset;
        }

        private List<S_CameraShaker> _shakers;

        /// <summary>
        /// The new shaker is summed from the next Update on. S_InputManager.StartRumble is also
        /// called with the same intensity.
        /// </summary>
        public static void ShakeCamera(float intensity, float duration)
        {
            _instance._shakers.Add(new S_CameraShaker(_instance.cameraSettings, intensity, duration));
            S_InputManager.StartRumble(intensity, intensity, 0.5f);
        }

        /// <summary>
        /// For example, if FalloffWithDistance gives 0.5 at 12 units, a shake of intensity 2 that
        /// far from the player is queued at 1.
        /// </summary>
        public static void ShakeCameraAtLocation(Vector3 origin, float intensity, float duration)
        {
            float distance = (_instance._lastCharacterPosition - origin).magnitude;
            float falloff = _instance.cameraSettings.FalloffWithDistance.Evaluate(distance);
            ShakeCamera(intensity * falloff, duration);
        }


        void setAudioListenerPosition()
        {
            if (_characterTarget != null)
            {
                // The listener sits 1 unit above the player but takes the camera's rotation.
                audioListener.transform.position = _characterTarget.transform.position + Vector3.up;
                audioListener.transform.rotation = mainCam.transform.rotation;
            }
        }
        /// <summary>
        /// The first call snaps the rig's yaw immediately. Later calls only change the yaw that
        /// Update eases toward.
        /// </summary>
        public static void SetDesiredYRotation(float desiredRot)
        {
            if (!_instance.desiredYRotationSet)
            {
                _instance.desiredYRotationSet = true;
                _instance.transform.rotation = Quaternion.Euler(_instance.transform.rotation.eulerAngles.x, desiredRot, _instance.transform.rotation.eulerAngles.z);
            }
            _instance.desiredYrotation = desiredRot;
        }

        public static float CurrentDesiredRotation => _instance.desiredYrotation;

        public static Transform GetCurrentWorldTransform()
        {
            return _instance.transform;
        }

        /// <summary>
        /// The proxy takes priority over the target, and the result is zero when neither exists.
        /// </summary>
        public static Vector3 GetCurrentDistanceToTarget()
        {
            if(_playerProxy != null)
            {
                return _playerProxy.position - _instance.transform.position;
            }
            if (_instance.target != null)
            {
                return _instance.target.position - _instance.transform.position;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// When PlayerIsSafe, this returns this controller's camera, or Camera.main if there is no
        /// instance. Otherwise it returns S_DarknessArenaController.Cam.
        /// </summary>
        public static Camera ActiveCamera => S_DarknessArenaController.PlayerIsSafe ? _instance != null ? _instance.mainCam : Camera.main : S_DarknessArenaController.Cam;

        private float desiredYrotation;
        private bool desiredYRotationSet;
        /// <summary>
        /// Removes the scroll handler that Init subscribed.
        /// </summary>
        private void OnDestroy()
        {
            S_InputManager.IngameContext.Zoom.performed -= OnScroll;
        }
    }
}
