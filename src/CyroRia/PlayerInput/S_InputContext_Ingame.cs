/*
 * Groups the gameplay actions from the Player map of the generated action set into one input
 * context. The constructor hands the action set and context to the base class. It then fills the
 * inherited Actions array with all fifteen Player actions and stores the same instances in named
 * public fields, so callers can loop over the whole set or reach one action by name. Both views
 * share the InputAction objects, so enabling or reading an action through either acts on the same
 * action.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_Ingame : S_InputContext
    {
        public InputAction Move;
        public InputAction Attack;        
        public InputAction UseOffhand;
        public InputAction Swap;
        public InputAction Interract;
        public InputAction MouseDeltaX;
        public InputAction MouseDeltaY;
		public InputAction Pause;
        public InputAction Zoom;
        public InputAction Dash;
        public InputAction TargetSelect;
        public InputAction TargetNearest;
        public InputAction ShowItemRewards;
        public InputAction ShowSkillRewards;
        public InputAction UseActiveSkill;
		
        public S_InputContext_Ingame(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	// Actions lists the actions in the same order as the fields below. Adding an action
        	// means adding it both here and as a field assignment, or one of the two views will
        	// lack it.
        	Actions = new InputAction[]
        	{
        		inputActions.Player.Movement,
        		inputActions.Player.Attack,
        		inputActions.Player.UseOffhand,
        		inputActions.Player.Swap,
        		inputActions.Player.Interract,
        		inputActions.Player.MouseDeltaX,
        		inputActions.Player.MouseDeltaY,
        		inputActions.Player.Pause,
                inputActions.Player.Zoom,
                inputActions.Player.Dash,
                inputActions.Player.TargetSelect,
                inputActions.Player.TargetNearest,
                inputActions.Player.ShowItemRewards,
                inputActions.Player.ShowSkillRewards,
                inputActions.Player.UseActiveSkill
        	};

            // Move is the one field whose name differs from its source, which is the Player map's
            // Movement action.
            Move = inputActions.Player.Movement;
            Attack = inputActions.Player.Attack;
            UseOffhand = inputActions.Player.UseOffhand;
            Swap = inputActions.Player.Swap;
            Interract = inputActions.Player.Interract;
            MouseDeltaX = inputActions.Player.MouseDeltaX;
            MouseDeltaY = inputActions.Player.MouseDeltaY;
            Pause = inputActions.Player.Pause;
            Zoom = inputActions.Player.Zoom;
            Dash = inputActions.Player.Dash;
            TargetSelect = inputActions.Player.TargetSelect;
            TargetNearest = inputActions.Player.TargetNearest;
            ShowItemRewards = inputActions.Player.ShowItemRewards;
            ShowSkillRewards = inputActions.Player.ShowSkillRewards;
            UseActiveSkill = inputActions.Player.UseActiveSkill;
        }
    }
}
