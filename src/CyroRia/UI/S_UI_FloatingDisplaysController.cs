/*
 * Pools and positions floating world-space UI (enemy health bars, damage/heal/XP text, selection
 * reticles, interaction prompts and dialogue barks) under one holder, and fades the holder out
 * while reward or level-up screens are open. `Init` must run first: it stores the static
 * `instance`, pre-fills each pool and loads the damage-number preferences. Callers elsewhere go
 * through the static methods, which hand out the first inactive pooled object or create a new one.
 * An object counts as free exactly when its GameObject is inactive, so whoever shows one must
 * deactivate it to return it to the pool. `Update` pushes overlapping damage texts apart and
 * repositions active reticles each frame.
 */
using CyroRia.Characters;
using CyroRia.Controllers;
using UnityEngine;
using System.Collections.Generic;
using CyroRia.MainMenu;

namespace CyroRia.UI
{
    public class S_UI_FloatingDisplaysController : MonoBehaviour
    {
        [SerializeField] private S_UI_FadeInOut holderFade = null;
        [SerializeField] private RectTransform holder = null;
        [SerializeField] private GameObject healthBarPrefab = null;
        [SerializeField] private GameObject damagePrefab = null;
        [SerializeField] private GameObject selectionReticlePrefab = null;
        [SerializeField] private GameObject interactionActionPrefab = null;
        [SerializeField] private GameObject dialogueBarkPrefab = null;

        /// <summary>
        /// Set in `Init`; every static entry point reaches the pools through it, so they all assume
        /// `Init` has already run. The `Show*Text`, `ShowBlocked` and `ShowDodged` methods return
        /// early while it is null, but the `GetFirstAvailable*` methods and `ShowSelectionReticle`
        /// do not check it.
        /// </summary>
        private static S_UI_FloatingDisplaysController instance;
        /// <summary>
        /// Pools of pre-instantiated displays parented under `holder`; in this class the lists are
        /// only ever appended to, so a pool keeps its peak size.
        /// </summary>
        private List<S_UI_EnemyHPDisplay> availableDisplays;
        private List<S_UI_IngameTextDisplay> availableDamageDisplays;
        private List<S_UI_SelectionReticle> availableSelectionReticles;
        private List<S_UI_InteractionActionDisplay> availableInteractionDisplays;
        private List<S_UI_DialogueBark> availableDialogueBarks;

        /// <summary>
        /// Cached copies of the PlayerPrefs toggles, refreshed by `UpdateSettings`, so the hot
        /// damage-text paths never hit PlayerPrefs.
        /// </summary>
        private bool _damageTextsEnabled = true;
        private bool _damageDealtEnabled = true;
        private bool _damageTakenEnabled = true;
        private bool _healsEnabled = true;
        private bool _xpEnabled = true;

        /// <summary>
        /// Wires visibility to the reward and level-up screens, fills the pools, then subscribes to
        /// settings changes; the pools must exist before any static Show call arrives.
        /// </summary>
        public void Init(S_UI_ItemRewardsController itemRewardsController, S_UI_LevelUpController levelUpController)
        {
            instance = this;

            // Either reward screen appearing fades out all floating UI so it does not draw over
            // the modal.
            itemRewardsController.OnShown.AddListener(() => { Hide(); });
            levelUpController.OnShown.AddListener(() => { Hide(); });
            // After a choice the holder reappears only if no further item rewards are queued,
            // otherwise the next reward screen would open with the displays already faded in.
            itemRewardsController.OnItemRewardChosen.AddListener(() =>
            {
                if (S_UI_IngameUI.ItemsRewardQueueEmpty)
                {
                    Show();
                }
            });
            // Closing the screen while rewards are still queued restores the displays immediately.
            itemRewardsController.OnHiddenWithoutClearingQueue.AddListener(() => { Show(); });
            levelUpController.OnSkillRewardChosen.AddListener(() =>
            {
                if (S_UI_IngameUI.SkillRewardQueueEmpty)
                {
                    Show();
                }
            });
            levelUpController.OnHiddenWithoutClearingQueue.AddListener(() => { Show(); });

            // Initial pool sizes: 4 health bars, 30 texts, 4 reticles, 2 interaction prompts, 2
            // barks; each `AddNew*` instantiates, registers and deactivates one entry so it starts
            // free.
            availableDisplays = new List<S_UI_EnemyHPDisplay>();
            for (int i = 0; i < 4; i++)
            {
                AddNewDisplay();
            }

            availableDamageDisplays = new List<S_UI_IngameTextDisplay>();
            for (int i = 0; i < 30; i++)
            {
                AddNewDamageDisplay();
            }

            availableSelectionReticles = new List<S_UI_SelectionReticle>();
            for (int i = 0; i < 4; i++)
            {
                AddNewSelectionReticle();
            }

            availableInteractionDisplays = new List<S_UI_InteractionActionDisplay>();
            for (int i = 0; i < 2; i++)
            {
                AddNewInteractionDisplay();
            }

            availableDialogueBarks = new List<S_UI_DialogueBark>();
            for (int i = 0; i < 2; i++)
            {
                AddNewDialogueBark();
            }

            // Listener is added before the initial read so later settings changes re-cache the
            // flags.
            S_MM_Settings.OnDamageNumbersSettingsChanged.AddListener(UpdateSettings);
            UpdateSettings();
        }

        private void OnDestroy()
        {
            // The settings event is static and would otherwise keep calling into this destroyed
            // component.
            S_MM_Settings.OnDamageNumbersSettingsChanged.RemoveListener(UpdateSettings);
        }

        private void UpdateSettings()
        {
            // Only the master key is tested for first-run defaults; if it exists but a sub-key
            // does not, `GetInt` returns 0 for that sub-key and the category reads as off.
            if (!PlayerPrefs.HasKey("DamageNumbersEnabled"))
            {
                PlayerPrefs.SetInt("DamageNumbersEnabled", 1);
                PlayerPrefs.SetInt("DamageNumbers_DamageDealt", 1);
                PlayerPrefs.SetInt("DamageNumbers_DamageTaken", 1);
                PlayerPrefs.SetInt("DamageNumbers_Heals", 1);
                PlayerPrefs.SetInt("DamageNumbers_XP", 1);
            }

            // A stored value counts as enabled only when it equals exactly 1.
            _damageTextsEnabled = PlayerPrefs.GetInt("DamageNumbersEnabled") == 1;
            _damageDealtEnabled = PlayerPrefs.GetInt("DamageNumbers_DamageDealt") == 1;
            _damageTakenEnabled = PlayerPrefs.GetInt("DamageNumbers_DamageTaken") == 1;
            _healsEnabled = PlayerPrefs.GetInt("DamageNumbers_Heals") == 1;
            _xpEnabled = PlayerPrefs.GetInt("DamageNumbers_XP") == 1;
        }

        public void Show()
        {
            holderFade.FadeIn();
        }

        public void Hide()
        {
            holderFade.FadeOut();
        }

        private S_UI_EnemyHPDisplay AddNewDisplay()
        {
            var go = GameObject.Instantiate(healthBarPrefab, holder);
            var display = go.GetComponent<S_UI_EnemyHPDisplay>();
            availableDisplays.Add(display);
            go.SetActive(false);
            return display;
        }

        /// <summary>
        /// Linear scan for an inactive health bar; if all are active a new one is instantiated and
        /// appended, so this never returns null once `Init` has run.
        /// </summary>
        public static S_UI_EnemyHPDisplay GetFirstAvailableDisplay()
        {
            int count = instance.availableDisplays.Count;
            for (int i = 0; i < count; i++)
            {
                if (!instance.availableDisplays[i].gameObject.activeSelf)
                {
                    return instance.availableDisplays[i];
                }
            }

            return instance.AddNewDisplay();
        }

        private S_UI_IngameTextDisplay AddNewDamageDisplay()
        {
            var go = GameObject.Instantiate(damagePrefab, holder);
            var display = go.GetComponent<S_UI_IngameTextDisplay>();
            availableDamageDisplays.Add(display);
            go.SetActive(false);
            return display;
        }

        private S_UI_SelectionReticle AddNewSelectionReticle()
        {
            var go = GameObject.Instantiate(selectionReticlePrefab, holder);
            var display = go.GetComponent<S_UI_SelectionReticle>();
            availableSelectionReticles.Add(display);
            go.SetActive(false);
            return display;
        }

        /// <summary>
        /// Same scan-then-grow rule as the other pools; a text becomes free again when its own
        /// timer deactivates it.
        /// </summary>
        private S_UI_IngameTextDisplay GetFirstAvailableDamageText()
        {
            int count = availableDamageDisplays.Count;
            for (int i = 0; i < count; i++)
            {
                if (!availableDamageDisplays[i].gameObject.activeSelf)
                {
                    return availableDamageDisplays[i];
                }
            }

            var newDisplay = AddNewDamageDisplay();
            return newDisplay;
        }

        public static void ShowTextMessage(Vector3 position, string message)
        {
            if (instance == null || !instance._damageTextsEnabled)
            {
                return;
            }

            // A random offset within 0.1 world units keeps messages spawned at the same point from
            // stacking exactly.
            instance.GetFirstAvailableDamageText().InitText(position + Random.onUnitSphere * 0.1f, message);
        }

        public static void ShowDamageText(Vector3 position, DamageType type, float amount, Vector3 velocity,
            bool inflictedToPlayer,
            bool inflictedByPlayer, bool crit, bool doneBySkill, bool dot)
        {
            if (instance == null || !instance._damageTextsEnabled)
            {
                return;
            }

            // Taken and dealt are filtered separately; damage with neither flag set (environment)
            // is suppressed only by the master switch.
            if (inflictedToPlayer && !instance._damageTakenEnabled)
            {
                return;
            }

            if (inflictedByPlayer && !instance._damageDealtEnabled)
            {
                return;
            }

            // `Init` itself drops amounts below 0.5 without activating the pooled text, leaving it
            // free for the next caller.
            instance.GetFirstAvailableDamageText().Init(position + Random.onUnitSphere * 0.1f, amount, type, velocity,
                inflictedToPlayer, inflictedByPlayer, crit, doneBySkill, dot);
        }

        public static void ShowBlocked(Vector3 position, Vector3 velocity, float damageTaken, bool blockBroken,
            bool inflictedToPlayer, bool doneBySkill)
        {
            if (instance == null || !instance._damageTextsEnabled)
            {
                return;
            }

            if (inflictedToPlayer && !instance._damageTakenEnabled)
            {
                return;
            }

            // Unlike `ShowDamageText`, any block not suffered by the player counts as damage
            // dealt, so the dealt toggle hides it.
            if (!inflictedToPlayer && !instance._damageDealtEnabled)
            {
                return;
            }

            instance.GetFirstAvailableDamageText()
                .InitBlocked(position, velocity, damageTaken, blockBroken, inflictedToPlayer, doneBySkill);
        }

        public static void ShowDodged(Vector3 position, Vector3 velocity, bool dodgedByPlayer)
        {
            if (instance == null || !instance._damageTextsEnabled)
            {
                return;
            }

            if (dodgedByPlayer && !instance._damageTakenEnabled)
            {
                return;
            }

            if (!dodgedByPlayer && !instance._damageDealtEnabled)
            {
                return;
            }

            instance.GetFirstAvailableDamageText().InitDodged(position, velocity, dodgedByPlayer);
        }

        public static void ShowXPText(Vector3 position, int amount)
        {
            if (instance == null || !instance._damageTextsEnabled || !instance._xpEnabled)
            {
                return;
            }

            // Zero and negative amounts are ignored here, before a pooled text is taken.
            if (amount <= 0)
            {
                return;
            }

            instance.GetFirstAvailableDamageText().InitXP(position, amount);
        }

        public static void ShowHealText(Vector3 position, int amount)
        {
            if (instance == null || !instance._damageTextsEnabled || !instance._healsEnabled)
            {
                return;
            }

            if (amount <= 0)
            {
                return;
            }

            instance.GetFirstAvailableDamageText().InitHeal(position, amount);
        }

        private S_UI_InteractionActionDisplay AddNewInteractionDisplay()
        {
            var go = GameObject.Instantiate(interactionActionPrefab, holder);
            var display = go.GetComponent<S_UI_InteractionActionDisplay>();
            availableInteractionDisplays.Add(display);
            go.SetActive(false);
            return display;
        }

        private S_UI_DialogueBark AddNewDialogueBark()
        {
            var go = GameObject.Instantiate(dialogueBarkPrefab, holder);
            var display = go.GetComponent<S_UI_DialogueBark>();
            availableDialogueBarks.Add(display);
            go.SetActive(false);
            return display;
        }

        public static S_UI_InteractionActionDisplay GetFirstAvailableInteractionAction()
        {
            int count = instance.availableInteractionDisplays.Count;
            for (int i = 0; i < count; i++)
            {
                if (!instance.availableInteractionDisplays[i].gameObject.activeSelf)
                {
                    return instance.availableInteractionDisplays[i];
                }
            }

            return instance.AddNewInteractionDisplay();
        }
        

        public static S_UI_DialogueBark GetFirstAvailableBark()
        {
            int count = instance.availableDialogueBarks.Count;
            for (int i = 0; i < count; i++)
            {
                if (!instance.availableDialogueBarks[i].gameObject.activeSelf)
                {
                    return instance.availableDialogueBarks[i];
                }
            }

            return instance.AddNewDialogueBark();
        }

        private S_UI_SelectionReticle GetFirstAvailableReticle()
        {
            int count = availableSelectionReticles.Count;
            for (int i = 0; i < count; i++)
            {
                if (!availableSelectionReticles[i].gameObject.activeSelf)
                {
                    return availableSelectionReticles[i];
                }
            }

            var newDisplay = AddNewSelectionReticle();
            return newDisplay;
        }

        /// <summary>
        /// Takes a free reticle, anchors it to the target and ties it to the current player
        /// character; the caller keeps the returned reticle.
        /// </summary>
        public static S_UI_SelectionReticle ShowSelectionReticle(S_Character target)
        {
            var reticle = instance.GetFirstAvailableReticle();
            reticle.AnchorToTarget(target);
            reticle.RegisterPlayer(S_Player_Character.instance);
            return reticle;
        }

        /// <summary>
        /// Every ordered pair of active texts is tested, so for two overlapping texts A and B both
        /// A.CollisionCheck(B) and B.CollisionCheck(A) run and each is pushed away from the other;
        /// cost grows with the square of the pool size.
        /// </summary>
        private void Update()
        {
            for (int i = 0; i < availableDamageDisplays.Count; i++)
            {
                if (availableDamageDisplays[i].gameObject.activeSelf)
                {
                    for (int j = 0; j < availableDamageDisplays.Count; j++)
                    {
                        if (i != j)
                        {
                            if (availableDamageDisplays[j].gameObject.activeSelf)
                            {
                                availableDamageDisplays[i].CollisionCheck(availableDamageDisplays[j]);
                            }
                        }
                    }
                }
            }

            // Reticles have their position driven from here each frame, but only while active.
            for (int i = 0; i < availableSelectionReticles.Count; i++)
            {
                if (availableSelectionReticles[i].gameObject.activeSelf)
                {
                    availableSelectionReticles[i].UpdatePosition();
                }
            }
        }
    }
}
