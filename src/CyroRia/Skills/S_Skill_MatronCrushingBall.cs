/*
 * A Matron boss skill that, on a cooldown during combat, strikes where the player stands. It shows
 * a radius indicator there, and when the indicator expires it grows an impact damage area at that
 * spot. At the same moment it sends a crushing ball from that spot in a random horizontal
 * direction. A friendly Matron skips ticking entirely, and all timing, readiness and fill are
 * handled in Tick.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.Combat;
using UnityEngine.AI;
using CyroRia.VFX;

namespace CyroRia.Skills
{
    public class S_Skill_MatronCrushingBall : S_SkillInstance
    {
        S_DamageRange _damageOnImpact;
        S_DamageRange _damageOnCollision;

        float _areaOfEffect;

        float _cooldown;
        float _cooldownTimer;

        float _delay;
        float _ballDuration;
        float _ballSpeed;

        public S_Skill_MatronCrushingBall(
            S_Character character, 
            SO_SkillConfig_MatronCrushingBall config, 
            int desiredLevel = 1
        ) : base(character, config, desiredLevel)
        {
            _areaOfEffect = config.AreaOfEffect;
            _damageOnImpact = config.DamageOnImpact;
            _damageOnCollision = config.DamageOnCollision;

            _cooldown = config.Cooldown;

            _delay = config.Delay;
            _ballDuration = config.BallDuration;
            _ballSpeed = config.BallSpeed;
        }

        public override void Tick(float timeDelta)
        {
            // Returning before base.Tick freezes the whole skill, base state included, while the
            // Matron is friendly.
            if (OwnerCharacter is S_Character_Boss_Matron mat)
            {
                if (mat.Friendly) return;
            }


            base.Tick(timeDelta);

            // Outside combat the timer stops advancing but keeps its value.
            if (!OwnerCharacter.InCombat) return;

            _cooldownTimer += timeDelta;

            float computedCooldown = CalculateCooldown(_cooldown);

            if (_cooldownTimer >= computedCooldown)
            {
                SetIsReady(true);

                var player = S_Player_Character.instance;
                // If the player is missing or dead, the timer is not reset and the skill stays
                // ready, so it strikes on the first tick the player is valid again.
                if (player != null && player.Alive)
                {
                    // The position is captured now, so the impact lands where the player stood at
                    // cast time even if they move during the delay.
                    Vector3 targetPos = player.transform.position;

                    S_VFX_AreaStrike strikeEffect = S_VFXManager.GetFirstAvailable(VFXEffect.RadiusIndicator) as S_VFX_AreaStrike;
                    strikeEffect.transform.position = targetPos;
                    strikeEffect.Play(_areaOfEffect, _delay, OwnerCharacter.IsPlayer);
                    strikeEffect.OnExpired.AddListener(() =>
                    {
                        S_AreaGrow areaGrowth = S_CombatManager.GetAreaGrow();

                        DamageFlag flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
                        S_DamageRange[] scaledDamage = OwnerCharacter.Stats.ScaleDamageWithStats(_damageOnImpact, false, flags);
                        var damageInstance = new S_Damage(OwnerCharacter, scaledDamage, 0, targetPos, flag: flags, ownerSkill: SkillType);

                        areaGrowth.Init(targetPos, 0, _areaOfEffect, 0.25f, OwnerCharacter, damageInstance);
                        S_VFXManager.PlayEffect(VFXEffect.ArcaneNova, areaGrowth.Origin + Vector3.up * 0.2f, _areaOfEffect, OwnerCharacter.IsPlayer);
                    });
                    // The timer resets here, before the indicator expires, so the next cooldown
                    // overlaps the delay.
                    _cooldownTimer = 0;

                    var spawnedBall = (S_VFXManager.GetFirstAvailable(VFXEffect.MatronCrushingBall) as S_Skill_MatronCrushingBall_Effect);
                    // The int overload of Random.Range returns 0 to 359 degrees. That yaw rotates
                    // the owner's forward direction to pick the ball's heading.
                    spawnedBall.Init(OwnerCharacter, _damageOnCollision, targetPos, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0) * OwnerCharacter.transform.forward, _delay, _ballDuration, _ballSpeed);
                }
            }
            else
            {
                SetIsReady(false);
            }

            SetFillAmount(_cooldownTimer / CalculateCooldown(_cooldown));
        }
    }
}
