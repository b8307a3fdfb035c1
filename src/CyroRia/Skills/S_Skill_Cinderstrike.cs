/*
 * Reacts to the owner's attack-flagged damage. When the hit target carries the configured status
 * effect and a scaled proc roll succeeds, it adds up the damage still pending on that target's
 * damage debuffs for the effect. It then clears every buff with that effect and detonates the
 * total as fire damage in an area around the target. The damage is scaled again by the owner's
 * stats as skill and area damage. Subscribing to the owner's damage-dealt event is what enables
 * it.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using static Extensions;

namespace CyroRia.Skills
{
    public class S_Skill_Cinderstrike : S_SkillInstance
    {
        /// <summary>
        /// Radius of the explosion effect and of the damage area.
        /// </summary>
        public float _areaOfEffect;

        // Status Effect
        private StatusEffect _statusEffect;
        /// <summary>
        /// Chance as a percentage, compared against an integer roll.
        /// </summary>
        private float _procChance;

        public S_Skill_Cinderstrike(S_Character character, SO_SkillConfig_Cinderstrike config, int desiredLevel = 1)
            : base(character, config, desiredLevel)
        {
            _areaOfEffect = config.AreaOfEffect;
            _statusEffect = config.StatusEffect;
            _procChance = config.ProcChance;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
        }

        private void OnDamageDealt(S_Damage damageInstance, S_Character target, float totalAmount)
        {
            // Check that we do not target ourselves
            if (target == OwnerCharacter)
            {
                return;
            }

            // Check that our damage scale with Weapon
            if (!damageInstance.Flags.HasFlag(DamageFlag.Attack))
            {
                return;
            }

            // Check that the target has the status effect
            if (target.HasStatusEffect(_statusEffect) && Random.Range(0, 100) < (_procChance * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedProcChance)))
            {
                // Sum the remaining DoT damage
                S_BaseBuffInstance[] buffs = target.GetBuffsWithStatusEffect(_statusEffect);

                float totalDamageToExplode = 0f;

                // Only S_DamageDebuffInstance buffs add pending damage; other buffs with the
                // effect are still cleared below.
                for (int i = 0; i < buffs.Length; i++)
                {
                    S_BaseBuffInstance buff = buffs[i];
                    if (buff is S_DamageDebuffInstance)
                    {
                        S_DamageInstance[] remainingDamageInstances = (buff as S_DamageDebuffInstance).GetDamageRemaining();
                        for (int j = 0; j < remainingDamageInstances.Length; j++)
                        {
                            totalDamageToExplode += remainingDamageInstances[j].Amount;
                        }
                    }
                }

                // Clearing after summing means the pending ticks are replaced by the single
                // explosion rather than dealt as well.
                target.ClearAllBuffsWithStatusEffect(_statusEffect);

                // The total becomes fire damage whatever its original types. With no damage
                // debuffs, an explosion of 0 still plays.
                S_DamageRange totalDamageFireDamage = new S_DamageRange(DamageType.Fire, totalDamageToExplode);

                //Play explosion
                VFXEffect vfx = VFXEffect.FireNova;
                Transform targetTm = target.transform;

                SetInUse(true);

                S_VFXManager.PlayEffect(vfx, targetTm.position + Vector3.up * 0.4f, _areaOfEffect, OwnerCharacter.IsPlayer);

                S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();
                DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
                S_DamageRange[] scaledDamage = OwnerCharacter.Stats.ScaleDamageWithStats(totalDamageFireDamage, false, damageFlags);
                S_Damage damageToDeal = new S_Damage(OwnerCharacter, scaledDamage, 0f, targetTm.position, true, damageFlags, SkillType);

                // Centred on the target's position.
                areaGrow.Init(targetTm.position, 0f, _areaOfEffect, 0.25f, OwnerCharacter, damageToDeal);
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            var toReturn = base.FormatCurrentLevelLocalization(includeBonuses);
            if (OwnerCharacter == null)
            {
                return toReturn;
            }

            // Overwrites the first line with the raw scaled chance as plain text, whether or not
            // bonuses are requested.
            toReturn[0] = ((_procChance * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedProcChance)).ToString());

            return toReturn;
        }
    }
}
