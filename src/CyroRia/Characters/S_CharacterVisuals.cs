/*
 * Controls how a character looks on screen. It copies materials that use the character shaders
 * into per-character instances, then animates shader properties on them each frame: hit flash,
 * attack indicator, visibility fades, shroud, emission and blending. It also adds and removes
 * status-effect materials on the character's renderers. Init must run first: it creates the item
 * maps, builds the material list, caches the bone rest pose and subscribes to the owner's dash,
 * death and level-up events. Tick must then be called every frame. The equip and holster methods
 * spawn item prefabs onto anchors or rebind wearable meshes to the character's bones, then rebuild
 * the material list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

using CyroRia.Inventory;
using CyroRia.Stats;
using CyroRia.VFX;
using CyroRia.Combat;


namespace CyroRia.Characters
{
	/// <summary>
	/// Per-character visual controller built on S_BaseVisuals; most of its state is only valid
	/// after Init has run.
	/// </summary>
	public class S_CharacterVisuals : S_BaseVisuals
	{
		/// <summary>
		/// Shader property names written onto the material instances in _matInstances and, for
		/// visibility, onto the status-effect materials.
		/// </summary>
		const string HIT_FLASH_INTENSITY = "_HitFlashIntensity";
		const string ATTACK_INDICATOR_INTENSITY = "_AttackIndicatorIntensity";
		const string ATTACK_INDICATOR_DIRECTION = "_AttackIndicatorDirection";
		const string VISIBILITY = "_Visibility";
		const string BLENDABLE = "_Blendable";
		const string BLENDING_LAYER = "_BlendingLayer";
		const string TINT_COLOR = "_TintColor";
		const string EMISSION_INTENSITY = "_EmissionIntensity";
		const string COLOR = "_Color";

		/// <summary>
		/// Bit 1 of the rendering layer mask, written onto every mesh and skinned mesh renderer
		/// that UpdateMaterialInstances finds.
		/// </summary>
		const uint CHARACTERS_RENDER_LAYER_MASK = 1u << 1;
		/// <summary>
		/// Visibility value written while shrouded. OverrideDeathDelay also uses it as the
		/// threshold below which the fade speed is raised to 1.
		/// </summary>
		const float SHROUDED_VISIBILITY = 0.1f;

		/// <summary>
		/// Sent to the pooled blood splatter effect as its "BloodColor" property.
		/// </summary>
		[SerializeField] Color bloodColor = new Color(0.02f, 0f, 0f, 1f);
		/// <summary>
		/// Seconds DelayedFadeIE waits before fading starts. The same value, capped at 2, becomes
		/// the starting fade value.
		/// </summary>
		[SerializeField] float deathDelayVFX = 3f;

		[SerializeField] ParticleSystem fadeOutVFX = null;
		/// <summary>
		/// Turns on bone caching in Init; EquipCape and EquipBodyPart do nothing while it is false.
		/// </summary>
		[HideInInspector, SerializeField] bool modularSkeleton = false;
		[HideInInspector, SerializeField] Transform bonesRoot = null;
		[HideInInspector, SerializeField] Transform characterVisual = null;
		[SerializeField] Transform head = null;
		[SerializeField] Transform chest = null;
		/// <summary>
		/// Becomes the only capsule collider on the cape's Cloth component in EquipCape.
		/// </summary>
		[SerializeField] CapsuleCollider capeCollider = null;

		[Header("Hand Slots")]
		[SerializeField] Transform mainHandAnchor = null;
		[SerializeField] Transform offHandAnchor = null;
		[SerializeField] Transform shieldAnchor = null;

		[Header("Holster Slots")]
		[SerializeField] S_BackHolsterAnchors backHolsterAnchor = null;
		[SerializeField] Transform leftHolsterAnchor = null;
		[SerializeField] Transform rightHolsterAnchor = null;

		[Header("VFX Anchors")]
		[SerializeField] S_BaseVisuals vfxOverHead = null;
		[SerializeField] S_BaseVisuals vfxHead = null;
		[SerializeField] S_BaseVisuals vfxChest = null;
		[SerializeField] S_BaseVisuals vfxLeftHand = null;
		[SerializeField] S_BaseVisuals vfxRightHand = null;
		[SerializeField] S_BaseVisuals vfxFeet = null;

		[HideInInspector, SerializeField] VisualEffect LevelUpVFX;
		[HideInInspector, SerializeField] VisualEffect DarknessCorruptVFX = null;
		[HideInInspector, SerializeField] VisualEffect DarknessCleanseVFX = null;
		[SerializeField] VisualEffect DashEffect = null;
		public GameObject[] ReferencedVisuals;
		S_Character owner;

		/// <summary>
		/// Spawned hand-held item objects, keyed by slot; ActiveWeaponVisual reads from this map.
		/// </summary>
		Dictionary<InventorySlots, GameObject> availableItems;
		/// <summary>
		/// Filled only by HolsterWhenSitting so that UnholsterWhenStanding knows which hand slots
		/// to re-equip; the stored objects themselves are destroyed when holstered.
		/// </summary>
		Dictionary<InventorySlots, GameObject> equipedItems;
		Dictionary<InventorySlots, GameObject> holsteredItems;
		/// <summary>
		/// Visual objects moved onto the skeleton for each wearable slot, kept so
		/// DeleteVisualFromSlot can destroy them.
		/// </summary>
		Dictionary<InventorySlots, GameObject[]> equippedWearableItems;
		/// <summary>
		/// Material copies owned by this component. They are destroyed when a rebuild no longer
		/// finds them on any renderer, and in OnDestroy.
		/// </summary>
		List<Material> _matInstances;
		Material _SelectionCircleMat;
		/// <summary>
		/// Mesh renderers found by the last rebuild. Status-effect materials are added to these
		/// renderers, and the status setters return early while this is null.
		/// </summary>
		List<Renderer> _activeRenderers;

		[SerializeField] bool _hideSelectionCircleOutOfCombat;
		/// <summary>
		/// Both intensities run from 1 down to 0 at 3 per second in Tick.
		/// </summary>
		float _hitIntensity;
		float _attackIndicatorIntensity;

		/// <summary>
		/// Parallel arrays indexed like bones: the pose captured in Init, and a scratch copy of the
		/// live pose used while a wearable is bound.
		/// </summary>
		Transform[] bones;
		Vector3[] bonesStartingPos;
		Quaternion[] bonesStartingRot;
		Vector3[] bonesCurrentPos;
		Quaternion[] bonesCurrentRot;

		bool _fadingOut;
		/// <summary>
		/// Init sets this to false, so Tick does not fade the character in until FadeIn is called.
		/// </summary>
		bool _fadingIn = true;
		/// <summary>
		/// Goes to the _Visibility property after clamping to 0..1. It can start above 1 (see
		/// DelayedFadeIE), which delays the visible fade.
		/// </summary>
		float _fadeValue;
		float _fadeSpeed = 0.5f;
		public UnityEvent OnFadedOut;
		public UnityEvent OnFadedIn;
		bool _reactToEvents;

		/// <summary>
		/// Fetched lazily from S_VFXManager by the status setters and destroyed in OnDestroy.
		/// </summary>
		Material _burningMatInst;
		Material _chilledMatInst;
		Material _frozenMatInst;
		Material _poisonedMatInst;

		Color _inCombatSelectionColor;
		Color _outOfCombatSelectionColor;

		/// <summary>
		/// Holds -999 whenever blending is switched off.
		/// </summary>
		int _currentBlendLayer;

		const string SELECTION_CIRCLE = "SelectionCircle";
		const string DASH_CIRCLE = "DashCircle";

        /// <summary>
        /// Call order matters: UpdateMaterialInstances runs before the
        /// SetBurning/SetChilled/SetPoisoned/SetShrouded calls below, because those return early
        /// while _activeRenderers is null. The dash listeners are anonymous lambdas, so a second
        /// Init adds a second pair that cannot be removed by reference.
        /// </summary>
        public void Init(S_Character owner, bool reactToEvents = true)
		{
			this.owner = owner;
			_reactToEvents = reactToEvents;

			availableItems = new Dictionary<InventorySlots, GameObject>();
			equipedItems = new Dictionary<InventorySlots, GameObject>();
			holsteredItems = new Dictionary<InventorySlots, GameObject>();
			equippedWearableItems = new Dictionary<InventorySlots, GameObject[]>();

			UpdateMaterialInstances();

			// Only a player character with stats gets the level-up effect; the cast assumes a
			// player's stats are S_StatsController_Player.
			if (owner is S_Player_Character && owner.Stats != null)
				(owner.Stats as S_StatsController_Player).OnLevelUp.AddListener(PlayLevelUpVFX);

			if (modularSkeleton)
			{
				// The bone pose at Init time becomes the rest pose that wearables are bound
				// against later.
				bones = FindAllBonesUnder(bonesRoot);
				bonesStartingPos = new Vector3[bones.Length];
				bonesStartingRot = new Quaternion[bones.Length];

				for (int i = 0; i < bones.Length; i++)
				{
					bonesStartingPos[i] = bones[i].transform.localPosition;
					bonesStartingRot[i] = bones[i].transform.localRotation;
				}

				bonesCurrentPos = new Vector3[bones.Length];
				bonesCurrentRot = new Quaternion[bones.Length];
			}

			_fadingOut = false;
			_fadingIn = false;
			if (OnFadedOut == null)
				OnFadedOut = new UnityEvent();
			if (OnFadedIn == null)
				OnFadedIn = new UnityEvent();

			if (owner != null)
			{
				owner.OnDashStart.AddListener(() =>
				{
					if (DashEffect != null)
						DashEffect.Play();
				});

				owner.OnDashEnd.AddListener(() =>
				{
					if (DashEffect != null)
						DashEffect.Stop();
				});

				// FadeOut is subscribed only for non-player owners, and only if DontFadeOnDeath
				// was not called before Init.
				if (owner.OnDeath != null)
				{
					owner.OnDeath.AddListener(ClearHitFlash);
					owner.OnDeath.AddListener(ClearAttackIndicator);

					if (!_dontFadeOnDeath && !owner.IsPlayer)
						owner.OnDeath.AddListener(FadeOut);
				}
			}

			// Besides clearing the effects, these calls fetch the burning, chilled and poisoned
			// material instances. The frozen one is fetched on the first SetFrozen call.
			// SetShrouded(false) writes visibility 1 to every instance.
			SetBurning(false);
			SetChilled(false);
			SetPoisoned(false);
			SetShrouded(false);

			if (reactToEvents)
			{
				var bow = GetComponentInChildren<S_BowVisual>();
				if (bow)
				{
					bow.RegisterCharacter(owner);
				}
			}

			// Out of combat, the selection circle keeps the in-combat color. Its alpha is 0
			// (hidden) when _hideSelectionCircleOutOfCombat is set, otherwise 0.15.
			_inCombatSelectionColor = new Color(1f, 0.37f, 0.37f, 1f);
			if (_hideSelectionCircleOutOfCombat)
				_outOfCombatSelectionColor = new Color(1f, 0.37f, 0.37f, 0f);
			else
				_outOfCombatSelectionColor = new Color(1f, 0.37f, 0.37f, 0.15f);
		}

		bool _dontFadeOnDeath = false;
		/// <summary>
		/// Unsubscribes FadeOut from the owner's death event so later deaths leave the body
		/// visible.
		/// </summary>
		public void DontFadeOnDeath()
		{
			_dontFadeOnDeath = true;
			if (owner != null)
				owner.OnDeath.RemoveListener(FadeOut);
		}

		/// <summary>
		/// If the owner is already dead, the delayed fade starts at once. Otherwise FadeOut waits
		/// on the death event.
		/// </summary>
		public void FadeOnDeath()
		{
			_dontFadeOnDeath = false;
			if (owner != null)
			{
				if (!owner.Alive)
				{
					FadeOut();
				}
				else
				{
					owner.OnDeath.AddListener(FadeOut);
				}
			}
		}

		/// <summary>
		/// Writes only to the character material instances; the selection circle and status-effect
		/// materials keep their colors.
		/// </summary>
		public void SetColor(Color newTintColor)
		{
			foreach (Material material in _matInstances)
			{
				material.SetColor(COLOR, newTintColor);
			}
		}

		/// <summary>
		/// Example: newDelay 0.05 is below 0.1, so the speed becomes 1, and DelayedFadeIE starts
		/// the fade at min(0.05, 2) = 0.05, which reaches 0 almost at once. A delay of 0 or less
		/// makes FadeOut do nothing.
		/// </summary>
		public void OverrideDeathDelay(float newDelay)
		{
			deathDelayVFX = newDelay;
			if (newDelay < SHROUDED_VISIBILITY)
				_fadeSpeed = 1f;
		}

		/// <summary>
		/// Reads owner.IsShrouded, so Init must have set the owner. When shrouded, the
		/// out-of-combat color times 0.2 also scales alpha, for example 0.15 becomes 0.03.
		/// </summary>
		public void SetInCombat(bool inCombat)
		{
			if (_SelectionCircleMat != null)
			{
				if (owner.IsShrouded)
				{
					_SelectionCircleMat.SetColor(TINT_COLOR, _outOfCombatSelectionColor * 0.2f);
				}
				else
				{
					_SelectionCircleMat.SetColor(TINT_COLOR, inCombat
						? _inCombatSelectionColor
						: _outOfCombatSelectionColor);
				}
			}


		}

		/// <summary>
		/// blendLayer is written to the materials even when blending is off; only the cached layer
		/// switches to -999, which is the value CurrentBlendingLayer reports.
		/// </summary>
		public void SetBlendingLayer(bool blendingRelevant, int blendLayer)
		{
			if (blendingRelevant)
				_currentBlendLayer = blendLayer;
			else
				_currentBlendLayer = -999;

			for (int i = 0; i < _matInstances.Count; i++)
			{
				_matInstances[i].SetInt(BLENDABLE, blendingRelevant ? 1 : 0);
				_matInstances[i].SetFloat(BLENDING_LAYER, blendLayer);
			}

			if (_SelectionCircleMat != null)
			{
				_SelectionCircleMat.SetInt(BLENDABLE, blendingRelevant ? 1 : 0);
				_SelectionCircleMat.SetFloat(BLENDING_LAYER, blendLayer);
			}

		}

		public void SetEmissionIntensity(float intensity)
		{
			for (int i = 0; i < _matInstances.Count; i++)
			{
				_matInstances[i].SetFloat(EMISSION_INTENSITY, intensity);
			}
		}

		public void SetFadeSpeed(float speed)
		{
			_fadeSpeed = speed;
		}

		/// <summary>
		/// Hit flash and attack indicator use the deltaTime argument, while the fades use
		/// Time.deltaTime. Example: with deltaTime 0.1, a hit intensity of 1 drops to 0.7 and the
		/// shader receives the global curve evaluated at 0.3, clamped to 0..1.
		/// </summary>
		public void Tick(float deltaTime)
		{
			if (_hitIntensity > 0f)
			{
				_hitIntensity -= deltaTime * 3f;
				if (_hitIntensity < 0f)
				{
					_hitIntensity = 0f;
				}

				for (int i = 0; i < _matInstances.Count; i++)
				{
					_matInstances[i].SetFloat(HIT_FLASH_INTENSITY, Mathf.Clamp01(S_VFXManager.GlobalHitDisipationCurve.Evaluate(1f - _hitIntensity)));
				}
			}

			if (_attackIndicatorIntensity > 0f)
			{
				_attackIndicatorIntensity -= deltaTime * 3f;
				if (_attackIndicatorIntensity < 0f)
				{
					_attackIndicatorIntensity = 0f;
				}

				for (int i = 0; i < _matInstances.Count; i++)
				{
					_matInstances[i].SetFloat(ATTACK_INDICATOR_INTENSITY, Mathf.Clamp01(S_VFXManager.GlobalHitDisipationCurve.Evaluate(1f - _attackIndicatorIntensity)));
				}
			}

			// Example: after a 3 s delay the fade starts at min(3, 2) = 2. At speed 0.5 it needs 4
			// s to reach 0, and visibility stays clamped at 1 for the first 2 s. OnFadedOut fires
			// on the tick after the value reaches 0.
			if (_fadingOut)
			{
				if (_fadeValue > 0f)
				{
					_fadeValue -= Time.deltaTime * _fadeSpeed;
					if (_fadeValue < 0f)
					{
						_fadeValue = 0f;
					}

					for (int i = 0; i < _matInstances.Count; i++)
					{
						_matInstances[i].SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					}

					// The status overlays fade together with the body so they do not linger after
					// it has vanished. The selection circle is not faded here.
					if (_burningMatInst != null)
						_burningMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					if (_chilledMatInst != null)
						_chilledMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					if (_frozenMatInst != null)
						_frozenMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					if (_poisonedMatInst != null)
						_poisonedMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
				}
				else
				{
					_fadingOut = false;
					OnFadedOut.Invoke();
				}
			}
			else if (_fadingIn)
			{
				// Fading in stops quietly at 1; this branch invokes no event.
				if (_fadeValue < 1f)
				{
					_fadeValue += Time.deltaTime * _fadeSpeed;
					if (_fadeValue > 1f)
					{
						_fadeValue = 1f;
					}

					for (int i = 0; i < _matInstances.Count; i++)
					{
						_matInstances[i].SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					}

					if (_burningMatInst != null)
						_burningMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					if (_chilledMatInst != null)
						_chilledMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					if (_frozenMatInst != null)
						_frozenMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
					if (_poisonedMatInst != null)
						_poisonedMatInst.SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
				}
				else
				{
					_fadingIn = false;
				}
			}
		}

		/// <summary>
		/// Subscribed to the owner's death event. It pushes the curve value at 1 at once instead of
		/// waiting for Tick, which skips intensities that are already 0.
		/// </summary>
		void ClearHitFlash()
		{
			_hitIntensity = 0f;
			for (int i = 0; i < _matInstances.Count; i++)
			{
				_matInstances[i].SetFloat(HIT_FLASH_INTENSITY, Mathf.Clamp01(S_VFXManager.GlobalHitDisipationCurve.Evaluate(1f - _hitIntensity)));
			}
		}

		void ClearAttackIndicator()
		{
			_attackIndicatorIntensity = 0f;
			for (int i = 0; i < _matInstances.Count; i++)
			{
				_matInstances[i].SetFloat(ATTACK_INDICATOR_INTENSITY, Mathf.Clamp01(S_VFXManager.GlobalHitDisipationCurve.Evaluate(1f - _attackIndicatorIntensity)));
			}
		}

		/// <summary>
		/// Only sets the intensity; Tick pushes the decaying value to the materials.
		/// </summary>
		public void ShowHitFlash()
		{
			_hitIntensity = 1f;
		}

		/// <summary>
		/// The direction is the raw offset to the facing target, not normalized. The loop
		/// dereferences owner, so Init must have run.
		/// </summary>
		public void ShowAttackIndicator()
		{
			_attackIndicatorIntensity = 1f;
			if (_matInstances == null)
				return;

			for (int i = 0; i < _matInstances.Count; i++)
			{
				if (owner.FacingTarget != null)
				{
					_matInstances[i].SetVector(ATTACK_INDICATOR_DIRECTION, owner.FacingTarget.position - transform.position);
				}
				else
				{
					_matInstances[i].SetVector(ATTACK_INDICATOR_DIRECTION, transform.forward);
				}
			}
		}

		void PlayLevelUpVFX()
		{
			if (LevelUpVFX != null)
				LevelUpVFX.Play();
		}

		public void PlayDarknessCorruptVFX()
		{
			if(DarknessCorruptVFX != null)
				DarknessCorruptVFX.Play();
		}
		public void PlayDarknessCleanseVFX()
		{
			if(DarknessCleanseVFX != null)
				DarknessCleanseVFX.Play();
		}

		/// <summary>
		/// Starts the delayed fade only when the death delay is positive.
		/// </summary>
		void FadeOut()
        {
			if (this.deathDelayVFX > 0f)
			{
				StartCoroutine(DelayedFadeIE());
			}
		}

		/// <summary>
		/// Skips the delay coroutine. Without a reset, the fade continues from the current
		/// _fadeValue; at 0, the next Tick ends it and fires OnFadedOut.
		/// </summary>
		public void FadeOutInstantly(bool resetFadeValue = false)
        {
			_fadingIn = false;
			_fadingOut = true;
			if (resetFadeValue)
				_fadeValue = 1f;
		}

        /// <summary>
        /// Drops every instance to invisible now, so the rise that Tick performs starts from 0.
        /// Status overlays are not reset here.
        /// </summary>
        public void FadeIn()
		{
			_fadingOut = false;
			_fadingIn = true;
			_fadeValue = 0f;
			for (int i = 0; i < _matInstances.Count; i++)
			{
				_matInstances[i].SetFloat(VISIBILITY, Mathf.Clamp01(_fadeValue));
			}
		}

		/// <summary>
		/// Writes visibility directly without touching _fadeValue or the fade flags, so an active
		/// fade overwrites it on the next Tick. Unlike the fades, this also reaches the selection
		/// circle.
		/// </summary>
		public void OverrideFadeValue(float newFade)
		{
			for (int i = 0; i < _matInstances.Count; i++)
			{
				_matInstances[i].SetFloat(VISIBILITY, Mathf.Clamp01(newFade));
			}

			if (_SelectionCircleMat != null)
				_SelectionCircleMat.SetFloat(VISIBILITY, Mathf.Clamp01(newFade));
		}

		/// <summary>
		/// Plays the optional fade-out particles only after the delay, then hands the fading over
		/// to Tick.
		/// </summary>
		IEnumerator DelayedFadeIE()
		{
			yield return new WaitForSeconds(deathDelayVFX);
			if (fadeOutVFX != null)
				fadeOutVFX.Play();
			_fadingOut = true;
			_fadeValue = Mathf.Min(deathDelayVFX, 2f);
		}

		// Grab model from inventory prefab, parent it to correct anchor and cache it to visuals for current hold state
		public void EquipItem(S_InventoryItem item, InventorySlots slot)
		{
			// A previous held or holstered object in this slot is destroyed first, even when the
			// new prefab cannot be found. Anchor choice: a shield in OffHand goes to shieldAnchor,
			// anything else in OffHand to offHandAnchor, a bow in TwoHand to offHandAnchor, and
			// everything else to mainHandAnchor.
			if (item.Type == ItemType.Holdable)
			{
				// Check for existing held item
				if (holsteredItems.ContainsKey(slot))
				{
					Destroy(holsteredItems[slot]);
					holsteredItems.Remove(slot);
				}

				if (availableItems.ContainsKey(slot))
				{
					Destroy(availableItems[slot]);
					availableItems.Remove(slot);
				}

				GameObject sourceItem = S_ItemGenerator.GetItemPrefab(item.ItemTermName);
				if (sourceItem != null)
				{
					Transform equipParent = mainHandAnchor;
					if (slot == InventorySlots.OffHand)
					{
						if (item.Type == ItemType.Holdable && item.HoldableType == HoldableType.Shield)
                        {
							equipParent = shieldAnchor;
                        }
                        else
                        {
							equipParent = offHandAnchor;
                        }
					}
					if (slot == InventorySlots.TwoHand && item.TypeDescriptor == (uint)WeaponType.Bow)
					{
						equipParent = offHandAnchor;
					}

					GameObject newItem = Instantiate(sourceItem);
					newItem.transform.SetParentAndSnap(equipParent);

					if (_reactToEvents)
					{
						var bow = newItem.GetComponent<S_BowVisual>();
						if (bow != null)
						{
							bow.RegisterCharacter(owner);
						}
					}

					var itemVisual = newItem.GetComponent<S_ItemVisual>();
					if (itemVisual != null)
						itemVisual.Init(owner);

					// Add cannot hit a duplicate key because any entry for this slot was removed
					// above.
					availableItems.Add(slot, newItem);
				}
			}
			else if (item.Type == ItemType.Wearable)
			{
				// Visible wearables replace the slot's visuals and are bound to the skeleton.
				// Wearables flagged only as Hidden clear this slot's visuals and go through
				// EquipCape, which always stores its result under the Cape key.
				WearableType slotAllocation = item.WearableType;
				if ((slotAllocation & WearableType.AllExceptHidden) > 0)
				{
					DeleteVisualFromSlot(slot);

					GameObject sourceItem = S_ItemGenerator.GetItemPrefab(item.ItemTermName);
					EquipBodyPart(slot, sourceItem);
                }
                else if ((slotAllocation & WearableType.Hidden) > 0)
                {
					if (equippedWearableItems.ContainsKey(slot))
					{
						for (int i = 0; i < equippedWearableItems[slot].Length; i++)
						{
							Destroy(equippedWearableItems[slot][i]);
						}

						equippedWearableItems.Remove(slot);
					}
					EquipCape(S_ItemGenerator.GetItemPrefab(item.ItemTermName));
				}
			}

			// Rebuilds the material list so the new item's character-shader materials get their
			// own instances.
			UpdateMaterialInstances();
		}

        /// <summary>
        /// Equips by prefab term name without an inventory item. The Cape slot goes through the
        /// cape binding; every other slot is bound as a body part.
        /// </summary>
        public void EquipBodyPartExternally(string itemTermName, InventorySlots slot)
        {
				DeleteVisualFromSlot(slot);
				GameObject sourceItem = S_ItemGenerator.GetItemPrefab(itemTermName);
				
				if (slot == InventorySlots.Cape)
					EquipCape(sourceItem);
				else
					EquipBodyPart(slot, sourceItem);

			UpdateMaterialInstances();
		}

		/// <summary>
		/// Destroys the objects but does not rebuild the material list; callers that spawn a
		/// replacement do that afterwards.
		/// </summary>
		public void DeleteVisualFromSlot(InventorySlots slot)
        {
			if (equippedWearableItems.ContainsKey(slot))
			{
				for (int i = 0; i < equippedWearableItems[slot].Length; i++)
				{
					Destroy(equippedWearableItems[slot][i]);
				}
				equippedWearableItems.Remove(slot);
			}
		}

        /// <summary>
        /// Owner must be a player character. Each call must be followed by UnholsterWhenStanding,
        /// because the Add below throws if equipedItems still holds a key from a previous call.
        /// </summary>
        public void HolsterWhenSitting()
        {
            var playerChar = (owner as S_Player_Character);
            var inventory = playerChar.Inventory;

            foreach (var pair in availableItems)
            {
				equipedItems.Add(pair.Key, pair.Value);
            }

			foreach (var pair in equipedItems)
			{
				// Only the hand slots are holstered; each is looked up again from the inventory to
				// get the item data.
				if(pair.Key == InventorySlots.MainHand || pair.Key == InventorySlots.OffHand || pair.Key == InventorySlots.TwoHand)
					HolsterItem(inventory.GetEquippedItem(pair.Key), pair.Key);
			}
        }

        /// <summary>
        /// Re-equips, from the current inventory, each hand slot remembered while sitting, then
        /// forgets them. EquipItem also destroys the holstered copies.
        /// </summary>
        public void UnholsterWhenStanding()
        {
			var playerChar = (owner as S_Player_Character);
			var inventory = playerChar.Inventory;

			foreach (var pair in equipedItems)
			{
				if(pair.Key == InventorySlots.MainHand || pair.Key == InventorySlots.OffHand || pair.Key == InventorySlots.TwoHand)
					EquipItem(inventory.GetEquippedItem(pair.Key), pair.Key);
			}

			equipedItems.Clear();
		}

		// Grab model from inventory prefab, parent it to correct anchor and cache it to visuals for current hold state
		public void HolsterItem(S_InventoryItem item, InventorySlots slot)
		{
			if (availableItems.ContainsKey(slot))
			{
				Destroy(availableItems[slot]);
				availableItems.Remove(slot);
			}

			if (holsteredItems.ContainsKey(slot))
			{
				Destroy(holsteredItems[slot]);
				holsteredItems.Remove(slot);
			}

			GameObject sourceItem = S_ItemGenerator.GetItemPrefab(item.ItemTermName);

			GameObject newItem = Instantiate(sourceItem);

			Transform equipParent = null;
			if (slot == InventorySlots.MainHand)
			{
				equipParent = rightHolsterAnchor;
			}
			else if (slot == InventorySlots.TwoHand)
            {
				if (item.TypeDescriptor == (uint)WeaponType.Staff)
					equipParent = backHolsterAnchor.StaffAnchor;
				else if (item.TypeDescriptor == (uint)WeaponType.Bow)
					equipParent = backHolsterAnchor.BowAnchor;
				else
					equipParent = backHolsterAnchor.TwoHandedWeaponAnchor;
            }
			else if (slot == InventorySlots.OffHand)
			{
				if (item.HoldableType == HoldableType.Shield)
					equipParent = backHolsterAnchor.ShieldAnchor;
				else if (item.HoldableType == HoldableType.MagicOffhand)
					equipParent = rightHolsterAnchor;
			}

			if (equipParent == null)
			{
				Destroy(newItem);
				UpdateMaterialInstances();
				return;
			}

			newItem.transform.parent = equipParent;
			// Expects the prefab to have an S_ItemVisual. Its HolsterAnchor offset, rotated into
			// the anchor's frame, is subtracted so that point lands on the anchor. Example: an
			// offset of (0, 0.5, 0) with no rotation places the item 0.5 below the anchor.
			Vector3 position = equipParent.position - equipParent.rotation * newItem.GetComponent<S_ItemVisual>().HolsterAnchor.localPosition;
			newItem.transform.position = position;
			newItem.transform.rotation = equipParent.rotation;

            var itemVisual = newItem.GetComponent<S_ItemVisual>();
            if (itemVisual != null)
                itemVisual.Init(owner);

            holsteredItems.Add(slot, newItem);

			UpdateMaterialInstances();
		}


		/// <summary>
		/// Each material instance starts on the destroy list and is taken off when it is still
		/// found on a renderer; whatever remains is destroyed. Materials using a character shader
		/// are copied once. The " (Spawned Instance)" name suffix stops them from being copied
		/// again on later rebuilds.
		/// </summary>
		void UpdateMaterialInstances()
		{
			if (_matInstances == null)
				_matInstances = new List<Material>(1);
			if (_activeRenderers == null)
				_activeRenderers = new List<Renderer>(1);

			_activeRenderers.Clear();
			var destroyables = new List<Material>(_matInstances);
			var availableRenderers = GetComponentsInChildren<Renderer>();
			for (var zi = 0; zi < availableRenderers.Length; zi++)
			{
				if (availableRenderers[zi] is SkinnedMeshRenderer || availableRenderers[zi] is MeshRenderer)
				{
					var renderer = availableRenderers[zi];
					renderer.renderingLayerMask = CHARACTERS_RENDER_LAYER_MASK;
					_activeRenderers.Add(renderer);

					bool replacedMaterial = false;
					// Puts every renderer on this object's layer, so spawned items render on the
					// same layer as the character.
					renderer.gameObject.layer = gameObject.layer;

					var materials = renderer.sharedMaterials;
					for (var i = 0; i < materials.Length; i++)
					{
						var material = materials[i];
						if (_matInstances.Contains(material))
						{
							destroyables.Remove(material);
							continue;
						}
						
						bool characterShader = material.shader.name.Contains("SHG_Character") ||
							material.shader.name.Contains("SHG_MM_Beggar") ||
							material.shader.name.Contains("SHG_DarknessShadow");

						if (characterShader && !material.name.Contains("(Spawned Instance)"))
						{
							materials[i] = new Material(material);
							materials[i].name += " (Spawned Instance)";
							_matInstances.Add(materials[i]);
							replacedMaterial = true;
						}
						else if (destroyables.Contains(material))
							destroyables.Remove(material);

						// The selection circle gets its own material copy only the first time, so
						// SetInCombat and the blending setters can change it without affecting
						// other circles.
						if (renderer.gameObject.name.Contains(SELECTION_CIRCLE))
						{
							if (_SelectionCircleMat == null)
							{
								_SelectionCircleMat = new Material(material);
								renderer.sharedMaterial = _SelectionCircleMat;
							}
						}
					}

					if (replacedMaterial)
					{
						renderer.materials = materials;
					}
				}
			}

			for (int i = 0; i < destroyables.Count; i++)
			{
				Destroy(destroyables[i]);
				_matInstances.Remove(destroyables[i]);
			}
		}

		/// <summary>
		/// Adds the status material as one extra slot on each active renderer and removes it again
		/// later. In Unity, a material beyond the submesh count is drawn again over the last
		/// submesh. Each material is added only once, and the selection and dash circles are
		/// skipped.
		/// </summary>
		void SetStatusEffectMaterialActive(bool active, Material matInst)
		{
			if (_activeRenderers == null)
				return;
			if (matInst == null)
				return;

			foreach (var renderer in _activeRenderers)
			{
				if (renderer == null)
					continue;
				if (renderer.gameObject.name.Contains(SELECTION_CIRCLE) || renderer.gameObject.name.Contains(DASH_CIRCLE))
					continue;

				if (active)
				{
					if (!renderer.sharedMaterials.Contains(matInst))
					{
						Material[] materials = new Material[renderer.sharedMaterials.Length + 1];
						for (int i = 0; i < renderer.sharedMaterials.Length; i++)
						{
							materials[i] = renderer.sharedMaterials[i];
						}

						materials[materials.Length - 1] = matInst;
						renderer.sharedMaterials = materials;
					}
				}
				else
				{
					if (renderer.sharedMaterials.Contains(matInst))
					{
						List<Material> materials = new List<Material>(renderer.sharedMaterials.Length - 1);
						for (int i = 0; i < renderer.sharedMaterials.Length; i++)
						{
							if (renderer.sharedMaterials[i] != matInst)
							{
								materials.Add(renderer.sharedMaterials[i]);
							}
						}

						renderer.sharedMaterials = materials.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Takes a pooled timed effect from S_VFXManager. Directional splatters face the hit
		/// direction; the others keep the pooled orientation.
		/// </summary>
		public virtual void SpawnBloodSplatter(BloodSplatterData splatterData, Vector3 position, bool isCrit)
		{
			var bloodSplash = S_VFXManager.GetFirstAvailable(VFXEffect.BloodSplatterRegular) as S_VFX_TimedEffect;
			bloodSplash.transform.position = position;

			var vfx = bloodSplash.GetComponent<VisualEffect>();
			vfx.SetBool("IsDirectional", splatterData.IsDirectional);
			vfx.SetVector4("BloodColor", bloodColor);
			if (splatterData.IsDirectional)
			{
				bloodSplash.transform.forward = splatterData.WorldDirection;
			}
			vfx.SetBool("IsCritical", isCrit);

			bloodSplash.Play();
		}

		/// <summary>
		/// Does nothing before Init, because _activeRenderers is still null.
		/// </summary>
		public void SetBurning(bool burning)
		{
			if (_activeRenderers == null)
				return;
			if (_burningMatInst == null)
				_burningMatInst = S_VFXManager.GetStatusMaterialInstance(StatusEffect.Burning);
			SetStatusEffectMaterialActive(burning, _burningMatInst);
		}

		/// <summary>
		/// Sets visibility without changing _fadeValue, so a running fade overrides it on its next
		/// tick. The selection circle is dimmed separately by SetInCombat.
		/// </summary>
		public void SetShrouded(bool shrouded)
        {
			if (_activeRenderers == null)
				return;

			if (_matInstances != null)
			{
				for (int i = 0; i < _matInstances.Count; i++)
				{
					_matInstances[i].SetFloat(VISIBILITY, shrouded ? SHROUDED_VISIBILITY : 1f);
				}
			}

			if (_burningMatInst != null && _burningMatInst != null)
				_burningMatInst.SetFloat(VISIBILITY, shrouded ? SHROUDED_VISIBILITY : 1f);
			if (_chilledMatInst != null && _chilledMatInst != null)
				_chilledMatInst.SetFloat(VISIBILITY, shrouded ? SHROUDED_VISIBILITY : 1f);
			if (_frozenMatInst != null && _frozenMatInst != null)
				_frozenMatInst.SetFloat(VISIBILITY, shrouded ? SHROUDED_VISIBILITY : 1f);
			if (_poisonedMatInst != null && _poisonedMatInst != null)
				_poisonedMatInst.SetFloat(VISIBILITY, shrouded ? SHROUDED_VISIBILITY : 1f);
		}

        /// <summary>
        /// Stacks are divided by 5 and not clamped: 3 stacks give 0.6, 5 give 1.0, and 7 give 1.4.
        /// </summary>
        public void SetChilled(bool chilled, int stacks = 0)
		{
			if (_activeRenderers == null)
				return;
			if (_chilledMatInst == null)
				_chilledMatInst = S_VFXManager.GetStatusMaterialInstance(StatusEffect.Chilled);
			
			if(_chilledMatInst != null)
            {
				_chilledMatInst.SetFloat("_Stacks", stacks / 5f);
            }
			SetStatusEffectMaterialActive(chilled, _chilledMatInst);
		}

		public void SetFrozen(bool frozen)
		{
			if (_activeRenderers == null)
				return;
			if (_frozenMatInst == null)
				_frozenMatInst = S_VFXManager.GetStatusMaterialInstance(StatusEffect.Frozen);
			SetStatusEffectMaterialActive(frozen, _frozenMatInst);
		}

		public void SetPoisoned(bool poisoned)
		{
			if (_activeRenderers == null)
				return;
			if (_poisonedMatInst == null)
				_poisonedMatInst = S_VFXManager.GetStatusMaterialInstance(StatusEffect.Poisoned);
			SetStatusEffectMaterialActive(poisoned, _poisonedMatInst);
		}

		/// <summary>
		/// Weapon resolves to the held main-hand or two-hand visual; any unlisted anchor returns
		/// null.
		/// </summary>
		public S_BaseVisuals GetVFXAnchor(VFXAnchor anchor)
		{
			switch (anchor)
			{
				case VFXAnchor.OwnerOverhead:
					return vfxOverHead;
				case VFXAnchor.OwnerHead:
					return vfxHead;
				case VFXAnchor.OwnerChest:
					return vfxChest;
				case VFXAnchor.OwnerLeftHand:
					return vfxLeftHand;
				case VFXAnchor.OwnerRightHand:
					return vfxRightHand;
				case VFXAnchor.OwnerFeet:
					return vfxFeet;
				case VFXAnchor.Weapon:
					if (ActiveWeaponVisual != null)
						return ActiveWeaponVisual;
					else
						return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Clears buff visuals on all six anchors, skipping any that are null.
		/// </summary>
		public void ClearAllBuffVisuals()
		{
			vfxChest?.RemoveAllBuffVisuals();
			vfxFeet?.RemoveAllBuffVisuals();
			vfxHead?.RemoveAllBuffVisuals();
			vfxLeftHand?.RemoveAllBuffVisuals();
			vfxRightHand?.RemoveAllBuffVisuals();
			vfxOverHead?.RemoveAllBuffVisuals();
		}

		/// <summary>
		/// Breadth-first walk. The root is always included, but the walk only descends through
		/// children whose names start with "B_" or equal "Motion". Example: a child named "Mesh" is
		/// skipped together with everything beneath it.
		/// </summary>
		Transform[] FindAllBonesUnder(Transform root)
		{
			List<Transform> allBones = new List<Transform>(20);
			List<Transform> bonesInLookup = new List<Transform>(20);
			allBones.Add(root);
			bonesInLookup.Add(root);

			while (bonesInLookup.Count > 0)
			{
				for (int i = 0; i < bonesInLookup[0].childCount; i++)
				{
					var child = bonesInLookup[0].GetChild(i);
					if (child.name.StartsWith("B_") || child.name == "Motion") // Bone, or Motion node
					{
						allBones.Add(child);
						bonesInLookup.Add(child);
					}
				}
				bonesInLookup.RemoveAt(0);
			}

			return allBones.ToArray();
		}

		/// <summary>
		/// Depth-first search that tests the node itself before its children. Substring mode
		/// compares names ignoring case.
		/// </summary>
		public static Transform FindChildByName(string name, Transform root, bool substring = false)
		{
			Transform result = null;

			if (!substring)
			{
				if (root.name == name) return root;
			}
			else
			{
				if (root.name.ToLower().Contains(name.ToLower())) return root;
			}

			for (int i = 0; i < root.childCount; i++)
			{
				result = FindChildByName(name, root.GetChild(i), substring);
				if (result != null) return result;
			}

			return null;
		}

		/// <summary>
		/// Resets the bones to their rest pose so the prefab, placed on characterVisual, lines up.
		/// Each part with a renderer moves under the chest and keeps its local offset, the prefab
		/// shell is destroyed, and the live pose is restored. Expects the first visual to have a
		/// Cloth component.
		/// </summary>
		void EquipCape(GameObject source)
		{
			if (modularSkeleton && bonesRoot != null && source != null)
			{
				var newItem = Instantiate(source);
				Transform sampleRoot = characterVisual;

				for (int i = 0; i < bones.Length; i++)
				{
					bonesCurrentPos[i] = bones[i].transform.localPosition;
					bonesCurrentRot[i] = bones[i].transform.localRotation;
					bones[i].transform.localPosition = bonesStartingPos[i];
					bones[i].transform.localRotation = bonesStartingRot[i];
				}

				newItem.transform.position = sampleRoot.position;
				newItem.transform.rotation = sampleRoot.rotation;
				newItem.transform.localScale = sampleRoot.localScale;

				var wearableVisual = newItem.GetComponent<S_WearableVisual>();
				if (wearableVisual != null)
				{
					equippedWearableItems[InventorySlots.Cape] = wearableVisual.Visuals;

					for (int i = 0; i < wearableVisual.Visuals.Length; i++)
					{
						var visual = wearableVisual.Visuals[i].GetComponent<Renderer>();
						if (visual != null)
						{
							var part = wearableVisual.Visuals[i].transform;
							var localPos = part.localPosition;
							var localRot = part.localRotation;

							part.SetParent(chest);

							part.localPosition = localPos;
							part.localRotation = localRot;
						}
					}
					Destroy(newItem);
				}

				var cloths = wearableVisual.Visuals[0].GetComponent<Cloth>();
				cloths.capsuleColliders = new CapsuleCollider[] { capeCollider };

				for (int i = 0; i < bones.Length; i++)
				{
					bones[i].transform.localPosition = bonesCurrentPos[i];
					bones[i].transform.localRotation = bonesCurrentRot[i];
				}
			}
		}

		/// <summary>
		/// The skeleton is reset to its rest pose, as in EquipCape. Mesh and cloth parts are moved
		/// onto the character bone named like their original parent. Skinned meshes get their bone
		/// list remapped by name, and a bone with no match becomes a null entry.
		/// </summary>
		void EquipBodyPart(InventorySlots slot, GameObject source)
		{
			if (modularSkeleton && bonesRoot != null && source != null)
			{
				var newItem = Instantiate(source);
				Transform sampleRoot = characterVisual;

				for (int i = 0; i < bones.Length; i++)
				{
					bonesCurrentPos[i] = bones[i].transform.localPosition;
					bonesCurrentRot[i] = bones[i].transform.localRotation;
					bones[i].transform.localPosition = bonesStartingPos[i];
					bones[i].transform.localRotation = bonesStartingRot[i];
				}

				newItem.transform.position = sampleRoot.position;
				newItem.transform.rotation = sampleRoot.rotation;
				newItem.transform.localScale = sampleRoot.localScale;

				var wearableVisual = newItem.GetComponent<S_WearableVisual>();
				if (wearableVisual != null)
				{
					equippedWearableItems[slot] = wearableVisual.Visuals;

					for (int i = 0; i < wearableVisual.Visuals.Length; i++)
					{
						var visual = wearableVisual.Visuals[i].GetComponent<Renderer>();
						if (visual != null)
						{
							if (visual is MeshRenderer || visual.gameObject.GetComponent<Cloth>() != null)
							{
								var part = wearableVisual.Visuals[i].transform;
								var parent = part.parent;
								var localPos = part.localPosition;
								var localRot = part.localRotation;

								for (int j = 0; j < bones.Length; j++)
								{
									if (bones[j].name == parent.name)
									{
										part.SetParent(bones[j]);
										part.localPosition = localPos;
										part.localRotation = localRot;
										break;
									}
								}
							}
							else if (visual is SkinnedMeshRenderer)
							{
								var skinnedMeshRenderer = (visual as SkinnedMeshRenderer);
								Transform[] newBones = new Transform[skinnedMeshRenderer.bones.Length];

								for (int j = 0; j < skinnedMeshRenderer.bones.Length; j++)
								{
									for (int k = 0; k < bones.Length; k++)
									{
										if (bones[k].name == skinnedMeshRenderer.bones[j].name)
										{
											newBones[j] = bones[k];
											break;
										}
									}
								}

								var part = wearableVisual.Visuals[i].transform;
								part.SetParent(sampleRoot);
								skinnedMeshRenderer.rootBone = bonesRoot;
								skinnedMeshRenderer.bones = newBones;
							}
						}
					}
					
					// The parts have been moved out by now, so destroying the shell removes only
					// what stayed behind, such as parts whose parent name matched no bone.
					Destroy(newItem);
				}

				for (int i = 0; i < bones.Length; i++)
				{
					bones[i].transform.localPosition = bonesCurrentPos[i];
					bones[i].transform.localRotation = bonesCurrentRot[i];
				}
			}
		}

		/// <summary>
		/// Destroys every material copy this component created, including the status-effect
		/// instances it fetched.
		/// </summary>
		private void OnDestroy()
		{
			if (_matInstances != null)
			{
				foreach (Material mat in _matInstances)
				{
					Destroy(mat);
				}
			}

			if (_burningMatInst != null)
				Destroy(_burningMatInst);
			if (_chilledMatInst != null)
				Destroy(_chilledMatInst);
			if (_frozenMatInst != null)
				Destroy(_frozenMatInst);
			if (_poisonedMatInst != null)
				Destroy(_poisonedMatInst);
		}

		#region Properties

		// Returns the visual of the weapon currently held in the main hand or both hands
		public S_ItemVisual ActiveWeaponVisual
		{
			// Only held items count, so a weapon that is holstered while sitting yields null.
			// MainHand takes priority over TwoHand.
			get
			{
				if (availableItems != null && availableItems.ContainsKey(InventorySlots.MainHand))
				{
					return availableItems[InventorySlots.MainHand].GetComponent<S_ItemVisual>();
				}else if(availableItems != null && availableItems.ContainsKey(InventorySlots.TwoHand))
				{
					return availableItems[InventorySlots.TwoHand].GetComponent<S_ItemVisual>();
				}
				else
					return null;
			}
		}

		public VisualEffect DashVFX
		{
			get
			{
				return DashEffect;
			}
		}

		public Transform Head
		{
			get
			{
				return head;
			}
		}

		public Transform Chest
		{
			get
			{
				return chest;
			}
		}

		public Transform RightHand
		{
			get
			{
				return mainHandAnchor;
			}
		}

		public Transform LeftHand
		{
			get
			{
				return offHandAnchor;
			}
		}

		/// <summary>
		/// Expects vfxOverHead to be assigned.
		/// </summary>
		public Transform Overhead
		{
			get
			{
				return vfxOverHead.transform;
			}
		}

		/// <summary>
		/// Returns -999 while blending is off; otherwise the last layer passed to SetBlendingLayer.
		/// </summary>
		public int CurrentBlendingLayer
		{
			get { return _currentBlendLayer; }
		}

		#endregion
	}
}
