/*
 * Exposes the Ruin map's Close, UpButton and DownButton actions as an input context. All three are
 * listed in the inherited Actions array and each is kept in a field of the same name that refers
 * to the same action.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_Ruin : S_InputContext
    {
        public InputAction Close;
        public InputAction UpButton;
        public InputAction DownButton;

        public S_InputContext_Ruin(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	Actions = new InputAction[]
        	{
        		inputActions.Ruin.Close,
        		inputActions.Ruin.UpButton,
        		inputActions.Ruin.DownButton,
        	};
            Close = inputActions.Ruin.Close;
            UpButton = inputActions.Ruin.UpButton;
            DownButton = inputActions.Ruin.DownButton;
        }
    }
}
