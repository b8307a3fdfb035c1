/*
 * Behaviour-tree condition on whether this enemy has allies, inverted when ticked is false.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
    public class S_AI_Decorator_HasAllies : S_AI_Decorator
    {
        public S_AI_Decorator_HasAllies(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller) { }

        public override bool Evaluate()
        {
            bool hasAllies = controller.Character.Allies.Count > 0;
            // With an empty Allies list, more than one character registered as enemies by the
            // faced character also counts.
            if(!hasAllies && controller.Character.FacingCharacter != null)
            {
                hasAllies = controller.Character.FacingCharacter.RegisteredEnemies.Count > 1;
            }

            if (ticked)
                return hasAllies;
            else
                return !hasAllies;
        }
    }
}
