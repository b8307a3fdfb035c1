/*
 * A skill that, whenever its owner attacks, hits each registered enemy within a radius of the
 * owner that is burning or blind. The hit is flagged as skill, damage-over-time and area damage.
 * Config values are read once in the constructor. SubscribeActions and UnsubscribeActions add and
 * remove the attack listener as a pair.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

public class S_Skill_SaintsKeepsakes : S_SkillInstance
{
    float _aoe;
    S_DamageRange _damageOnAttack;
    VFXEffect _effectOnImpact;
    public S_Skill_SaintsKeepsakes(S_Character character, SO_SkillConfig_SaintsKeepsakes config, int desiredLevel) : base(character, config, desiredLevel)
    {
        _aoe = config.AOE;
        _damageOnAttack = config.DamageOnAttack;
        _effectOnImpact = config.EffectOnImpact;
    }
    public override void SubscribeActions()
    {
        base.SubscribeActions();
        // This must be undone in UnsubscribeActions, or OnAttack keeps firing after the skill is
        // removed.
        OwnerCharacter.OnAttack.AddListener(OnAttack);
    }

    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter.OnAttack.RemoveListener(OnAttack);
    }

    void OnAttack() {
        S_Character[] aoeTargets = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _aoe);

        if (aoeTargets.Length != 0)
        {
            foreach (S_Character character in aoeTargets)
            {
                // Enemies in range that are neither burning nor blind take nothing.
                if (character.IsBurning || character.IsBlind)
                {
                    DamageFlag flags = DamageFlag.Skill | DamageFlag.Dot | DamageFlag.AreaOfEffect;

                    S_DamageInstance modifiedDamage = _damageOnAttack.GetDamageInstance();
                    // Turns the configured range into one instance, then scales it in place
                    // through the owner's stats using the same three flags.
                    OwnerCharacter.Stats.ScaleDotDamageInstance(ref modifiedDamage, flags);

                    // Wraps the scaled amount back into a range, with the owner's position as the
                    // damage source.
                    S_Damage damage = new(OwnerCharacter, new S_DamageRange(modifiedDamage.Type, modifiedDamage.Amount), 0, OwnerCharacter.transform.position, false, flags, SkillType);
                    character.TakeDamage(damage);

                    S_VFXManager.PlayEffect(_effectOnImpact, character.CharacterVisuals.Chest.position);
                }
            }
        }
    }
}
