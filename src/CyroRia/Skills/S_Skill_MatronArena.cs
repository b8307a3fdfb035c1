/*
 * Keeps a circular arena around a set center and periodically damages enemies standing outside it.
 * The radius shrinks as the owner's health falls. Entering combat starts the skill and spawns the
 * arena effect, unless the owner is a friendly Matron, and death stops and fades that effect. Tick
 * eases the radius toward a health-based target, rescales the effect, reports the size to audio
 * and deals damage on a fixed interval. SetOrigin should run before combat because the effect
 * position and all distance checks use _arenaCenter.
 */
using UnityEngine;
using UnityEngine.AI;

using I2.Loc;

using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.Combat;
using CyroRia.VFX;
using CyroRia.Enviroment;

namespace CyroRia.Skills
{
    public class S_Skill_MatronArena : S_SkillInstance
    {
        const string AOE = "AOE";

        float _maxArea;
        float _minArea;
        S_DamageRange _damageRange;
        Vector3 _arenaCenter;
        float _tickInterval;
        float _timer;

        bool _inCombat;

        S_VFX_StoppableEffect _vfx;

        float _currentArea;

        /// <summary>
        /// Converts the radius into effect scale: a radius of 13 gives a scale of 2.
        /// </summary>
        float _effectRadiusDivisor = 6.5f;

        public S_Skill_MatronArena(
            S_Character character,
            SO_SkillConfig_MatronArena config,
            int desiredLevel = 1
        ) : base(character, config, desiredLevel)
        {
            _maxArea = config.Area;
            _minArea = config.MinArea;
            // Starting at twice the maximum lets the arena visibly close in toward its
            // health-based size after combat starts.
            _currentArea = _maxArea * 2;
            _damageRange = config.DamageOutsideOfArea.Clone();
            _tickInterval = config.TickInterval;
        }

        public void SetOrigin(Vector3 origin)
        {
            _arenaCenter = origin;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnCombatEnter.AddListener(StartTicking);
            OwnerCharacter.OnDeath.AddListener(OnDeath);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnCombatEnter.RemoveListener(StartTicking);
            OwnerCharacter.OnDeath.RemoveListener(OnDeath);
        }

        void StartTicking()
        {
            if(OwnerCharacter is S_Character_Boss_Matron matron)
            {
                if(matron.Friendly) return;
            }

            _inCombat = true;
            // The effect is created only once and reused on later combat entries.
            if(_vfx == null)
            {
                _vfx = S_VFXManager.PlayEffect(VFXEffect.MatronArena, _arenaCenter) as S_VFX_StoppableEffect;
                _vfx.transform.localScale = Vector3.one * _currentArea / _effectRadiusDivisor;
            }
        }

        void OnDeath()
        {
            if(_inCombat == false)
            {
                return;
            }

            if(_vfx != null)
            {
                _vfx.Stop();
                _vfx.GetComponent<S_Fader>().StartFading();
            }
            _inCombat = false;
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if(!_inCombat)
            {
                return;
            }

            // The target radius moves from the max to the min as HP drops. With min 5, max 15 and
            // HPRatio 0.5 the target is 10, and a timeDelta of 0.1 moves the radius 10% of the
            // remaining gap each frame.
            _currentArea = Mathf.Lerp(_currentArea, Mathf.Lerp(_minArea, _maxArea, OwnerCharacter.Stats.HPRatio), timeDelta);
            _vfx.transform.localScale = Vector3.one * _currentArea / _effectRadiusDivisor;

            S_FMOD_Matron.instance.updateArenaSize(_currentArea);

            _timer += timeDelta;

            if(_timer >= _tickInterval)
            {
                // Subtracting rather than zeroing carries any leftover time into the next
                // interval.
                _timer -= _tickInterval;

                S_Character[] allEnemies = null;
                // A non-player owner only ever targets the player instance. A player owner queries
                // enemies within 50 units of the center.
                if (!OwnerCharacter.IsPlayer)
                {
                    allEnemies = new S_Character[] { S_Player_Character.instance };

                }
                else
                {
                    allEnemies = S_CombatManager.GetEnemiesOfCharacterInRange(OwnerCharacter, _arenaCenter, 50);
                }
                
                foreach (var enemy in allEnemies)
                {
                    // Only characters beyond the current radius take damage, and each one is hit
                    // once per interval.
                    if (Vector3.Distance(enemy.transform.position, _arenaCenter) > _currentArea)
                    {
                        DamageFlag flags = DamageFlag.Skill | DamageFlag.Dot;
                        S_DamageRange[] damage = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
                        enemy.TakeDamage(new S_Damage(OwnerCharacter, damage, 0, _arenaCenter, false, flags, SkillType));
                    }
                }
            }
        }
    }
}
