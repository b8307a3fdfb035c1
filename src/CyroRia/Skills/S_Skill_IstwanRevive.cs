/*
 * Lets the owner revive its fallen allies in stages tied to its own health. SubscribeActions
 * records the owner's allies and counts their deaths. Tick marks the skill ready only when health
 * is below the current threshold, the cooldown has elapsed and at least three deaths have been
 * counted. The begin-cast event makes the owner unstunnable. The cast event revives each dead
 * ally, re-registers every recorded ally and moves on to the next threshold.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public class S_Skill_IstwanRevive : S_SkillInstance
    {
        #region Variables
        private int _currentThreshold;
        /// <summary>
        /// Health percentages from 0 to 100, used in order. Once _currentThreshold passes the last
        /// one, the skill never becomes ready again.
        /// </summary>
        private float[] _thresholds;

        /// <summary>
        /// Counts death events since the last revive, so an ally that dies twice counts twice.
        /// </summary>
        private int _countDeadInquisitors;

        private float _cooldown;
        private float _cooldownTimer;

        private SO_BaseBuff _unstunnableBuff;

        private S_Character[] _inquisitors;
        #endregion

        #region Life Cycle
        public S_Skill_IstwanRevive(S_Character character, SO_SkillConfig_IstwanRevive config, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _currentThreshold = 0;
            _thresholds = config.Thresholds;
            _cooldown = config.Cooldown;
            // Starting at the full cooldown means that only health and deaths gate the first use.
            _cooldownTimer = _cooldown;
            _unstunnableBuff = config.UnstunnableBuff;
            SetIsReady(false);
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            // Allies are copied into the array at subscribe time, and only these are counted and
            // revived.
            _inquisitors = new S_Character[OwnerCharacter.Allies.Count];

            S_Character owner = OwnerCharacter;
            for (int i = 0; i < _inquisitors.Length; i++)
            {
                S_Character ally = owner.Allies[i];
                ally.OnDeath.AddListener(OnInquisitorDied);
                _inquisitors[i] = ally;

                // Corpses stay visible so they can be revived. OnDeath turns fading back on when
                // the owner dies.
                ally.CharacterVisuals.DontFadeOnDeath();
            }

            OwnerCharacter.OnSpellBeginCast.AddListener(OnSpellCastBegin);
            OwnerCharacter.OnSpellCast.AddListener(OnSpellCast);
            OwnerCharacter.OnDeath.AddListener(OnDeath);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnSpellBeginCast.RemoveListener(OnSpellCastBegin);
            OwnerCharacter.OnSpellCast.RemoveListener(OnSpellCast);
            OwnerCharacter.OnDeath.RemoveListener(OnDeath);
        }

        private void OnDeath()
        {
            foreach (S_Character _character in _inquisitors)
            {
                _character.CharacterVisuals.FadeOnDeath();
            }
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            _cooldownTimer += timeDelta;

            //If in 100% > Threshold, is ready = true, else = false
            float healthRatio = OwnerCharacter.Stats.HPRatio * 100f;

            // For example, with thresholds {75, 40} and 60% health, the first cast is allowed once
            // the other conditions hold. After it, index 1 requires health under 40%.
            bool isReady = _currentThreshold < _thresholds.Length && healthRatio < _thresholds[_currentThreshold];
            bool isOffCooldown = _cooldownTimer >= _cooldown;
            SetIsReady(isReady && isOffCooldown && _countDeadInquisitors >= 3);
        }

        private void OnInquisitorDied()
        {
            _countDeadInquisitors++;
        }

        private void OnSpellCastBegin()
        {
            S_VFXManager.PlayEffect(VFXEffect.IstwanReviveAOE, OwnerCharacter.Chest.position);

            //Apply "Unstunnable"
            _unstunnableBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter).ApplyBuff();
            SetIsReady(false);
        }

        private void OnSpellCast()
        {
            //Remove "Unstunnable"
            OwnerCharacter.GetBuffOfType(_unstunnableBuff.BuffType).RemoveBuff();

            OwnerCharacter.OnSpellCastAnimEnd.Invoke();

            //Play VFX at dead corpses
            foreach (var _character in _inquisitors)
            {
                if (!_character.Alive)
                {
                    _character.Revive();

                    //VFX at each corpse
                    S_VFXManager.PlayEffect(VFXEffect.ReviveTarget, _character.transform.position);
                }
            }

            //Register as enemies with player
            foreach (var item in _inquisitors)
            {
                // Every recorded ally, dead or alive, is registered again as an ally of the owner
                // and is given the player as an enemy.
                OwnerCharacter.RegisterAlly(item);

            }
            foreach (var _character in _inquisitors)
            {
                _character.RegisterEnemy(S_Player_Character.instance);
            }

            //Reset state and move up threshold tier
            _currentThreshold++;
            // Resetting the count and the timer means the next stage needs three new deaths and a
            // full cooldown.
            _cooldownTimer = 0f;
            _countDeadInquisitors = 0;
        }
        #endregion
    }
}
