/*
 * Behaviour-tree condition that looks for an injured ally, inverted when ticked is false. The list
 * checked is the enemy's own Allies or, when that is empty and it faces someone, the faced
 * character's registered enemies.
 */
using System.Collections.Generic;
using UnityEngine;
using CyroRia.Characters;

namespace CyroRia.Controllers.AI
{
    public class S_AI_Decorator_HasInjuriedAllies : S_AI_Decorator
    {
        public S_AI_Decorator_HasInjuriedAllies(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller) { }

        public override bool Evaluate()
        {
            bool injuredAllies = false;
            List<S_Character> allies = controller.Character.Allies;

            if (allies.Count == 0 && controller.Character.FacingCharacter != null)
            {
                allies = controller.Character.FacingCharacter.RegisteredEnemies;
            }

            for (int i = 0; i < allies.Count; i++)
            {
                // Dead allies are skipped; the threshold is 0.75, so 70% health counts and 75%
                // does not.
                if(allies[i].Alive && allies[i].Stats.HPRatio < 0.75f)
                {
                    injuredAllies = true;
                    break;
                }
            }

            if (ticked)
                return injuredAllies;
            else
                return !injuredAllies;
        }
    }
}
