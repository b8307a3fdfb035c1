/*
 * Main-menu state for the compendium. Entering fades the holder in, subscribes to the Return
 * action and shows the compendium controller. Leaving, whether by Return or by Back, reverses
 * those steps.
 */
using CyroRia.UI;
using UnityEngine;
using CyroRia.MainMenu;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using CyroRia.PlayerInput;

public class S_MM_CompendiumScreen : MonoBehaviour, IMMState
{
    [SerializeField] private S_UI_FadeInOut _holder;
    [SerializeField] private S_UI_CompendiumScreen _compendiumController;
    public UnityEvent OnFinished;

    private bool _initialized;

    public S_MM_Manager.State ScreenState()
    {
        // Returns the same State value as S_MM_PropheciesScreen.
        return S_MM_Manager.State.Prophecies;
    }

    /// <summary>
    /// Left empty: the controller is set up on the first EnterState call instead.
    /// </summary>
    public void Init()
    {
    }

    public void EnterState()
    {
        // The controller's Init runs only on the first entry, and later entries just show it
        // again.
        if (!_initialized)
        {
            _initialized = true;
            _compendiumController.Init();
        }
        _holder.FadeIn();
        AddInput();

        _compendiumController.Show();
    }

    public void LeaveState()
    {
        RemoveInput();
        _compendiumController.Hide();
        _holder.FadeOut();
    }

    private void AddInput()
    {
        // Added in EnterState and removed in LeaveState. Entering twice without leaving would
        // subscribe the handler twice.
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
}
