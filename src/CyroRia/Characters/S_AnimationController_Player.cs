/*
 * Swaps the player's Animator between a weapon-specific combat controller and two controllers for
 * sitting and pointing. SetWeaponSet loads the item's controller, applies the owner's attack speed
 * and remembers the controller. SitDown and PointinDirection replace it and set a flag, and
 * ResumeCombatAnimations restores the remembered one. Each swap refreshes the cached parameter
 * names.
 */
using System.Collections.Generic;
using CyroRia.Inventory;
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_AnimationController_Player : S_AnimationController
    {
        [SerializeField] RuntimeAnimatorController _sitDownController;
        [SerializeField] RuntimeAnimatorController _pointController;

        RuntimeAnimatorController _activeCombatController;

        bool _sitting;
        bool _pointing;

        /// <summary>
        /// Returns without change when the component is disabled, the item is null, or no
        /// controller is found for the item's ItemTermName.
        /// </summary>
        public void SetWeaponSet(S_InventoryItem item) {
            if (!enabled) return;
            if (item == null) return;
            RuntimeAnimatorController animatorController = S_ItemGenerator.GetItemAnimationController(item.ItemTermName);

            if (animatorController == null) return;
            anim.runtimeAnimatorController = animatorController;
            if (_owner != null && _owner.Stats != null) SetAnimAttackSpeed(_owner.Stats.CalculateAttackSpeed());
            properties = new List<string>();
            UpdateAnimationProperties();
            _activeCombatController = animatorController;
        }

        public void SitDown() {
            // Sitting and pointing exclude each other; a call while either is active is ignored.
            if (_sitting || _pointing) return;
            anim.runtimeAnimatorController = _sitDownController;
            UpdateAnimationProperties();
            _owner.CharacterVisuals.HolsterWhenSitting();
            _sitting = true;
        }

        public void PointinDirection() {
            if (_sitting || _pointing) return;
            anim.runtimeAnimatorController = _pointController;
            UpdateAnimationProperties();
            _pointing = true;
        }

        /// <summary>
        /// Does nothing unless sitting or pointing, and restores the last controller set by
        /// SetWeaponSet.
        /// </summary>
        public void ResumeCombatAnimations() {
            if (_sitting || _pointing) {
                anim.runtimeAnimatorController = _activeCombatController;
                _sitting = false;
                _pointing = false;
                UpdateAnimationProperties();
                _owner.CharacterVisuals.UnholsterWhenStanding();
            }

        }

        public override bool Idling { get { return _sitting || _pointing; } }
    }
}
