/*
 * Shows a stat's name and value as one row and highlights it when selected. Pointer enter and exit
 * call Select and Deselect, which toggle the border and raise OnSelected or OnDeselected. Init
 * must run first, because it creates those events.
 */
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
namespace CyroRia.UI
{
	public class S_UI_StatDisplay : MonoBehaviour, ISelectable, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private GameObject _selectedBorder;
		[SerializeField]
		private TextMeshProUGUI _name;
		[SerializeField]
		private TextMeshProUGUI _value;
		//Public values
		private StatType _type;
		/// <summary>
		/// Both events are replaced in Init, so listeners must be added after Init.
		/// </summary>
		public UnityEvent OnSelected;
		public UnityEvent OnDeselected;
		//Properties
		public RectTransform Transform { get { return transform as RectTransform; } }
		public void Init(StatType type, string name, string value)
		{
			_type = type;
			_name.text = name;
			_value.text = value;
			// New instances drop any listeners added before Init.
			OnSelected = new UnityEvent();
			OnDeselected = new UnityEvent();
			// Starts hidden; the fresh OnDeselected has no listeners yet when it is raised here.
			Deselect();
		}
		public void OnPointerEnter(PointerEventData eventData)
		{
			Select();
		}
		public void OnPointerExit(PointerEventData eventData)
		{
			Deselect();
		}
		public void Deselect()
		{
			ShowSelectedBorder(false);
			OnDeselected.Invoke();
		}
		public void Select()
		{
			ShowSelectedBorder(true);
			OnSelected.Invoke();
		}
		public void ShowSelectedBorder(bool selected)
		{
			_selectedBorder.SetActive(selected);
		}
		//Getters
		public StatType Type { get { return _type; } }
	}
}
