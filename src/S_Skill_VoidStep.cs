/*
 * A skill that, at the end of each dash by its owner, applies the configured buff to every enemy
 * within an area around the owner. Config values are read once in the constructor, and the
 * subscribe pair adds and removes the dash-end listener.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;
using UnityEngine;

public class S_Skill_VoidStep : S_SkillInstance
{
    float _areaOfEffect;
    StatusEffect _statusEffect;
    SO_BaseBuff _buffConfig;
    public S_Skill_VoidStep(S_Character character, SO_SkillConfig_VoidStep config, int desiredLevel = 1) : base(character, config, desiredLevel)
    {
        _areaOfEffect = config.AreaOfEffect;
        _statusEffect = config.StatusEffect;
        _buffConfig = config.BuffConfig;
    }
    public override void SubscribeActions()
    {
        base.SubscribeActions();
        OwnerCharacter.OnDashEnd.AddListener(OnDash);
    }

    public override void UnsubscribeActions()
    {
        base.UnsubscribeActions();
        OwnerCharacter.OnDashEnd.RemoveListener(OnDash);
    }

    void OnDash() {
        S_Character[] aoeTargets = S_CombatManager.GetEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _areaOfEffect);

        for (int i = 0; i < aoeTargets.Length; i++)
        {
            // Each target gets its own buff instance, tagged with this skill's type.
            _buffConfig.GetBuffInstance(SkillType, OwnerCharacter, aoeTargets[i]).ApplyBuff();
        }
    }
}
