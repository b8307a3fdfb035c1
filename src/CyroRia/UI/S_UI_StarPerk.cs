/*
 * Draws one star of a perk tree and handles allocating and deallocating it. The star's perk data
 * comes from SetPerk, and the Allocated flag is re-read from S_AccountManager whenever visuals are
 * rebuilt or the star is clicked. Neighbouring stars and S_UI_StarPerk_Link lines read that flag
 * to decide their own look and rules. A click changes the account only at the well, and only when
 * the tree stays joined to an anchor. After a change the star refreshes itself, its links and its
 * neighbours in that order.
 */
using CyroRia.Combat;
using CyroRia.PlayerInput;
using CyroRia.Stars;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
namespace CyroRia.UI
{
	public class S_UI_StarPerk : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _holder;
		[SerializeField]
		private SO_Star_Perk _basePerk;
		[SerializeField]
		private Image[] _icons;
		[SerializeField]
		private Image[] _tintableImages;
		[SerializeField]
		private Image[] _whitenedTintableImages;
		[SerializeField]
		private GameObject _descriptionHolder;
		[SerializeField]
		private TextMeshProUGUI _descriptionText;
		[SerializeField]
		private GameObject[] _anchorOnlyVisuals;
		[SerializeField]
		private GameObject _allocatedAnimPrefab;
		[SerializeField]
		private GameObject _selectionBorder;
		/// <summary>
		/// Lines touching this star; the perk at either end may be this one. Available walks this
		/// list, while the allocation rules use LinkedStars.
		/// </summary>
		public List<S_UI_StarPerk_Link> Links;
		/// <summary>
		/// Neighbouring stars used by ConnectedToPerk, CanBeAllocated, CanBeDeallocated and
		/// LinkedToAnchor; neighbours are refreshed from here after a change.
		/// </summary>
		public List<S_UI_StarPerk> LinkedStars;
		/// <summary>
		/// Cached copy of the account's perk level being above zero; neighbours and links read it
		/// without asking the account again.
		/// </summary>
		public bool Allocated;
		[HideInInspector]
		public UnityEvent OnStatusChanged;
		[HideInInspector]
		public UnityEvent<S_UI_StarPerk> OnFocus;
		[HideInInspector]
		public UnityEvent OnPerkClicked;
		//Properties
		public int PerkID
		{
			get
			{
				// Needs _basePerk to be set, unlike Available and UpdatePerkVisuals, which check
				// for null.
				return _basePerk.PerkID;
			}
		}
		/// <summary>
		/// Checks in order: anchor, already allocated, no stars left, then any link whose other end
		/// is allocated. For example, an unallocated Minor star with one star left and one
		/// allocated neighbour across a link is available.
		/// </summary>
		public bool Available
		{
			get
			{
				//Anchor perk is always available
				if (_basePerk != null && _basePerk.Type == PerkType.Anchor)
					return true;

				//Allocated perks are available
				if (Allocated)
					return true;

				//Unallocated perks aren't available if you don't have any remaining stars;
				if (S_AccountManager.GetRemainingStarsForCharacter() == 0)
					return false;

				//Check if any connected stars have been allocated 
				bool HasLinkToAllocatedPerk = false;
				if (Links != null)
				{
					for (int i = 0; i < Links.Count; i++)
					{
						S_UI_StarPerk_Link currentLink = Links[i];
						// The link may list this star as either end, so the other end is the one
						// checked.
						if (currentLink.PerkA == this)
						{
							if (currentLink.PerkB.Allocated == true)
							{
								HasLinkToAllocatedPerk = true;
								break;
							}
						}
						else
						{
							if (currentLink.PerkA.Allocated == true)
							{
								HasLinkToAllocatedPerk = true;
								break;
							}
						}
					}
				}
				return HasLinkToAllocatedPerk;
			}
		}
		private void Start()
		{
			// Hides the border and description at start; while a gamepad is the current device
			// this call returns early and leaves them as set in the prefab.
			OnMouseLostFocus();
		}
		public void SetPerk(SO_Star_Perk perk)
		{
			_basePerk = perk;
			UpdatePerkVisuals();
		}
		public bool ConnectedToPerk(S_UI_StarPerk other)
		{
			// Uses LinkedStars only, not Links.
			return LinkedStars.Contains(other);
		}
		public void UpdatePerkVisuals()
		{
			if (_basePerk == null)
				return;

			if (_basePerk != null)
				gameObject.name = string.Format("Star Perk ({0})", _basePerk.name.ToString());

			// Refreshed before Available is read, since Available depends on it.
			Allocated = S_AccountManager.GetPerkLevel(_basePerk.PerkID) > 0;
			bool available = Available;

			//Update icon
			foreach (Image icon in _icons)
			{
				icon.sprite = _basePerk.Icon;
				// Color times a float scales alpha too, so an unallocated icon gets 0.8 of white,
				// including alpha.
				icon.color = Allocated ? Color.white : Color.white * 0.8f;
				// Unavailable also multiplies by 0.35, so an unallocated, unavailable icon ends at
				// 0.8 × 0.35 = 0.28 on every channel.
				icon.color *= available ? 1 : 0.35f;

			}

			//Update visuals
			_anchorOnlyVisuals.SetActive(_basePerk.Type == PerkType.Anchor);

			//Update color
			Color finalColor = new Color(_basePerk.DominantColor.r, _basePerk.DominantColor.g, _basePerk.DominantColor.b, 1.0f);
			// The 0.3 factor scales alpha as well, but each image keeps its own alpha below.
			if (available == false)
				finalColor *= 0.3f;

			for (int i = 0; i < _whitenedTintableImages.Length; i++)
			{
				float alpha = _whitenedTintableImages[i].color.a;
				_whitenedTintableImages[i].color = new Color(finalColor.r, finalColor.g, finalColor.b, alpha);
				// Moves the tint halfway to white, so a pure red (1,0,0) becomes (1,0.5,0.5), and
				// alpha moves halfway toward 1.
				_whitenedTintableImages[i].color = Color.Lerp(_whitenedTintableImages[i].color, Color.white, 0.5f);
			}

			// Applied after the whitened images, so only the plain tintable images dim for
			// unallocated stars: unavailable and unallocated gives 0.3 × 0.25 = 0.075 of the
			// dominant color.
			if (Allocated == false)
				finalColor *= 0.25f;

			for (int i = 0; i < _tintableImages.Length; i++)
			{
				float alpha = _tintableImages[i].color.a;
				_tintableImages[i].color = new Color(finalColor.r, finalColor.g, finalColor.b, alpha);
			}

			//Holder scale
			float scale = 1;
			// Any type not listed keeps a scale of 1.
			switch (_basePerk.Type)
			{
				case PerkType.Anchor:
					scale = 1.2f;
					break;
				case PerkType.Minor:
					scale = 0.7f;
					break;
				case PerkType.Major:
					scale = 1.0f;
					break;
				case PerkType.Key:
					scale = 1.1f;
					break;
			}
			_holder.localScale = Vector3.one * scale;

			//Set description
			_descriptionText.text = _basePerk.GetPerkDescription();
		}
		public void OnMouseHovered()
		{
			// Mouse hover is ignored while a gamepad is the current device; OnHovered itself has
			// no device check.
			if (S_InputManager.CurrentDevice == Device.GamePad)
				return;

			OnHovered();
		}
		public void OnHovered()
		{
			_selectionBorder.SetActive(true);
			// The description moves up to the star's parent while shown; OnLostFocus puts it back
			// under this star.
			_descriptionHolder.transform.SetParent(transform.parent);
			_descriptionHolder.transform.localScale = Vector3.one;
			_descriptionHolder.SetActive(true);
			if (OnFocus != null)
				OnFocus.Invoke(this);
		}
		public void OnMouseLostFocus()
		{
			if (S_InputManager.CurrentDevice == Device.GamePad)
				return;

			OnLostFocus();
		}
		public void OnLostFocus()
		{
			_selectionBorder.SetActive(false);
			_descriptionHolder.transform.SetParent(transform);
			_descriptionHolder.SetActive(false);
		}
		public void OnClicked()
		{
			if (_basePerk == null)
				return;

			// Listeners hear the click even when the player is away from the well and nothing
			// changes.
			OnPerkClicked.Invoke();

			if (S_WellOfStars.PlayerAtTheWell == false)
				return;

			bool previousStatus = Allocated;

			//Allocate or deallocate the perk if possible
			if (Allocated)
			{
				if (CanBeDeallocated())
					S_AccountManager.DeallocatePerk(_basePerk.PerkID);
			}
			else
			{
				if (CanBeAllocated())
					S_AccountManager.AllocatePerk(_basePerk.PerkID);
			}
			// Status is re-read from the account instead of assuming the allocate or deallocate
			// call took effect.
			Allocated = S_AccountManager.GetPerkLevel(_basePerk.PerkID) > 0;
			//If perk allocation status has not changed, do nothing
			if (Allocated == previousStatus)
				return;

			List<int> changedPerks = new List<int>();
			changedPerks.Add(_basePerk.PerkID);
			S_StarsManager.PerksChanged(changedPerks);

			// The allocation animation is a child of this star and is destroyed after 2 seconds.
			if (Allocated)
				Destroy(Instantiate(_allocatedAnimPrefab, transform), 2.0f);
				

			//Update perk visuals
			//Update neighbour perk visuals
			UpdatePerkVisuals();
			// Listeners run after this star's visuals are rebuilt; links and neighbours are
			// refreshed afterward, since their looks depend on the new Allocated value.
			OnStatusChanged.Invoke();
			UpdateConnections();
			if (LinkedStars != null)
				for (int i = 0; i < LinkedStars.Count; i++)
					LinkedStars[i].UpdatePerkVisuals();
		}
		public void UpdateConnections()
		{
			// Unlike Available, this expects Links to be non-null.
			for (int i = 0; i < Links.Count; i++)
				Links[i].UpdateConnection();
		}
		//Logic from star allocimg perspective
		private bool CanBeAllocated()
		{
			//Anchor stars can always be allocated
			if (_basePerk.Type == PerkType.Anchor)
				return true;

			//Star can be allocated only if it has a neighbour star that's already allocated
			for (int i = 0; i < LinkedStars.Count; i++)
				if (LinkedStars[i].Allocated == true)
					return true;

			// No neighbour is allocated, so this star would be cut off from the tree.
			return false;
		}
		/// <summary>
		/// An anchor with any allocated neighbour stays. Any other star is removable only if every
		/// allocated neighbour can still reach an anchor without passing through it. For example,
		/// in the chain anchor–A–B, removing A fails because B can reach the anchor only through A.
		/// </summary>
		private bool CanBeDeallocated()
		{
			//Can't deallocate anchor perk if it's still linked to other perks
			if (_basePerk.Type == PerkType.Anchor)
				for (int i = 0; i < LinkedStars.Count; i++)
					if (LinkedStars[i].Allocated == true)
						return false;


			//Check if the perk can be removed without creating isolated perk trees
			for (int i = 0; i < LinkedStars.Count; i++)
				if(LinkedStars[i].Allocated == true)
				{
					// Starting the list with this star keeps the search from routing through the
					// star being removed; each neighbour gets a fresh list.
					List<S_UI_StarPerk> forbiddenNodes = new List<S_UI_StarPerk>() { this };
					if (LinkedStars[i].LinkedToAnchor(ref forbiddenNodes) == false)
						return false;
				}

			return true;
		}
		/// <summary>
		/// Depth-first search over allocated neighbours, sharing one list of visited stars. A
		/// neighbour whose perk is an anchor counts as a hit whether or not it is allocated.
		/// </summary>
		private bool LinkedToAnchor(ref List<S_UI_StarPerk> forbiddenNodes)
		{
			if (_basePerk.Type == PerkType.Anchor)
				return true;

			for (int i = 0; i < LinkedStars.Count; i++)
			{
				if (LinkedStars[i]._basePerk.Type == PerkType.Anchor)
					return true;

				if (LinkedStars[i].Allocated == true && forbiddenNodes.Contains(LinkedStars[i]) == false)
				{
					// Marked before recursing, so cycles in the tree end instead of looping.
					forbiddenNodes.Add(LinkedStars[i]);
					if (LinkedStars[i].LinkedToAnchor(ref forbiddenNodes))
						return true;
				}
			}

			return false;
		}
		//Getters
		public RectTransform RT { get { return _holder; } }
	}
}
