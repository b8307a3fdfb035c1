/*
 * On Awake, removes or deactivates this object depending on whether an account consequence exists,
 * after invoking OnDestroyed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_ConsequenceDestroy : MonoBehaviour
    {
        [SerializeField] private bool destroyIfExists = true;

        [SerializeField] private string consequenceId;
        [SerializeField] private bool disableOnly;

        public UnityEvent OnDestroyed;

        public void Awake()
        {
            // No consequence id means nothing happens, whatever destroyIfExists says.
            if (string.IsNullOrEmpty(consequenceId))
                return;

            // destroyIfExists true removes when the consequence exists; false removes when it is
            // absent.
            bool shouldBeRemoved = destroyIfExists ? S_AccountManager.ConsequenceExists(consequenceId) : !S_AccountManager.ConsequenceExists(consequenceId);
            if (shouldBeRemoved)
            {
                OnDestroyed?.Invoke();

                if (disableOnly)
                    gameObject.SetActive(false);
                else
                    Destroy(gameObject);
            }
            else
            {
                if (disableOnly)
                    gameObject.SetActive(true);
            }
        }
    }
}
