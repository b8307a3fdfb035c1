/*
 * Keeps the object active only while the profile's selected ruin level is at least
 * RequiredRuinLevel; for example, requiring 3 with level 2 selected deactivates it. The listener
 * remains while the object is inactive, so a later level change can reactivate it, and it is
 * removed on destroy.
 */
using UnityEngine;
using CyroRia.World;

namespace CyroRia.Enviroment
{
    public class S_RuinLevelActivator : MonoBehaviour
    {
        [SerializeField]
        int RequiredRuinLevel = default;

        public void Start()
        {
            S_WorldManager.OnRuinLevelChanged.AddListener(CheckRuinLevel);

            CheckRuinLevel();
        }

        private void CheckRuinLevel()
        {
            int currentLevel = S_AccountManager.GetCurrentProfile().SelectedRuinLevel;

            gameObject.SetActive(currentLevel >= RequiredRuinLevel);
        }

        private void OnDestroy()
        {
            S_WorldManager.OnRuinLevelChanged.RemoveListener(CheckRuinLevel);
        }
    }
}
