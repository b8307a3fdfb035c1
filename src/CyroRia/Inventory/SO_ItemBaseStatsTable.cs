/*
 * Affix table that adds a base stat kind to the inherited mask filters, value ranges and drop
 * weight.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "BaseAffix", menuName = "Items/Base Affix", order = 9)]
    public class SO_ItemBaseStatsTable : SO_ItemStatsTable
    {
        [HideInInspector] public BaseStatType BaseStatType;
    }
}
