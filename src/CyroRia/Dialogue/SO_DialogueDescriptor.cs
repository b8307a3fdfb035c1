/*
 * A dialogue asset made in the editor: a list of nodes plus start conditions, namely an entry node
 * id, consequence names that block or are required, and a prophecy card needed to begin. Lookups
 * walk the node list by id, and the first matching node wins.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Dialogue
{
    [CreateAssetMenu(fileName = "New Dialogue", menuName = "Dialogue/Dialogue Descriptor")]
    public class SO_DialogueDescriptor : ScriptableObject
    {
        /// <summary>
        /// Matched against S_DialogueNode.Id by GetStartingNode, so a node with Id "0" is the
        /// default start.
        /// </summary>
        [SerializeField]
        private string EntryPoint = "0";
        [SerializeField]
        private bool RequiresConsequence = false;

        [SerializeField]
        private string BlockingConsequence;
        [SerializeField]
        private string RequiredConsequence;


        [SerializeField]
        private ProphecyCardType prophecyCardRequiredToStart;

        [SerializeField] private List<S_DialogueNode> dialogueNodes;

        public List<S_DialogueNode> DialogueNodes => dialogueNodes;

        /// <summary>
        /// List.Find returns null when no node has the entry id.
        /// </summary>
        public S_DialogueNode GetStartingNode() => dialogueNodes.Find(node => node.Id == EntryPoint);
        public S_DialogueNode GetNodeById(string id) => dialogueNodes.Find(node => node.Id == id);


        /// <summary>
        /// Returns the text of the first node whose id matches, or an empty string if none does.
        /// </summary>
        public string GetTextForNodeWithID(string nodeId)
        {
            for (int i = 0; i < dialogueNodes.Count; i++)
            {
                if (dialogueNodes[i].Id == nodeId)
                {
                    return dialogueNodes[i].Text;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks every node with the given id, not only the first, until one has a choice with
        /// choiceId; returns an empty string if no such choice exists.
        /// </summary>
        public string GetTextForChoiceWithNodeIDAndChoiceId(string nodeId, string choiceId)
        {
            for (int i = 0; i < dialogueNodes.Count; i++)
            {
                if (dialogueNodes[i].Id == nodeId)
                {
                    for (int j = 0; j < dialogueNodes[i].Choices.Count; j++)
                    {
                        if (dialogueNodes[i].Choices[j].Id == choiceId)
                        {
                            return dialogueNodes[i].Choices[j].Text;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Exposes the blocking consequence name under this shorter property name.
        /// </summary>
        public string Preventing => BlockingConsequence;
        public string Required => RequiredConsequence;

        public ProphecyCardType ProphecyCardRequiredToStart => prophecyCardRequiredToStart;
    }
}
