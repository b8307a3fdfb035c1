/*
 * Exposes the IngamePopup map's Confirm and Cancel actions as an input context, placing both in
 * the inherited Actions array and in named fields that refer to the same two actions.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_IngamePopup : S_InputContext
    {
        public InputAction Confirm;
        public InputAction Cancel;

        public S_InputContext_IngamePopup(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	Actions = new InputAction[]
        	{
        		inputActions.IngamePopup.Confirm,
        		inputActions.IngamePopup.Cancel
        	};
            Confirm = inputActions.IngamePopup.Confirm;
            Cancel = inputActions.IngamePopup.Cancel;
        }
    }
}
