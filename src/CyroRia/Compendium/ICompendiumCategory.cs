/*
 * Contract for one compendium category panel. It is initialized, builds its UI from configs,
 * reacts when an element is selected, exposes its elements and sub-categories, and sets its
 * navigation button's indicator.
 */
using CyroRia.UI;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Compendium
{
    public interface ICompendiumCategory
    {
        // Basic properties
        ECompendiumCategory CategoryType { get; }
        S_UI_CompendiumNavButton NavButton { get; }
        bool HasUnseenEntries { get; }
        
        // Initialization
        void Init();
        void SetupUIFromConfig(SO_CompendiumConfig config);
        
        // Element management
        void OnElementSelected(SO_CompendiumConfig config);
        List<S_UI_CompendiumElement> GetAllElements();
        List<S_UI_CompendiumCategory_SubCategory> GetAllSubCategories();
        
        // Navigation indicator management
        void SetIndicatorOfCategoryButton();
        /// <summary>
        /// This is a read-only property despite its Get prefix, so callers read it without
        /// parentheses.
        /// </summary>
        int GetTotalEntries { get; }

        void SetVerticalScroll(float yPos);
    }
}
