/*
 * Defines the input context for an on-screen keyboard from the VirtualKeyboard map. Its nine
 * actions, the four directions plus five others, are listed in the inherited Actions array and
 * also stored in public fields of the same names. Because both views hold the same InputAction
 * objects, callers may loop over the array or use a field, and they reach the same action either
 * way.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_VirtualKeyboard : S_InputContext
    {
        public InputAction Up;
        public InputAction Down;
        public InputAction Left;
        public InputAction Right;
        public InputAction Submit;
        public InputAction Clear;
        public InputAction Caps;
        public InputAction Close;
        public InputAction Backspace;

        public S_InputContext_VirtualKeyboard(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	// Array order matches the field declaration order, so Up is at index 0 and Backspace
        	// at index 8.
        	Actions = new InputAction[]
        	{
        		inputActions.VirtualKeyboard.Up,
        		inputActions.VirtualKeyboard.Down,
        		inputActions.VirtualKeyboard.Left,
        		inputActions.VirtualKeyboard.Right,
        		inputActions.VirtualKeyboard.Submit,
        		inputActions.VirtualKeyboard.Clear,
        		inputActions.VirtualKeyboard.Caps,
        		inputActions.VirtualKeyboard.Close,
        		inputActions.VirtualKeyboard.Backspace,
        	};

            // Each field is assigned the action already placed in the array, so reading Up here or
            // at index 0 of Actions gives the same object.
            Up = inputActions.VirtualKeyboard.Up;
            Down = inputActions.VirtualKeyboard.Down;
            Left = inputActions.VirtualKeyboard.Left;
            Right = inputActions.VirtualKeyboard.Right;
            Submit = inputActions.VirtualKeyboard.Submit;
            Clear = inputActions.VirtualKeyboard.Clear;
            Caps = inputActions.VirtualKeyboard.Caps;
            Close = inputActions.VirtualKeyboard.Close;
            Backspace = inputActions.VirtualKeyboard.Backspace;
        }
    }
}
