/*
 * Wraps the dialog-choice actions from the IngameDialogs map as an input context. The four
 * selection actions and Continue go into the inherited Actions array in field order, and each is
 * also exposed through a same-named public field pointing at the same action.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_IngameDialogs : S_InputContext
    {
        public InputAction Selection1;
        public InputAction Selection2;
        public InputAction Selection3;
        public InputAction Selection4;
        public InputAction Continue;

        public S_InputContext_IngameDialogs(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	Actions = new InputAction[]
        	{
        		inputActions.IngameDialogs.Selection1,
        		inputActions.IngameDialogs.Selection2,
        		inputActions.IngameDialogs.Selection3,
        		inputActions.IngameDialogs.Selection4,
                inputActions.IngameDialogs.Continue
        	};
            // Each field receives the same action already placed in the array, so both refer to
            // the same five action instances.
            Selection1 = inputActions.IngameDialogs.Selection1;
            Selection2 = inputActions.IngameDialogs.Selection2;
            Selection3 = inputActions.IngameDialogs.Selection3;
            Selection4 = inputActions.IngameDialogs.Selection4;
            Continue = inputActions.IngameDialogs.Continue;
        }
    }
}
