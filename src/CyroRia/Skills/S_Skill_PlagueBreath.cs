/*
 * A cone breath attack with its own cooldown. When the owner's spell windup fires during a cast, a
 * windup effect is taken from the VFX manager and attached to one of the owner's anchors. If the
 * skill is off cooldown, DemandExecution starts the cooldown and plays the breath effect. It then
 * launches a growing cone of stat-scaled damage in front of the owner, and every character the
 * cone hits also gets the over-time debuff. Tick counts the cooldown down with raw time and marks
 * the skill ready again at zero. Two public events let other code react to the windup and the
 * cast.
 */
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;

namespace CyroRia.Skills
{
public class S_Skill_PlagueBreath : S_SkillInstance
{
    float _cooldown;
    float _range;
    float _angle;
    S_DamageRange _damageRange;
    S_DotInstance _dotDamage;
    SO_DamageDebuff _dotDebuff;
    VFXEffect _vfxEffect;
    VFXEffect _windupVFX;

    float _cooldownRemaining;

    S_VFX_AttachableEffect _attachableEffect;

    public UnityEvent OnPlagueBreathWindup;
    public UnityEvent OnPlagueBreathCast;

    public S_Skill_PlagueBreath(S_Character character,
        SO_SkillConfig_PlagueBreath config,
        int desiredLevel) :
        base(character, config, desiredLevel)
    {
        _cooldown = config.Cooldown;
        _range = config.Range;
        _angle = config.Angle;
        _damageRange = config.DamageRange.Clone();
        _dotDamage = config.DotDamage.Clone();
        _vfxEffect = config.VfxEffect;
        _windupVFX = config.WindupVFX;
        _dotDebuff = config.DotDebuff;

        OnPlagueBreathWindup = new UnityEvent();
        OnPlagueBreathCast = new UnityEvent();

        _cooldownRemaining = 0f;
        // Starts ready, with no cooldown pending.
        SetIsReady(true);
    }

    public override void SubscribeActions()
    {
        base.SubscribeActions();
        OwnerCharacter.OnSpellWindup.AddListener(CreateWindupVFX);
    }

    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter.OnSpellWindup.RemoveListener(CreateWindupVFX);
    }

    void CreateWindupVFX()
    {
        if (_windupVFX == VFXEffect.None)
            return;

        // Windup events while the owner is not casting are ignored, so no effect is attached
        // outside a cast.
        if (!OwnerCharacter.AnimationController.IsCasting)
            return;

        _attachableEffect = S_VFXManager.GetFirstAvailable(_windupVFX) as S_VFX_AttachableEffect;
        Transform anchorTransform = OwnerCharacter.CharacterVisuals?.GetVFXAnchor(_attachableEffect.Anchor).transform;
        _attachableEffect.Transform.SetParentAndSnap(anchorTransform);
        _attachableEffect.Play();
        OnPlagueBreathWindup.Invoke();
    }

	public override void DemandExecution()
	{
        // Calls during cooldown do nothing, including the base execution.
        if (_cooldownRemaining > 0f)
            return;

        // Cooldown and readiness are set before base.DemandExecution, so the skill is already
        // unready while it runs.
        _cooldownRemaining = _cooldown;
        SetIsReady(false);

        base.DemandExecution();

        Transform originTransform = OwnerCharacter.transform;

        IPoolableVFX areaStrikeVFX = S_VFXManager.PlayEffect(_vfxEffect, originTransform.position, originTransform.forward);
        OnPlagueBreathCast.Invoke();

        S_AreaGrow grow = S_CombatManager.GetAreaGrow();

        DamageFlag flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;

        // Scaling uses the same Skill and AreaOfEffect flags that the damage itself carries.
        S_DamageRange[] damageRange = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);

        // The origin is the same point the cone is initialised at below.
        S_Damage damage = new S_Damage(OwnerCharacter,
            damageRange,
            0, 
            originTransform.position + originTransform.forward * 0.3f, 
            false,
            flags, 
            SkillType.PlagueBreath);

        // The cone starts 0.3 units in front of the owner, the same point used as the damage
        // origin.
        grow.Init(originTransform.position + originTransform.forward * 0.3f , 
            originTransform.forward,
            0f, 
            _range, 
            _angle, 
            0.5f, 
            OwnerCharacter, 
            damage);
        // The debuff uses the unscaled _dotDamage. Only the direct cone hit was scaled by stats.
        grow.OnCharacterHit.AddListener(hitTarget =>
        {
            _dotDebuff.GetBuffInstance(SkillType, OwnerCharacter, hitTarget, _dotDamage).ApplyBuff();
        });

        // If the owner dies mid-breath, both the cone and its effect are stopped. The listeners
        // below remove these death hooks once each one finishes, so finished objects are not
        // stopped by a later death.
        OwnerCharacter.OnDeath.AddListener(grow.Stop);
        OwnerCharacter.OnDeath.AddListener(areaStrikeVFX.Stop);
        grow.OnFinished.AddListener(() => OwnerCharacter.OnDeath.RemoveListener(grow.Stop));
        areaStrikeVFX.OnDisposed.AddListener(() => OwnerCharacter.OnDeath.RemoveListener(areaStrikeVFX.Stop));

        // The windup effect ends with the cast. It is null when no windup ran, for example when
        // _windupVFX is None.
        if(_attachableEffect != null)
        {
            _attachableEffect.Stop();
            _attachableEffect = null;
        }
    }

    public override void Tick(float timeDelta)
    {
        base.Tick(timeDelta);

        if(_cooldownRemaining > 0)
        {
            // Example: a 4 s cooldown at 0.1 s per tick reaches zero after 40 ticks. Any negative
            // remainder is clamped to 0 and readiness is restored.
            _cooldownRemaining -= timeDelta;

            if(_cooldownRemaining <= 0)
            {
                _cooldownRemaining = 0;
                SetIsReady(true);
            }
        }
    }
}
}
