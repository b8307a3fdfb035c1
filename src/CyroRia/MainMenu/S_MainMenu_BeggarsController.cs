/*
 * Fades a group of beggar children in and out together. Start clones the base material once and
 * gives that one instance to every beggar, so one opacity value drives them all, then turns the
 * object off. Activate resets the timer and turns the object on. Update feeds the elapsed time
 * through the curve until MaxDuration, then turns the object off again.
 */
using UnityEngine;

namespace CyroRia.MainMenu {
    public class S_MainMenu_BeggarsController : MonoBehaviour {
        [SerializeField] private Material materialBase;
        [SerializeField] private AnimationCurve _alphaTransitionCurve;
        [SerializeField] private float MaxDuration = 2.0f;
        
        private S_MainMenu_Beggar_Shambling[] _beggars;
        private Material _matInst;
        /// <summary>
        /// Seconds since Activate, which is the input to the curve; it is not the opacity itself.
        /// </summary>
        private float _alpha;

        void Start() {
            _alpha = 0f;
            _matInst = new Material(materialBase);
            _matInst.SetFloat("_Opacity", _alphaTransitionCurve.Evaluate(_alpha));
            _beggars = GetComponentsInChildren<S_MainMenu_Beggar_Shambling>();
            foreach (var beggar in _beggars) {
                beggar.AssignMaterial(_matInst);
            }
            // Turning the object off here stops Update from running until Activate turns it on
            // again.
            gameObject.SetActive(false);
        }

        public void Activate() {
            _alpha = 0f;
            gameObject.SetActive(true);
        }
        
        
        void Update() {
            _alpha += Time.deltaTime;
            _matInst.SetFloat("_Opacity", _alphaTransitionCurve.Evaluate(_alpha));

            // With MaxDuration 2, the object turns itself off after about 2 seconds. The last
            // opacity set is the curve's value at that time.
            if (_alpha >= MaxDuration) {
                gameObject.SetActive(false);
            }
        }
    }
}
