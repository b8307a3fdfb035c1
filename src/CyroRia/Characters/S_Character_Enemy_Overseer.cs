/*
 * Overseer enemy with no behaviour beyond the shared enemy base.
 */
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_Character_Enemy_Overseer : S_Character_EnemyBase
    {
    }
}
