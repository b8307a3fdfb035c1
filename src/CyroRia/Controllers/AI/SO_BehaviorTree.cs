/*
 * Asset holding an array of behavior nodes and a tick interval in seconds; Reset gives a null or
 * empty node array one default node.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
    [CreateAssetMenu(fileName = "Behavior Tree", menuName = "AI/Behavior Tree", order = 1)]
    public class SO_BehaviorTree : ScriptableObject
    {
        public S_BehaviorNode[] Nodes;

        public float TickInterval = 0.25f;

        public void Reset()
        {
            if (Nodes == null || Nodes.Length == 0)
            {
                Nodes = new S_BehaviorNode[1];
                Nodes[0] = new S_BehaviorNode();
            }
        }
    }
}
