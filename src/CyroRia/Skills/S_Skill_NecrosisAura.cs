/*
 * Every tick interval, damages one random enemy in range of its owner. The damage grows each time
 * the same enemy is hit, and the damage type alternates between Decay and Magic. Tick counts the
 * timer down and reports fill and readiness. While the owner is in combat and the skill is ready,
 * DealDamage picks a target, resets the timer and applies the hit. Base and bonus damage come from
 * SetCurrentSkillLevel and stay zero until it runs. A dictionary keeps a hit count per enemy and
 * drops the entry when that enemy dies.
 */
using System.Collections.Generic;
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;

namespace CyroRia.Skills
{
public class S_Skill_NecrosisAura : S_SkillInstance
{
    VFXEffect _vfxEffect;

    float _baseDamage;
    float _bonusDamagePerTick;
    float _area;

    float _tickInterval;
    float _tickTimer;

    DamageType _currentDamageType;

    Dictionary<S_Character, int> _ticksPerEnemy;

    public S_Skill_NecrosisAura(S_Character character, 
        SO_SkillConfig_NecrosisAura config, int desiredLevel) :
        base(character, config, desiredLevel)
    {
        _area = config.Area;
        _vfxEffect = config.ImpactEffect;
        _tickInterval = config.TickInterval;
        _tickTimer = 0f;
        _currentDamageType = DamageType.Decay;
        _ticksPerEnemy = new Dictionary<S_Character, int>();
    }

    public override void SetCurrentSkillLevel(int level)
    {
        base.SetCurrentSkillLevel(level);

        SO_SkillConfig_NecrosisAura.NecrosisAuraLevel necrosisLevel = (SO_SkillConfig_NecrosisAura.NecrosisAuraLevel)_currentLevel;
        _baseDamage = necrosisLevel.BaseDamage;
        _bonusDamagePerTick = necrosisLevel.BonusDamagePerTick;
    }

    public override void Tick(float timeDelta)
    {
        base.Tick(timeDelta);

        _tickTimer -= CalculateTimeDelta(timeDelta);

        // Fill reaches 1 when the timer hits 0. With a 2 s interval and 0.5 s left, fill is 0.75.
        // Out of combat the timer keeps falling below zero, so the skill stays ready and fires as
        // soon as combat starts.
        SetFillAmount(Mathf.Clamp01(1 - (_tickTimer / _tickInterval)));
        SetIsReady(_tickTimer <= 0f);

        if (!OwnerCharacter.InCombat)
            return;

        if (IsReady)
        {
            DealDamage();
        }
    }

    void DealDamage()
    {
        Transform originTransform = OwnerCharacter.transform;

        S_Character[] enemies = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, originTransform.position, _area);
        // With no enemy in range the timer is not reset, so the next tick tries again.
        if (enemies.Length == 0)
            return;

        _tickTimer = _tickInterval;
        SetInUse(true);
        SetIsReady(false);

        S_Character enemy = enemies.GetRandomItem();

        // The first hit on an enemy uses a count of 0 and deals only base damage. The stored count
        // runs one ahead of the value used.
        int numberOfTimesTargetWasHit = 0;
        if(_ticksPerEnemy.ContainsKey(enemy))
        {
            numberOfTimesTargetWasHit = _ticksPerEnemy[enemy];
            _ticksPerEnemy[enemy]++;
        }
        else
        {
            _ticksPerEnemy.Add(enemy, 1);
            // The death listener drops the entry, so dead enemies do not keep their count.
            enemy.OnDeath.AddListener(() => _ticksPerEnemy.Remove(enemy));
        }

        DamageFlag flags = DamageFlag.Skill | DamageFlag.Dot | DamageFlag.AreaOfEffect;
        // Example: with base 10 and bonus 2, the third hit on the same enemy uses a count of 2 and
        // deals 14 before scaling.
        S_DamageInstance damageInstance = new S_DamageInstance()
        {
            Type = _currentDamageType,
            Amount = _baseDamage + _bonusDamagePerTick * numberOfTimesTargetWasHit
        };

        // Scaling is given only the Skill flag, while the damage sent below carries Skill, Dot and
        // AreaOfEffect.
        OwnerCharacter.Stats.ScaleDotDamageInstance(ref damageInstance, DamageFlag.Skill);

        S_Damage necrosisDamage = new S_Damage(OwnerCharacter, 
            new S_DamageRange(damageInstance.Type, damageInstance.Amount), 
            0, originTransform.position, false,
            flags,
            SkillType);

        enemy.TakeDamage(necrosisDamage);
        S_VFXManager.PlayEffect(_vfxEffect, enemy.CharacterVisuals.Chest.position);

        // The type flips after every hit, so consecutive hits alternate Decay, Magic, Decay no
        // matter which enemy is struck.
        if(_currentDamageType == DamageType.Decay)
        {
            _currentDamageType = DamageType.Magic;
        }
        else
        {
            _currentDamageType = DamageType.Decay;
        }
    }
}
}
