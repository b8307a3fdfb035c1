/*
 * Serializable prophecy data: a current value measured against a target count, and a holdable and
 * weapon type pair whose flag enums can each combine several kinds.
 */
using CyroRia.Characters;
using CyroRia.ProphecyCards;
using CyroRia.Shop;
using CyroRia.UI;

namespace CyroRia.ProphecyCards
{
    [System.Serializable]
    public struct ProphecyProgress
    {
        public int CurrentValue;
        public int TargetCount;
    }

    [System.Serializable]
    public struct WeaponTypeSpecifier
    {
        public HoldableType HoldableType;
        public WeaponType WeaponType;
    }
}
