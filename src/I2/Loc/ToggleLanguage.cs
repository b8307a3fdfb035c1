/*
 * Cycles the active language every three seconds after Start, with test rescheduling itself
 * through Invoke.
 */
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
    public class ToggleLanguage : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            Invoke("test", 3f);
        }

        void test()
        {   
            var allLanguages = LocalizationManager.GetAllLanguages(true);

            var currentLangIndex = allLanguages.IndexOf(LocalizationManager.CurrentLanguage);

            // A language not found in the list restarts at index 0; otherwise the index advances
            // and wraps, so with three languages index 2 becomes 0. An empty list lands here as
            // -1, so the modulo never divides by zero.
            if (currentLangIndex < 0)
            {
                currentLangIndex = 0;
            } else {
                currentLangIndex = (currentLangIndex + 1)%allLanguages.Count;
            }  
            if (allLanguages.Count > 0) LocalizationManager.CurrentLanguage = allLanguages[currentLangIndex];

            Invoke("test", 3f);  
        }
    }
}
