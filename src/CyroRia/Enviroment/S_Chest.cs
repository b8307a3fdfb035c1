/*
 * Runs a lootable chest in three stages. Start restores the open look if the world manager lists
 * this chest id as completed or, when emptyOnConsequence is set, the account holds that
 * consequence. Player contact shows an interaction prompt; Interact plays the open trigger,
 * records the id and raises the open events while _opening blocks repeats; DropItems then
 * generates seeded loot, spawns it and sets _isOpen. _opening and _isOpen together gate the
 * prompt, Interact and IsInteractable.
 */
#region

using System.Collections.Generic;
using CyroRia.Audio;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using UnityEngine;


#endregion

namespace CyroRia.Enviroment
{
    public class S_Chest : MonoBehaviour, IInteractable
    {
        static string OPEN = "OpenChest";

        [SerializeField] private Animator chestAnimator;
        [SerializeField] private SO_DropTable LootTable;
        [SerializeField] private Transform attachmentPoint;
        [SerializeField] private string emptyOnConsequence;
        [SerializeField] private string actionTerm = "UI_Open";
        [SerializeField] private string lockedTerm = "UI_Locked";
        [SerializeField] private string chestId;
        [SerializeField] private GameObject glint;

        private bool _opening;
        private bool _isOpen;
        private S_UI_InteractionActionDisplay _interactionDisplay;

        [HideInInspector] public UnityEngine.Events.UnityEvent OnChestOpen;

        public string ID => chestId;

        private void Start()
        {
            _isOpen = S_WorldManager.IsCompleted(chestId);

            // An empty string skips the consequence check, so only the completion record decides
            // the starting state.
            if (emptyOnConsequence != string.Empty)
                _isOpen = _isOpen || S_AccountManager.ConsequenceExists(emptyOnConsequence);

            if (_isOpen)
            {
                chestAnimator.SetTrigger(OPEN);
                glint.SetActive(false);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_isOpen || _opening) return;
            // Trigger colliders are ignored so only a solid collider on the player shows or hides
            // the prompt.
            if (other.isTrigger) return;
            if (other.GetComponent<S_Player_Character>() != null)
            {
                // Keeps the claimed display so exit or Interact can hide and release it.
                _interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                _interactionDisplay.Init(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.isTrigger) return;
            if (other.GetComponent<S_Player_Character>() != null)
            {
                if (_interactionDisplay != null)
                {
                    _interactionDisplay.Hide();
                    _interactionDisplay = null;
                }
            }
        }

        public bool IsInteractable() => !_isOpen && !_opening;

        public void Interact(S_Character instigator)
        {
            if (_isOpen || _opening) return;
            // Set before anything else so a second Interact during the open animation returns
            // early; DropItems clears it.
            _opening = true;

            chestAnimator.SetTrigger(OPEN);
            glint.SetActive(false);
            OnChestOpen.Invoke();
            // The id is recorded here already; DropItems checks only _isOpen, so loot still drops
            // after this.
            S_WorldManager.AddToCompletedList(chestId);

            S_WorldManager.OnOpenChest.Invoke();


            if (_interactionDisplay != null)
            {
                _interactionDisplay.Hide();
                _interactionDisplay = null;
            }
        }

        public Transform GetAttachmentPoint()
        {
            return attachmentPoint;
        }

        public string GetActionTerm() => actionTerm;

        public string GetLockedTerm() => lockedTerm;

        public void DropItems()
        {
            // Returns for chests restored as open in Start, and for any call after a drop has
            // finished, since the end of this method sets _isOpen.
            if (_isOpen) return;

            // Seeding by chest id and resetting afterwards bracket the generation; keep any random
            // use for this drop between the two calls.
            S_WorldManager.SeedRandomForDrops(chestId);
            List<S_InventoryItem> items = S_ItemGenerator.GenerateDropAndAutoRecycle(LootTable, out int gold);
            int count = items.Count;
            for (int i = 0; i < count; i++)
            {
                // A currency entry spawns the gold pile and zeroes gold, so the leftover-gold drop
                // below is skipped; with no currency entry, gold drops after the loop.
                if (items[i].Type == ItemType.Currency)
                {
                    S_VFXManager.SpawnGoldDropAt(transform.position + Vector3.up, gold + 1);
                    gold = 0;
                }
                else
                {
                    S_VFXManager.SpawnItemDropAt(transform.position + Vector3.up, items[i]);
                }
            }

            if (gold > 0)
            {
                S_VFXManager.SpawnGoldDropAt(transform.position + Vector3.up, gold);
            }

            S_WorldManager.ResetRandomToPreviousState();

            // Ends the opening state started by Interact and marks the chest open for later
            // prompts and calls.
            _opening = false;
            _isOpen = true;
            S_WorldManager.AddToCompletedList(chestId);
        }
    }
}
