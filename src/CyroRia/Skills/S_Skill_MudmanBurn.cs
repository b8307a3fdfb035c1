/*
 * Enrages the owner when it casts a spell, and makes it explode on death if that has happened.
 * Each spell cast puts the burn debuff on the owner, using the configured over-time damage and the
 * enraged stats. It also plays the cast effect and sets a flag. OnDeath checks that flag and, if
 * it is set, starts a growing damage area at the owner's position. SubscribeActions clears the
 * flag, so each subscription starts unenraged.
 */
using UnityEngine;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;

namespace CyroRia.Skills
{
public class S_Skill_MudmanBurn : S_SkillInstance
{
    VFXEffect _vfxEffect;
    SO_DamageDebuff _buff;
    S_Stat[] _enragedStats;
    S_DotInstance _dot;
    float _explostionArea;
    S_DamageRange _explostionDamage;

    bool _buffApplied = false;

    public S_Skill_MudmanBurn(S_Character character,
        SO_SkillConfig_MudmanBurn config,
        int desiredLevel = 1) :
        base(character, config, desiredLevel)
    {
        _vfxEffect = config.EffectOnCast;
        _buff = config.BurnDebuff;
        _enragedStats = config.BurnStats;
        _dot = config.BurnDamage;
        _explostionArea = config.ExplosionArea;
        _explostionDamage = config.ExplosionDamage;
    }

    public override void SubscribeActions()
    {
        base.SubscribeActions();
        OwnerCharacter.OnSpellCast.AddListener(OnSpellCast);
        OwnerCharacter.OnDeath.AddListener(OnDeath);
        _buffApplied = false;
    }

    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter.OnSpellCast.RemoveListener(OnSpellCast);
        OwnerCharacter.OnDeath.RemoveListener(OnDeath);
    }

    void OnSpellCast()
    {
        // The owner is passed as both source and target, so the burn lands on itself.
        S_BaseBuffInstance buffInstance = _buff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter, _dot);
        buffInstance.OverrideStats(_enragedStats);
        buffInstance.ApplyBuff();
        _buffApplied = true;
        S_VFXManager.PlayEffect(_vfxEffect, OwnerCharacter.Chest.position);
    }

    void OnDeath()
    {
        // An owner that dies without ever casting does not explode.
        if (!_buffApplied)
            return;

        Transform originTransform = OwnerCharacter.transform;

        S_VFXManager.PlayEffect(_vfxEffect, originTransform.position + Vector3.up * 0.2f, _explostionArea, OwnerCharacter.IsPlayer);
        S_AreaGrow impactGrow = S_CombatManager.GetAreaGrow();

        DamageFlag flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
        S_DamageRange damageBase = _explostionDamage;

        // The explosion is scaled by the owner's stats using the same Skill and AreaOfEffect flags
        // that the damage carries.
        S_DamageRange[] damageRange = OwnerCharacter.Stats.ScaleDamageWithStats(damageBase, false, flags);

        S_Damage impactDamage = new S_Damage(OwnerCharacter,
            damageRange,
            0, originTransform.position, false,
            flags,
            SkillType);
        // Uses _explostionArea, the same value passed as the effect's size above, and is centred
        // on the owner's position at death.
        impactGrow.Init(originTransform.position, 0f, _explostionArea, 0.1f, OwnerCharacter, impactDamage);
    }
}
}
