/*
 * Builds the input context for the reward screen from the IngameRewards map. The constructor
 * passes the action set and context to the base class and fills the inherited Actions array with
 * all thirteen actions of that map. It then points a public field of the same name at each one.
 * The array and the fields share the same InputAction instances: the array covers the context as a
 * whole, while the fields give direct access to a single action such as Banish or Reroll.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using PlayerInput;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputContext_IngameRewards : S_InputContext
    {
        public InputAction Selection1;
        public InputAction Selection2;
        public InputAction Selection3;
        public InputAction Selection4;
        public InputAction Confirm;
        public InputAction Banish;
        public InputAction Reroll;
        public InputAction SelectNext;
        public InputAction SelectPrevious;
        public InputAction StatsAndSkills;
        public InputAction SnapNavigate;
        public InputAction ScrollMenus;
        public InputAction Cancel;

        public S_InputContext_IngameRewards(S_PlayerInputActions inputActions, InputContext context) : base(inputActions, context)
        {
        	// The array follows field declaration order, from the four selections through Cancel.
        	// A new action has to be added both here and as a field assignment below.
        	Actions = new InputAction[]
        	{
        		inputActions.IngameRewards.Selection1,
        		inputActions.IngameRewards.Selection2,
        		inputActions.IngameRewards.Selection3,
        		inputActions.IngameRewards.Selection4,
                inputActions.IngameRewards.Confirm,
                inputActions.IngameRewards.Banish,
                inputActions.IngameRewards.Reroll,
                inputActions.IngameRewards.SelectNext,
                inputActions.IngameRewards.SelectPrevious,
                inputActions.IngameRewards.StatsAndSkills,
                inputActions.IngameRewards.SnapNavigate,
                inputActions.IngameRewards.ScrollMenus,
                inputActions.IngameRewards.Cancel
        	};
            Selection1 = inputActions.IngameRewards.Selection1;
            Selection2 = inputActions.IngameRewards.Selection2;
            Selection3 = inputActions.IngameRewards.Selection3;
            Selection4 = inputActions.IngameRewards.Selection4;
            Confirm = inputActions.IngameRewards.Confirm;
            Banish = inputActions.IngameRewards.Banish;
            Reroll = inputActions.IngameRewards.Reroll;
            SelectNext = inputActions.IngameRewards.SelectNext;
            SelectPrevious = inputActions.IngameRewards.SelectPrevious;
            StatsAndSkills = inputActions.IngameRewards.StatsAndSkills;
            SnapNavigate = inputActions.IngameRewards.SnapNavigate;
            ScrollMenus = inputActions.IngameRewards.ScrollMenus;
            Cancel = inputActions.IngameRewards.Cancel;
        }
    }
}
