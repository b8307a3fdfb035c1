/*
 * Deactivates a seal object without a message in any of three cases: an optional prophecy card is
 * completed, an optional consequence exists, or a gate state saved for this run under the
 * GameObject's name says it is open. If none of these holds at Start, it listens for the card
 * being claimed or the consequence being added and breaks silently when either arrives. Break is
 * the visible path: it shows a message and, with _saveStateInRun, records the open gate so the
 * next Start opens it silently.
 */
using CyroRia.ProphecyCards;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_Seal : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// ProphecyCardType.None turns the card condition off.
        /// </summary>
        [SerializeField]
        ProphecyCardType _alwaysOpenOnCardCompleted = default;

        /// <summary>
        /// An empty value turns the consequence condition off.
        /// </summary>
        [SerializeField]
        string _alwaysOpenOnConsequence = default;

        [SerializeField]
        string _messageToShow = "UI/SealBroken";

        [SerializeField]
        bool _saveStateInRun = true;

        UnityAction<ProphecyCardType> _onProphecyClaimed;
        UnityAction<string> _onConsequenceAdded;


        #endregion

        void Start()
        {
            if (_alwaysOpenOnCardCompleted != ProphecyCardType.None && S_AccountManager.IsProphecyCardCompleted(_alwaysOpenOnCardCompleted))
            {
                BreakSilently();
                return;
            }

            if (!string.IsNullOrEmpty(_alwaysOpenOnConsequence) && S_AccountManager.ConsequenceExists(_alwaysOpenOnConsequence))
            {
                BreakSilently();
                return;
            }

            
            bool open = false;

            // The saved flag and the open state must both hold; a gate saved as closed stays shut.
            if (_saveStateInRun && S_WorldManager.GateSaved(gameObject.name) && S_WorldManager.IsGateOpen(gameObject.name))
            {
                open = true;
                BreakSilently();
            }

            if (!open)
            {
                // Listeners are registered only while the seal is still closed; the lambdas are
                // stored in fields because RemoveListener needs the same delegate instance.
                if (_alwaysOpenOnCardCompleted != ProphecyCardType.None)
                {
                    // These lambdas are removed in OnDestroy, so they stop running once the seal is
                    // gone.
                    S_AccountManager.OnProphecyClaimed.AddListener(_onProphecyClaimed = (ProphecyCardType cardType) =>
                    {
                        if (cardType == _alwaysOpenOnCardCompleted)
                        {
                            BreakSilently();
                        }
                    }
                        );
                }

                if (!string.IsNullOrEmpty(_alwaysOpenOnConsequence))
                {
                    S_AccountManager.OnConsequenceAdded.AddListener(_onConsequenceAdded = (string consequence) =>
                    {
                        if (consequence == _alwaysOpenOnConsequence)
                        {
                            BreakSilently();
                        }
                    }
                        );
                }
            }
        }

        public void Break()
        {
            // An inactive seal is already broken, so a second Break neither repeats the message
            // nor saves again.
            if (!gameObject.activeInHierarchy) return;

            if (!string.IsNullOrEmpty(_messageToShow)) S_UI_OnscreenMessagesCanvas.ShowMessage(_messageToShow, 5f);
            gameObject.SetActive(false);

            if (_saveStateInRun) S_WorldManager.SaveGateState(gameObject.name, true);
        }

        /// <summary>
        /// Only deactivates, with no save and no message. Whether the seal stays open later depends
        /// on the card or consequence still holding at the next Start.
        /// </summary>
        public void BreakSilently()
        {
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (_onProphecyClaimed != null) S_AccountManager.OnProphecyClaimed.RemoveListener(_onProphecyClaimed);
            if (_onConsequenceAdded != null) S_AccountManager.OnConsequenceAdded.RemoveListener(_onConsequenceAdded);
        }

    }
}
