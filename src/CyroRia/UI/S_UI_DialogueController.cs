/*
 * Drives a dialogue box that types out each node's translated text, then waits for the player to
 * continue or pick a choice. The static StartDialogue switches input to the dialogue context,
 * fades the panel in and shows the descriptor's starting node. A coroutine reveals the text one
 * character at a time by hiding the unrevealed tail in a transparent color tag. Continue input
 * first snaps an unfinished reveal to its end, then moves to the node named by NextDialogueId.
 * When a node has choices, the numbered selection inputs pick among them, and a choice can require
 * a minimum amount of gold. A node with no next id and no choices fades the panel out and applies
 * its end consequence and prophecy card, while Update eases the panel height toward a target that
 * grows with the number of choices shown.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using CyroRia.Dialogue;
using CyroRia.PlayerInput;
using CyroRia.World;
using CyroRia.ProphecyCards;
using Image = UnityEngine.UI.Image;

namespace CyroRia.UI
{
    public class S_UI_DialogueController : MonoBehaviour
    {
        #region Fields & Properties

        // Singleton
        static S_UI_DialogueController instance;

        // Consts
        private const float CARRET_DELAY = 0.02f;

        // Inspector references
        [SerializeField] private S_UI_FadeInOut holder;
        /// <summary>
        /// Panel whose sizeDelta Update animates between the starting size and the target set for
        /// the current node.
        /// </summary>
        [SerializeField] RectTransform rtHolder;
        [SerializeField] TextMeshProUGUI textArea;
        [SerializeField] GameObject nextNodeHotkey;
        [SerializeField] GameObject optionsHolder;
        /// <summary>
        /// Choice buttons in the same order as the current node's Choices; only the first
        /// Choices.Count of them are activated.
        /// </summary>
        [SerializeField] GameObject[] options;

        // Private fields
        SO_DialogueDescriptor _activeDialogue;
        S_DialogueNode _currentNode;
        /// <summary>
        /// Full translated text of the current node; every reveal step rebuilds the shown string
        /// from it rather than appending.
        /// </summary>
        string _originalTranslatedText;
        /// <summary>
        /// Count of characters already revealed; once it equals _shownTextLength the reveal is
        /// complete.
        /// </summary>
        int _shownTextCarretIndex;
        int _shownTextLength;
        /// <summary>
        /// Non-null while a reveal is in progress, and set back to null by SnapCarretToEnd;
        /// Continue uses it to choose between snapping and advancing.
        /// </summary>
        Coroutine _carentMovingC;

        // Notifiers
        public UnityEvent OnDialogueScreenShown;
        public UnityEvent<S_DialogueNode> OnDialogueNodeStarted;
        public UnityEvent OnDialogueScreenHidden;

        // Choice returner
        List<string> _choiceTargetIds;

        // Box resizing
        Vector2 _startingSizeDelta;
        /// <summary>
        /// Target panel size; Update lerps toward it while _sizeDeltaTimer is positive.
        /// </summary>
        Vector2 _desiredSizeDelta;
        /// <summary>
        /// Set to 1 whenever a new target is chosen and counted down to 0 by Update, so each resize
        /// takes about one second.
        /// </summary>
        float _sizeDeltaTimer;
        /// <summary>
        /// Index of the last accepted choice, reset to -1 at the start of every dialogue.
        /// </summary>
        int _lastChoicePicked;

        // Input actions
        InputAction nextnode;
        InputAction selection_1;
        InputAction selection_2;
        InputAction selection_3;
        InputAction selection_4;

        #endregion

        #region Initialization

        /// <summary>
        /// Must run before any static member is used, because they all dereference instance. The
        /// events are created here, so listeners have to be added after this call.
        /// </summary>
        public void Init()
        {
            instance = this;
            InitUIInput();
            _choiceTargetIds = new List<string>();
            OnDialogueScreenShown = new UnityEvent();
            OnDialogueScreenHidden = new UnityEvent();
            OnDialogueNodeStarted = new UnityEvent<S_DialogueNode>();
            // The inspector size becomes the baseline, and every later target is this value plus
            // an offset for the choices.
            _desiredSizeDelta = _startingSizeDelta = rtHolder.sizeDelta;
            // Clearing the active dialogue when the panel hides makes DialogueRunning false and
            // makes every input handler ignore further presses.
            holder.AddOnHideListener(() =>
            {
                _activeDialogue = null;
            });
            holder.AddOnHideListener(OnDialogueScreenHidden.Invoke);
        }

        /// <summary>
        /// The bindings stay subscribed outside dialogues, which is why each handler first checks
        /// that a dialogue is active.
        /// </summary>
        void InitUIInput()
        {
            nextnode = S_InputManager.IngameDialogsContext.Continue;
            nextnode.performed += Continue;
            selection_1 = S_InputManager.IngameDialogsContext.Selection1;
            selection_1.performed += FirstOption;
            selection_2 = S_InputManager.IngameDialogsContext.Selection2;
            selection_2.performed += SecondOption;
            selection_3 = S_InputManager.IngameDialogsContext.Selection3;
            selection_3.performed += ThirdOption;
            selection_4 = S_InputManager.IngameDialogsContext.Selection4;
            selection_4.performed += FourthOption;
        }

        #endregion

        #region Static methods

        public static void StartDialogue(SO_DialogueDescriptor dialogue)
        {
            instance.DisplayDialogue(dialogue);
        }

        /// <summary>
        /// True from DisplayDialogue until the panel's hide listener clears the active dialogue.
        /// </summary>
        public static bool DialogueRunning => instance._activeDialogue != null;

        public static int LastOptionPicked => instance._lastChoicePicked;

        #endregion

        #region Logic methods

        /// <summary>
        /// The active dialogue is set before the fade and the shown event, so listeners already see
        /// DialogueRunning as true.
        /// </summary>
        void DisplayDialogue(SO_DialogueDescriptor dialogue)
        {
            _lastChoicePicked = -1;
            S_InputManager.SwitchContext(InputContext.IngameDialogs);
            _activeDialogue = dialogue;
            holder.FadeIn();
            OnDialogueScreenShown.Invoke();
            _currentNode = _activeDialogue.GetStartingNode();
            OnDialogueNodeStarted.Invoke(_currentNode);
            PopulateShownText();
        }        

        /// <summary>
        /// Lerp(desired, current, t) moves the size by (1 - t) of the remaining gap each frame. For
        /// example, at t = 0.9 the size covers 10% of the gap, and at t = 0 it lands exactly on the
        /// target.
        /// </summary>
        private void Update()
        {
            if (_activeDialogue == null)
            {
                return;
            }

            if (_sizeDeltaTimer > 0)
            {
                _sizeDeltaTimer -= Time.deltaTime;
                if (_sizeDeltaTimer < 0)
                {
                    _sizeDeltaTimer = 0;
                }
                rtHolder.sizeDelta = Vector2.Lerp(_desiredSizeDelta, rtHolder.sizeDelta, _sizeDeltaTimer);
            }
        }

        /// <summary>
        /// Selections 1 to 4 map to choice indices 0 to 3.
        /// </summary>
        void FirstOption(InputAction.CallbackContext context)
        {
            if (_activeDialogue == null)
            {
                return;
            }
            PickOption(0);
        }
        void SecondOption(InputAction.CallbackContext context)
        {
            if (_activeDialogue == null)
            {
                return;
            }
            PickOption(1);
        }
        void ThirdOption(InputAction.CallbackContext context)
        {
            if (_activeDialogue == null)
            {
                return;
            }
            PickOption(2);
        }
        void FourthOption(InputAction.CallbackContext context)
        {
            if (_activeDialogue == null)
            {
                return;
            }
            PickOption(3);
        }
        /// <summary>
        /// Passes a default context, which the other overload never reads.
        /// </summary>
        public void Continue()
        {
            Continue(default);
        }
        public void Continue(InputAction.CallbackContext context)
        {
            if (_activeDialogue == null)
            {
                return;
            }

            // Once choices are displayed, the player has to pick one, and Continue does nothing.
            if (_choiceTargetIds.Count > 0)
            {
                return;
            }

            // The first press during a reveal only shows the full text, and a second press
            // advances.
            if (_carentMovingC != null)
            {
                SnapCarretToEnd();
                return;
            }

            GoToNextNode();
        }

        /// <summary>
        /// _choiceTargetIds is filled only after the reveal ends, so a pick made during typing or
        /// with an index past the shown choices is ignored. When the choice costs gold and the
        /// player has too little, the button plays its BlinkCorrupted trigger and the node stays.
        /// When the target id matches no node, nothing changes and _lastChoicePicked keeps its
        /// value.
        /// </summary>
        public void PickOption(int optionIndex)
        {
            if (_choiceTargetIds.Count > optionIndex)
            {
                S_DialogueChoice choice = _currentNode.Choices[optionIndex];
                string nextCommand = choice.NextDialogueId;

                if (choice.RequiredGold > 0)
                {
                    if (S_WorldManager.WorldData.GetCoinAmount() < choice.RequiredGold)
                    {
                        options[optionIndex].GetComponent<Animator>().SetTrigger("BlinkCorrupted");
                        return;
                    }
                }

                S_DialogueNode newNode = _activeDialogue.GetNodeById(nextCommand);
                if (newNode != null)
                {
                    _lastChoicePicked = optionIndex;
                    _currentNode = newNode;
                    OnDialogueNodeStarted.Invoke(_currentNode);
                    PopulateShownText();
                }
            }
        }

        /// <summary>
        /// A non-empty next id jumps to that node, and an unknown id leaves the current node in
        /// place. An empty id on a node without choices ends the dialogue, and an empty id on a
        /// node with choices does nothing.
        /// </summary>
        void GoToNextNode()
        {
            if (_currentNode == null) { return; }

            if (_currentNode.NextDialogueId != string.Empty)
            {
                S_DialogueNode newNode = _activeDialogue.GetNodeById(_currentNode.NextDialogueId);
                if (newNode != null)
                {
                    _currentNode = newNode;
                    OnDialogueNodeStarted.Invoke(_currentNode);
                    PopulateShownText();
                }
            }
            else if (_currentNode.Choices.Count <= 0)
            {
                // Fading out triggers the hide listeners, which clear the active dialogue; the
                // consequence and prophecy are applied afterward in the same call.
                holder.FadeOut();
                if (_currentNode.ConsequenceOnEnd != string.Empty)
                {
                    S_AccountManager.AddConsequence(_currentNode.ConsequenceOnEnd);
                }
                if (_currentNode.ProphecyCardAddedOnEnd != ProphecyCardType.None)
                {
                    S_PropheciesManager.StartProphecy(_currentNode.ProphecyCardAddedOnEnd, true);
                }
            }
        }

        #endregion

        #region Text management

        /// <summary>
        /// Called to populate a new text box with a new node.
        /// </summary>
        void PopulateShownText()
        {
            // Clearing the choice ids makes Continue and PickOption treat the new node as having
            // no choices until its reveal ends.
            _desiredSizeDelta = _startingSizeDelta;
            _sizeDeltaTimer = 1f;
            _choiceTargetIds.Clear();
            _originalTranslatedText = LocalizationManager.GetTranslation(_currentNode.Text, true, 0, true, false, null, null, true);
            _shownTextCarretIndex = 0;
            _shownTextLength = _originalTranslatedText.Length;
            // At index 0 the whole text sits inside the transparent tag, so it takes up its final
            // layout while nothing is visible yet.
            textArea.text = SetInvisibilityCarretAtIndex(_originalTranslatedText, _shownTextCarretIndex);
            // Stopping the previous reveal keeps two coroutines from writing to the text area at
            // once.
            if (_carentMovingC != null)
            {
                StopCoroutine(_carentMovingC);
            }
            _carentMovingC = StartCoroutine(MoveCarret());
        }

        /// <summary>
        /// It stops the coroutine and skips the dialogue to the end.
        /// </summary>
        void SnapCarretToEnd()
        {
            StopCoroutine(_carentMovingC);
            _carentMovingC = null;
            textArea.text = _originalTranslatedText;
            ShowOptionsButtons();
        }

        /// <summary>
        /// Called once the text carret reaches the end.
        /// </summary>
        void ShowOptionsButtons()
        {
            // A node without choices shows the continue hotkey and lets the panel return to its
            // base height.
            if (_currentNode.Choices.Count == 0)
            {
                nextNodeHotkey.SetActive(true);
                _desiredSizeDelta = _startingSizeDelta;
                _sizeDeltaTimer = 1f;
            }
            else
            {
                optionsHolder.SetActive(true);
                for (int i = 0; i < options.Length; i++)
                {
                    if (i < _currentNode.Choices.Count)
                    {
                        options[i].SetActive(true);
                        options[i].GetComponentInChildren<Localize>().SetTerm(_currentNode.Choices[i].Text);
                        _choiceTargetIds.Add(_currentNode.Choices[i].NextDialogueId);
                    }
                    else
                    {
                        options[i].SetActive(false);
                    }
                }

                int count = _choiceTargetIds.Count;
                if (count > 0)
                {
                    // Height grows by 50 per choice, 15 per gap and 40 of padding. For example, 3
                    // choices add 150 + 30 + 40 = 220. Choices past options.Length are neither
                    // shown nor stored.
                    _desiredSizeDelta = _startingSizeDelta + Vector2.up * (count * 50 + (count - 1) * 15 + 40);
                }
                else
                {
                    _desiredSizeDelta = _startingSizeDelta;
                }
                _sizeDeltaTimer = 1f;
            }
        }

        #endregion

        #region IEnumerators

        /// <summary>
        /// Hides both prompts and waits about 0.1 s into the resize that PopulateShownText starts,
        /// then reveals one character every 0.02 s. The last step hands off to SnapCarretToEnd,
        /// which shows the prompts. With empty text the loop does not run, and the prompts stay
        /// hidden until Continue calls SnapCarretToEnd.
        /// </summary>
        IEnumerator MoveCarret()
        {
            nextNodeHotkey.SetActive(false);
            optionsHolder.SetActive(false);
            yield return new WaitUntil(() => _sizeDeltaTimer < 0.9f);
            while (_shownTextCarretIndex < _shownTextLength)
            {
                _shownTextCarretIndex++;
                yield return new WaitForSeconds(CARRET_DELAY);
                if (_shownTextCarretIndex < _shownTextLength)
                {
                    textArea.text = SetInvisibilityCarretAtIndex(_originalTranslatedText, _shownTextCarretIndex);
                }
                else
                {
                    SnapCarretToEnd();
                }
            }
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Splits the text at position and wraps the tail in a fully transparent color, for example
        /// "Hello" at 2 gives "He" visible and "llo" hidden.
        /// </summary>
        string SetInvisibilityCarretAtIndex(string text, int position)
        {
            return text.Substring(0, position) + "<color=#ffffff00>" + text.Substring(position) + "</color>";
        }

        public static UnityEvent<S_DialogueNode> OnDialogueNodeBegin => instance.OnDialogueNodeStarted;

        #endregion
    }
}
