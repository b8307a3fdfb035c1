/*
 * Displays one compendium entry as a button that is either locked or unlocked and carries a marker
 * for unseen information. Init binds the button to a config and reads from the account whether new
 * info is pending. It also subscribes to compendium events, so the marker and the unlock state
 * follow later progress. A click or a call to Select marks the entry seen, clears the marker,
 * raises ElementSelected and removes the name from the screen's list of new entries. The element
 * also reports the scroll value that brings it into view, for gamepad navigation.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroRia.Compendium;
using CyroRia.Inventory;

namespace CyroRia.UI
{
    public class S_UI_CompendiumElement : MonoBehaviour, ISelectable
    {
        [SerializeField] protected GameObject _indicator;
        [SerializeField] protected Image Icon;
        [SerializeField] protected Image Border;
        [SerializeField] protected Image IconEmpty;
        [SerializeField] protected GameObject Highlight;
        [SerializeField] public Button Button;


        /// <summary>
        /// Entry name used for account lookups and for matching compendium events.
        /// </summary>
        protected string _name;
        protected bool _isUnlocked;
        protected SO_CompendiumConfig _config;

        /// <summary>
        /// Vertical normalized scroll value that brings this element into view, where 1 is the top:
        /// an element at anchored y of -200 in a parent 800 tall gives 1 + (-200 / 800) = 0.75.
        /// </summary>
        public float TargetScrollPosition => 1f + (transform as RectTransform).anchoredPosition.y / (transform.parent as RectTransform).rect.height;

        /// <summary>
        /// Walks up from this object, itself included, to the first ScrollRect and returns its
        /// vertical position; if none is found, it logs a warning and returns 0.
        /// </summary>
        public float GetCurrentScrollRectPos()
        {
            Transform parent = transform;

            while (parent != null)
            {
                ScrollRect scrollRect = parent.GetComponent<ScrollRect>();
                if (scrollRect != null) return scrollRect.verticalNormalizedPosition;
                parent = parent.parent;
            }

            Debug.LogWarning("No ScrollRect found in parent hierarchy.");
            return 0;
        }

        public GameObject Indicator
        {
            get => _indicator;
            set => _indicator = value;
        }

        public bool IsUnlocked => _isUnlocked;

        /// <summary>
        /// Must run before the element is used; without it _name and _config stay unset and the
        /// event handlers below are never attached. The border takes the colour of the config's
        /// rarity.
        /// </summary>
        public virtual void Init(SO_CompendiumConfig config)
        {
            _name = config.Name;
            _config = config;
            Icon.sprite = config.Icon;
            bool hideNewSprite = !S_AccountManager.IsNewCompendiumInfoAvailable(_name);
            SetBorderColor(S_ItemGenerator.GetRarityColor(config.Rarity));
            SetIndicatorState(!hideNewSprite);

            // A click does the same seen-bookkeeping as Select but leaves the highlight alone.
            Button.onClick.AddListener(() =>
            {
                S_AccountManager.CompendiumInfoSeen(_name);
                SetIndicatorState(false);
                S_CompendiumEvents.ElementSelected(_config);
                S_UI_CompendiumScreen.RemoveNewEntry(_name);
            });

            // Events carry only an entry name, so every element hears every event and filters on
            // its own name.
            S_CompendiumEvents.SubscribeToNewEntry((name ) =>
            {
                if (name == _name)
                {
                    SetIndicatorState(true);
                    SetUnlocked();
                }
            });

            S_CompendiumEvents.SubscribeToCompendiumEntryUpdated((name, progress) =>
            {
                if(name == _name)
                {
                    // Starts at index 1, so the first description's threshold never raises the
                    // marker. Progress must equal a threshold exactly, so a jump past one does not
                    // count.
                    for(int i = 1; i < config.Description.Length; i++)
                    {
                        if (progress == config.Description[i].Threshold)
                        {
                            S_AccountManager.SetCompendiumInfoAvailable(_name);
                            SetIndicatorState(true);
                            return;
                        }
                    }
                }
            });
        }

        public void SetIndicatorState(bool state)
        {
            Indicator.SetActive(state);
        }

        public bool GetIndicatorState()
        {
            return Indicator.activeSelf;
        }

        public void SetBorderColor(Color color)
        {
            Border.color = color;
        }

        /// <summary>
        /// Swaps the empty placeholder for the real icon and enables the button; SetLocked does the
        /// reverse.
        /// </summary>
        public virtual void SetUnlocked()
        {
            _isUnlocked = true;
            IconEmpty.gameObject.SetActive(false);
            Icon.gameObject.SetActive(true);
            Button.interactable = true;
        }

        public virtual void SetLocked()
        {
            _isUnlocked = false;
            IconEmpty.gameObject.SetActive(true);
            Icon.gameObject.SetActive(false);
            Button.interactable = false;
        }

        public void Select()
        {
            S_AccountManager.CompendiumInfoSeen(_name);
            SetIndicatorState(false);
            S_CompendiumEvents.ElementSelected(_config);
            S_UI_CompendiumScreen.RemoveNewEntry(_name);
            Highlight.SetActive(true);
        }

        public void Deselect()
        {
            Highlight.SetActive(false);
        }

        public RectTransform Transform => transform as RectTransform;
    }
}
