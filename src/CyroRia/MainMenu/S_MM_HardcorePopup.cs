/*
 * Drives a yes/no popup for hardcore mode, reporting the choice through OnHardcoreModeChosen. Init
 * colours the key labels and follows device changes. AddInput and RemoveInput attach and detach
 * the Confirm and Return handlers and must be called in pairs, because a repeated AddInput
 * subscribes them again and one press would then raise the event more than once.
 */
using System.Collections.Generic;
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.MainMenu {
    public class S_MM_HardcorePopup : MonoBehaviour {
        [SerializeField] private List<TextMeshProUGUI> CancelButtonKey;
        [SerializeField] private List<TextMeshProUGUI> ConfirmButtonKey;

        [SerializeField] private List<GameObject> CancelButtonKeyGO;
        [SerializeField] private List<GameObject> ConfirmButtonKeyGO;

        public UnityEvent<bool> OnHardcoreModeChosen;

        /// <summary>
        /// Confirm labels take ColorA and cancel labels ColorB. They are set once here and do not
        /// change with the device.
        /// </summary>
        public void Init() {
            for (int i = 0; i < ConfirmButtonKey.Count; i++) {
                ConfirmButtonKey[i].color = S_InputManager.ColorA;
            }

            for (int i = 0; i < CancelButtonKey.Count; i++) {
                CancelButtonKey[i].color = S_InputManager.ColorB;
            }


            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
        }

        private void OnDestroy() {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        public void AddInput() {
            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
            S_InputManager.MainMenuContext.Return.performed  += onReturn;
            // Refreshes the icons when input starts so they match the device in use at that
            // moment.
            UpdateUI(S_InputManager.CurrentDevice);
        }

        public void RemoveInput() {
            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.Return.performed  -= onReturn;
        }

        /// <summary>
        /// Confirm reports true and Return reports false. Listeners receive exactly this value.
        /// </summary>
        private void onConfirm(InputAction.CallbackContext context) { EnableHardcoreMode(true); }
        private void onReturn(InputAction.CallbackContext context)  { EnableHardcoreMode(false); }


        public void EnableHardcoreMode(bool enabled) { OnHardcoreModeChosen.Invoke(enabled); }

        public void UpdateUI(Device currentDevice) {
            for (int i = 0; i < ConfirmButtonKeyGO.Count; i++) {
                // Keyboard hides each icon and GamePad shows it. Any other device leaves each icon
                // as it was.
                if (currentDevice == Device.Keyboard) {
                    ConfirmButtonKeyGO[i].SetActive(false);
                }
                else if (currentDevice == Device.GamePad) {
                    ConfirmButtonKeyGO[i].SetActive(true);
                }
            }

            for (int i = 0; i < CancelButtonKeyGO.Count; i++) {
                if (currentDevice == Device.Keyboard) {
                    CancelButtonKeyGO[i].SetActive(false);
                }
                else if (currentDevice == Device.GamePad) {
                    CancelButtonKeyGO[i].SetActive(true);
                }
            }
        }
    }
}
