/*
 * Settings and keybinding category enums for the main menu, and the contract each main-menu screen
 * state implements, reporting completion through a UnityEvent.
 */
using UnityEngine.Events;

namespace CyroRia.MainMenu
{
    public enum SettingsCategory
    {
        Gameplay = 0,
        Graphics = 1,
        Sound = 2,
        Controls = 3
    }

    public enum KeybindingCategory
    {
        Keyboard = 0,
        GamePad = 1
    }

    public interface IMMState
    {
        S_MM_Manager.State ScreenState();
        void Init();
        void EnterState();
        void LeaveState();
        UnityEvent OnStateFinished();
    }
}
