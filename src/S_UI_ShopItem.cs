/*
 * Shows one shop entry as an icon and a price, plus a pair of description cards. One card holds
 * the offered item and the other holds whatever the player has equipped in that item's slot. The
 * cards appear on pointer hover or on selection. Init must run first, because it stores the item
 * and the container the cards are moved into while they are shown. Bought entries are made fully
 * transparent and non-interactable, and ShowItemDescriptions returns early for them.
 */
using TMPro;
using CyroRia.Inventory;
using CyroRia.UI;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class S_UI_ShopItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectable, IShopItem
{
    public bool Bought => _bought;

    [SerializeField] private S_UI_ItemIcon _icon;
    [SerializeField] private TextMeshProUGUI _price;
    [SerializeField] private RectTransform _cardsHolder;
    [SerializeField] private S_UI_ItemDescription _itemCard;
    [SerializeField] private S_UI_ItemDescription _currentItemCard;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Color _outpricedColor;
    [SerializeField] private Animator _anim;
    [SerializeField] private Image _levelUpBadge;

    private S_InventoryItem _item;
    private RectTransform _descriptionsHolder;
    private bool _bought;

    public void Init(S_InventoryItem item, int price, RectTransform _mainRect, bool bought)
    {
        _descriptionsHolder = _mainRect;

        _item = item;
        _icon.ShowItem(_item);
        _price.text = price.ToPriceString();

        // Puts the cards back under this entry and hides them before the new item is shown.
        HideItemDescriptions();

        _bought = bought;
        _canvasGroup.alpha = _bought ? 0 : 1;
        _canvasGroup.interactable = !_bought;
    }

    public void ShowItemDescriptions()
    {
        // There is nothing to describe until Init has assigned an item.
        if (_item == null)
            return;

        if (_bought) 
            return;

        _cardsHolder.gameObject.SetActive(true);
        _itemCard.ShowItem(_item);

        var inventory = S_Player_Character.instance.Inventory;
        // If the player has an item equipped in the offered item's slot, it fills the second card;
        // otherwise that card is hidden.
        if (inventory.EquippedItems[_item.GetSlot()] != null)
        {
            _currentItemCard.gameObject.SetActive(true);
            _currentItemCard.ShowItem(inventory.EquippedItems[_item.GetSlot()]);
        }
        else
        {
            _currentItemCard.gameObject.SetActive(false);
        }

        // While visible, the cards live under the shared holder passed to Init. SetAsLastSibling
        // makes them draw after their siblings, so they appear on top.
        _cardsHolder.SetParent(_descriptionsHolder);
        _cardsHolder.SetAsLastSibling();
    }

    public void BlinkCorruptedLabel()
    {
        _anim.SetTrigger("BlinkCorrupted");
        _currentItemCard.BlinkCorruptedLabel();
    }

    public void HideItemDescriptions()
    {
        _cardsHolder.SetParent(transform);
        _cardsHolder.SetAsLastSibling();
        // The position is reset so the next show starts from this entry's origin.
        _cardsHolder.anchoredPosition = Vector2.zero;
        _cardsHolder.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ShowItemDescriptions();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideItemDescriptions();
    }

    public void SetTooExpensive()
    {
        _price.color = _outpricedColor;
    }

    public void Select()
    {
        _icon.Select();
        ShowItemDescriptions();
    }

    public void Deselect()
    {
        _icon.Deselect();
        HideItemDescriptions();
    }

    public void SetLevelUpBadge(bool show)
    {
        _levelUpBadge.gameObject.SetActive(show);
    }

    /// <summary>
    /// The as cast yields null if this object has no RectTransform.
    /// </summary>
    public RectTransform Transform => transform as RectTransform;
}
