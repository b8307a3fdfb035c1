/*
 * Small capability interfaces a skill can implement: recalculating durability, deciding whether it
 * blocks a damage instance, and responding to a dash.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Skills
{
    public interface IDurable
    {
        void CalculateDurability();
    }
} 

namespace CyroRia.Skills
{
    public interface IBlockingSkill
    {
        bool CanBlockDamageInstance(Combat.S_Damage damage);
    }
}

namespace CyroRia.Skills
{
    public interface IDashOverride
    {
        bool OnDash();
    }
}
