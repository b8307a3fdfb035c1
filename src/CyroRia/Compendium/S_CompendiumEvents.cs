/*
 * Static hub through which compendium code exchanges six events without holding references to each
 * other. Each event has a raising method and a pair of subscribe and unsubscribe wrappers around
 * += and -=. Raising an event that has no subscribers does nothing. Handlers run synchronously, in
 * the order they subscribed. The events are static, so their handlers outlive scenes and objects.
 * Handlers must be unsubscribed one by one, or ClearAllEvents removes them all at once.
 */
using System;
using UnityEngine;

namespace CyroRia.Compendium
{
    public static class S_CompendiumEvents
    {
        public static event Action<SO_CompendiumConfig> OnElementSelected;

        /// <summary>
        /// Sets all six events to null, which drops every subscriber; handlers added afterwards
        /// work normally. Only this class can assign the events, because outside its declaring type
        /// a field-like event allows only += and -=.
        /// </summary>
        public static void ClearAllEvents()
        {
            OnElementSelected = null;
            OnNewEntry = null;
            OnCompendiumEntryUpdated = null;
            OnEntrySeen = null;
            OnAllEntriesInCategorySeen = null;
            OnAllEntriesSeen = null;
        }
        
        public static void ElementSelected(SO_CompendiumConfig config)
        {
            OnElementSelected?.Invoke(config);
        }
        
        /// <summary>
        /// Adding the same delegate twice makes it run twice per raise. Each unsubscribe call
        /// removes one occurrence, and removing a handler that was never added does nothing.
        /// </summary>
        public static void SubscribeToElementSelected(Action<SO_CompendiumConfig> action)
        {
            OnElementSelected += action;
        }

        public static void UnsubscribeFromElementSelected(Action<SO_CompendiumConfig> action)
        {
            OnElementSelected -= action;
        }
        
        public static event Action<string> OnNewEntry;
        
        public static void NewEntry(string value)
        {
            OnNewEntry?.Invoke(value);
        }
        
        public static void SubscribeToNewEntry(Action<string> action)
        {
            OnNewEntry += action;
        }

        public static void UnsubscribeFromNewEntry(Action<string> action)
        {
            OnNewEntry -= action;
        }

        public static event Action<string, int> OnCompendiumEntryUpdated;
        
        public static void CompendiumEntryUpdated(string name, int value)
        {
            OnCompendiumEntryUpdated?.Invoke(name, value);
        }
        
        public static void SubscribeToCompendiumEntryUpdated(Action<string, int> action)
        {
            OnCompendiumEntryUpdated += action;
        }

        public static void UnsubscribeFromCompendiumEntryUpdated(Action<string, int> action)
        {
            OnCompendiumEntryUpdated -= action;
        }
        
        public static event Action<string> OnEntrySeen;
        
        public static void EntrySeen(string value)
        {
            OnEntrySeen?.Invoke(value);
        }
        
        public static void SubscribeToEntrySeen(Action<string> action)
        {
            OnEntrySeen += action;
        }

        public static void UnsubscribeFromEntrySeen(Action<string> action)
        {
            OnEntrySeen -= action;
        }

        public static event Action<ECompendiumCategory, string> OnAllEntriesInCategorySeen;
        
        /// <summary>
        /// The category travels with the string, so one handler can serve every category.
        /// </summary>
        public static void AllEntriesInCategorySeen(ECompendiumCategory category, string value)
        {
            OnAllEntriesInCategorySeen?.Invoke(category, value);
        }
        
        public static void SubscribeToAllEntriesInCategorySeen(Action<ECompendiumCategory, string> action)
        {
            OnAllEntriesInCategorySeen += action;
        }

        public static void UnsubscribeFromAllEntriesInCategorySeen(Action<ECompendiumCategory, string> action)
        {
            OnAllEntriesInCategorySeen -= action;
        }
        
        public static event Action<bool> OnAllEntriesSeen;
        
        public static void AllEntriesSeen(bool value)
        {
            OnAllEntriesSeen?.Invoke(value);
        }
        
        public static void SubscribeToAllEntriesSeen(Action<bool> action)
        {
            OnAllEntriesSeen += action;
        }

        public static void UnsubscribeFromAllEntriesSeen(Action<bool> action)
        {
            OnAllEntriesSeen -= action;
        }
    }
}
