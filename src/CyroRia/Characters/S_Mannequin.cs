/*
 * Shows the player's current equipment on a display figure: on start it removes placeholder
 * objects, initialises the visuals and equips the first item of each non-jewellery slot. Some
 * weapons are also holstered, depending on the slot, the item type and the player's current weapon
 * set.
 */
using CyroRia.Inventory;
using UnityEngine;

namespace CyroRia.Characters
{
	public class S_Mannequin : MonoBehaviour
	{
		[SerializeField]
		private S_CharacterVisuals _visuals;
		[SerializeField]
		private S_BackHolsterAnchors _holsters;

		[SerializeField]
		private Transform _leftHolsterAnchor;
		[SerializeField]
		private Transform _rightHolsterAnchor;

		[SerializeField]
		private GameObject[] _placeholders;


		private void Start()
		{
			foreach (GameObject g in _placeholders)
				Destroy(g);

			_visuals.Init(null, false);
			DressUp();
		}

		private void DressUp()
		{
			var values = (InventorySlots[])System.Enum.GetValues(typeof(InventorySlots));

			S_InventoryController invC = S_Player_Character.instance.Inventory;

			foreach (InventorySlots slot in values)
			{
				// Rings and the necklace are skipped; only index 0 of each slot's items is used.
				if (slot != InventorySlots.Ring1 && slot != InventorySlots.Ring2 && slot != InventorySlots.Necklace)
				{
					S_InventoryItem item = invC.GetItemAtSlot(slot)[0];
					if (item != null)
					{
						_visuals.EquipItem(item, slot);

						Transform holsterTransform = null;

						// Main-hand and off-hand items get a holster only while the two-handed set
						// is current, and an off-hand item only if it is a shield or magic
						// off-hand.
						if (slot == InventorySlots.MainHand)
						{
							if (invC.CurrentWeaponSet == WeaponSet.TwoHanded)
								holsterTransform = _rightHolsterAnchor;
						}
						else if (slot == InventorySlots.OffHand)
						{
							if (invC.CurrentWeaponSet == WeaponSet.TwoHanded)
							{
								HoldableType holdType = item.HoldableType;
								if (holdType == HoldableType.Shield)
									holsterTransform = _holsters.ShieldAnchor;
								else if (holdType == HoldableType.MagicOffhand)
									holsterTransform = _leftHolsterAnchor;
							}
						}
						else if (slot == InventorySlots.TwoHand && invC.CurrentWeaponSet == WeaponSet.OneHanded)
						{

							if (item.TypeDescriptor == 256u)
								holsterTransform = _holsters.StaffAnchor;
							else if (item.TypeDescriptor == 64u)
								holsterTransform = _holsters.BowAnchor;
							else
								holsterTransform = _holsters.TwoHandedWeaponAnchor;
						}

						// The chosen anchor only decides whether to holster; the call receives the
						// item and slot.
						if (holsterTransform != null) _visuals.HolsterItem(item, slot);
					}
				}
			}
		}
	}
}
