/*
 * Reacts to each hit its owner deals by hurting the owner and putting a damage debuff on the
 * target. SubscribeActions attaches the handler to the owner's damage-dealt event, and
 * UnsubscribeActions detaches it, so the two calls must be paired. The damage amount is
 * interpolated between a minimum and a maximum according to how much health the owner has lost.
 */
using UnityEngine;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;

namespace CyroRia.Skills
{
public class S_Skill_MonstrosityVenom : S_SkillInstance
{
    private S_DamageInstance _dotDamageMin;
    private S_DamageInstance _dotDamageMax;

    private SO_DamageDebuff _debuffToApply;

    public S_Skill_MonstrosityVenom(S_Character character, SO_SkillConfig_MonstrosityVenom config, int desiredLevel) : base(character, config, desiredLevel)
    {
        _config = config;

        _debuffToApply = config.Debuff;

        _dotDamageMin = config.MinDamageOverTime.Clone();
        _dotDamageMax = config.MaxDamageOverTime.Clone();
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

    void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount)
    {
        // Hits flagged Dot are skipped. The self damage below carries that flag, so if it is
        // reported through OnDamageDealt it cannot start this handler again.
        if ((damageInstance.Flags & DamageFlag.Dot) != 0)
            return;

        // Hits that deal less than one point of damage do nothing.
        if (amount < 1f)
            return;

        // The cube of HPRatio is inverted in the Lerp below, so damage rises toward the maximum as
        // health falls. At a ratio of 0.5 the cube is 0.125 and the factor is 0.875. At a ratio of
        // 1 the result is the minimum. Mathf.Lerp clamps its factor to the range 0 to 1.
        float lerpValue = Mathf.Pow(OwnerCharacter.Stats.HPRatio, 3);


        S_DamageInstance damageToApply = new S_DamageInstance()
        {
            Type = _dotDamageMin.Type,
            Amount = Mathf.Lerp(_dotDamageMin.Amount, _dotDamageMax.Amount, 1-lerpValue)
        };

        S_Damage selfDamage = new S_Damage(OwnerCharacter, 
            new S_DamageRange(damageToApply.Type, damageToApply.Amount), 
            0, OwnerCharacter.transform.position, 
            false, 
            DamageFlag.Dot, 
            SkillType);

        // The self damage is sent through the owner's own TakeDamage.
        OwnerCharacter.TakeDamage(selfDamage);

        // The debuff gets the same interpolated damage instance the owner just paid, so both
        // amounts match.
        _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, target, damageToApply).ApplyBuff();
        SetInUse(true);
    }
}
}
