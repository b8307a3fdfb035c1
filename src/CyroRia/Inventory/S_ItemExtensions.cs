/*
 * Tests ItemType values as bit flags with a bitwise AND.
 */
using CyroRia.Inventory;

namespace CyroRia.Inventory
{
    public static class S_ItemExtensions
    {
        /// <summary>
        /// Example: type 5 with mask 4 gives 4, so true; a zero mask gives false.
        /// </summary>
        public static bool IsType(this ItemType type, ItemType mask) 
            => ((int)type & (int)mask) > 0;
    }
}
