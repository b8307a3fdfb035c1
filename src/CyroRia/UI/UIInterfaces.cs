/*
 * UI enums and the contracts for in-game menu screens, scroll-view elements, selectable elements
 * and shop items.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.UI
{
    public enum EnchantedStatType
    {
        None,
        Corrupted,
        CorruptedPositive,
        Shop
    }

    public enum UIContext { Exploring, InCombat }

    public interface IIngameMenuScreen
    {
        void Init();
        void Show();
        void Hide();
    }

    public interface IScrollViewElement
    {
        GameObject GameObject { get; }
        RectTransform RectTransform { get; }
        UnityEvent OnEnabled { get; }
        UnityEvent OnDisabled { get; }
        UnityEvent OnSizeChanged { get; }
        /// <summary>
        /// Width and Height can be set, while every other member of the element is read-only.
        /// </summary>
        float Width { get; set; }
        float Height { get; set; }
    }

    public interface ISelectable
    {
        void Select();
        void Deselect();
        RectTransform Transform { get; }
    }

    /// <summary>
    /// A shop item is selectable and adds only whether it was bought.
    /// </summary>
    public interface IShopItem : ISelectable
    {
        bool Bought { get; }
    }
}
