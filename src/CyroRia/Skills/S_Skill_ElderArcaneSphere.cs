/*
 * Summons an arcane sphere above the owner whenever the owner starts casting a spell, if the skill
 * is ready and no sphere is alive. A timer fills the skill icon and marks the skill ready once the
 * possibly modified cooldown has passed. The timer starts four seconds short of the base cooldown.
 * The sphere is given stat-scaled damage and reports back through OnCooldownStarted, which
 * interrupts the owner's attack and removes the sphere. Death or stun of the owner removes any
 * live sphere through Stop.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_ElderArcaneSphere : S_SkillInstance
    {
        private float _cooldown;
        private float _cooldownTimer;

        private S_DamageRange _damageRange;

        /// <summary>
        /// At most one sphere is tracked. While it is non-null, new casts are ignored.
        /// </summary>
        private S_ArcaneSphere_Effect _activeSphere;

        public S_Skill_ElderArcaneSphere(S_Character character, SO_SkillConfig_ElderArcaneSphere config, int desiredLevel)
            : base(character, config, desiredLevel)
        {
            _cooldown = config.Cooldown;
            _damageRange = config.Damage;

            // Makes the first sphere available 4 seconds after creation if CalculateCooldown
            // leaves the base value unchanged. For example, with a 10-second cooldown the timer
            // starts at 6.
            _cooldownTimer = _cooldown - 4;
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            _cooldownTimer += timeDelta;
            float cooldown = CalculateCooldown(_cooldown);
            SetFillAmount(_cooldownTimer / cooldown);

            // Ready is only ever cleared by OnSpellCast; Tick only sets it once the timer reaches
            // the cooldown.
            if (_cooldownTimer >= cooldown)
            {
                SetIsReady(true);
            }
        }

        private void OnSpellCast()
        {
            // Casts that begin while a sphere is alive, or while the skill is not ready, don't reset the cooldown or summon another.
            if (_activeSphere != null || !IsReady)
                return;

            _cooldownTimer = 0;
            SetIsReady(false);

            var summonPrefab = EnemyCharacter.PrefabReferences[0];
            Vector3 overheadLocation = OwnerCharacter.CharacterVisuals.Overhead.position;
            var arcaneSphereEffect = GameObject.Instantiate(summonPrefab, OwnerCharacter.CharacterVisuals.Overhead.position, Quaternion.identity).GetComponent<S_ArcaneSphere_Effect>();

            DamageFlag flags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
            // Damage is cloned before scaling and built at the overhead point, credited to
            // SkillType.SwirlingArcana.
            var scaledDamageRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange.Clone(), false, flags);
            var damageInstance = new S_Damage(OwnerCharacter, scaledDamageRanges, 0f, overheadLocation, true, flags, SkillType.SwirlingArcana);
            arcaneSphereEffect.Init(overheadLocation, OwnerCharacter, damageInstance, 2f);
            
            arcaneSphereEffect.OnCooldownStarted.AddListener(OnCooldownStarted);
            
            _activeSphere = arcaneSphereEffect;
        }

        /// <summary>
        /// Raised by the sphere itself; the owner's current attack is cut off, and the sphere is
        /// killed and forgotten so the next ready cast can summon again.
        /// </summary>
        private void OnCooldownStarted()
        {
            OwnerCharacter.AnimationController.InterruptAttack();
            
            if (_activeSphere != null)
            {
                _activeSphere.Kill();
                _activeSphere = null;
            }
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnSpellBeginCast.AddListener(OnSpellCast);
            
            OwnerCharacter.OnDeath.AddListener(Stop);
            OwnerCharacter.OnStunned.AddListener(Stop);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnSpellBeginCast.RemoveListener(OnSpellCast);
            
            OwnerCharacter.OnDeath.RemoveListener(Stop);
            OwnerCharacter.OnStunned.RemoveListener(Stop);
        }

        /// <summary>
        /// Same cleanup as OnCooldownStarted, but without interrupting the attack; the null check
        /// makes repeated death and stun events harmless.
        /// </summary>
        private void Stop()
        {
            if (_activeSphere != null)
            {
                _activeSphere.Kill();
                _activeSphere = null;
            }
        }
    }
}
