/*
 * Grows a movement speed enchant on the owning item as the owner travels, and applies a buff after
 * every dash. CheckDistanceTravelled raises the bonus by a fixed step each time enough distance is
 * covered, until the bonus reaches the cap. Tick compares the owner's rounded movement speed with
 * the stored base plus bonus; when they differ, it rewrites the item's enchant and recomputes the
 * base. SetOwnerItem must run first, because it seeds the bonus from the item and
 * IncreaseMovementSpeed writes to that item.
 */
using System.Linq;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_TreadsOfVoyage : S_SkillInstance
    {
        private float _travelDistanceBaseValue;

        private int _movementSpeedIncrament;

        private int _movementSpeedCap;

        private SO_BaseBuff _buffConfig;

        private float _distanceTravelled;
        /// <summary>
        /// Movement speed added by the enchant, always a whole number.
        /// </summary>
        private int _movementSpeedBonus;
        /// <summary>
        /// The owner's movement speed without this enchant, as measured after the last update.
        /// </summary>
        private int _movementSpeedBase;

        private S_InventoryItem _treadsOfVoyage;

        public S_Skill_TreadsOfVoyage(S_Character character, SO_SkillConfig_TreadsOfVoyage config, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _travelDistanceBaseValue = config.TravelDistanceBaseValue;
            _movementSpeedIncrament = config.MovementSpeedIncramentValue;
            _movementSpeedCap = config.MovementSpeedCap;
            _buffConfig = config.BuffToApply;
            _distanceTravelled = 0f;
            _movementSpeedBonus = 0;
            _movementSpeedBase = 0;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnMovement.AddListener(CheckDistanceTravelled);
            OwnerCharacter.OnDashEnd.AddListener(OnDash);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnMovement.RemoveListener(CheckDistanceTravelled);
            OwnerCharacter.OnDashEnd.RemoveListener(OnDash);
        }

        public override void SetOwnerItem(S_InventoryItem item)
        {
            base.SetOwnerItem(item);
            
            // Starts from zero if the item has no movement speed enchant yet.
            _movementSpeedBonus = Mathf.RoundToInt(item.EnchantedStats.FirstOrDefault(x => x.Type == StatType.MovementSpeed)?.Amount ?? 0);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if(CheckMovementSpeed())
            {
                IncreaseMovementSpeed();
            }
        }

        private bool CheckMovementSpeed()
        {
            // Returns true whenever the total no longer matches, whether the bonus was raised or
            // another speed source changed. Example: base 5 and bonus raised from 2 to 3 while the
            // speed still reads 7, against an expected 8, returns true.
            return Mathf.RoundToInt(OwnerCharacter.Stats.GetStatAmount(StatType.MovementSpeed)) != _movementSpeedBase + _movementSpeedBonus;
        }

        private void IncreaseMovementSpeed()
        {
            S_Stat movementSpeedStat;

            if(_ownerItem.EnchantedStats.Contains(StatType.MovementSpeed) == false)
            {
                movementSpeedStat = new S_Stat(StatType.MovementSpeed) { Amount = _movementSpeedBonus };
                _ownerItem.AddEnchantedStat(movementSpeedStat);
            }
            else
            {
                movementSpeedStat = _ownerItem.EnchantedStats.First(x => x.Type == StatType.MovementSpeed);
                // The stat is removed before its amount changes, so the owner's stats drop the old
                // value and take the new one when the stat is added back.
                OwnerCharacter.Stats.RemoveStat(movementSpeedStat);
                movementSpeedStat.Amount = _movementSpeedBonus;
            }
            
            OwnerCharacter.Stats.AddStat(movementSpeedStat);

            // Recomputing the base makes the next check match until the bonus or another source
            // changes. Example: a total of 8 with a bonus of 3 stores a base of 5.
            _movementSpeedBase = Mathf.RoundToInt(OwnerCharacter.Stats.GetStatAmount(StatType.MovementSpeed)) - _movementSpeedBonus;
        }

        private void CheckDistanceTravelled(float distance)
        {
            // Once the bonus reaches the cap, distance stops being counted.
            if (_movementSpeedBonus >= _movementSpeedCap) return;

            _distanceTravelled += distance;

            if(_distanceTravelled >= _travelDistanceBaseValue)
            {
                _movementSpeedBonus += _movementSpeedIncrament;
                // Distance past the threshold is discarded. Example: with a threshold of 100 and a
                // step of 1, covering 100 units raises the bonus by 1 and restarts the count from
                // zero.
                _distanceTravelled = 0f;
            }
        }

        private void OnDash()
        {
            // A new buff instance is created and applied at the end of each dash.
            _buffConfig.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter).ApplyBuff();
        }
    }
}
