/*
 * A boss skill that throws bombs from the sewer drain nearest the player and makes that drain
 * erupt. Beginning a spell cast picks the drain and builds a damage-over-time instance lasting the
 * drain's Duration. It then sets the skill casting and schedules bombs. While casting, Tick throws
 * bombs from the drain toward the player, and each landing plants a cloud trap. Drain events plant
 * a trap at the drain when the eruption starts and end the cast when it ends. The cooldown only
 * counts while not casting.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Enviroment;
using UnityEngine;

namespace CyroRia.Skills {
    public class S_Skill_RatKingErupt : S_SkillInstance 
    {
        private float _cooldown;
        private S_DamageInstance _damageOverTime;
        
        private float _cooldownTimer;

        private bool _casting;

        private S_SewegeDrain _targetDrain;
        private S_DotInstance _dot;

        private Vector3 _faceDirection;

        private MissileType _missileType;
        private float _cloudAreaOfEffect;
        private S_DotInstance _cloudDamage;

        private TrapType _trapType;

        public S_Skill_RatKingErupt(S_Character character, SO_SkillConfig_RatKingErupt config, int desiredLevel = 1) : base(character, config, desiredLevel) {
            _cooldown = config.Cooldown;
            _damageOverTime = config.DamageOverTime.Clone();

            // Starts full, so the first Tick while not ready marks the skill ready at once.
            _cooldownTimer = _cooldown;

            _missileType = config.MissileType;
            _cloudAreaOfEffect = config.CloudAreaOfEffect;
            _cloudDamage = config.CloudDamage;

            _trapType = config.TrapType;
            // Subscribes to every drain of the owner, which must be a rat king boss; only the
            // targeted drain is used in EruptionStart.
            foreach(S_SewegeDrain drain in (OwnerCharacter as S_Character_Boss_RatKing).Drains) {
                drain.StartEruption.AddListener(EruptionStart);
                drain.EndEruption.AddListener(EruptionEnd);
            }
        }

        public override void SubscribeActions() {
            base.SubscribeActions();
            OwnerCharacter.OnSpellBeginCast.AddListener(OnBeginSpellCast);
        }

        public override void UnsubscribeActions() {
            base.UnsubscribeActions();
            OwnerCharacter.OnSpellBeginCast.RemoveListener(OnBeginSpellCast);
        }
        public override void Tick(float timeDelta) {
            base.Tick(timeDelta);
            if(_casting) {
                _bombTimer -= timeDelta;
                // Bombs fall when the timer drops below the remaining count. The timer starts at
                // 10 with 6 bombs left, so throws happen at about 4, 5, ... and 10 s: seven throws
                // in all (counts 6 down to 0), at most one per Tick.
                if(_bombsRemaining >= 0 && _bombTimer < _bombsRemaining) {
                    _bombsRemaining -= 1;
                    ThrowBomb(_targetDrain.transform.position, S_Player_Character.instance.transform.position  + Vector3.up * 0.1f);
                }
                return;
            }
            // Cooldown progress is paused during a cast because the casting branch returns early.
            if(!IsReady) {
                _cooldownTimer += timeDelta;
                if(_cooldownTimer >= _cooldown) {
                    SetIsReady(true);
                }
            }
        }
        /// <summary>
        /// Ignored while a cast is running. Readiness is cleared even if no drains exist and no
        /// cast starts.
        /// </summary>
        private void OnBeginSpellCast() {
            if(_casting) {
                return;
            }
            SetIsReady(false);
            S_SewegeDrain[] drains = (OwnerCharacter as S_Character_Boss_RatKing).Drains;
            if(drains == null || drains.Length == 0 || drains[0] == null) {
                return;
            }

            //get closer drain
            _targetDrain = null;
            // Chooses the drain nearest the player, not the boss; ties keep the earlier drain.
            float closestDistance = float.PositiveInfinity;
            int i;
            for(i = 0; i < drains.Length; i++) {
                Vector3 toDrain = drains[i].transform.position - S_Player_Character.instance.transform.position;
                float toDrainMagnitude = toDrain.magnitude;
                if(toDrainMagnitude < closestDistance) {
                    closestDistance = toDrainMagnitude;
                    _targetDrain = drains[i];
                }
            }

            // Flattened to the horizontal plane so the boss faces the drain without tilting;
            // exposed through FaceDirection.
            _faceDirection = Vector3.ProjectOnPlane(_targetDrain.transform.position - OwnerCharacter.transform.position, Vector3.up).normalized;
            // Each cast clones the configured damage, so casts do not share one damage object.
            _dot = new S_DotInstance() { Damage = _damageOverTime.Clone(), DotDuration = _targetDrain.Duration };
            _casting = true;
            _cooldownTimer = 0f;
            _bombsRemaining = 6;
            _bombTimer = 10f;
        }


        private float _bombTimer;
        private int _bombsRemaining;
        /// <summary>
        /// The landed listener turns each bomb impact into a cloud trap at the landing point.
        /// </summary>
        public void ThrowBomb(Vector3 originPosition, Vector3 targetPosition) {
            S_Projectile projectile = S_CombatManager.LaunchProjectile(_missileType, originPosition, targetPosition, _cloudAreaOfEffect, OwnerCharacter.IsPlayer) as S_Projectile;
            projectile.OnLanded.AddListener(ProjectileImpact);
        }
        public void ProjectileImpact(Vector3 position) {
            S_CombatManager.PlantTrap(position, _cloudDamage, _cloudAreaOfEffect, 0.5f, _cloudDamage.DotDuration, true, _trapType, OwnerCharacter, SkillType);
        }
        /// <summary>
        /// Does nothing until a cast has chosen a drain.
        /// </summary>
        public override void DemandExecution() {
            if(_targetDrain == null) {
                return;
            }
            _targetDrain.StartEffect();
        }

        private void EruptionStart() {
            // The eruption trap uses the cast's drain-length DoT and an area of 8 at the targeted
            // drain.
            S_CombatManager.PlantTrap(_targetDrain.transform.position, _dot, 8f, 0.25f, 0f, true, TrapType.CausticBomb, OwnerCharacter, SkillType);
        }
        private void EruptionEnd() {
            // Ending the eruption stops the cast; bombs not yet thrown are dropped and the
            // cooldown resumes.
            _casting = false;
        }
        public Vector3 FaceDirection => _faceDirection;
    }
}
