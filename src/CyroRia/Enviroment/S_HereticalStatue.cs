/*
 * Statue with two modes keyed to a prophecy card. Before the card is completed it offers a
 * one-time heal; afterwards it offers a one-time activation that grants XP, drops and a heal.
 * Start and OnPropheciesClaimed decide the mode. UpdateStatus checks whether this object's name is
 * in the world's completed list and sets emission color, displacement, particles and animator
 * state from that. Interact either consumes the remaining use or, if none remains, runs a dialogue
 * and waits for it to end. A trigger list of overlapping players, refreshed by their combat and
 * death events, drives the prompt.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.Inventory;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_HereticalStatue : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private string _interactionPrompt = "UI/Interract";

        [SerializeField]
        private string _lockedPrompt = "UI/Read";

        /// <summary>
        /// Consequence recorded on the first unlocked activation. The Unlocked property reports
        /// whether it exists.
        /// </summary>
        [SerializeField]
        private string _firstTimeUseConsequence = "StatueFirstUse";

        /// <summary>
        /// Completing this card switches the statue from heal mode to activation mode.
        /// </summary>
        [SerializeField]
        private ProphecyCardType _cardClaimedToBecomeAvailable;

        [SerializeField]
        private Transform _attachmentPoint;

        [SerializeField]
        private Transform _dropPoint;

        [SerializeField]
        private MeshRenderer _statueMR;

        /// <summary>
        /// Per-statue copies of the renderer's materials, created on the first UpdateStatus call so
        /// shader changes stay on this statue. Update relies on Start having created them.
        /// </summary>
        private Material[] _matInst;
        private bool _statueUnlocked;
        private bool _statueActivated;
        private bool _statueHealUsed;

        [SerializeField]
        private ParticleSystem _emissionSystem;
        [SerializeField]
        private ParticleSystem _healAvailableSystem;

        [SerializeField]
        private SO_DialogueDescriptor _dialogue;

        [SerializeField]
        private Color _healAvailableColor;
        [SerializeField]
        private Color _xpAvailableColor;
        /// <summary>
        /// Update writes this value to every material each frame, so the displacement UpdateStatus
        /// sets lasts only until the next Update.
        /// </summary>
        [SerializeField]
        private float _currentDisplacement;

        [SerializeField]
        private Animator _anim;

        [SerializeField]
        private GameObject _conversionSystem;

        [Header("Activation rewards")]
        [SerializeField]
        private int _XPGainedOnActivation = 25;
        [SerializeField]
        private SO_DropTable _activationDropTable;

        public UnityEvent OnStatueUnused;
        public UnityEvent OnStatueUsed;
        public UnityEvent OnDialogueStarted;
        public UnityEvent OnDialogueCompleted;

        public bool Unlocked { get { return S_AccountManager.ConsequenceExists(_firstTimeUseConsequence); } }

        public string GetActionTerm()
        {
            if (Interractable)
            {
                return _interactionPrompt;
            }
            else
            {
                return _lockedPrompt;
            }
        }

        public string GetLockedTerm()
        {
            return _lockedPrompt;
        }

        public Transform GetAttachmentPoint()
        {
            return _attachmentPoint;
        }

        private void Start()
        {
            // If the card is already completed at load, the statue is unlocked and the heal counts
            // as used, because heal mode no longer applies.
            if (S_AccountManager.IsProphecyCardCompleted(_cardClaimedToBecomeAvailable))
            {
                _statueUnlocked = true;
                _statueHealUsed = true;
            }
            else
            {
                _statueHealUsed = false;
            }

            // && binds tighter than ||, so this fires when the statue is in heal mode with the
            // heal unused, or unlocked and not activated.
            if (!_statueUnlocked && !_statueHealUsed || _statueUnlocked && !_statueActivated)
            {
                OnStatueUnused.Invoke();
            }

            // Listening for claims during play lets the statue switch modes without a reload.
            S_AccountManager.OnProphecyClaimed.AddListener(OnPropheciesClaimed);
            UpdateStatus();

            overlappedCharacters = new List<S_Character>();
        }

        private void OnPropheciesClaimed(ProphecyCardType cardID)
        {
            if (cardID == _cardClaimedToBecomeAvailable)
            {
                _statueUnlocked = true;
                OnStatueUnused.Invoke();
                // Sequence: camera focus with weight 1, the conversion effect after 1.5 s, a
                // status refresh 0.1 s later, and release after another 1.5 s, about 3.1 s in all.
                StartCoroutine(ClaimedIE());
            }
        }

        private IEnumerator ClaimedIE()
        {
            S_CameraController.RegisterTransform(transform, 1);
            yield return new WaitForSeconds(1.5f);
            _conversionSystem.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            UpdateStatus();
            yield return new WaitForSeconds(1.5f);
            S_CameraController.UnregisterTransform(transform);
        }

        private void Update()
        {
            foreach (Material mat in _matInst)
            {
                mat.SetFloat(DISPLACEMENT, _currentDisplacement);
            }
        }

        private const string EMISSION_INTENSITY = "_EmissionIntensity";
        private const string EMISSION_COLOR = "_EmissionTint";
        private const string DISPLACEMENT = "_Displacement";
        /// <summary>
        /// Both modes read the same completed-list entry under this object name. A heal recorded
        /// earlier in the run therefore also reads as activated once the statue is unlocked.
        /// </summary>
        private void UpdateStatus()
        {
            if (_matInst == null)
            {
                _matInst = new Material[_statueMR.sharedMaterials.Length];
                for (int i = 0; i < _matInst.Length; i++)
                {
                    _matInst[i] = new Material(_statueMR.sharedMaterials[i]);
                }
                _statueMR.sharedMaterials = _matInst;
            }

            if (_statueUnlocked)
            {
                foreach (Material mat in _matInst)
                {
                    mat.SetColor(EMISSION_COLOR, _xpAvailableColor);
                }

                _statueActivated = S_WorldManager.IsCompleted(gameObject.name);
                if (_statueActivated)
                {
                    OnStatueUsed.Invoke();
                }
                else
                {
                    _anim.SetBool("Active", true);
                }
            }
            else
            {
                foreach (Material mat in _matInst)
                {
                    mat.SetColor(EMISSION_COLOR, _healAvailableColor);
                }

                _statueHealUsed = S_WorldManager.IsCompleted(gameObject.name);
                if (_statueHealUsed)
                {
                    OnStatueUsed.Invoke();
                }
                else
                {
                    _anim.SetBool("Active", true);
                }
            }

            if (_statueUnlocked)
            {
                foreach (Material mat in _matInst)
                {
                    // Unused statues get a displacement of 0.5; used ones get 0.
                    mat.SetFloat(DISPLACEMENT, (!_statueActivated) ? 0.5f : 0f);
                }
            }
            else
            {
                foreach (Material mat in _matInst)
                {
                    mat.SetFloat(DISPLACEMENT, (!_statueHealUsed) ? 0.5f : 0f);
                }
            }

            // At most one particle system plays: the emission system in unlocked mode, or the
            // heal-available system in heal mode.
            if (_statueUnlocked)
            {
                _healAvailableSystem.Stop();
                if (!_statueActivated)
                {
                    _emissionSystem.Play();
                }
                else
                {
                    _emissionSystem.Stop();
                }
            }
            else
            {
                _emissionSystem.Stop();
                if (!_statueHealUsed)
                {
                    _healAvailableSystem.Play();
                }
                else
                {
                    _healAvailableSystem.Stop();
                }
            }

        }

        public void Interact(S_Character instigator)
        {
            if (Interractable)
            {
                // Recorded before UpdateStatus, so the refresh sees the statue as used and turns
                // off its unused visuals and particles.
                S_WorldManager.AddToCompletedList(gameObject.name);

                // add counterpart to book of changes
                if (_statueUnlocked)
                {
                    // Guarded so the consequence is added only once.
                    if (!S_AccountManager.ConsequenceExists(_firstTimeUseConsequence))
                    {
                        S_AccountManager.AddConsequence(_firstTimeUseConsequence);
                    }

                    // get XP

                    UpdateStatus();
                    GenerateDrops();
                    // Both modes make the same HealPercent(0.4f) call on the user.
                    instigator.Stats.HealPercent(0.4f);
                }
                else
                {
                    instigator.Stats.HealPercent(0.4f);
                    UpdateStatus();
                }
                // Runs after either mode's use.
                S_WorldManager.RefillCurse();
                _anim.SetBool("Used", true);
                return;
            }
            else
            {
                //dialogue
                OnDialogueStarted?.Invoke();
                // The statue is already used, so a dialogue plays instead. The prompt is hidden
                // now and re-evaluated by DelayedInteractIE once the dialogue ends.
                S_UI_DialogueController.StartDialogue(_dialogue);
                if (interactionDisplay != null)
                {
                    interactionDisplay.Hide();
                }
                interactionDisplay = null;

                StartCoroutine(DelayedInteractIE());
            }
        }

        /// <summary>
        /// Reads as (unlocked and not activated) or (not unlocked and heal unused). For example, an
        /// unlocked, activated statue gives false and Interact takes the dialogue path.
        /// </summary>
        private bool Interractable => _statueUnlocked && !_statueActivated || !_statueUnlocked && !_statueHealUsed;

        private void GenerateDrops()
        {
            // Seeding from this object's name comes first and ResetRandomToPreviousState comes
            // last, so the whole drop roll sits between them.
            S_WorldManager.SeedRandomForDrops(gameObject.name);
            S_Player_Character.AddXP(_XPGainedOnActivation);

            List<S_InventoryItem> toDrop = S_ItemGenerator.GenerateDropAndAutoRecycle(_activationDropTable, out int gold);
            int c = toDrop.Count;
            for (int i = 0; i < c; i++)
            {
                // A currency entry spawns one pile of gold + 1 and zeroes gold, so the amount is
                // not spawned twice. Example: with gold 10 and one currency item, 11 spawns and
                // nothing spawns after the loop. With no currency item, 10 spawns after the loop.
                if (toDrop[i].Type == ItemType.Currency)
                {
                    S_VFXManager.SpawnGoldDropAt(_dropPoint.position, gold + 1);
                    gold = 0;
                    continue;
                }
                S_VFXManager.SpawnItemDropAt(_dropPoint.position, toDrop[i]);
            }
            if (gold > 0)
            {
                S_VFXManager.SpawnGoldDropAt(_dropPoint.position, gold);
            }

            S_WorldManager.ResetRandomToPreviousState();
        }

        private IEnumerator DelayedInteractIE()
        {
            if (_attachmentPoint != null)
            {
                S_CameraController.RegisterTransform(_attachmentPoint, 0.3f);
            }
            // The camera stays focused on the attachment point until the dialogue stops running.
            yield return new WaitUntil(new System.Func<bool>(() => { return !S_UI_DialogueController.DialogueRunning; }));
            if (_attachmentPoint != null)
            {
                S_CameraController.UnregisterTransform(_attachmentPoint);
            }
            // Restores the prompt that Interact hid, if the conditions allow it.
            CheckActivity();
            OnDialogueCompleted?.Invoke();
        }

        /// <summary>
        /// Blocks use only while a dialogue runs. Whether a use remains is decided inside Interact.
        /// </summary>
        public bool IsInteractable()
        {
            return !S_UI_DialogueController.DialogueRunning;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Player_Character character = other.GetComponent<S_Player_Character>();
                if (character != null)
                {
                    if (!overlappedCharacters.Contains(character))
                    {
                        overlappedCharacters.Add(character);
                        // Combat and death events re-check the prompt, so it hides during a fight
                        // and returns afterwards.
                        character.OnCombatEnter.AddListener(CheckActivity);
                        character.OnCombatLeave.AddListener(CheckActivity);
                        character.OnDeath.AddListener(CheckActivity);
                        CheckActivity();
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Player_Character character = other.GetComponent<S_Player_Character>();
                if (character != null)
                {
                    if (overlappedCharacters.Contains(character))
                    {
                        overlappedCharacters.Remove(character);
                        character.OnCombatEnter.RemoveListener(CheckActivity);
                        character.OnCombatLeave.RemoveListener(CheckActivity);
                        character.OnDeath.RemoveListener(CheckActivity);
                        CheckActivity();
                    }
                }
            }
        }

        private System.Collections.Generic.List<S_Character> overlappedCharacters;
        private S_UI_InteractionActionDisplay interactionDisplay;
        /// <summary>
        /// The prompt shows only when a player overlaps, no dialogue is running, and the first
        /// listed player is out of combat and alive.
        /// </summary>
        private void CheckActivity()
        {
            bool interaction = true;

            if (overlappedCharacters.Count == 0)
            {
                interaction = false;
            }
            else if (S_UI_DialogueController.DialogueRunning)
            {
                interaction = false;
            }
            else if (overlappedCharacters[0].InCombat)
            {
                interaction = false;
            }
            else if (!overlappedCharacters[0].Alive)
            {
                interaction = false;
            }
            
            if (interaction)
            {
                if (interactionDisplay == null)
                {
                    interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                }
                interactionDisplay.Init(this);
            }
            else
            {
                if (interactionDisplay != null)
                {
                    interactionDisplay.Hide();
                }
                interactionDisplay = null;
            }

        }
    }
}
