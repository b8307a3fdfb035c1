/*
 * Behaviour-tree condition reading whether the enemy's animation controller marks it
 * uncontrollable; it returns that flag while ticked is true and its negation otherwise.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
    public class S_AI_Decorator_IsUncontrollable : S_AI_Decorator
    {
        public S_AI_Decorator_IsUncontrollable(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller) { }

        public override bool Evaluate()
        {
            bool isUncontrollable = controller.Character.AnimationController.IsUncontrollable;

            if (ticked)
                return isUncontrollable;
            else
                return !isUncontrollable;
        }
    }
}
