/*
 * Provides the pause menu's input context from the PauseMenu map. The base constructor takes the
 * action set and context first. Then the inherited Actions array is filled with the map's fifteen
 * actions, and each one is also stored in a public field of the same name. Array entries and
 * fields are the same InputAction objects, so the array represents the whole context while a field
 * like Resume or Quit gives one action directly.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_PauseMenu : S_InputContext
    {
        public InputAction SnapNavigate;
        public InputAction ScrollMenus;
        public InputAction Confirm;
        public InputAction PreviousTab;
        public InputAction NextTab;
        public InputAction PreviousSubTab;
        public InputAction NextSubTab;
        public InputAction Toggle;
        public InputAction RightButton;
        public InputAction LeftButton;
        public InputAction UpButton;
        public InputAction DownButton;
        public InputAction Quit;
        public InputAction Details;
        public InputAction Resume;

        public S_InputContext_PauseMenu(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
            // The array starts with the tab actions and ends with Resume. This order does not
            // match the field declarations, which begin with SnapNavigate, so an action's position
            // has to be read from this list.
            Actions = new InputAction[]
                { 
                    inputActions.PauseMenu.PreviousTab, 
                    inputActions.PauseMenu.NextTab, 
                    inputActions.PauseMenu.PreviousSubTab, 
                    inputActions.PauseMenu.NextSubTab, 
                    inputActions.PauseMenu.SnapNavigate,
                    inputActions.PauseMenu.ScrollMenus,
                    inputActions.PauseMenu.Confirm,
                    inputActions.PauseMenu.Quit,
                    inputActions.PauseMenu.Toggle,
                    inputActions.PauseMenu.Details,
                    inputActions.PauseMenu.RightButton,
                    inputActions.PauseMenu.LeftButton,
                    inputActions.PauseMenu.UpButton,
                    inputActions.PauseMenu.DownButton,
                    inputActions.PauseMenu.Resume,
                };
            // The assignments follow the array's order, and together they cover every declared
            // field once.
            PreviousTab = inputActions.PauseMenu.PreviousTab;
            NextTab = inputActions.PauseMenu.NextTab;
            PreviousSubTab = inputActions.PauseMenu.PreviousSubTab;
            NextSubTab = inputActions.PauseMenu.NextSubTab;
            SnapNavigate = inputActions.PauseMenu.SnapNavigate;
            ScrollMenus = inputActions.PauseMenu.ScrollMenus;
            Confirm = inputActions.PauseMenu.Confirm;
            Quit = inputActions.PauseMenu.Quit;
            Toggle = inputActions.PauseMenu.Toggle;
            Details = inputActions.PauseMenu.Details;
            RightButton = inputActions.PauseMenu.RightButton;
            LeftButton = inputActions.PauseMenu.LeftButton;
            UpButton = inputActions.PauseMenu.UpButton;
            DownButton = inputActions.PauseMenu.DownButton;
            Resume = inputActions.PauseMenu.Resume;
        }
    }
}
