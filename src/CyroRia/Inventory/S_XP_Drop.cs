/*
 * An enemy drop that grants the player one XP when its chase ends, and hands its object back to
 * the VFX manager on disposal.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Inventory
{
    public class S_XP_Drop : S_EnemyDrop
    {
        protected override void EndChasing()
        {
            base.EndChasing();
            S_Player_Character.AddXP(1);
        }

        protected override void Dispose()
        {
            base.Dispose();
            S_VFXManager.DisposeXPDrop(gameObject);
        }
    }
}
