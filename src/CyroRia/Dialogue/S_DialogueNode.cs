using System;
using System.Collections.Generic;

namespace CyroRia.Dialogue
{
    /// <summary>
    /// Dialogue Nodes are the building blocks of a dialogue.
    /// </summary>
    [Serializable]
    public class S_DialogueNode
    {
        /// <summary>
        /// Key for the descriptor's lookups. Keep it unique, since duplicates resolve to the first
        /// match.
        /// </summary>
        public string Id;
        public NPCCharacter Speaker;
        public string Text;
        public List<S_DialogueChoice> Choices;
        public string NextDialogueId;

        public string ConsequenceOnEnd;

        public ProphecyCardType ProphecyCardAddedOnEnd;

        public string CustomData;
        public string FireEventByName;
    }
}
