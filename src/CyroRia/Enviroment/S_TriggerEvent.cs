/*
 * Fires OnPlayerEnter when the player's solid collider enters the trigger. With triggerOnlyOnce,
 * it then deactivates itself. If save is also set, it records completion under the GameObject's
 * name, and Start deactivates it on a later load. save has no effect when triggerOnlyOnce is off.
 */
using CyroRia.Characters;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
	public class S_TriggerEvent : MonoBehaviour
    {
        [SerializeField]
        bool triggerOnlyOnce = true;

        [SerializeField]
        bool save = default;

        public UnityEvent OnPlayerEnter;

        private void Start()
        {
            if (triggerOnlyOnce)
            {
                if (save && S_WorldManager.IsCompleted(gameObject.name))
                {
                    gameObject.SetActive(false);
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger && other.CompareTag("Player"))
            {
                OnPlayerEnter.Invoke();

                if (triggerOnlyOnce)
                {
                    if (save) S_WorldManager.AddToCompletedList(gameObject.name);

                    gameObject.SetActive(false);
                }
            }
        }
    }
}
