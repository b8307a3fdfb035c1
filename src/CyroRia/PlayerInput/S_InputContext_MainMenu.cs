/*
 * Collects the MainMenu map's fifteen actions into one input context. After the base constructor
 * receives the action set and context, the inherited Actions array is filled with every action of
 * the map, and each action is also kept in a public field named after it. The fields and the array
 * hold the same InputAction instances, so the two views cannot drift apart at runtime; they can
 * only differ if one is edited in source without the other.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_MainMenu : S_InputContext
    {
        public InputAction AnyInput;
        public InputAction Confirm;
        public InputAction Return;
        public InputAction RotateCharacter;
        public InputAction Prophecies;
        public InputAction UpButton;
        public InputAction DownButton;
        public InputAction LeftButton;
        public InputAction RightButton;
        public InputAction Toggle;
        public InputAction Details;
        public InputAction Delete;
        public InputAction ScrollView;
        public InputAction PreviousSubTab;
        public InputAction NextSubTab;

        public S_InputContext_MainMenu(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	// Array order is not the field order: Return comes before Confirm and DownButton
        	// before UpButton, so an action's index here cannot be read from the field list.
        	Actions = new InputAction[]
        	{
        		inputActions.MainMenu.AnyInput,
        		inputActions.MainMenu.Return,
        		inputActions.MainMenu.Confirm,
        		inputActions.MainMenu.RotateCharacter,
        		inputActions.MainMenu.Prophecies,
        		inputActions.MainMenu.DownButton,
        		inputActions.MainMenu.UpButton,
        		inputActions.MainMenu.LeftButton,
        		inputActions.MainMenu.RightButton,
        		inputActions.MainMenu.Toggle,
        		inputActions.MainMenu.Details,
        		inputActions.MainMenu.Delete,
        		inputActions.MainMenu.ScrollView,
        		inputActions.MainMenu.PreviousSubTab,
        		inputActions.MainMenu.NextSubTab,
        	};

            // The assignments follow the field declarations rather than the array, but each field
            // ends up on the same action the array holds.
            AnyInput = inputActions.MainMenu.AnyInput;
            Confirm = inputActions.MainMenu.Confirm;
            Return = inputActions.MainMenu.Return;
            RotateCharacter = inputActions.MainMenu.RotateCharacter;
            Prophecies = inputActions.MainMenu.Prophecies;
            UpButton = inputActions.MainMenu.UpButton;
            DownButton = inputActions.MainMenu.DownButton;
            LeftButton = inputActions.MainMenu.LeftButton;
            RightButton = inputActions.MainMenu.RightButton;
            Toggle = inputActions.MainMenu.Toggle;
            Details = inputActions.MainMenu.Details;
            Delete = inputActions.MainMenu.Delete;
            ScrollView = inputActions.MainMenu.ScrollView;
            PreviousSubTab = inputActions.MainMenu.PreviousSubTab;
            NextSubTab = inputActions.MainMenu.NextSubTab;
        }
    }
}
