/*
 * Serialisable reward that keeps the Verdal spirits on offer and asks S_SkillsGenerator for
 * matching skill options whenever GetVerdalChoices is called.
 */
using System.Collections.Generic;

namespace CyroRia.Skills
{
    [System.Serializable]
    public class S_VerdalChoice : IReward
    {
        List<VerdalSpirits> _availableChoices;

        public S_VerdalChoice(List<VerdalSpirits> availableChoices)
        {
            _availableChoices = availableChoices;
        }
        public S_SkillInstance[] GetVerdalChoices()
        {
            return S_SkillsGenerator.GetVerdalOptions(_availableChoices);
        }
    }
}
