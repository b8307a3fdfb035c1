/*
 * Husk occultist enemy that exposes a character assigned in the inspector as its sacrifice target.
 */
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_Character_Enemy_HuskOccultist : S_Character_EnemyBase
    {
        [SerializeField] S_Character sacrificeTarget;

        public S_Character SacrificeTarget => sacrificeTarget;
    }
}
