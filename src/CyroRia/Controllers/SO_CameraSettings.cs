/*
 * Holds camera tuning values as an editor-created asset that S_CameraController and S_CameraShaker
 * read. It covers field-of-view blending, zoom limits with the pitch curve, and the curves and
 * speeds that shape camera shake.
 */
using UnityEngine;

namespace CyroRia.Controllers
{
    [CreateAssetMenu(fileName = "Camera Settings", menuName = "Configs/Camera Settings")]
    public class SO_CameraSettings : ScriptableObject
    {


        [SerializeField] public AnimationCurve FovTransitionCurve;
        /// <summary>
        /// Update divides frame time by this value. With 2, the idle blend takes two seconds to
        /// reach IdlingCameraFOV.
        /// </summary>
        [SerializeField] public float FovTransitionTime;

        /// <summary>
        /// Evaluated at the zoom position, where 0 is MinCameraDistance and 1 is MaxCameraDistance.
        /// The result is used as the pitch in degrees.
        /// </summary>
        [SerializeField] public AnimationCurve ScrollAngleCurve;
        
        [Header("Camera Settings")]
        [Range(5, 60)]
        [SerializeField] public float CameraFOV = 20;
        [Range(5, 60)]
        [SerializeField] public float IdlingCameraFOV = 15;

        [SerializeField] public float MinCameraDistance = 40, MaxCameraDistance = 70;
        
        [Header("Camera Shake Settings")]
        [SerializeField] public AnimationCurve ShakingPeriodCurve;
        [SerializeField] public AnimationCurve ShakingFalloff;
        /// <summary>
        /// Evaluated at the world distance between the player and a shake origin. The result scales
        /// that shake's intensity.
        /// </summary>
        [SerializeField] public AnimationCurve FalloffWithDistance;
        [SerializeField] public float PeriodSpeed = 1f;
        /// <summary>
        /// Divided by a shake's duration to give the rate at which it runs along ShakingFalloff.
        /// </summary>
        [SerializeField] public float FaloffSpeed = 2;
        [SerializeField] public float AxisRotationSpeed = 1080;
        [SerializeField] public float IntensityMultiplier = 1f;
    }
}
