/*
 * Turns a notice marker on the compendium navigation button on and off from compendium events. A
 * new or updated entry always turns the marker on. The all-seen event shows the marker only when
 * its flag is false. Init subscribes the three handlers.
 */
using CyroRia.Compendium;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_NavigationButton_Compendium : S_UI_NavigationButton
    {
        [SerializeField]
        private GameObject _indicator;

        public override void Init()
        {
            S_CompendiumEvents.SubscribeToNewEntry(OnNewEntry);

            S_CompendiumEvents.SubscribeToCompendiumEntryUpdated(OnEntryUpdated);

            S_CompendiumEvents.SubscribeToAllEntriesSeen(OnAllEntriesSeen);
        }

        private void OnNewEntry(string name)
        {
            SetIndicatorState(true);
        }

        private void OnEntryUpdated(string name, int value)
        {
            SetIndicatorState(true);
        }

        private void OnAllEntriesSeen(bool value)
        {
            SetIndicatorState(!value);
        }

        public void SetIndicatorState(bool state)
        {
            _indicator.SetActive(state);
        }

        /// <summary>
        /// Unsubscribes the same three handlers Init added, so the static event source stops
        /// calling into a destroyed button.
        /// </summary>
        private void OnDestroy()
        {
            S_CompendiumEvents.UnsubscribeFromNewEntry(OnNewEntry);

            S_CompendiumEvents.UnsubscribeFromCompendiumEntryUpdated(OnEntryUpdated);

            S_CompendiumEvents.UnsubscribeFromAllEntriesSeen(OnAllEntriesSeen);
        }
    }
}
