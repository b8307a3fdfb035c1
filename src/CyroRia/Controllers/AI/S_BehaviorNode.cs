/*
 * Serializable data for an AI behaviour tree. Each node names itself and lists its condition
 * decorators, its actions and its children, and decorators and actions carry an enum type plus
 * float parameters.
 */
namespace CyroRia.Controllers.AI
{
    [System.Serializable]
    public class S_BehaviorAction
    {
        public AIActionType ActionType;
        public float[] Values;

        public S_BehaviorAction(AIActionType type)
        {
            ActionType = type;
            Values = new float[0];
        }
    }

    [System.Serializable]
    public class S_BehaviorDecorator
    {
        public AIDecoratorType DecoratorType;
        public float[] Values;
        public bool Ticked = true;

        public S_BehaviorDecorator(AIDecoratorType type)
        {
            DecoratorType = type;
            Ticked = true;
        }
    }

    [System.Serializable]
    public class S_BehaviorNode
    {
        public string Name;
        public string Description;
        public S_BehaviorDecorator[] Decorators;
        public S_BehaviorAction[] Actions;
        /// <summary>
        /// Children are kept as integers rather than references.
        /// </summary>
        public int[] ChildNodes;

        public S_BehaviorNode()
        {
            // Empty arrays, not null, so a fresh node can be iterated at once.
            Decorators = new S_BehaviorDecorator[0];
            Actions = new S_BehaviorAction[0];
            ChildNodes = new int[0];
        }
    }
}
