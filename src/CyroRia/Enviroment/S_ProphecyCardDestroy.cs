/*
 * Compares the account's completion state for cardID against isCompleted and, on a match, fires
 * OnDestroyed and destroys the object, or only deactivates it when disableOnly is set. The check
 * runs in Awake. Only with disableOnly does the object stay subscribed to prophecy claims, because
 * a destroyed object has no later state to update.
 */
using CyroRia.ProphecyCards;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    /// <summary>
    /// Destroys or hides this object according to whether its prophecy card is completed;
    /// isCompleted = false inverts the test.
    /// </summary>
    public class S_ProphecyCardDestroy : MonoBehaviour
    {
        [SerializeField]
        ProphecyCardType cardID = default;

        [SerializeField]
        [Tooltip("This object will be destroyed if the prophecy card is completed." +
            " By settings this checkbox to false, gameobject is deleted if the prophecy is not completed.")]
        bool isCompleted = true;

        [SerializeField]
        bool disableOnly = false;

        public UnityEvent OnDestroyed;
        /// <summary>
        /// Each call re-reads cardID's state, whichever card the claim event passes in. For
        /// example, isCompleted = false with the card not completed gives valid = true, so the
        /// object is removed.
        /// </summary>
        void Check(ProphecyCardType card)
        {
            bool valid = S_AccountManager.IsProphecyCardCompleted(cardID);
            if (!isCompleted) valid = !valid;

            if (valid)
            {
                if (OnDestroyed != null) OnDestroyed.Invoke();

                if (disableOnly)
                {
                    gameObject.SetActive(false);
                } else
                {
                    Destroy(gameObject);
                }
                
            } else
            {
                // With disableOnly, a failing check reactivates the object, so an earlier
                // deactivation can be reversed by a later claim.
                if (disableOnly)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        private void Awake()
        {
            Check(cardID);

            if (disableOnly) S_AccountManager.OnProphecyClaimed.AddListener(Check);
        }

        private void OnDestroy()
        {
            if (disableOnly) S_AccountManager.OnProphecyClaimed.RemoveListener(Check);
        }
    }
}
