/*
 * Drives the run's on-screen overlays: the death or victory screen, the black fade overlay, short
 * localized messages, crossing information, the character-unlock display and a stack of
 * notifications for prophecies, currency and cleansed items. Init stores the component in a static
 * field that the static Show methods read, so Init has to run before any of them. Each
 * notification is created from a prefab, initialised and filled, then destroyed when its
 * OnFinished event fires. Currency notifications come in through the account manager's currency
 * event, which Init subscribes to; other notices are pushed by callers.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.ProphecyCards;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace CyroRia.UI
{
    public class S_UI_OnscreenMessagesCanvas : MonoBehaviour
    {
        /// <summary>
        /// Set by Init. Only ShowUnlockedNewCharacter and ShowProphecyFulfilled return early while
        /// it is still null; the other static methods use it directly.
        /// </summary>
        private static S_UI_OnscreenMessagesCanvas _instance;

        [SerializeField]
        private S_UI_FadeInOut   holder;
        [SerializeField]
        private S_UI_FadeInOut   blackOverlay;
        [SerializeField]
        private GameObject       deathHolder;
        [SerializeField]
        private S_UI_FadeInOut   _messagesHolder;
        [SerializeField]
        private Localize         _messagesLocalize;
        [SerializeField]
        private S_UI_CharacterUnlockedDisplay _characterUnlockedDisplay;

        [SerializeField]
        private Transform _notificationsHolder;
        [SerializeField]
        private GameObject _prophecyNotificationPrefab;
        [SerializeField]
        private GameObject _currencyNotificationPrefab;
        [SerializeField]
        private GameObject _itemCleansedNotificationPrefab;

        [SerializeField]
        private GameObject _firstCrossingMessage;
        [SerializeField]
        private GameObject _subsequentCrossingMessage;
        [SerializeField]
        private TextMeshProUGUI _subsequentCrossingText;

        [SerializeField]
        private Localize _deathMessageText;
        [SerializeField]
        private Color _deathMessageColor;
        [SerializeField]
        private Color _victoryMessageColor;

        /// <summary>
        /// Notification objects that are still on screen. Each one removes itself from this list in
        /// its OnFinished handler just before it is destroyed.
        /// </summary>
        private List<GameObject> _prophecyNotifications;

        /// <summary>
        /// Card IDs whose fulfilled notice has already appeared. It is created on first use and
        /// nothing here clears it, so each prophecy is announced at most once for this component's
        /// lifetime.
        /// </summary>
        private List<ProphecyCardType> alreadyShownPropheciesFulfilled;

        public void Init()
        {
            _instance = this;
            _characterUnlockedDisplay.Init();
            _prophecyNotifications = new List<GameObject>(1);

            S_AccountManager.OnCurrencyAcquired.AddListener(ShowCurrencyNotification);
            // Empties the notification holder so notifications left in the scene don't stack with
            // new ones.
            _notificationsHolder.Clear();
        }

        public GameObject BlackScreen
        {
            get { return blackOverlay.gameObject; }
        }

        public GameObject DeathScreen
        {
            get { return holder.gameObject; }
        }

        /// <summary>
        /// Chooses the message in three cases. If the current kill limit is zero or below, it shows
        /// the darkness term. If the player is still alive, it shows the victory term and colour.
        /// Otherwise it shows the death message. Input is switched off, and the black overlay
        /// starts fading in after 5 seconds.
        /// </summary>
        public static void ShowDeathScreen()
        {
            S_InputManager.SwitchContext( InputContext.None );
            _instance.holder.FadeInAndOutOverWithDelay( 4f, 0.5f );
            _instance.deathHolder.SetActive( true );

            if ( CyroRia.World.S_WorldManager.WorldData.GetCurrentKillLimit() <= 0 )
            {
                _instance._deathMessageText.GetComponent<TextMeshProUGUI>().color = _instance._deathMessageColor;
                _instance._deathMessageText.SetTerm( "UI/DarknessConsumesYou" );
            }
            else if( S_Player_Character.instance.Alive )
            {
                _instance._deathMessageText.GetComponent<TextMeshProUGUI>().color = _instance._victoryMessageColor;
                _instance._deathMessageText.SetTerm( "RareItemPrefix_Victory" );
            }
            else
            {
                _instance._deathMessageText.GetComponent<TextMeshProUGUI>().color = _instance._deathMessageColor;
                // Random.Range with ints excludes the upper bound, so it returns 0 to 999. After
                // 10 or more attempts, the rare term therefore appears with a 1 in 1000 chance.
                if( S_AccountManager.TotalAttempts >= 10 && Random.Range( 0, 1000 ) == 0 )
                {
                    _instance._deathMessageText.SetTerm( "UI/GitGud" );
                }
                else
                {
                    _instance._deathMessageText.SetTerm( "UI/YouDied" );
                }
            }
            
            ShowBlackOverlay( 5f );
        }

        /// <summary>
        /// Popup variant: it uses the in-game popup input context and caller-supplied timing. It
        /// has no victory branch and doesn't show the black overlay. The onHideAction stays
        /// attached to the holder until RemoveOnHideListener is called with the same delegate.
        /// </summary>
        public static void ShowDeathScreen( UnityAction onHideAction, float seconds, float delay )
        {
            S_InputManager.SwitchContext( InputContext.IngamePopup );
            _instance.holder.AddOnHideListener( onHideAction );
            _instance.holder.FadeInAndOutOverWithDelay( seconds, delay );
			_instance.deathHolder.SetActive( true );
			
			if ( CyroRia.World.S_WorldManager.WorldData.GetCurrentKillLimit() <= 0 )
			{
				_instance._deathMessageText.GetComponent<TextMeshProUGUI>().color = _instance._deathMessageColor;
				_instance._deathMessageText.SetTerm( "UI/DarknessConsumesYou" );
			}
			else
			{
				_instance._deathMessageText.GetComponent<TextMeshProUGUI>().color = _instance._deathMessageColor;
				if( S_AccountManager.TotalAttempts >= 10 && Random.Range( 0, 1000 ) == 0 )
				{
					_instance._deathMessageText.SetTerm( "UI/GitGud" );
				}
				else
				{
					_instance._deathMessageText.SetTerm( "UI/YouDied" );
				}
			}
        }

        public static void RemoveOnHideListener( UnityAction onHideAction )
        {
            _instance.holder.RemoveOnHideListener( onHideAction );
        }

        public static void ShowRunInformation()
        {
            // With zero crossings, the first-crossing consequence is recorded and the dedicated
            // message is shown. Otherwise the ordinal crossing count fills the {0} slot of the
            // translated template.
            if( S_AccountManager.TotalCrossings == 0 )
            {
                S_AccountManager.AddConsequence("FirstCrossing");
                _instance._firstCrossingMessage.SetActive(true);
            }
            else
            {
                string attemptNumber = S_AccountManager.TotalCrossings.FormatOrdinalString();
                _instance._subsequentCrossingText.text = string.Format(LocalizationManager.GetTranslation("UI/CrossingText"), attemptNumber);
                _instance._subsequentCrossingMessage.SetActive(true);
            }
        }
        
        public static void ShowMessage( string messageTerm, float duration = 2f )
        {
            _instance._messagesHolder.FadeInAndOutOver( duration );
            _instance._messagesLocalize.SetTerm( messageTerm );
        }

        /// <summary>
        /// Any delay of zero or below fades in straight away.
        /// </summary>
        public static void ShowBlackOverlay( float delay = 0f )
        {
            if( delay > 0f )
            {
                _instance.blackOverlay.FadeInWithDelay( delay );
            }
            else
            {
                _instance.blackOverlay.FadeIn();
            }
        }

        public static void HideBlackOverlay()
        {
            // When the overlay is not visible, it is made visible instantly and then faded out
            // after 2 seconds, so a hide request still plays a fade from black.
            if( !_instance.blackOverlay.Visible )
            {
                _instance.blackOverlay.FadeInInstantly();
                _instance.blackOverlay.FadeOutWithDelay( 2f );
            }
            else
            {
                _instance.blackOverlay.FadeOut();
            }
        }

        public static void ShowUnlockedNewCharacter( PlayerCharacter character )
        {
            if( _instance == null )
            {
                return;
            }
            
            _instance._characterUnlockedDisplay.ShowCharacter( character );
        }

        public static void ShowProphecyFulfilled( SO_ProphecyCard prophecy )
        {
            if( _instance == null )
            {
                return;
            }
            
            if (_instance.alreadyShownPropheciesFulfilled == null)
            {
                _instance.alreadyShownPropheciesFulfilled = new List<ProphecyCardType>();
            }

            if (!_instance.alreadyShownPropheciesFulfilled.Contains(prophecy.CardID))
            {
                _instance.alreadyShownPropheciesFulfilled.Add(prophecy.CardID);
                _instance.ShowProphecyNotification( true, prophecy.CardName );
            }
        }

        /// <summary>
        /// Unlike the fulfilled notice, this path has no null check and no repeat filter.
        /// </summary>
        public static void ShowProphecyUnlocked( string prophecy )
        {
            _instance.ShowProphecyNotification( false, prophecy );
        }

        /// <summary>
        /// The notification is parented under the notifications holder, and Init is called before
        /// any Show method. The completed flag selects which of the two texts it displays.
        /// </summary>
        private void ShowProphecyNotification( bool completed, string prophecyNameTerm )
        {
            var notification = Instantiate( _prophecyNotificationPrefab, _notificationsHolder ).GetComponent<S_UI_ProphecyUnlockedDisplay>();
            notification.Init();
            if( completed )
            {
                notification.ShowProphecyCompleted( prophecyNameTerm );
            }
            else
            {
                notification.ShowProphecyUnlocked( prophecyNameTerm );
            }

            notification.OnFinished.AddListener( () =>
            {
                _prophecyNotifications.Remove( notification.gameObject );
                Destroy( notification.gameObject );
            } );

            _prophecyNotifications.Add( notification.gameObject );
        }
        
        private void ShowCurrencyNotification( CurrencyType currency, int amount, bool firstTime )
        {
            // A first-time acquisition produces no notification.
            if( firstTime )
            {
                return;
            }

            var notification = Instantiate( _currencyNotificationPrefab, _notificationsHolder ).GetComponent<S_UI_ProphecyUnlockedDisplay>();
            notification.Init();
            // Builds text such as "+5 " followed by the translation of "Items/ItemName_" plus the
            // currency's enum name.
            var text = $"+{amount} {("Items/ItemName_" + currency).GetTranslation()}";
            notification.ShowPlainText( text );
            notification.ShowCurrencyIcon( currency );

            notification.OnFinished.AddListener( () =>
            {
                _prophecyNotifications.Remove( notification.gameObject );
                Destroy( notification.gameObject );
            } );

            _prophecyNotifications.Add( notification.gameObject );
        }

        public static void ShowItemCleansedNotification( S_InventoryItem item )
        {
            _instance.ShowItemCleansedInternal( item );
        }

        /// <summary>
        /// Unlike the other notifications, this one is parented to the canvas itself and is not
        /// tracked in _prophecyNotifications. It reads its prefab through _instance.
        /// </summary>
        private void ShowItemCleansedInternal( S_InventoryItem item )
        {
            var notification = Instantiate( _instance._itemCleansedNotificationPrefab, _instance.transform ).GetComponent<S_UI_ItemCleansedDisplay>();
            notification.Init();
            notification.ShowItemCleansed( item );

            notification.OnFinished.AddListener( () =>
            {
                Destroy( notification.gameObject );
            } );
        }
    }
}
