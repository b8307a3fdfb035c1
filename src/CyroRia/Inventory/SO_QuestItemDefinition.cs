/*
 * Quest item definition that keeps ItemType fixed to QuestItem. Reset sets the quest item kind to
 * None and derives the name and description terms from that kind's enum name.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    
    [CreateAssetMenu(fileName = "QuestItem", menuName = "Items/Quest Item", order = 5)]
    public class SO_QuestItemDefinition : SO_ItemBaseDefinition
    {
        [HideInInspector] public QuestItemType QuestItemType;
        
        private void Reset()
        {
            ItemType = ItemType.QuestItem;
            QuestItemType = QuestItemType.None;

            // The terms follow the kind's name only at Reset time.
            ItemNameTerm = "Items/ItemName_" + QuestItemType.ToString();
            ItemDescriptionTerm = "Items/ItemDescription_" + QuestItemType.ToString();
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();

            if (ItemType != ItemType.QuestItem)
            {
                ItemType = ItemType.QuestItem;
            }
        }
    }
}
