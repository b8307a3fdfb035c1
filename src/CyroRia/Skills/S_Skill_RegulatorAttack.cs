/*
 * A delayed area strike on every owner attack. It shows a radius indicator at the faced target, or
 * 4 units ahead of the owner. When the indicator expires, it plays the effect and deals the
 * owner's first attack's damage in that area, scaled by stats.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills {
    public class S_Skill_RegulatorAttack : S_SkillInstance {
        private float _area;
        private S_DamageRange[] _damageRanges;
        private float _delay;
        private VFXEffect _vfxEffect;

        public S_Skill_RegulatorAttack(S_Character character, SO_SkillConfig_RegulatorAttack config, int desiredLevel = 1) : base(character, config, desiredLevel) {
            // Damage ranges and area are read once from the owner's attack at index 0 when the
            // skill is built.
            S_Attack attack = character.Stats.GetAttack(0);
            _damageRanges = attack.DamageRanges;
            _area = attack.Area;
            _delay = config.Delay;
            _vfxEffect = config.VFXEffect;
        }

        public override void SubscribeActions() {
            base.SubscribeActions();
            OwnerCharacter.OnAttack.AddListener(OnAttack);
        }
        public override void UnsubscribeActions() {
            base.UnsubscribeActions();
            OwnerCharacter.OnAttack.RemoveListener(OnAttack);
        }
        private void OnAttack() {
            // The position is captured now, so the strike lands where the indicator was shown even
            // if the target moves during the delay.
            Vector3 position = OwnerCharacter.FacingCharacter != null ? OwnerCharacter.FacingTarget.transform.position : OwnerCharacter.transform.position + (OwnerCharacter.transform.forward * 4f);
            S_VFX_AreaStrike vfx = S_VFXManager.GetFirstAvailable(VFXEffect.RadiusIndicator) as S_VFX_AreaStrike;
            vfx.transform.position = position;
            vfx.Play(_area, _delay, OwnerCharacter.IsPlayer);
            // The damage runs in the indicator's expiry callback, so it happens _delay after the
            // attack.
            vfx.OnExpired.AddListener(() => {
                S_VFXManager.PlayEffect(_vfxEffect, position, _area, OwnerCharacter.IsPlayer);
                DamageFlag damageFlags = DamageFlag.Skill;
                // Fresh copies are scaled on each strike instead of the stored ranges.
                S_DamageRange[] clonedDamages = new S_DamageRange[_damageRanges.Length];
                for(int i = 0; i < _damageRanges.Length; i++) {
                    clonedDamages[i] = _damageRanges[i].Clone();
                }
                S_DamageRange[] damages = OwnerCharacter.Stats.ScaleDamageWithStats(clonedDamages, true, damageFlags);
                // Damage is tagged with SkillType.Windfury, not this skill's own SkillType.
                S_Damage damageInstance = new S_Damage(OwnerCharacter, damages, 0f, position, false, damageFlags, SkillType.Windfury);
                S_CombatManager.GetAreaGrow().Init(position, 0f, _area, 0.25f, OwnerCharacter, damageInstance);
                SetInUse(true);
            });
        }
    }
}
