/*
 * Defines a prophecy card as a ScriptableObject asset. The asset holds the card's identity, the
 * rewards it grants (items and skills added to pools, skill upgrades, permanent stats, a darkness
 * curse limit bonus and a starting coin bonus), its localization keys and display data, and the
 * cards it unlocks. GetRequirementText translates the prerequisite key, and subclasses override it
 * to fill in numbers.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Stats;
using UnityEngine;


namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Prophecy Card", menuName = "Prophecy/Prophecy Card", order = 0)]
    public class SO_ProphecyCard : ScriptableObject
    {
        [SerializeField] public ProphecyCardType CardID;
        [SerializeField] public ProphecyRewardType ProphecyRewardType;
        [SerializeField] public SO_ItemBaseDefinition[] ItemsToAddToPool;
        [SerializeField]  public SkillType[] SkillsToAddToPool;
        [SerializeField]  public SkillType[] SkillsToUpgrade;
        [SerializeField]  public S_Stat[] BonusPermanentStats;
        [SerializeField]  public int DarknessCurseLimitBonus;
        [SerializeField]  public int StartingCoinsBonus;
        [SerializeField]  public Sprite CardIcon;
        /// <summary>
        /// These string fields are localization term keys, not display text; GetRequirementText
        /// looks up CardPrerequisite as a term.
        /// </summary>
        [SerializeField]  public string CardName = "Prophecies/CardName_";
        [SerializeField]  public string CardDescription = "Prophecies/CardDescription_";
        [SerializeField]  public string CardReward = "Prophecies/CardReward_";
        [SerializeField]  public string CardPrerequisite = "Prophecies/CardRequirement_";
        /// <summary>
        /// Each card refers to other card assets, so the cards form a linked set.
        /// </summary>
        [SerializeField]  public SO_ProphecyCard[] UnlocksCards;
        [SerializeField]  public Color DominantColor = Color.white;
        [SerializeField]  public bool SingleRun;
        [SerializeField]  public bool AvailableInTheDemo;
        [SerializeField] public string SteamAchievementID;

        public virtual string GetRequirementText()
        {
            // The translation comes back unformatted, so any {0}-style placeholder in it is shown
            // as literal text.
            return I2.Loc.LocalizationManager.GetTranslation(CardPrerequisite);
        }
    }
}
