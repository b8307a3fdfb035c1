/*
 * Starts a one-time arena invasion when StartEvent is called. If S_WorldManager.IsEnemyDead
 * reports this object's name, it fires OnEventEnd straight away and spawns nothing. While an
 * invasion is running, repeat calls are ignored. When the invasion finishes, the name is saved as
 * completed and the running flag is cleared.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.World
{
    public class S_ArenaController : MonoBehaviour
    {
        [SerializeField] private Transform[] spawnPoints;
        [SerializeField] private GameObject[] objectsToReplaceWithEnemies;
        [SerializeField] private SO_InvasionDefinition invasion;

        private S_InvasionEvent invasionEvent;

        public UnityEvent OnEventStart;
        public UnityEvent OnEventEnd;

        private bool _alreadyRunning = false;

        public void StartEvent()
        {
            if (_alreadyRunning)
                return;

            if (S_WorldManager.IsEnemyDead(gameObject.name))
            {
                OnEventEnd.Invoke();
                return;
            }
            
            _alreadyRunning = true;

            OnEventStart.Invoke();
            
            invasionEvent = new S_InvasionEvent(invasion, spawnPoints, objectsToReplaceWithEnemies);
            // Registered before SaveEventCompleted, so OnEventEnd listeners run before the
            // completion is recorded.
            invasionEvent.OnInvasionFinished.AddListener(OnEventEnd.Invoke);
            invasionEvent.StartInvasion();
            invasionEvent.OnInvasionFinished.AddListener(SaveEventCompleted);
        }

        private void SaveEventCompleted()
        {
            S_WorldManager.AddToCompletedList(gameObject.name);
            _alreadyRunning = false;
        }
    }
}
