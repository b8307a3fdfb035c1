/*
 * Wraps a UI Button with hover visuals. Start sets the hover object to the inspector's initial
 * state and attaches an EventTrigger whose pointer-enter and pointer-exit entries call OnHovered
 * and OnLostFocus, which show or hide that object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class S_UI_Button : MonoBehaviour
{
    [SerializeField] protected GameObject _hoveredVisuals;
    [SerializeField] protected bool _initiallyHovered;
    [SerializeField] protected Button _button;
    [SerializeField] protected bool _isActive = true;
    
    public Button Button => _button;
    public bool InitialyHovered => _initiallyHovered;
    public bool IsActive => _isActive;

    

    private void Start()
    {
        if (_hoveredVisuals != null)
        {
            _hoveredVisuals.SetActive(_initiallyHovered);
        }

        // The trigger is created at runtime, so the prefab needs no hover setup.
        EventTrigger eventTrigger = gameObject.AddComponent<EventTrigger>();
        var pointerEnterEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerEnter
        };
        pointerEnterEntry.callback.AddListener((e) => { OnHovered(); });

        var pointerExitEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerExit
        };
        pointerExitEntry.callback.AddListener((e) => { OnLostFocus(); });

        
        eventTrigger.triggers.Add(pointerEnterEntry);
        eventTrigger.triggers.Add(pointerExitEntry);
    }

    public void SetActive(bool active)
    {
        // IsActive reads this stored flag, not the GameObject's own state.
        _isActive = active;
        gameObject.SetActive(active);
    }

    public void OnHovered()
    {
        // With no hover object assigned, hover events change nothing.
        if (_hoveredVisuals != null)
        {
            _hoveredVisuals.SetActive(true);
        }
    }

    public void OnLostFocus()
    {
        if (_hoveredVisuals != null)
        {
            _hoveredVisuals.SetActive(false);
        }
    }
}
