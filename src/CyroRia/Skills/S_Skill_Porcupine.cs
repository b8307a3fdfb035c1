/*
 * Fires a fan of rock missiles from the owner when it is hit directly or when it blocks. Each
 * missile's damage comes from the owner's armor. Damage-received and block events both lead to
 * ReactToDirectHit, and received hits flagged Dot or AreaOfEffect are ignored. Nothing fires
 * unless the owner's IsBlocking is true at that moment.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;

namespace CyroRia.Skills
{
public class S_Skill_Porcupine : S_SkillInstance
{
    float _damagePerPointOfArmor;
    int _spikesCount;
    float _angleBetweenSpikes;

    public S_Skill_Porcupine(S_Character character, SO_SkillConfig_Porcupine config, int desiredLevel) : base(character, config, desiredLevel)
    {
        _damagePerPointOfArmor = config.DamagePerPointOfArmor;
        _spikesCount = config.SpikesCount;
        _angleBetweenSpikes = config.AngleBetweenSpikes;
    }

    public override void SubscribeActions()
    {
        base.SubscribeActions();
        OwnerCharacter?.OnDamageReceived.AddListener(OnDamageTaken);
        OwnerCharacter?.OnBlock.AddListener(OnBlock);
    }

    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter?.OnDamageReceived.RemoveListener(OnDamageTaken);
        OwnerCharacter?.OnBlock.RemoveListener(OnBlock);
    }

    void OnDamageTaken(S_Damage instance, float amount)
    {
        // Area or over-time hits never trigger spikes. A block always goes on to the IsBlocking
        // check.
        if (((int)instance.Flags & ((int)DamageFlag.Dot | (int)DamageFlag.AreaOfEffect)) > 0)
            return;

        ReactToDirectHit();
    }

    void OnBlock()
    {
        ReactToDirectHit();
    }

    void ReactToDirectHit()
    {
        if (!OwnerCharacter.IsBlocking)
            return;
        
        SetInUse(true);
        Transform originTransform = OwnerCharacter.transform;
        Vector3 epicenter = originTransform.position + Vector3.up;
        Vector3 forward = originTransform.forward;
        // Centres the fan on the forward direction. Five spikes 10 degrees apart give a start of
        // -20 and angles -20, -10, 0, 10, 20. An even count such as 4 gives -15, -5, 5, 15.
        float start = (-(_spikesCount - 1) / 2f) * _angleBetweenSpikes;

        for (int i = 0; i < _spikesCount; i++)
        {
            float angle = start + (i * _angleBetweenSpikes);
            Vector3 direction = Quaternion.Euler(0f, angle, 0f) * forward;

            DamageFlag flags = DamageFlag.Skill | DamageFlag.Projectile;
            // Armor is read again for each spike, so every spike in one volley gets the same
            // value. For example, 0.5 per point with 40 armor gives 20 before stat scaling.
            float val = _damagePerPointOfArmor * OwnerCharacter.Stats.GetStatAmount(StatType.Armor);
            S_DamageRange damageRange = new S_DamageRange(DamageType.Physical)
            {
                MinValue = val,
                MaxValue = val
            };

            S_DamageRange[] damageRanges = OwnerCharacter.Stats.ScaleDamageWithStats(damageRange, false, flags);

            S_Damage damage = new S_Damage(OwnerCharacter,
                damageRanges,
                0, originTransform.position, false,
                flags,
                SkillType);

            // Each missile starts one unit above the owner and aims 5 units out along its
            // direction. The owner's collider is passed in with it.
            S_CombatManager.LaunchMissile(MissileType.Rock, damage, epicenter, epicenter + direction * 5f, OwnerCharacter.Collider, 4f);
        }
    }
}
}
