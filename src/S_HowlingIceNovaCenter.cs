/*
 * Drives a Howling Ice nova center that moves toward its owner character and releases a frost nova
 * at a fixed interval. When its lifetime runs out, it asks the skill to destroy it. Init must run
 * before the first Update, because the owner and skill references stay null until then. Each nova
 * plays a frost VFX, scales the skill's base damage by the owner's stats, adds extra chance to
 * apply Chilled, and passes the damage to an area-grow object taken from the combat manager.
 */
using UnityEngine;

public class S_HowlingIceNovaCenter : MonoBehaviour
{
    VFXEffect _VFXFrostNova = VFXEffect.FrostNova;
    float _speed;
    CyroRia.Stats.S_DamageRange _frostNovaDamage;
    float _areaOfEffect;
    float _cooldownBetweenNovas;
    /// <summary>
    /// Starts at 0, so the first nova fires only after one full cooldown has passed.
    /// </summary>
    float _timerBetweenNovas;
    float _timer;
    CyroRia.Characters.S_Character _ownerCharacter;
    CyroRia.Skills.S_Skill_HowlingIce _skill;
    /// <summary>
    /// Init overwrites this default with the skill's value.
    /// </summary>
    float _increasedChilledChance = 25f;

    public void Init(CyroRia.Skills.S_Skill_HowlingIce skill, float cooldownBetweenNovas)
    {
        _timer = skill.NovaCenterLifetime;
        _skill = skill;
        _ownerCharacter = skill.OwnerCharacter;
        _frostNovaDamage = skill.FrostNovaDamage;
        _areaOfEffect = skill.AreaOfEffect;
        _cooldownBetweenNovas = cooldownBetweenNovas;
        _speed = skill.NovaCenterSpeed;
        _increasedChilledChance = skill.IncreasedChilledChance;
    }

    public void Update()
    {
        MoveTowardsTarget();
        _timer -= Time.deltaTime;
        _timerBetweenNovas += Time.deltaTime;
        if (_timerBetweenNovas >= _cooldownBetweenNovas)
        {
            TriggerNova();
            // Resetting to zero drops any leftover time. With a cooldown of 1 and a frame that
            // pushes the timer to 1.02, the extra 0.02 is lost.
            _timerBetweenNovas = 0;
        }
        if (_timer <= 0)
        {
            // The nova check above runs first, so a nova that is due on the final frame still
            // fires before destruction is requested.
            _skill.DestroyNovaCenter(this);
        }
    }

    private void MoveTowardsTarget()
    {
        Vector3 direction = _ownerCharacter.transform.position - transform.position;
        // Normalizing makes the movement _speed units per second at any distance. If the center
        // sits exactly on the owner, Unity's Normalize gives a zero vector and the center stays
        // still.
        direction.Normalize();
        transform.position += direction * Time.deltaTime * _speed;
    }

    private void TriggerNova()
    {
        VFXEffect effect = _VFXFrostNova;
        CyroRia.Stats.S_DamageRange baseDamage = _frostNovaDamage;

        // The effect is placed one unit above the center, with its size taken from the area of
        // effect.
        CyroRia.VFX.S_VFXManager.PlayEffect(effect, this.gameObject.transform.position + (Vector3.up), _areaOfEffect, _ownerCharacter.IsPlayer);

        CyroRia.Combat.S_AreaGrow areaGrow = CyroRia.Combat.S_CombatManager.GetAreaGrow();

        DamageFlag flag = DamageFlag.Skill | DamageFlag.AreaOfEffect;
        CyroRia.Stats.S_DamageRange[] computedDamage = _ownerCharacter.Stats.ScaleDamageWithStats(baseDamage, false, flag);
        CyroRia.Combat.S_Damage damage = new CyroRia.Combat.S_Damage(_ownerCharacter, computedDamage, 0, this.gameObject.transform.position, true, flag, SkillType.HowlingIce);

        // Adds this extra chance to apply Chilled to any chance the damage already carries.
        damage.AdditionalChanceToApplyStatus.Add(StatusEffect.Chilled, _increasedChilledChance);

        areaGrow.Init(this.gameObject.transform, 0, _areaOfEffect, 0.25f, _ownerCharacter, damage);
    }
}
