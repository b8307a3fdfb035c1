/*
 * Main-menu state for the prophecies screen. It fades a holder in and out and shows the prophecies
 * controller. The Return action leaves the state, and a back-key label is kept matched to the
 * current input device.
 */
using CyroRia.UI;
using UnityEngine;
using CyroRia.MainMenu;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using CyroRia.PlayerInput;

public class S_MM_PropheciesScreen : MonoBehaviour, IMMState
{
    [SerializeField] private S_UI_FadeInOut _holder;
    [SerializeField] private TMPro.TextMeshProUGUI _backButtonKey;
    [SerializeField] private S_UI_PropheciesController _propheciesController;
    public UnityEvent OnFinished;

    private bool _initialized;

    public S_MM_Manager.State ScreenState()
    {
        return S_MM_Manager.State.Prophecies;
    }

    /// <summary>
    /// Sets the back-key label immediately and follows later device changes until destroyed.
    /// </summary>
    public void Init()
    {
        UpdateUI(S_InputManager.CurrentDevice);
        S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
    }

    private void OnDestroy()
    {
        S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
    }

    public void EnterState()
    {
        // The controller's Init runs only on the first entry.
        if (!_initialized)
        {
            _initialized = true;
            _propheciesController.Init();
        }
        _holder.FadeIn();
        AddInput();

        // Refreshed on every entry as well as on device-change events.
        UpdateUI(S_InputManager.CurrentDevice);
        _propheciesController.Show();
    }

    public void LeaveState()
    {
        // Leaving only removes input and fades out; the controller is not told to hide.
        RemoveInput();
        _holder.FadeOut();
    }

    private void AddInput()
    {
        S_InputManager.MainMenuContext.Return.performed += onReturn;
    }

    private void RemoveInput()
    {
        S_InputManager.MainMenuContext.Return.performed -= onReturn;
    }

    private void onReturn(InputAction.CallbackContext context)
    {
        LeaveState();
    }

    public void Back()
    {
        LeaveState();
    }

    public UnityEvent OnStateFinished()
    {
        return OnFinished;
    }

    public void UpdateUI(Device currentDevice)
    {
        // Keyboard shows "Esc" in white, and a gamepad shows "B" in the input manager's ColorB.
        // Any other device leaves the label as it was.
        if (currentDevice == Device.Keyboard)
        {
            _backButtonKey.color = Color.white;
            _backButtonKey.text = "Esc";
        }
        else if (currentDevice == Device.GamePad)
        {
            _backButtonKey.color = S_InputManager.ColorB;
            _backButtonKey.text = "B";
        }
    }
}
