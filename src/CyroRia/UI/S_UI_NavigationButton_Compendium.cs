using CyroRia.Compendium;
using UnityEngine;

namespace CyroRia.UI
{
    /// <summary>
    /// Shows an alert dot on the compendium button whenever an entry is added or updated, and
    /// clears it once every entry has been seen.
    /// </summary>
    public class S_UI_NavigationButton_Compendium : S_UI_NavigationButton
    {
        [SerializeField]
        private GameObject _indicator;

        public override void Init()
        {
            S_CompendiumEvents.SubscribeToNewEntry(arg0 => { SetIndicatorState(true); });

            S_CompendiumEvents.SubscribeToCompendiumEntryUpdated((arg0, arg1) => { SetIndicatorState(true); });

            // The dot shows the inverse of the flag, so "all seen" turns it off.
            S_CompendiumEvents.SubscribeToAllEntriesSeen(value => { SetIndicatorState(!value); });
        }

        public void SetIndicatorState(bool state)
        {
            _indicator.SetActive(state);
        }

        private void OnDestroy()
        {
            S_CompendiumEvents.UnsubscribeFromNewEntry(value => { SetIndicatorState(true); });

            S_CompendiumEvents.UnsubscribeFromCompendiumEntryUpdated((value1, value2) => { SetIndicatorState(true); });

            S_CompendiumEvents.UnsubscribeFromAllEntriesSeen(value => { SetIndicatorState(!value); });
        }
    }
}
