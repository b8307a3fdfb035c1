/*
 * Builds the shop's input context from the Shop map. Close, Confirm and the four directional
 * buttons go into the inherited Actions array in field order, and each is also held in a
 * same-named public field.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_Shop : S_InputContext
    {
        public InputAction Close;
        public InputAction Confirm;
        public InputAction LeftButton;
        public InputAction RightButton;
        public InputAction UpButton;
        public InputAction DownButton;

        public S_InputContext_Shop(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	// The array and the fields refer to the same six InputAction objects, so enabling or
        	// rebinding one through either view acts on the same action.
        	Actions = new InputAction[]
        	{
        		inputActions.Shop.Close,
                inputActions.Shop.Confirm,
        		inputActions.Shop.LeftButton,
        		inputActions.Shop.RightButton,
        		inputActions.Shop.UpButton,
        		inputActions.Shop.DownButton,
        	};
            Close = inputActions.Shop.Close;
            Confirm = inputActions.Shop.Confirm;
            LeftButton = inputActions.Shop.LeftButton;
            RightButton = inputActions.Shop.RightButton;
            UpButton = inputActions.Shop.UpButton;
            DownButton = inputActions.Shop.DownButton;
        }
    }
}
