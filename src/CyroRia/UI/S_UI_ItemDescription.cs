/*
 * Builds an item tooltip card from an S_InventoryItem. ShowItem destroys the rows spawned for the
 * previous item, colors the card by rarity, and fills the name, price and type line. It then
 * instantiates one text row per base stat, base attribute, enchanted, shop or corrupted stat under
 * holder. Base rows sit at fixed sibling positions near the top, and every other row is appended
 * at the end. Delimiters, description, set section and overlays are then reordered by sibling
 * index around those rows. PlayEndAnimation, IsSelected and BlinkCorruptedLabel later drive the
 * card's animator, selected border and row animators.
 */
using System;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

using CyroRia.Inventory;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.Characters;

using Random = UnityEngine.Random;
using System.Linq;

namespace CyroRia.UI
{
    public class S_UI_ItemDescription : MonoBehaviour
    {
        [Header("References")]
		[SerializeField]
		private S_UI_ItemIcon icon;
        [SerializeField]
        private Animator anim = null;
        [SerializeField]
        private Image backgroundImage = null;
        [SerializeField]
        private Image borderImage = null;
		[SerializeField]
		private TextMeshProUGUI itemName;
		[SerializeField]
		private TextMeshProUGUI itemDescriptor;
		[SerializeField]
		private Localize armorClass;

		[SerializeField]
		private TextMeshProUGUI coinWorth;

		[SerializeField]
		private TextMeshProUGUI setName;
		[SerializeField]
		private GameObject[] setDescriptions;
		[SerializeField]
		private TextMeshProUGUI[] setRequirements;

		[SerializeField]
		private TextMeshProUGUI DescriptionText;
        [SerializeField]
        private TextMeshProUGUI AbilityText = null;

        [SerializeField]
        private GameObject selectedBorder = null;

        [SerializeField]
		private GameObject firstDelimiter;
		[SerializeField]
		private GameObject secondDelimiter;

		/// <summary>
		/// BaseStatPrefab backs every base row, and EnchantedBonusPrefab backs every appended row
		/// except the corrupted header, which uses CorruptedEnchantedBonusPrefab.
		/// </summary>
		[SerializeField]
		private GameObject BaseStatPrefab;
		[SerializeField]
		private GameObject EnchantedBonusPrefab;
        [SerializeField]
        private GameObject CorruptedEnchantedBonusPrefab;

		/// <summary>
		/// SpawnEnchantedStat picks among these by row source: shop stats, positive stats of a
		/// corrupted item, and detrimental or corrupted stats. The set colors mark whether the
		/// player owns enough pieces for a bonus.
		/// </summary>
		[SerializeField]
		private Color shopStatColor;
		[SerializeField]
		private Color cursePositiveStatColor;
		[SerializeField]
		private Color negativeStatColor;
		[SerializeField]
		private Color setStatColorActive;
		[SerializeField]
		private Color setStatColorInactive;


        [Header("Transforms")]
        [SerializeField]
        private RectTransform holder = null;
        [SerializeField]
        private RectTransform border = null;
        [SerializeField]
        private RectTransform flashOverlay = null;

        /// <summary>
        /// Holds the appended rows: enchanted, shop, corrupted and set-bonus stats plus the
        /// corrupted header. ShowItem destroys them before building the next item, and
        /// BlinkCorruptedLabel walks this list.
        /// </summary>
        [SerializeField]
		private List<GameObject> spawnedEchantedBonuses;
        /// <summary>
        /// Holds the rows for weapon damage, cooldown, base stats and base attributes; their count
        /// sets where the next base row is inserted.
        /// </summary>
        [SerializeField]
        private List<GameObject> spawnedBaseStatsBonuses;


        public void ShowItem(S_InventoryItem item)
        {
            // A list left null by serialization is created empty; otherwise rows are destroyed and
            // removed from the front until none remain, so no row from the last item survives.
            if (spawnedEchantedBonuses == null)
            {
                spawnedEchantedBonuses = new List<GameObject>();
            }
            else
            {
                while (spawnedEchantedBonuses.Count > 0)
                {
                    Destroy(spawnedEchantedBonuses[0]);
                    spawnedEchantedBonuses.RemoveAt(0);
                }
            }

            if (spawnedBaseStatsBonuses == null)
            {
                spawnedBaseStatsBonuses = new List<GameObject>();
            }
            else
            {
                while (spawnedBaseStatsBonuses.Count > 0)
                {
                    Destroy(spawnedBaseStatsBonuses[0]);
                    spawnedBaseStatsBonuses.RemoveAt(0);
                }
            }

            // Background Color
            Color rarityColor = S_ItemGenerator.GetRarityColor(item);
            // Background uses the rarity color at alpha 0.1 and the border at 0.85. The name is
            // lerped 20% toward white, so rarity (1, 0.5, 0) gives a name color of (1, 0.6, 0.2).
            Color withAlphaColor = new Color(rarityColor.r, rarityColor.g, rarityColor.b, 0.1f);
			backgroundImage.color = withAlphaColor;
            Color letterColor = new Color(rarityColor.r, rarityColor.g, rarityColor.b, 0.85f);
            borderImage.color = letterColor;

            icon.ShowItem(item);

			itemName.text = item.FinalItemName;
            itemName.color = Color.Lerp(rarityColor, Color.white, 0.2f);

			// Coin worth is hidden for currency and corrupted items, but its text is still filled
			// from the "UI/CoinWorth" format.
			coinWorth.gameObject.SetActive(item.Type != ItemType.Currency && !item.IsCorrupted);
			coinWorth.text = string.Format(Extensions.GetTranslation("UI/CoinWorth"), item.CoinWorth.ToString());
			
			// itemSpecificType stays empty when no case below matches, and only quest items clear
			// includeRarityInDescription.
			string itemSpecificType = string.Empty;
			bool includeRarityInDescription = true;

			#region Item Type & Description Base Stats

			if (item.Type == ItemType.Holdable)
			{
                // This is a flag test, so any holdable with either weapon bit set gets damage and
                // cooldown rows. These rows appear only when DamageRanges has entries, and only
                // the first range is shown.
                if((item.HoldableType & (HoldableType.OneHandedWeapon | HoldableType.TwoHandedWeapon)) > 0)
                {
                    if(item.DamageRanges.Length > 0)
                    {
                        string damageText = string.Format(Translate("UI/BaseStats_AttackDamage"), Extensions.GetDamageIconText(item.DamageRanges[0].Type), Extensions.FormatDecimalValue(item.DamageRanges[0].MinValue), Extensions.FormatDecimalValue(item.DamageRanges[0].MaxValue));
                        SpawnBaseStat(damageText, false);

                        // The cooldown term is built from the AttackSpeed value's name appended to
                        // "UI/AttackSpeed_".
                        string attackSpeedText = string.Format(Translate("UI/BaseStats_AttackCooldown"), Translate("UI/AttackSpeed_" + item.AttackSpeed.ToString()));
                        SpawnBaseStat(attackSpeedText, false);
                    }
                }

                // Unlike the flag test above, this switch matches the exact HoldableType value.
                switch(item.HoldableType)
                {
                    case HoldableType.OneHandedWeapon:
                        // TypeDescriptor is an integer, so each WeaponType is cast to Int32 for
                        // the comparison.
                        switch((item.TypeDescriptor))
                        {
                            case (Int32)WeaponType.Sword:
                                itemSpecificType = "ItemSpecificType_OneHandedSword";
                                break;
                            case (Int32)WeaponType.Axe:
                                itemSpecificType = "ItemSpecificType_OneHandedAxe";
                                break;
                            case (Int32)WeaponType.Mace:
                                itemSpecificType = "ItemSpecificType_OneHandedMace";
                                break;
                            case (Int32)WeaponType.Wand:
                                itemSpecificType = "ItemSpecificType_Wand";
                                break;
                        }
                        break;
                    case HoldableType.TwoHandedWeapon:
                        switch ((item.TypeDescriptor))
                        {
                            case (Int32)WeaponType.Sword:
                                itemSpecificType = "ItemSpecificType_TwoHandedSword";
                                break;
                            case (Int32)WeaponType.Axe:
                                itemSpecificType = "ItemSpecificType_TwoHandedAxe";
                                break;
                            case (Int32)WeaponType.Mace:
                                itemSpecificType = "ItemSpecificType_TwoHandedMace";
                                break;
                            case (Int32)WeaponType.Bow:
                                itemSpecificType = "ItemSpecificType_Bow";
                                break;
                            case (Int32)WeaponType.Staff:
                                itemSpecificType = "ItemSpecificType_Staff";
                                break;
                        }
                        break;
                    case HoldableType.Shield:
                        itemSpecificType = "ItemSpecificType_Shield";
                        break;
                    case HoldableType.MagicOffhand:
                        itemSpecificType = "ItemSpecificType_MagicOffhand";
                        break;
                }
            }
			else if (item.Type == ItemType.Wearable)
			{
                switch(item.WearableType)
                {
                    case WearableType.Helmet:
                        itemSpecificType = "ItemSpecificType_Helmet";
                        break;
                    case WearableType.Armor:
                        itemSpecificType = "ItemSpecificType_Armor";
                        break;
                    case WearableType.Gloves:
                        itemSpecificType = "ItemSpecificType_Gloves";
                        break;
                    case WearableType.Boots:
                        itemSpecificType = "ItemSpecificType_Boots";
                        break;
                    case WearableType.Cape:
                        itemSpecificType = "ItemSpecificType_Cape";
                        break;
                    case WearableType.Necklace:
                        itemSpecificType = "ItemSpecificType_Necklace";
                        break;
                    case WearableType.Ring:
                        itemSpecificType = "ItemSpecificType_Ring";
                        break;
                }
            }
            else if(item.Type == ItemType.Currency)
            {
                itemSpecificType = "ItemSpecificType_Currency";
            }
            else if(item.Type == ItemType.QuestItem)
            {
                includeRarityInDescription = false;
                itemSpecificType = "ItemSpecificType_QuestItem";
            }


            // Positions used only to order the base stats below.
            StatType[] showPriority = new StatType[]
            {
                StatType.BlockForce,
                StatType.Armor,
                StatType.BonusKnockbackForce,
                StatType.MovementSpeed,
                StatType.CriticalStrikeChance,
                StatType.FireResistance,
                StatType.FrostResistance,
                StatType.LightningResistance,
                StatType.DecayResistance,
                StatType.MagicResistance,
                StatType.AttackSpeed,
                StatType.ArmorPenetration
            };
            if (item.BaseStats != null)
            {
                List<S_Stat> sortedBaseStats = new List<S_Stat>(item.BaseStats);
                // Base stats are sorted by their position in showPriority, descending, so a stat
                // later in that array is spawned earlier: ArmorPenetration comes before Armor, and
                // BlockForce comes last of the listed ones.
                sortedBaseStats = sortedBaseStats.OrderByDescending(x => showPriority.IndexOf(x.Type)).ToList();
                for (int i = 0; i < sortedBaseStats.Count; ++i)
				{
                    var stat = sortedBaseStats[i].Type;
                    // Armor, BlockForce and MovementSpeed have their own templates. Every other
                    // stat's StatDescription text is nested inside the "UI/BaseStats_Special"
                    // template. A detrimental stat is colored negative.
                    if(stat == StatType.Armor)
                    {
                        string armorText = string.Format(Translate("UI/BaseStats_Armor"), Extensions.FormatDecimalValue(sortedBaseStats[i].Amount));
                        SpawnBaseStat(armorText, sortedBaseStats[i].IsDetrimental);
                    }
                    else if(stat == StatType.BlockForce)
                    {
                        string blockForceText = string.Format(Translate("UI/BaseStats_BlockForce"), Extensions.FormatDecimalValue(sortedBaseStats[i].Amount));
                        SpawnBaseStat(blockForceText, sortedBaseStats[i].IsDetrimental);
                    }
                    else if(stat == StatType.MovementSpeed)
                    {
                        string movementSpeedText = string.Format(Translate("UI/BaseStats_MovementSpeed"), Extensions.FormatDecimalValue(sortedBaseStats[i].Amount));
                        SpawnBaseStat(movementSpeedText, sortedBaseStats[i].IsDetrimental);
                    }
					else
                    {
                        string specialText = string.Format(Translate("UI/BaseStats_Special"), string.Format(Translate("StatDescription_" + stat.ToString()), Extensions.FormatDecimalValue(sortedBaseStats[i].Amount)));
                        SpawnBaseStat(specialText, sortedBaseStats[i].IsDetrimental);
                    }
                }
            }

            // Base attributes go after base stats in the same sequence of sibling positions, with
            // no detrimental coloring.
            if (item.BaseAttributes != null)
			{
                for(var i = 0; i < item.BaseAttributes.Length; ++i)
                {
                    SpawnBaseAttribute(item.BaseAttributes[i]);
                }
			}

            // With rarity, the connector template joins the rarity term and the type term. Quest
            // items show only the type term.
            if(includeRarityInDescription)
            {
                itemDescriptor.text = string.Format(Translate("UI_ItemDescriptor_Connector"), Translate("ItemRarity_" + item.Rarity.ToString()), Translate(itemSpecificType));
            }
            else
            {
                itemDescriptor.text = Translate(itemSpecificType);
            }
            #endregion

#region Base Bonus
            // The border is detached from holder while rows are appended with SetAsLastSibling, so
            // it stays out of their sibling order. It is put back under holder once they are
            // spawned.
            border.SetParent(null, true);

			if (item.EnchantedBaseStats != null)
			{
				for (int i = 0; i < item.EnchantedBaseStats.Length; ++i)
				{
					S_BaseStat bonus = item.EnchantedBaseStats[i];
					SpawnEnchantedBaseStat(bonus);
				}
			}
            #endregion

            #region Stat Bonus
			// Appended rows come in this order: enchanted base stats, enchanted stats, shop stats,
			// corrupted positive stats, then the corrupted header and corrupted stats.
			for (int i = 0; i < item.EnchantedStats.Length; ++i)
			{
				S_Stat bonus = item.EnchantedStats[i];
				SpawnEnchantedStat(bonus);
			}

			if (item.ShopStats != null)
			{
				for (int i = 0; i < item.ShopStats.Length; ++i)
				{
					S_Stat bonus = item.ShopStats[i];
					SpawnEnchantedStat(bonus, EnchantedStatType.Shop);
				}
			}

			if (item.CorruptedPositiveStats != null)
			{
				for (int i = 0; i < item.CorruptedPositiveStats.Length; ++i)
				{
					S_Stat bonus = item.CorruptedPositiveStats[i];
					SpawnEnchantedStat(bonus, EnchantedStatType.CorruptedPositive);
				}
			}

			if (item.IsCorrupted)
			{
                // The corrupted header goes into the enchanted list, so it is cleared with the
                // other rows and can be blinked by BlinkCorruptedLabel.
                GameObject bonusObject = Instantiate(CorruptedEnchantedBonusPrefab, holder);
                bonusObject.transform.SetAsLastSibling();
                TextMeshProUGUI label = bonusObject.GetComponent<TextMeshProUGUI>();
                label.text = Extensions.GetTranslation("AffixName_Corrupted");
                label.color = negativeStatColor;
                spawnedEchantedBonuses.Add(bonusObject);

                if (item.CorruptedStats != null)
				{
					for (int i = 0; i < item.CorruptedStats.Length; ++i)
					{
						S_Stat bonus = item.CorruptedStats[i];
						SpawnEnchantedStat(bonus, EnchantedStatType.Corrupted);
					}
				}
			}

            Extensions.SetParentAndSnap(border, holder);

			// The second delimiter takes the index of the first appended row, which pushes that
			// row down so the delimiter sits just above the appended block. It is hidden when no
			// appended rows exist.
			secondDelimiter.SetActive(spawnedEchantedBonuses.Count > 0);
			if (spawnedEchantedBonuses.Count > 0)
			{
				secondDelimiter.transform.SetSiblingIndex(spawnedEchantedBonuses[0].transform.GetSiblingIndex());
			}
            // The first delimiter is placed the same way above the first base row.
            if (spawnedBaseStatsBonuses.Count > 0)
            {
                firstDelimiter.transform.SetSiblingIndex(spawnedBaseStatsBonuses[0].transform.GetSiblingIndex());
            }
            else if (DescriptionText != null)
            {
                // With no base stats, the first delimiter takes the description text's slot. This
                // is skipped when no description label is assigned.
                firstDelimiter.transform.SetSiblingIndex(DescriptionText.transform.GetSiblingIndex());
            }

            if (DescriptionText != null)
			{
				// An empty ItemDescription hides the label, but its text is still translated. The
				// label then moves to the end, below every spawned row.
				DescriptionText.gameObject.SetActive(!string.IsNullOrEmpty(item.ItemDescription));
				DescriptionText.text = Translate(item.ItemDescription);
				DescriptionText.transform.SetAsLastSibling();
			}
            #endregion

            #region DreamSetStuff
            // The set section runs only when description slots are assigned. For a set item, the
            // player's inventory supplies itemCount, the number of pieces of this set already
            // held.
            if (setDescriptions != null && setDescriptions.Length > 0)
			{
				if (item.IsSetItem())
				{
					var description = S_ItemGenerator.GetItemSet(item.ItemTermName);

					var itemCount = S_Player_Character.instance.Inventory.CountItemsFromSet(description.SetName);

					setName.gameObject.SetActive(true);
					// The set name gets the held and maximum counts appended, so 2 of 5 pieces
					// reads as the translated name followed by " (2/5)".
					setName.text = description.SetName.GetTranslation() + string.Format(" ({0}/{1})", itemCount, description.MaxItems);

					string numberShort = Extensions.GetTranslation("UI/SetItemCountShort");
					// Each set bonus spawns appended rows for its attributes and stats. Each row
					// gets the required-count suffix, and is active-colored only when
					// ItemsRequired is at most itemCount: a bonus needing 3 shows inactive while 2
					// pieces are held.
					for (int i = 0; i < description.ItemSetBonuses.Length; i++)
					{
						TextMeshProUGUI bonus;
						var currentBonus = description.ItemSetBonuses[i];
						for (int x = 0; x < currentBonus.BaseAttributes.Length; x++)
						{
							bonus = SpawnEnchantedBaseStat(currentBonus.BaseAttributes[x]);
							bonus.color = currentBonus.ItemsRequired <= itemCount ? setStatColorActive : setStatColorInactive;
							bonus.text += " " + string.Format(numberShort, currentBonus.ItemsRequired);
						}
						for (int x = 0; x < currentBonus.Stats.Length; x++)
						{
							bonus = SpawnEnchantedStat(currentBonus.Stats[x]);
							bonus.color = currentBonus.ItemsRequired <= itemCount ? setStatColorActive : setStatColorInactive;
							bonus.text += " " + string.Format(numberShort, currentBonus.ItemsRequired);

						}
					}

					if (description.SetBonuses.Length > 0)
					{
						// now the actual set descriptions
						string count = Extensions.GetTranslation("UI/SetItemCount");
						// The loop runs over the fixed UI slots, not the bonuses. Slot i shows
						// SetBonuses[i], and slots beyond the bonus count are hidden.
						// setRequirements is indexed alongside, so it needs an entry for every
						// filled slot.
						for (int i = 0; i < setDescriptions.Length; ++i)
						{
							if (i < description.SetBonuses.Length)
							{

								SO_SetDefinition.SetBonus currentBonus = description.SetBonuses[i];

								setRequirements[i].text = string.Format(count, currentBonus.ItemsRequired);

								setRequirements[i].color = currentBonus.ItemsRequired <= itemCount ? setStatColorActive : setStatColorInactive;

								TextMeshProUGUI s = setDescriptions[i].GetComponent<TextMeshProUGUI>();
								s.text = string.Empty;
								// Lines are joined with a newline only when the text is already
								// non-empty, so the first line never starts with a blank one.
								for (int x = 0; x < currentBonus.BaseAttributes.Length; x++)
								{
									if (s.text != string.Empty)
										s.text += "\n";
									s.text += string.Format(Translate("StatDescription_" + currentBonus.BaseAttributes[x].Type.ToString()), Extensions.FormatDecimalValue(currentBonus.BaseAttributes[x].Amount));
								}
								for (int x = 0; x < currentBonus.Stats.Length; x++)
								{
									if (s.text != string.Empty)
										s.text += "\n";
									s.text += currentBonus.Stats[x].GetStatDescription();
								}

								// The skill line is added only when the skill config returns
								// description parameters. Its text is the "SkillDescription_" term
								// for that skill, formatted with those parameters.
								if (currentBonus.Skill != SkillType.None)
								{
									SO_SkillConfig newSkill = S_SkillsGenerator.GetConfigForSkill(currentBonus.Skill);
									string[] skillDescriptionParams = newSkill.GetDescriptionDetails();
									if (skillDescriptionParams != null && skillDescriptionParams.Length > 0)
									{
                                        string skillDescription = Extensions.GetTranslation("SkillDescription_" + newSkill.SkillType.ToString());
                                        skillDescription = string.Format(skillDescription, skillDescriptionParams);
										if (s.text != string.Empty)
										{
											s.text += "\n";
										}
										s.text += skillDescription;
									}
								}

								s.color = currentBonus.ItemsRequired <= itemCount ? setStatColorActive : setStatColorInactive;

								setDescriptions[i].SetActive(true);
							}
							else
							{
								setDescriptions[i].SetActive(false);
							}
						}
					}
				}
				else
				{
					// For non-set items the set name and description slots are hidden.
					setName.gameObject.SetActive(false);
					setDescriptions.SetActive(false);
				}
			}
			#endregion

			#region Unique Skill
			// The ability label shows whenever the item has a unique skill. Its text is rewritten
			// only when parameters exist; otherwise it keeps whatever text it had before.
			if (AbilityText != null)
			{
				AbilityText.gameObject.SetActive(item.UniqueSKill != SkillType.None);
				if (item.UniqueSKill != SkillType.None)
				{
					string[] skillParams = S_SkillsGenerator.GetConfigForSkill(item.UniqueSKill).GetDescriptionDetails();
					// Parameters come from the skill's config, unless the player already has a
					// skill of that type, in which case that skill's own localization parameters
					// are used instead.
					if (S_Player_Character.instance.Skills.HasSkillOfType(item.UniqueSKill, true))
					{
						skillParams = S_Player_Character.instance.Skills.GetSkillOfType(item.UniqueSKill, true).GetLocalizationParams(true, false);
					}

					if (skillParams != null && skillParams.Length > 0)
					{
						string description = Extensions.GetTranslation("SkillDescription_" + item.UniqueSKill.ToString());
						description = string.Format(description, skillParams);
						AbilityText.text = description;
					}
				}
			}
			#endregion

			#region Armor Class
			// Armor class shows only for wearables whose type has a Helmet, Armor, Gloves or Boots
			// bit. Its term is "UI/ArmorClass_" plus the ArmorType name.
			if (armorClass != null)
			{
				bool active = false;
				if (item.Type == ItemType.Wearable && ((WearableType)item.WearableType & (WearableType.Helmet | WearableType.Armor | WearableType.Gloves | WearableType.Boots)) > 0)
				{
					active = true;
					armorClass.SetTerm("UI/ArmorClass_" + item.ArmorType.ToString());
				}

				armorClass.gameObject.SetActive(active);
			}
            #endregion

            #region Overlays
            // Moving the flash overlay last makes it the final child, so it is drawn above every
            // spawned row.
            if (flashOverlay != null)
            {
                flashOverlay.SetAsLastSibling();
            }

            // The selected border starts hidden on each new item and is tinted the full rarity
            // color, without the reduced alpha used for the background.
            if (selectedBorder != null)
            {
                selectedBorder.SetActive(false);
                selectedBorder.GetComponent<Image>().color = rarityColor;
            }
            #endregion
        }

        /// <summary>
        /// Fires the "BlinkCorrupted" trigger on every appended row that has an Animator; rows
        /// without one are skipped.
        /// </summary>
        public void BlinkCorruptedLabel()
        {
			for(int i = 0; i < spawnedEchantedBonuses.Count; ++i)
			{
				Animator anim = spawnedEchantedBonuses[i].GetComponent<Animator>();
                if(anim != null)
				{
					anim.SetTrigger("BlinkCorrupted");
				}
			}
        }

        /// <summary>
        /// Each base row is inserted at sibling index 8 plus the count already spawned, so rows
        /// stack in call order from that index. Detrimental rows use the negative color.
        /// </summary>
        private void SpawnBaseStat(string baseStatText, bool detrimental)
        {
            if(spawnedBaseStatsBonuses == null)
            {
                spawnedBaseStatsBonuses = new List<GameObject>();
            }

            GameObject bonusObject = Instantiate(BaseStatPrefab, holder);
            bonusObject.transform.SetSiblingIndex(spawnedBaseStatsBonuses.Count + 8);

            TextMeshProUGUI label = bonusObject.GetComponent<TextMeshProUGUI>();
            label.text = baseStatText;
            if (detrimental)
            {
                label.color = negativeStatColor;
            }

            spawnedBaseStatsBonuses.Add(bonusObject);
        }

        /// <summary>
        /// Builds an attribute line from the "StatDescription_" term for its type and formats the
        /// amount. It shares the base-row positioning, and the label is returned to the caller.
        /// </summary>
        private TextMeshProUGUI SpawnBaseAttribute(S_BaseStat bonus)
        {
            if (spawnedBaseStatsBonuses == null)
            {
                spawnedBaseStatsBonuses = new List<GameObject>();
            }
            GameObject bonusObject = Instantiate(BaseStatPrefab, holder);
            bonusObject.transform.SetSiblingIndex(spawnedBaseStatsBonuses.Count + 8);

            TextMeshProUGUI label = bonusObject.GetComponent<TextMeshProUGUI>();
            label.text = string.Format(Translate("StatDescription_" + bonus.Type.ToString()), Extensions.FormatDecimalValue(bonus.Amount));
            spawnedBaseStatsBonuses.Add(bonusObject);

            return label;
        }

		/// <summary>
		/// Appends an attribute row at the end of holder and colors it negative when its amount is
		/// below zero. The label is returned so set bonuses can recolor it and add a suffix.
		/// </summary>
		private TextMeshProUGUI SpawnEnchantedBaseStat(S_BaseStat bonus)
		{
			GameObject bonusObject = Instantiate(EnchantedBonusPrefab, holder);
			bonusObject.transform.SetAsLastSibling();

			TextMeshProUGUI label = bonusObject.GetComponent<TextMeshProUGUI>();
			label.text = string.Format(Translate("StatDescription_" + bonus.Type.ToString()), Extensions.FormatDecimalValue(bonus.Amount));
			if (bonus.Amount < 0.0f)
			{
                label.color = negativeStatColor;
            }

            spawnedEchantedBonuses.Add(bonusObject);

			return label;
		}

		/// <summary>
		/// Appends a stat row whose color depends on its source. With None, only detrimental stats
		/// turn negative; Corrupted, CorruptedPositive and Shop always take their own color.
		/// </summary>
		private TextMeshProUGUI SpawnEnchantedStat(S_Stat bonus, EnchantedStatType statType = EnchantedStatType.None)
		{
			GameObject bonusObject = Instantiate(EnchantedBonusPrefab, holder);
			bonusObject.transform.SetAsLastSibling();
			TextMeshProUGUI label = bonusObject.GetComponent<TextMeshProUGUI>();
			label.text = bonus.GetStatDescription();

			switch(statType)
			{
				case EnchantedStatType.None:
					if(bonus.IsDetrimental)
					{
						label.color = negativeStatColor;
					}
					break;
				case EnchantedStatType.Corrupted:
					label.color = negativeStatColor;
					break;
				case EnchantedStatType.CorruptedPositive:
					label.color = cursePositiveStatColor;
					break;
				case EnchantedStatType.Shop:
					label.color = shopStatColor;
					break;
			}

			// When the label already reports more than one line, the row height is set to 50 so
			// the wrapped text fits.
			if(label != null && label.textInfo != null && label.textInfo.lineCount > 1)
			{
				RectTransform rectTransform = bonusObject.GetComponent<RectTransform>();
				rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 50.0f);
			}

			spawnedEchantedBonuses.Add(bonusObject);

			return label;
		}

        /// <summary>
        /// Fires either the "Selected" or the "Discarded" trigger, and shows the selected border
        /// only for the chosen card.
        /// </summary>
        public void PlayEndAnimation(bool selected)
        {
            if (anim != null)
            {
                if (selected)
                {
                    anim.SetTrigger("Selected");
                }
                else
                {
                    anim.SetTrigger("Discarded");
                }
            }

            if(selectedBorder != null)
            {
                selectedBorder.SetActive(selected);
            }
        }

        /// <summary>
        /// Sets the persistent "IsSelected" animator bool, unlike the one-shot triggers in
        /// PlayEndAnimation, and mirrors it on the border.
        /// </summary>
        public void IsSelected(bool selected)
        {
            if(anim != null)
            {
                anim.SetBool("IsSelected", selected);
            }

            if(selectedBorder != null)
            {
                selectedBorder.SetActive(selected);
            }
        }

        /// <summary>
        /// Every lookup in this class goes through Extensions.GetTranslation.
        /// </summary>
        private string Translate(string text)
		{
			return Extensions.GetTranslation(text);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
