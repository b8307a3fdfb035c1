using System;

namespace CyroRia.Dialogue
{
    /// <summary>
    /// Dialogue Choices are the different options the player can choose from when in a dialogue
    /// </summary>
    [Serializable]
    public class S_DialogueChoice
    {
        /// <summary>
        /// GetTextForChoiceWithNodeIDAndChoiceId matches against this Id within a node.
        /// </summary>
        public string Id;
        public string Text;
        public string NextDialogueId;

        public int RequiredGold;
    }
}
