/*
 * Compares whether cardID's prophecy card is discovered with isDiscovered. On a match it fires
 * OnDestroyed and destroys the object, or only deactivates it with disableOnly. With disableOnly a
 * failing check reactivates the object. The object then re-checks on every prophecy start until it
 * is destroyed.
 */
using CyroRia.ProphecyCards;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_ProphecyStartedDestroy : MonoBehaviour
    {
        [SerializeField]
        ProphecyCardType cardID = default;

        [SerializeField]
        [Tooltip("This object will be destroyed if the prophecy card is discovered." +
            " By settings this checkbox to false, gameobject is deleted if the prophecy is not discovered.")]
        bool isDiscovered = true;

        [SerializeField]
        bool disableOnly = false;

        public UnityEvent OnDestroyed;
        void Check()
        {
            bool valid = S_AccountManager.IsProphecyCardDiscovered(cardID);
            // isDiscovered = false inverts the test; an undiscovered card then yields valid = true
            // and the object goes.
            if (!isDiscovered) valid = !valid;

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
                if (disableOnly)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        private void Awake()
        {
            Check();

            // The listener is only needed when the object can come back; a destroyed object has
            // nothing to re-check.
            if (disableOnly) S_PropheciesManager.OnProphecyStarted.AddListener(Check);
        }

        private void OnDestroy()
        {
            if (disableOnly) S_PropheciesManager.OnProphecyStarted.RemoveListener(Check);
        }
    }
}
