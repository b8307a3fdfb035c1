/*
 * Places an interactable loot pickup in the world. Start removes permanent pickups the account has
 * already claimed, and hides pickups gated by a consequence or prophecy card until the matching
 * account event arrives. Entering or leaving the trigger with the player's non-trigger collider
 * shows or hides a floating interaction prompt. Interact rolls the drop table, adds the guaranteed
 * items, gives everything to the player, records permanent completion and schedules destruction,
 * and pickedUp keeps the object inert from then on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Unity.Services.Analytics;
using UnityEngine.VFX;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using FMODUnity;

namespace CyroRia.Enviroment
{
    public class S_WorldItemPickup : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private SO_DropTable LootTable;
        [SerializeField]
        private SO_ItemBaseDefinition[] GuaranteedItems;

        [Tooltip("If true, the item will be permanently removed from the game once picked up. Object's name will be used as the consequence.")]
        [SerializeField]
        private bool Permanent;

        [SerializeField]
        private Transform attachmentPoint;
        [SerializeField]
        private ParticleSystem ItemSystem;
        [SerializeField]
        private string RequiredConsequence;
        [SerializeField]
        private ProphecyCardType RequiredProphecy;

        [SerializeField]
        private string actionTerm = "UI/Pickup";
        [SerializeField]
        private string lockedTerm = "UI/Unobtainable";

        /// <summary>
        /// Set on pickup, and when an already claimed permanent pickup is destroyed in Start; it
        /// blocks triggers and interaction during the five seconds before destruction.
        /// </summary>
        private bool pickedUp = false;

        private S_UI_InteractionActionDisplay interactionDisplay;

        public UnityEvent OnPickedUp;

        /// <summary>
        /// The delegates are kept so the same instances can be removed in OnDestroy.
        /// </summary>
        private UnityAction<string> consequenceListener;
        private UnityAction<ProphecyCardType> prophecyListener;

        public void Start()
        {
            // This is checked first, so a claimed permanent pickup is destroyed before any
            // listener is registered.
            if(Permanent && S_AccountManager.IsCompletedPermanently(gameObject.name))
            {
                pickedUp = true;
                Destroy(gameObject);

                return;
            }

            // With a required consequence set and not yet earned, the pickup starts hidden and only
            // reappears when that exact consequence string is added.
            if(RequiredConsequence != string.Empty && !S_AccountManager.ConsequenceExists(RequiredConsequence))
            {
                consequenceListener = delegate (string c)
                {
                    if(c == RequiredConsequence)
                    {
                        gameObject.SetActive(true);
                    }
                };
                S_AccountManager.OnConsequenceAdded.AddListener(consequenceListener);

                gameObject.SetActive(false);
            }

            // Both gates can apply. Each listener checks only its own event, so whichever event
            // arrives first reactivates the pickup.
            if (RequiredProphecy != ProphecyCardType.None && !S_AccountManager.IsProphecyCardCompleted(RequiredProphecy))
            {
                prophecyListener = delegate (ProphecyCardType p)
                { 
                    if (p == RequiredProphecy)
                    {
                        gameObject.SetActive(true);
                    }
                };
                S_AccountManager.OnProphecyClaimed.AddListener(prophecyListener);

                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The account manager's events are static, so the listeners must be removed or they would
        /// keep referring to this destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            if (consequenceListener != null)
            {
                S_AccountManager.OnConsequenceAdded.RemoveListener(consequenceListener);
                consequenceListener = null;
            }
            if (prophecyListener != null)
            {
                S_AccountManager.OnProphecyClaimed.RemoveListener(prophecyListener);
                prophecyListener = null;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (pickedUp)
            {
                return;
            }

            // Other trigger volumes are ignored. Each entry takes a new prompt from the floating
            // display controller and binds it to this pickup.
            if (!other.isTrigger && other.GetComponent<S_Player_Character>() != null)
            {
                interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                interactionDisplay.Init(this);
            }
        }

        /// <summary>
        /// Hides the prompt only if one was taken on entry.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if(pickedUp)
            {
                return;
            }
            if(!other.isTrigger && other.GetComponent<S_Player_Character>() != null)
            {
                if(interactionDisplay != null)
                {
                    interactionDisplay.Hide();
                    interactionDisplay = null;
                }
            }
        }

        public bool IsInteractable()
        {
            return !pickedUp;
        }

        public void Interact(S_Character instigator)
        {
            if (pickedUp)
            {
                return;
            }
            List<S_InventoryItem> items = new List<S_InventoryItem>();
            
            // A missing table or a null drop result simply yields no random items.
            if(LootTable != null)
            {
                List<S_InventoryItem> dropTableItems = S_ItemGenerator.GenerateDrop(LootTable);
                if(dropTableItems != null)
                {
                    items.AddRange( dropTableItems);
                }
            }

            // Guaranteed items are added after the random drop, with one generated item per
            // definition.
            for(int i = 0; i < GuaranteedItems.Length; ++i)
            {
                items.Add(S_ItemGenerator.GenerateItem(GuaranteedItems[i]));
            }

            for (int i = 0; i < items.Count; ++i)
            { 
                if(items[i].Type == ItemType.Currency && items[i].CurrencyType == CurrencyType.StrayStar)
                {
                    S_StatsController_Player stats = S_Player_Character.instance.Stats as S_StatsController_Player;
                    CustomEvent strayStarFound = new CustomEvent("StrayStarFound");

                    strayStarFound.Add("CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString());
                    strayStarFound.Add("CharacterLevel", stats.Level);
                    strayStarFound.Add("Crossing", (int)S_AccountManager.TotalCrossings);
                    strayStarFound.Add("IsDemo", false);
                    strayStarFound.Add("RunDuration", S_WorldManager.RunTime);
                    // Location is the text after the first parenthesis in the object name, so
                    // "Pickup (Cave)" gives "Cave"; a name without any parenthesis would make
                    // index 1 out of range.
                    strayStarFound.Add("StrayStarLocation", gameObject.name.Split(new char[] { '(', ')' })[1]);                    
                    // This is read before the star is added to the inventory below.
                    strayStarFound.Add("StrayStarsNumber", S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar));

                    S_GameFlow.ReportEvent(strayStarFound);
                }

                S_Player_Character.AddInventoryItem(items[i]);
            }

            // Completion is keyed by the object's name, matching the check in Start, so pickups
            // with duplicate names share one record.
            if (Permanent)
            {
                S_AccountManager.AddToPermanentCompletedList(gameObject.name);
            }

            pickedUp = true;

            if (interactionDisplay != null)
            {
                interactionDisplay.Hide();
                interactionDisplay = null;
            }

            // Emission stops and the object lingers for five seconds before destruction;
            // OnPickedUp listeners run now, while the object still exists.
            ItemSystem.Stop();
            OnPickedUp.Invoke();
            Destroy(gameObject, 5f);
        }

        /// <summary>
        /// IInteractable accessors that return the serialized values unchanged.
        /// </summary>
        public Transform GetAttachmentPoint()
        {
            return attachmentPoint;
        }

        public string GetActionTerm()
        {
            return actionTerm;
        }

        public string GetLockedTerm()
        {
            return lockedTerm;
        }
    }
}
