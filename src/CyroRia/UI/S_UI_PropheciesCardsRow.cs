/*
 * Plays fade-out or blink animations on a card row and reports back through events raised by the
 * animation clips. StartFadeOut and StartRefresh each set an Animator trigger and install a single
 * callback. The animation-event methods RefreshRow and FadedOut then invoke that callback with
 * this row.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.UI
{
    public class S_UI_PropheciesCardsRow : MonoBehaviour
    {
        #region Inspector Fields

        [SerializeField] private Animator _anim; 
        #endregion

        #region Public Fields

        public UnityEvent<S_UI_PropheciesCardsRow> OnRefresh;
        public UnityEvent<S_UI_PropheciesCardsRow> OnFadedOut;

        #endregion

        #region Public Methods

        public void StartFadeOut(UnityAction<S_UI_PropheciesCardsRow> fadeOutCallback)
        {
            // Enabling the Animator here lets the trigger play even if it was switched off.
            _anim.enabled = true;
            _anim.SetTrigger("FadeOut");

            // Only the latest callback is kept, since earlier listeners are removed.
            OnFadedOut.RemoveAllListeners();
            OnFadedOut.AddListener(fadeOutCallback);
        }

        public void StartRefresh(UnityAction<S_UI_PropheciesCardsRow> refreshCallback)
        {
            _anim.enabled = true;
            _anim.SetTrigger("Blink");

            OnRefresh.RemoveAllListeners();
            OnRefresh.AddListener(refreshCallback);
        }

        // called by animations
        public void RefreshRow()
        {
            OnRefresh.Invoke(this);
        }

        // called by animations
        public void FadedOut()
        {
            OnFadedOut.Invoke(this);
        }
        #endregion
    }
}
