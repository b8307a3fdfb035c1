/*
 * Drives one console log-filter button: clicking toggles between showing its severity's log buffer
 * through `S_Console` and returning to the command transcript, while a label counts the messages
 * received.
 */
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.Console
{
    public class S_ConsoleLogButton : MonoBehaviour
    {
        [SerializeField] private LogType logType;
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI amountLabel;
        [SerializeField] private GameObject selectionIndicator;

        private bool on;

        public LogType LogType => logType;

        /// <summary>
        /// Removing all listeners first stops repeated enables from adding `OnClick` more than
        /// once.
        /// </summary>
        private void OnEnable()
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            Toggle();
        }

        private void Toggle()
        {
            if (on)
                TurnOff(true);
            else
                TurnOn();
        }

        public void TurnOn()
        {
            on = true;
            selectionIndicator.SetActive(true);
            S_Console.ShowLogs(this);
        }
        /// <summary>
        /// `showCommands` chooses between showing the transcript and showing an empty view while
        /// another button takes over.
        /// </summary>
        public void TurnOff(bool showCommands)
        {
            on = false;
            selectionIndicator.SetActive(false);
            S_Console.HideLogs(showCommands);
        }

        public void IncrementCount()
        {
            // The label text is the counter itself, so it must hold an integer. `S_Console` sets
            // it to 0 at startup.
            var currentAmount = int.Parse(amountLabel.text);
            currentAmount++;
            amountLabel.text = currentAmount.ToString();
        }
        public void SetCount(int count)
        {
            amountLabel.text = count.ToString();
        }
    }
}
