/*
 * Drives the in-game status bar for the player: the health globe and barrier gauge, the KL bar,
 * experience and level, coins, buff icons, skill and weapon icons, reward notifications, the
 * darkness level and hover tooltips. Init must run first, because it creates the events, the buff
 * icon pool and the health globe camera, and it sets the static instance. RegisterCharacter then
 * binds to one player character, subscribes to its stat, buff and skill events and to world
 * events, and refreshes every display once. After that, Update polls the character each frame for
 * cooldowns and weapon state, and the event handlers redraw only the part that changed. Buff icons
 * are pooled: a stack holds idle icons and a dictionary maps each shown buff to its icon.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.ProphecyCards;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyroRia.UI {
    public class S_UI_StatusBar : MonoBehaviour
    {
        /// <summary>
        /// Set in Init and read by the static RegisterBoss, so RegisterBoss works only after Init
        /// has run on a status bar.
        /// </summary>
        static S_UI_StatusBar instance;

        [SerializeField] S_UI_FadeInOut holder;
        [SerializeField] RectTransform ExpHolder;

        [SerializeField] TextMeshProUGUI HPText;
        [SerializeField] TextMeshProUGUI KLText;
        [SerializeField] TextMeshProUGUI ExpText;
        [SerializeField] TextMeshProUGUI LevelText;
        [SerializeField] RectTransform barrierHolder;
        [SerializeField] Image barrierImage;
        [SerializeField] S_UI_CoinDisplay CoinAmountDisplay;

        [SerializeField] RectTransform buffsHolder;
        [SerializeField] GameObject buffPrefab;

        [SerializeField] GameObject skillsRewardNotification;
        [SerializeField] TextMeshProUGUI skillsRewardCount;
        [SerializeField] GameObject itemsRewardNotification;
        [SerializeField] TextMeshProUGUI itemsRewardCount;

        [SerializeField] Animator klBarAnimator;
        [SerializeField] Image klBarImage;
        [SerializeField] Image klBarGlowImage;
        [SerializeField] S_UI_SkillIcon attackIcon;
        [SerializeField] S_UI_SkillIcon dashIcon;
        [SerializeField] GameObject skillIconPrefab;
        [SerializeField] GameObject skillFromItemIconPrefab;
        [SerializeField] RectTransform skillIconsHolder;
        [SerializeField] S_UI_DetailedSkillDescription hoveredDescription;
        [SerializeField] S_UI_ItemDescription attackDescription;
        [SerializeField] S_UI_ItemDescription stashedWeaponDescription;
        [SerializeField] S_UI_ItemDescription offhandDescription;
        [SerializeField] GameObject switchWeaponButton;
        [SerializeField] GameObject offhandWeaponButton;
        [SerializeField] GameObject offhandSwitchButton;
        [SerializeField] GameObject offhandInuseIndicator;
        [SerializeField] Image secondaryWeaponImage;
        [SerializeField] Image offhandWeaponImage;
        [SerializeField] Image offhandSwitchImage;
        [SerializeField] RectTransform[] skillSlots;
        [SerializeField] S_UI_EnemyHPDisplay bossHPDisplay;
        [SerializeField] GameObject healthGlobeRendererPrefab;

        [SerializeField] GameObject[] hoverTooltips;

        [SerializeField] TextMeshProUGUI xpCounter;

        [SerializeField] SO_DarknessConfig darknessConfig;
        [SerializeField] Localize darknessLoc;
        [SerializeField] GameObject darknessLevelHolder;
        [SerializeField] TextMeshProUGUI darknessLevelCounter;
        [SerializeField] TextMeshProUGUI darknessLevelLabel;
        [SerializeField] TextMeshProUGUI darknessLevelDescription;
        [SerializeField] SO_EnemyDarknessScaling darknessScaling;

        /// <summary>
        /// Full width of the experience bar, taken from ExpHolder in Init before any progress is
        /// applied; UpdateExp scales this width by the XP ratio.
        /// </summary>
        float maxExpUI;

        /// <summary>
        /// Null until RegisterCharacter runs, and Update skips all polling while it is null.
        /// </summary>
        S_Player_Character targetCharacter;
        public UnityEvent OnShowPauseMenu;
        public UnityEvent OnShowSkillRewardsClicked;
        public UnityEvent OnShowItemsRewardsClicked;
        public UnityEvent OnSwapPressed;

        S_StatsController_Player playerStatsController;
        /// <summary>
        /// Idle buff icons, already instantiated under buffsHolder and hidden; icons are popped
        /// when a buff appears and pushed back when it ends.
        /// </summary>
        Stack<S_UI_BuffIcon> availableBuffDisplays;
        /// <summary>
        /// Maps each buff currently shown to the pooled icon showing it, so HideBuffDisplay can
        /// find the icon to return to the pool.
        /// </summary>
        Dictionary<S_BaseBuffInstance, S_UI_BuffIcon> activeBuffDisplays;
        /// <summary>
        /// Icons for the character's active skills, ticked every frame and matched by SkillType
        /// when a skill is replaced or removed.
        /// </summary>
        List<S_UI_SkillIcon> skillIconInstances;
        /// <summary>
        /// Icons for ghost skills, placed in buffsHolder; UpdateSkillIcons destroys and rebuilds
        /// all of them on each call.
        /// </summary>
        List<S_UI_SkillIcon> skillsFromItemsInstances;
        /// <summary>
        /// Item term name of the weapon whose sprite is on the attack icon, so Update looks up the
        /// sprite only when the equipped weapon changes.
        /// </summary>
        string lastEquippedWeaponName;
        S_UI_HealthGlobeCamera healthGlobeCam;
        public void Init()
        {
            OnShowPauseMenu = new UnityEvent();
            OnShowItemsRewardsClicked = new UnityEvent();
            OnShowSkillRewardsClicked = new UnityEvent();
            OnSwapPressed = new UnityEvent();
            // The full width is read here because UpdateExp later overwrites sizeDelta.x with the
            // progress-scaled width.
            maxExpUI = ExpHolder.sizeDelta.x;
            activeBuffDisplays = new Dictionary<S_BaseBuffInstance, S_UI_BuffIcon>(5);
            buffsHolder.Clear();
            // Five hidden icons are created up front; GetFirstAvailableBuffDisplay adds two more
            // whenever the pool runs dry.
            CreateBuffDisplaysPool(5);

            healthGlobeCam = Instantiate(healthGlobeRendererPrefab).GetComponent<S_UI_HealthGlobeCamera>();
            healthGlobeCam.Init();
            // The health globe starts full and the KL bar images start fully filled until
            // RegisterCharacter supplies real values.
            healthGlobeCam.SetHPRatio(1);
            klBarImage.fillAmount = 1;
            klBarGlowImage.fillAmount = 1;

            skillIconInstances = new List<S_UI_SkillIcon>();
            skillsFromItemsInstances = new List<S_UI_SkillIcon>();
            skillIconsHolder.Clear();

            attackIcon.InitEvents();
            // Hovering the attack icon shows the currently equipped weapon's description, read at
            // hover time so it follows weapon swaps.
            attackIcon.OnHovered.AddListener((display) =>
            {
                attackDescription.ShowItem(targetCharacter.Inventory.EquippedWeapon);
                attackDescription.gameObject.SetActive(true);
            });
            attackIcon.OnLostFocus.AddListener(() => { attackDescription.Hide(); });

            instance = this;
            hoveredDescription.gameObject.SetActive(false);

            S_InputManager.IngameContext.ShowItemRewards.performed += OnShowItemRewardsPerformed;
            S_InputManager.IngameContext.ShowSkillRewards.performed += OnShowSkillRewardsPerformed;
            S_InputManager.OnDeviceChanged.AddListener(OnDeviceChanged);

            // The darkness counter stays hidden until the account holds the
            // first-darkness-encounter consequence; if it is missing, OnConsequenceAdded reveals
            // the holder when that consequence arrives.
            darknessLevelHolder.SetActive(S_AccountManager.ConsequenceExists(darknessConfig.FirstDarknessEncounterConsequence));
            if (!darknessLevelHolder.activeSelf)
            {
                S_AccountManager.OnConsequenceAdded.AddListener(OnConsequenceAdded);
            }
            else
            {
                // The counter text is filled now only when the holder is visible; otherwise it
                // waits for DarknessLevelUpdated or the darkness tooltip.
                int darknessLevel = S_WorldManager.WorldData.CurrentDarknessEncounters;
                darknessLevelCounter.text = darknessLevel.ToString();
            }

            S_WorldManager.OnDarknessLevelIncreased.AddListener(DarknessLevelUpdated);

            HideHoverTooltips();
        }

        void DarknessLevelUpdated()
        {
            // Unlike Init, this hides the holder when the level is 0, and shows it for any
            // positive level.
            int darknessLevel = S_WorldManager.WorldData.CurrentDarknessEncounters;
            darknessLevelHolder.SetActive(darknessLevel > 0);
            darknessLevelCounter.text = darknessLevel.ToString();
        }

        void OnConsequenceAdded(string consequence)
        {
            // Only the first-darkness-encounter consequence matters here; any other consequence
            // string is ignored.
            if (consequence == darknessConfig.FirstDarknessEncounterConsequence)
            {
                darknessLevelHolder.SetActive(true);
            }
        }

        /// <summary>
        /// Every static or global subscription made in Init and RegisterCharacter is detached here.
        /// </summary>
        void OnDestroy()
        {
            S_InputManager.IngameContext.ShowItemRewards.performed -= OnShowItemRewardsPerformed;
            S_InputManager.IngameContext.ShowSkillRewards.performed -= OnShowSkillRewardsPerformed;
            S_InputManager.OnDeviceChanged.RemoveListener(OnDeviceChanged);
            S_AccountManager.OnConsequenceAdded.RemoveListener(OnConsequenceAdded);
            S_WorldManager.OnDarknessLevelIncreased.RemoveListener(DarknessLevelUpdated);
            S_WorldManager.OnKillLimitChanged.RemoveListener(UpdateKillLimit);
            S_WorldManager.OnDarknessCounterChanged.RemoveListener(UpdateKillLimit);
            S_WorldManager.OnCoinAmountChanged.RemoveListener(UpdateCoinAmount);
            S_PropheciesManager.OnMaxSkillSlotsChanged.RemoveListener(UpdateMaxSkillSlots);
        }

        void OnDeviceChanged(Device newDevice)
        {
            // Tooltips opened by pointer hover are closed when input switches to a gamepad; other
            // devices leave them as they are.
            if (newDevice == Device.GamePad)
            {
                HideHoverTooltips();
            }
        }

        void OnShowItemRewardsPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            ShowItemRewards();
        }

        public void ShowItemRewards()
        {
            // activeInHierarchy is false while the notification or any parent is inactive, so the
            // input does nothing when the reward count is 0 (see UpdateItemRewardQueueIcon) or
            // while the status bar is hidden.
            if (itemsRewardNotification.activeInHierarchy)
            {
                OnShowItemsRewardsClicked.Invoke();
                HideHoverTooltips();
            }
        }

        void OnShowSkillRewardsPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            ShowSkillRewards();
        }

        public void ShowSkillRewards()
        {
            // Same guard as ShowItemRewards, using the skill reward notification that
            // UpdateSkillsRewardQueueIcon turns on only for a count above 0.
            if (skillsRewardNotification.activeInHierarchy)
            {
                OnShowSkillRewardsClicked.Invoke();
                HideHoverTooltips();
            }
        }

        public void UpdateSkillsRewardQueueIcon(int count)
        {
            // The count text is written even for 0, but the notification is shown only for a
            // positive count, e.g. 3 shows "3" and 0 hides the badge.
            skillsRewardCount.text = count.ToString();
            skillsRewardNotification.SetActive(count > 0);
        }

        public void UpdateItemRewardQueueIcon(int count)
        {
            itemsRewardCount.text = count.ToString();
            itemsRewardNotification.SetActive(count > 0);
        }

        public void Show()
        {
            holder.FadeIn();
            // Showing the status bar also puts input into the in-game context, so the reward
            // shortcuts subscribed in Init can fire; the coin display then rechecks its own state.
            S_InputManager.SwitchContext(InputContext.Ingame);
            CoinAmountDisplay.CheckState();
        }

        public void Hide()
        {
            holder.FadeOut();
        }

        public void RegisterCharacter(S_Player_Character target)
        {
            targetCharacter = target;
            // UpdateHP handles both max HP changes and current HP changes, because the text and
            // the globe ratio depend on both values.
            targetCharacter.Stats.OnMaxHPorEPChanged.AddListener(UpdateHP);
            targetCharacter.Stats.OnHPChanged.AddListener(UpdateHP);

            S_WorldManager.OnKillLimitChanged.AddListener(UpdateKillLimit);
            S_WorldManager.OnDarknessCounterChanged.AddListener(UpdateKillLimit);

            // A direct cast, so a character whose Stats is not a S_StatsController_Player throws
            // InvalidCastException here.
            playerStatsController = (S_StatsController_Player)targetCharacter.Stats;
            playerStatsController.OnLevelUp.AddListener(UpdateLevel);
            // The listener drops both event arguments and simply redraws the whole bar from the
            // controller's current values.
            playerStatsController.OnExpChanged.AddListener((xpDelta, firstLoad) =>
            {
                UpdateExp();
            });

            targetCharacter.OnBuffGained.AddListener((buffInstance) =>
            {
                ShowBuffDisplay(buffInstance);
            });
            targetCharacter.OnBuffRemoved.AddListener((buffInstance) =>
            {
                HideBuffDisplay(buffInstance);
            });

            targetCharacter.Skills.OnSkillsChanged.AddListener((a) =>
            {
                UpdateSkillIcons();
            });

            targetCharacter.Skills.OnSkillRemoved.AddListener((skill) =>
            {
                RemoveSkillIcon(skill);
            });

            // The handlers are subscribed before this first refresh, so every display starts from
            // the character's current state and then follows later changes.
            UpdateHP();
            UpdateKillLimit();
            UpdateSkillIcons();
            UpdateLevel();
            UpdateExp();
            CoinAmountDisplay.SetAmount(S_WorldManager.WorldData.GetCoinAmount(), true);
            S_WorldManager.OnCoinAmountChanged.AddListener(UpdateCoinAmount);

            // Buffs already active at registration raise no OnBuffGained event, so they are shown
            // here.
            for (int i = 0; i < targetCharacter.ActiveBuffs.Count; i++)
            {
                S_BaseBuffInstance buffInstance = targetCharacter.ActiveBuffs[i];
                ShowBuffDisplay(buffInstance);
            }

            UpdateMaxSkillSlots();
            S_PropheciesManager.OnMaxSkillSlotsChanged.AddListener(UpdateMaxSkillSlots);
        }

        public void Swap()
        {
            OnSwapPressed.Invoke();
        }

        public static S_UI_EnemyHPDisplay RegisterBoss(S_Character_EnemyBase boss)
        {
            // The single boss HP display on the status bar is reused; each call re-initialises it
            // for the given boss and hands it back to the caller.
            instance.bossHPDisplay.Init(boss);
            return instance.bossHPDisplay;
        }

        void UpdateMaxSkillSlots()
        {
            // Each slot's children are read by index: child 0 is shown for a locked slot and child
            // 1 for an unlocked one. With CurrentMaxSkills 3 and 5 slots, slots 0 to 2 show child
            // 1 and slots 3 and 4 show child 0.
            int value = targetCharacter.Skills.CurrentMaxSkills;
            for (int i = 0; i < skillSlots.Length; i++)
            {
                if (i < value)
                {
                    skillSlots[i].GetChild(0).gameObject.SetActive(false);
                    skillSlots[i].GetChild(1).gameObject.SetActive(true);
                }
                else
                {
                    skillSlots[i].GetChild(0).gameObject.SetActive(true);
                    skillSlots[i].GetChild(1).gameObject.SetActive(false);
                }
            }
        }

        void Update()
        {
            if (targetCharacter != null)
            {
                attackIcon.SetCooldown(targetCharacter.AttackCooldownProgress);
                attackIcon.SetInUse(targetCharacter.IsAttacking);
                attackIcon.SetCooldownReady(targetCharacter.ActiveWeaponAttackReady);

                // The sprite lookup runs only when the equipped weapon's term name differs from
                // the cached one; with no weapon equipped, the last sprite stays.
                if (targetCharacter.Inventory.EquippedWeapon != null && lastEquippedWeaponName != targetCharacter.Inventory.EquippedWeapon.ItemTermName)
                {
                    lastEquippedWeaponName = targetCharacter.Inventory.EquippedWeapon.ItemTermName;
                    attackIcon.SetSprite(S_ItemGenerator.GetItemSprite(lastEquippedWeaponName));
                }

                // The indicator needs both an offhand item and the animation controller reporting
                // offhand use.
                offhandInuseIndicator.SetActive(targetCharacter.Inventory.Offhand != null && targetCharacter.AnimationController.IsUsingOffHand);

                for (int i = 0; i < skillIconInstances.Count; i++)
                {
                    skillIconInstances[i].Tick();
                }

                for (int i = 0; i < skillsFromItemsInstances.Count; i++)
                {
                    skillsFromItemsInstances[i].Tick();
                }

                dashIcon.Tick();

                // Every shown buff icon is ticked each frame; idle pooled icons are not in the
                // dictionary, so they are skipped.
                foreach (var buff in activeBuffDisplays)
                {
                    buff.Value.Tick();
                }

                UpdateSecondaryWeaponIcon();
                UpdateOffhandWeaponIcon();
            }
        }

        void UpdateHP()
        {
            float hp = targetCharacter.Stats.CurrentHP;
            float maxHP = targetCharacter.Stats.MaxHitPoints;
            // The globe uses the raw, unrounded ratio, so fractional HP still moves it smoothly.
            healthGlobeCam.SetHPRatio(hp / maxHP);

            // Text values are clamped at 0 and rounded. A living character never shows 0: 0.4 HP
            // rounds to 0 and is raised to 1. A dead character always shows 0.
            hp = Mathf.RoundToInt(Mathf.Max(0, hp));
            maxHP = Mathf.RoundToInt(Mathf.Max(0, maxHP));
            if (targetCharacter.Alive)
            {
                if (hp < 1)
                {
                    hp = 1;
                }
            }
            else
            {
                hp = 0;
            }
            
            float barrier = targetCharacter.Stats.CurrentBarrier;
            int barrierRounded = Mathf.RoundToInt(Mathf.Max(0, barrier));
            // Barrier is shown only when it rounds to at least 1, e.g. 12.6 gives a second line
            // with "13" in blue under "hp/max"; 0.4 shows nothing.
            if (barrierRounded > 0f)
            {
                HPText.text = hp.ToString() + "/" + maxHP.ToString() + "\n<color=#57BFFB>" + barrierRounded.ToString() + "</color>";
            }
            else
            {
                HPText.text = hp.ToString() + "/" + maxHP.ToString();
            }

            // Barrier
            float barrierPercentage = targetCharacter.Stats.GetPercentageOfBarrier();
            // Three height bands: no barrier collapses the holder to 17.892 with a transparent
            // image, a full barrier sets 130, and anything between lerps from 17.892 toward 125.
            // For example 0.5 gives a height of about 71.45.
            if(barrierPercentage < Mathf.Epsilon)
            {
                barrierHolder.sizeDelta = new Vector2(barrierHolder.sizeDelta.x, 17.892f);
                barrierImage.color = new Color(1f, 1f, 1f, 0f);
            }
            else if(barrierPercentage >= (1 - Mathf.Epsilon))
            {
                barrierHolder.sizeDelta = new Vector2(barrierHolder.sizeDelta.x, 130f);
                barrierImage.color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                barrierHolder.sizeDelta = new Vector2(barrierHolder.sizeDelta.x, Mathf.Lerp(17.892f, 125f, barrierPercentage));
                // Alpha reaches full at 2.5% barrier, since 0.025 × 40 = 1; at 1% the image is at
                // alpha 0.4.
                barrierImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(barrierPercentage * 40f));
            }
        }

        void UpdateKillLimit()
        {
            S_WorldData wd = S_WorldManager.WorldData;
            int limit = wd.GetKillLimit();
            // The bar shows what remains of the limit. With a limit of 20 and a current value of
            // 5, value is 15, both fills are 0.75 and the text reads "15/20".
            int value = limit - wd.GetCurrentKillLimit();
            klBarImage.fillAmount = (float)value / limit;
            klBarGlowImage.fillAmount = (float)value / limit;
            KLText.text = value.ToString() + "/" + limit.ToString();
            // Trigger glow
            klBarAnimator.SetTrigger("Update");
        }

        void UpdateExp(int xpDelta = 0)
        {
            // Progress is CurrentXP / RequiredExp times the full width from Init; with 30 of 120
            // XP, the bar is a quarter of maxExpUI.
            ExpText.text = playerStatsController.CurrentXP.ToString() + "/" + playerStatsController.RequiredExp.ToString();
            Vector2 size = ExpHolder.sizeDelta;
            float progress = (float)playerStatsController.CurrentXP / (float)playerStatsController.RequiredExp;
            size.x = progress * maxExpUI;
            ExpHolder.sizeDelta = size;

            // A second, localised counter is built by inserting CurrentXP and RequiredExp into the
            // translated format string.
            xpCounter.text = string.Format(Extensions.GetTranslation("UI/StatusBarXPBarCounter"), playerStatsController.CurrentXP, playerStatsController.RequiredExp);
        }

        void UpdateLevel()
        {
            LevelText.text = playerStatsController.Level.ToString();
        }

        void UpdateCoinAmount()
        {
            // Passes false here, while RegisterCharacter's first call passes true; the flag is the
            // only difference between the initial set and later updates.
            CoinAmountDisplay.SetAmount(S_WorldManager.WorldData.GetCoinAmount(), false);
        }

        public void ShowCharacterScreen()
        {
            OnShowPauseMenu.Invoke();
        }

        void UpdateSecondaryWeaponIcon()
        {
            // Weapon
            bool showSwitch = targetCharacter.Inventory.CanSwitchWeapon;
            // StashedWeapon is read only when a switch is possible, so its sprite is updated only
            // while the switch button is visible.
            switchWeaponButton.SetActive(showSwitch);
            if (showSwitch)
            {
                secondaryWeaponImage.sprite = S_ItemGenerator.GetItemSprite(targetCharacter.Inventory.StashedWeapon.ItemTermName);
            }
        }

        public void SecondaryHovered(bool hovered)
        {
            if (hovered)
            {
                // The stashed weapon's description is read at hover time, so it always matches the
                // weapon currently stashed.
                stashedWeaponDescription.ShowItem(targetCharacter.Inventory.StashedWeapon);
                stashedWeaponDescription.gameObject.SetActive(true);
            }
            else
            {
                stashedWeaponDescription.Hide();
            }
        }

        void UpdateOffhandWeaponIcon()
        {
            // Offhand
            bool hasOffhand = targetCharacter.Inventory.Offhand != null;
            // The offhand button shows only in the one-handed set; with an offhand in any other
            // set, the switch button shows instead. At most one of the two is active.
            bool isInOnehandSet = targetCharacter.Inventory.CurrentWeaponSet == WeaponSet.OneHanded;
            offhandWeaponButton.SetActive(hasOffhand && isInOnehandSet);
            if (!offhandWeaponButton.activeSelf)
            {
                // Closes the offhand description whenever its button is hidden, so a tooltip does
                // not stay open over a button that is gone.
                OffhandHovered(false);
            }

            offhandSwitchButton.SetActive(hasOffhand && !isInOnehandSet);
            if (hasOffhand)
            {
                // Both offhand images get the same sprite whenever an offhand exists, whichever
                // button is visible.
                offhandSwitchImage.sprite = offhandWeaponImage.sprite = S_ItemGenerator.GetItemSprite(targetCharacter.Inventory.Offhand.ItemTermName);
            }
        }

        public void OffhandHovered(bool hovered)
        {
            if (hovered)
            {
                offhandDescription.ShowItem(targetCharacter.Inventory.Offhand);
                offhandDescription.gameObject.SetActive(true);
            }
            else
            {
                offhandDescription.Hide();
            }
        }

        void ShowBuffDisplay(S_BaseBuffInstance buff)
        {
            // A pooled icon is taken for every call, even if the buff is already mapped.
            S_UI_BuffIcon display = GetFirstAvailableBuffDisplay();

            display.RegisterBuff(buff);

            // A buff already in the dictionary keeps its first mapping, so the icon popped on this
            // call is not tracked.
            if (!activeBuffDisplays.ContainsKey(buff))
            {
                activeBuffDisplays.Add(buff, display);
            }
        }

        void HideBuffDisplay(S_BaseBuffInstance buff)
        {
            // Buffs with no mapped icon are ignored. A mapped icon is hidden, returned to the pool
            // for reuse, and its mapping is removed.
            if (activeBuffDisplays.ContainsKey(buff))
            {
                S_UI_BuffIcon display = activeBuffDisplays[buff];
                display.Hide();
                availableBuffDisplays.Push(display);
                activeBuffDisplays.Remove(buff);
            }
        }

        public S_UI_BuffIcon GetFirstAvailableBuffDisplay()
        {
            // Grows the pool by two icons when it is missing or empty, so the Pop below always has
            // an icon to return.
            if (availableBuffDisplays == null || availableBuffDisplays.Count == 0)
            {
                CreateBuffDisplaysPool(2);
            }

            return availableBuffDisplays.Pop();
        }

        public void CreateBuffDisplaysPool(int capacity)
        {
            // The stack is created on first use, so this works whether it is called from Init or
            // lazily from GetFirstAvailableBuffDisplay; a capacity of 0 adds no icons.
            if (availableBuffDisplays == null)
            {
                availableBuffDisplays = new Stack<S_UI_BuffIcon>(capacity);
            }

            for (int i = 0; i < capacity; i++)
            {
                // Each pooled icon is parented under buffsHolder and hidden at once, so idle icons
                // stay invisible until RegisterBuff is called.
                S_UI_BuffIcon display = Instantiate(buffPrefab, buffsHolder).GetComponent<S_UI_BuffIcon>();
                availableBuffDisplays.Push(display);
                display.Hide();
            }
        }

        public void UpdateSkillIcons()
        {
            skillIconsHolder.Clear();

            // The dash icon is re-registered on every rebuild, so it always shows the character's
            // current dash skill.
            dashIcon.RegisterSkill(targetCharacter.Skills.DashSkill);
            dashIcon.OnHovered.AddListener((display) =>
            {
                hoveredDescription.Init(display.Skill);
                RectTransform hoveredRT = hoveredDescription.GetComponent<RectTransform>();
                RectTransform sourceRT = display.GetComponent<RectTransform>();
                // The dash tooltip takes only the icon's x position and keeps its own y and z.
                hoveredRT.position = new Vector3(sourceRT.position.x, hoveredRT.position.y, hoveredRT.position.z);
            });
            dashIcon.OnLostFocus.AddListener(() => { hoveredDescription.Hide(); });

            List<S_SkillInstance> skills = targetCharacter.Skills.ActiveSkills;
            for (int i = 0; i < skills.Count; i++)
            {
                // Every active skill gets a new icon on each rebuild; a tracked icon of the same
                // SkillType is first removed from the list, so it holds at most one icon per
                // SkillType.
                S_UI_SkillIcon display = Instantiate(skillIconPrefab, skillIconsHolder).GetComponent<S_UI_SkillIcon>();
                display.RegisterSkill(skills[i]);

                S_UI_SkillIcon exists = skillIconInstances.Find((x) => x.Skill.SkillType == skills[i].SkillType);
                if (exists != null)
                {
                    skillIconInstances.Remove(exists);
                    Destroy(exists);
                }

                skillIconInstances.Add(display);

                display.OnHovered.AddListener((display) =>
                {
                    hoveredDescription.Init(display.Skill);
                    RectTransform hoveredRT = hoveredDescription.GetComponent<RectTransform>();
                    RectTransform sourceRT = display.GetComponent<RectTransform>();
                    hoveredRT.position = sourceRT.position;
                    // Active-skill tooltips sit on the icon and are then shifted 92 units up in
                    // anchored space.
                    hoveredRT.anchoredPosition = hoveredRT.anchoredPosition + (Vector2.up * 92f);
                });
                display.OnLostFocus.AddListener(() => { hoveredDescription.Hide(); });
            }

            List<S_SkillInstance> ghostSkills = targetCharacter.Skills.GhostSkills;
            // All earlier ghost-skill icons are destroyed before rebuilding, so the list always
            // mirrors the current GhostSkills.
            for (int i = skillsFromItemsInstances.Count - 1; i >= 0; i--)
            {
                Destroy(skillsFromItemsInstances[i].gameObject);
            }
            skillsFromItemsInstances.Clear();

            for (int i = 0; i < ghostSkills.Count; i++)
            {
                S_SkillInstance ghostSkill = ghostSkills[i];
                // Ghost skills of Unique rarity get no icon.
                if (ghostSkill.SkillRarity != Rarity.Unique)
                {
                    S_UI_SkillIcon display = Instantiate(skillFromItemIconPrefab, buffsHolder).GetComponent<S_UI_SkillIcon>();
                    // Ghost-skill icons are placed first in the buff row, ahead of the pooled buff
                    // icons.
                    display.transform.SetAsFirstSibling();
                    display.RegisterSkill(ghostSkill);

                    S_UI_SkillIcon exists = skillsFromItemsInstances.Find((x) => x.Skill.SkillType == ghostSkill.SkillType);
                    if (exists != null)
                    {
                        skillsFromItemsInstances.Remove(exists);
                        Destroy(exists.gameObject);
                    }

                    skillsFromItemsInstances.Add(display);

                    display.OnHovered.AddListener((display) =>
                    {
                        hoveredDescription.Init(display.Skill);
                        RectTransform hoveredRT = hoveredDescription.GetComponent<RectTransform>();
                        RectTransform sourceRT = display.GetComponent<RectTransform>();
                        hoveredRT.position = sourceRT.position;
                        // Ghost-skill tooltips are shifted 50 units up, less than the 92 used for
                        // active skills.
                        hoveredRT.anchoredPosition = hoveredRT.anchoredPosition + (Vector2.up * 50f);
                    });
                    display.OnLostFocus.AddListener(() => { hoveredDescription.Hide(); });
                }
            }
        }

        void RemoveSkillIcon(S_SkillInstance removedSkill)
        {
            // Matching is by SkillType; after the entry is dropped from the list, the full rebuild
            // redraws every icon from the character's current skills.
            S_UI_SkillIcon toRemove = skillIconInstances.Find((x) => x.Skill.SkillType == removedSkill.SkillType);

            skillIconInstances.Remove(toRemove);

            UpdateSkillIcons();
        }

        public void HideHoverTooltips()
        {
            hoverTooltips.SetActive(false);
        }

        public void ShowHoverTooltip(int tooltipIndex)
        {
            // Any open tooltip is closed before the index is checked, so an out-of-range index
            // closes tooltips and opens none.
            hoverTooltips.SetActive(false);

            // Indexes are 1-based: 1 opens hoverTooltips[0] and hoverTooltips.Length opens the
            // last entry.
            if (tooltipIndex < 1 || tooltipIndex > hoverTooltips.Length)
            {
                return;
            }

            // The localised darkness hover term is switched on every call, whatever the index,
            // depending on whether the first darkness encounter has happened.
            if (S_AccountManager.ConsequenceExists(darknessConfig.FirstDarknessEncounterConsequence))
            {
                darknessLoc.SetTerm("UI/StatusBarCurseBarHover");
            }
            else
            {
                darknessLoc.SetTerm("UI/StatusBarCurseBarHoverUnknown");
            }

            if (tooltipIndex == 7) // Darkness level
            {
                int darknessLevel = S_WorldManager.WorldData.CurrentDarknessEncounters;
                darknessLevelLabel.text = string.Format(Extensions.GetTranslation("UI_DarknessLevel"), S_WorldManager.WorldData.CurrentDarknessEncounters);
                darknessLevelCounter.text = darknessLevel.ToString();

                string description = Extensions.GetTranslation("UI_DarknessLevelDescription");
                string stats = string.Empty;
                // Level 0 shows the translated "none" text. Otherwise each stat in
                // StatsPerDarkness adds one description line for the current level, with a newline
                // before every line except the first.
                if (darknessLevel == 0)
                {
                    stats = Extensions.GetTranslation("UI_None");
                }
                else
                {
                    for (int i = 0; i < darknessScaling.StatsPerDarkness.Length; i++)
                    {
                        if (stats != string.Empty)
                        {
                            stats += "\n";
                        }
                        S_Stat s = darknessScaling.StatsPerDarkness[i];
                        stats += s.GetStatDescription(darknessLevel);
                    }
                }

                // The translated description is a format string, and the combined stat lines are
                // placed into its first slot.
                darknessLevelDescription.text = string.Format(description, stats);
            }

            hoverTooltips[tooltipIndex - 1].SetActive(true);
        }
    }
}
