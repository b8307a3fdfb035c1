/*
 * Pooled selection circle that fades in under a target and fades out when hidden. Init copies the
 * material and deactivates the object. Attach parents, sizes and tints the marker, then activates
 * it. Update animates alpha in unscaled time, resizes and recolors through fadeCurve, and keeps
 * the marker facing away from the camera on the horizontal plane. Hide starts the fade-out, and
 * when it ends Dispose deactivates the marker and hands it to S_VFXManager.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.VFX
{
    public class S_VFX_SelectionMarker : MonoBehaviour, IPoolableVFX
    {
        public const string COLOR_NAME = "_TintColor";

        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private AnimationCurve fadeCurve;
        
        private Transform mainCamTransform;
        
        private bool show = false;
        private float alpha = 0;
        private float scaleMultiplier = 1;
        private Color transparentColor = new Color(1, 1, 1, 0);
        private Color targetColor = Color.white;
        
        private Material materialInstance;
        private Transform targetParent;

        
        public VFXEffect EffectType => VFXEffect.SelectionCircle;
        /// <summary>
        /// A marker counts as free exactly while its object is inactive, so markers that are still
        /// fading stay reserved.
        /// </summary>
        public bool Available => !gameObject.activeSelf;
        public Transform Transform => transform;
        public Transform AttachedTo => targetParent;
        public UnityEvent OnDisposed => null;


        public void Init()
        {
            mainCamTransform = Camera.main.transform;
            
            // Set up the meterial instance
            materialInstance = new Material(meshRenderer.sharedMaterial);
            // Using the copy as the shared material keeps the color changes below from touching
            // the asset material.
            meshRenderer.sharedMaterial = materialInstance;
            
            // Turn off the object
            gameObject.SetActive(false);
        }
        
        
        public void Play()
        {
            gameObject.SetActive(true);
        }
        
        
        public void Stop()
        {
            gameObject.SetActive(false);
        }


        /// <summary>
        /// Scale is set before snapping to the parent, and the offset is added in world space after
        /// snapping. The color starts fully transparent so the fade-in ramps up from it. Calling
        /// Attach during a fade-out resumes fading in from the current alpha.
        /// </summary>
        public void Attach(Transform newParent, Color targetColor, Vector3 offset, float scaleMultiplier)
        {
            targetParent = newParent;
            this.scaleMultiplier = scaleMultiplier;
            transform.localScale = Vector3.one * scaleMultiplier;
            transform.SetParentAndSnapPosAndRot(newParent);
            transform.position += offset;
            Reorient();

            this.targetColor = targetColor;
            transparentColor = new Color(targetColor.r, targetColor.g, targetColor.b, 0);
            materialInstance.SetColor(COLOR_NAME, transparentColor);
            show = true;

            Play();
        }
        
        
        public void Hide()
        {
            OnEnded();
        }
        
        
        void Update()
        {
            if (show)
            {
                // Make the circle fade in
                if (alpha < 1)
                {
                    // Alpha moves by 2 per unscaled second, so a full fade takes 0.5 s even while
                    // Time.timeScale is 0.
                    alpha += Time.unscaledDeltaTime * 2;
                    if (alpha >= 1)
                    {
                        alpha = 1;
                    }

                    // Dividing by the parent's average world scale makes the size follow
                    // scaleMultiplier rather than the parent. For example, parent scale (2,2,2),
                    // multiplier 1 and fadeCurve.Evaluate(curveAlpha) equal to 1 give local scale
                    // 0.5 and world size 1; a value of 0 doubles that. Update reads
                    // transform.parent, so it depends on the parent that Attach sets.
                    float lossyScale = (transform.parent.lossyScale.x + transform.parent.lossyScale.y + transform.parent.lossyScale.z) / 3;
                    float curveAlpha = fadeCurve.Evaluate(alpha);
                    transform.localScale = Vector3.one * (2 - fadeCurve.Evaluate(curveAlpha)) / lossyScale * scaleMultiplier;
                    materialInstance.SetColor(COLOR_NAME, Color.Lerp(transparentColor, targetColor, curveAlpha));
                }
            }
            else
            {
                // Make the circle fade out
                if (alpha > 0)
                {
                    alpha -= Time.unscaledDeltaTime * 2;
                    // Dispose runs once alpha reaches 0, but this frame still applies the final
                    // scale and color below.
                    if (alpha <= 0)
                    {
                        alpha = 0;
                        Dispose();
                    }
                    
                    float lossyScale = (transform.parent.lossyScale.x + transform.parent.lossyScale.y + transform.parent.lossyScale.z) / 3;
                    float curveAlpha = fadeCurve.Evaluate(alpha);
                    transform.localScale = Vector3.one * (2 - fadeCurve.Evaluate(curveAlpha)) / lossyScale * scaleMultiplier;
                    materialInstance.SetColor(COLOR_NAME, Color.Lerp(transparentColor, targetColor, curveAlpha));
                }
                else
                {
                    // A marker hidden with nothing left to fade, for example hidden before its
                    // first fade-in frame, is disposed at once.
                    Dispose();
                }
            }
            
            Reorient();
        }


        private void Reorient()
        {
            // Points the marker's forward along the camera's reversed forward, flattened onto the
            // ground plane, so it turns only about the vertical axis.
            transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(-mainCamTransform.forward, Vector3.up));
        }
        
        
        public void OnEnded()
        {
            show = false;
        }
        
        
        public void Dispose()
        {
            gameObject.SetActive(false);
            S_VFXManager.Dispose(this);
        }
        
        /// <summary>
        /// The interface overloads ignore their arguments and only activate the marker.
        /// </summary>
        public void Play(Direction desiredDirection, bool allied)
        {
            Play();
        }
        
        public void Play(float radius, bool allied)
        {
            Play();
        }
    }
}
