/*
 * Gives the owner a damage-absorption buff that lasts for a fixed number of blocked hits, each hit
 * shown by one visual clot. Every block throws a cloud bomb at the player. The constructor builds
 * the buff once and links it back to this skill, and SubscribeActions applies it. OnBlock counts
 * the stacks down, and at zero it casts spell 1 and removes the buff. A ruin-level change resets
 * the stacks, reapplies the buff if it is missing, and refreshes the clots. Each bomb lands as a
 * trap dealing the configured over-time damage across the cloud area.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.World;

namespace CyroRia.Skills
{
public class S_Skill_MudmanArmor : S_SkillInstance, IBlockingSkill
{
    MissileType _missileType;

    float _cloudAreaOfEffect;
    S_DotInstance _cloudDamage;
    TrapType _trapType;
    int _stacksRemaining;
    S_DamageAbsorptionBuffInstance _buffInstance;

    List<GameObject> _clots;

    public S_Skill_MudmanArmor(S_Character character, SO_SkillConfig_MudmanArmor config, int desiredLevel) : base(character, config, desiredLevel)
    {
        // When an owner exists, this is set again below from its elite status, so this value only
        // stands for ownerless instances.
        _stacksRemaining = config.TotalStacks;
        _missileType = config.MissileType;
        _cloudAreaOfEffect = config.CloudAreaOfEffect;
        _cloudDamage = config.CloudDamage;
        _trapType = config.TrapType;
        

        if (OwnerCharacter != null)
        {
            _stacksRemaining = OwnerCharacter.IsElite ? config.EliteTotalStacks : config.TotalStacks;

            _buffInstance = config.ProtectionBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter) as S_DamageAbsorptionBuffInstance;
            // Links the buff back to this skill as its IBlockingSkill.
            _buffInstance.BlockingSkill = this;

            _clots = OwnerCharacter.CharacterVisuals.ReferencedVisuals.ToList<GameObject>();
            // UpdateClotsVisibility shows only the first _stacksRemaining entries of this list, so
            // the list order decides which clots disappear first.
            _clots.Shuffle();
        }
    }

    public override void SubscribeActions()
    {
        base.SubscribeActions();
        OwnerCharacter?.OnBlock.AddListener(OnBlock);
        S_WorldManager.OnRuinLevelChanged.AddListener(OnRuinLevelChanged);

        if (OwnerCharacter != null)
        {
            _buffInstance.ApplyBuff();
        }
    }

    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter?.OnBlock.RemoveListener(OnBlock);

        if (OwnerCharacter != null && _buffInstance != null && OwnerCharacter.HasBuff(_buffInstance))
        {
            _buffInstance.RemoveBuff();
        }

        S_WorldManager.OnRuinLevelChanged.RemoveListener(OnRuinLevelChanged);
    }

    void OnRuinLevelChanged()
    {
        // _clots is only filled when an owner existed at construction, so ownerless instances
        // ignore ruin changes.
        if (_clots == null)
            return;

        SO_SkillConfig_MudmanArmor mudmanConfig = (SO_SkillConfig_MudmanArmor)_config;

        _stacksRemaining = OwnerCharacter.IsElite ? mudmanConfig.EliteTotalStacks : mudmanConfig.TotalStacks;
        if (_buffInstance != null && !OwnerCharacter.HasBuff(_buffInstance))
            _buffInstance.ApplyBuff();
        UpdateClotsVisibility();
    }

    void UpdateClotsVisibility()
    {
        for (int i = 0; i < _clots.Count; i++)
        {
            // With 5 clots and 3 stacks remaining, indices 0 to 2 stay active and indices 3 and 4
            // are hidden. If stacks exceed the clot count, every clot stays shown.
            _clots[i].SetActive(i < _stacksRemaining);
        }
    }

    void OnBlock()
    {
        ReactToDirectHit();
    }

    void ReactToDirectHit()
    {
        // Blocks only count while the buff is on. After it is removed, hits no longer spend stacks
        // or throw bombs.
        if (OwnerCharacter.HasBuff(_buffInstance))
        {
            _stacksRemaining--;

            // Reaching exactly zero casts spell 1 and removes the buff. After that the HasBuff
            // check above fails, so the count stops decreasing.
            if (_stacksRemaining == 0)
            {
                OwnerCharacter.CastSpell(1);

                _buffInstance.RemoveBuff();
            }

            SetInUse(true);
            // The bomb always aims at the player's position, raised slightly, and not at the
            // source of the blocked hit.
            ThrowBomb(OwnerCharacter.Chest.position, S_Player_Character.instance.transform.position + Vector3.up*0.1f);

            UpdateClotsVisibility();
        }
    }

    public bool CanBlockDamageInstance(S_Damage damage)
    {
        if (damage.Source == null)
            return false;

        // Hits with no source, and any hit flagged Dot or AreaOfEffect, cannot be blocked. All
        // other hits can.
        if (((int)damage.Flags & ((int)DamageFlag.Dot | (int)DamageFlag.AreaOfEffect)) > 0)
            return false;

        return true;
    }

    public void ThrowBomb(Vector3 originPosition, Vector3 targetPosition)
    {
        S_Projectile projectile = S_CombatManager.LaunchProjectile(_missileType, originPosition, targetPosition, _cloudAreaOfEffect, OwnerCharacter.IsPlayer) as S_Projectile;
        // ProjectileImpact plants the cloud trap wherever the projectile lands.
        projectile.OnLanded.AddListener(ProjectileImpact);
    }

    public void ProjectileImpact(Vector3 position)
    {
        S_CombatManager.PlantTrap(position, _cloudDamage, _cloudAreaOfEffect, 0.5f, _cloudDamage.DotDuration, true, _trapType, OwnerCharacter, SkillType);
    }
}
}
