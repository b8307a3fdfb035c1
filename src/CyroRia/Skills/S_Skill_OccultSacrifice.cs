/*
 * Makes its owner channel damage into a sacrifice target from the moment it enters combat.
 * SubscribeActions reads the target from the owner. Entering combat starts channeling and casts
 * spell 0. While channeling, Tick deals fixed, unscaled damage every _tickTime seconds. If that
 * damage kills the target, a new enemy is spawned in its place from the first prefab reference and
 * set against the player, and the owner dies. If the target is already dead when a tick comes, the
 * owner dies without spawning anything.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;

namespace CyroRia.Skills
{
public class S_Skill_OccultSacrifice : S_SkillInstance
{
    S_DamageInstance _damagePerTick;
    float _tickTime;
    float _tickTimer;
    bool _channeling;
    S_Character _target;

    public S_Skill_OccultSacrifice(S_Character character, 
        SO_SkillConfig_OccultSacrifice config, int desiredLevel) :
        base(character, config, desiredLevel)
    {
        _damagePerTick = config.SacrificialDamage;
        _tickTime = config.TickTime;
        _channeling = false;
    }

    public override void SubscribeActions()
    {
        base.SubscribeActions();
        OwnerCharacter.OnCombatEnter.AddListener(OnCombatStarted);

        // 'as' gives null for any other owner type, so this requires an
        // S_Character_Enemy_HuskOccultist owner.
        _target = (OwnerCharacter as S_Character_Enemy_HuskOccultist).SacrificeTarget;
    }


    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter.OnCombatEnter.RemoveListener(OnCombatStarted);
        _target = null;
    }

    void OnCombatStarted()
    {
        _channeling = true;
        OwnerCharacter.CastSpell(0);
    }

    public override void Tick(float timeDelta)
    {
        base.Tick(timeDelta);

        if (_channeling)
        {
            _tickTimer += timeDelta;

            if (_tickTimer >= _tickTime)
            {
                // Subtracting rather than zeroing keeps the overflow. With _tickTime at 1 and the
                // timer at 1.2, the next interval counts from 0.2.
                _tickTimer -= _tickTime;

                if (_target.Alive)
                {
                    DamageFlag flags = DamageFlag.Skill;

                    // This damage is not scaled by the owner's stats.
                    S_DamageRange damage =
                        new S_DamageRange(_damagePerTick.Type, _damagePerTick.Amount);

                    S_Damage sacrificialDamage = new S_Damage(OwnerCharacter,
                        damage,
                        0,
                        OwnerCharacter.transform.position,
                        false,
                        flags,
                        SkillType);

                    _target.TakeDamage(sacrificialDamage);

                    // Only the tick that kills the target spawns the husk. A target that was
                    // already dead takes the else branch instead.
                    if (!_target.Alive)
                    {
                        S_Character_EnemyBase husk = UnityEngine.Object.Instantiate(EnemyCharacter.PrefabReferences[0], 
                            _target.transform.position, 
                            _target.transform.rotation).GetComponent<S_Character_EnemyBase>();

                        husk.Init();
                        husk.SetSpawnedFromOthers(true);

                        // Registers the player as an enemy of the spawned husk.
                        husk.RegisterEnemy(S_Player_Character.instance);

                        OwnerCharacter.Stats.Die(SkillType, DamageType.True);
                    }
                }
                else
                {
                    OwnerCharacter.Stats.Die(SkillType, DamageType.True);
                }

                
            }
        }
    }
}
}
