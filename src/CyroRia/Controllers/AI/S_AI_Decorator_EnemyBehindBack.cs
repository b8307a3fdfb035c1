/*
 * Behaviour-tree condition that is true when the perceived focused enemy exists and stands behind
 * this enemy's back; with ticked false, the answer is inverted.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
    public class S_AI_Decorator_EnemyBehindBack : S_AI_Decorator
    {
        public S_AI_Decorator_EnemyBehindBack(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller) { }

        public override bool Evaluate()
        {
            bool behindBack = controller.Perception.EnemyInFocus != null && controller.Perception.FocusedEnemyBehindBack();

            if (ticked)
                return behindBack;
            else
                return !behindBack;
        }
    }
}
