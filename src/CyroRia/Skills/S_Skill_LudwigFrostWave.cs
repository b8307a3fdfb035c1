/*
 * Fires timed bursts of frost waves from anchor transforms on the owner, which is cast to
 * S_Character_Boss_Headmaster. The constructor splits its FrostWaveOrigins into two halves. When
 * the cooldown runs out, Tick picks the half whose second anchor is nearer the player. It then
 * launches three waves from origins drawn out of that half, each a box sweep that chills what it
 * hits. The cooldown restarts as the third wave is launched, and nothing advances while the owner
 * is out of combat.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_LudwigFrostWave : S_SkillInstance
    {
        private S_DamageRange _damageRange;
        private Transform[] _origins1;
        private Transform[] _origins2;
        private float _cooldown;
        private float _cooldownTimer;
        private float _timeBetweenWaves;
        private float _waveTimer;
        private int _waveCount;
        private int _wavesRemaining;

        private float _waveAOE;
        private float _waveDuration;
        private float _waveSpeed;

        List<Transform> _originsRemaining;

        public S_Skill_LudwigFrostWave(S_Character character, SO_SkillConfig_LudwigFrostWave config, int desiredLevel) : base(character, config, desiredLevel)
        {
            if (OwnerCharacter != null)
            {
                var lastOfOrigins = (OwnerCharacter as S_Character_Boss_Headmaster).FrostWaveOrigins;
                // The split uses integer halving, so with 7 origins each half gets 3 and the last
                // origin is never used.
                _origins1 = new Transform[lastOfOrigins.Length / 2];
                _origins2 = new Transform[lastOfOrigins.Length / 2];
                for (int i = 0; i < _origins1.Length + _origins2.Length; i++)
                {
                    if (i < _origins1.Length)
                    {
                        _origins1[i] = lastOfOrigins[i];
                    }
                    else
                    {
                        _origins2[i - _origins1.Length] = lastOfOrigins[i];
                    }
                }
            }
            _waveCount = 3;
            _cooldown = config.Cooldown;
            // The first burst comes 10 seconds into combat, whatever the configured cooldown is.
            _cooldownTimer = 10f;
            _timeBetweenWaves = config.DelayBetweenWaves;
            _damageRange = config.Damage;
            _waveDuration = config.WaveDuration;
            _waveSpeed = config.WaveSpeed;
            _waveAOE = config.WaveWidth;
            _waveTimer = 0f;
        }

        public override void Tick(float timeDelta)
        {
            // Returning before base.Tick freezes both this skill and the base update outside
            // combat.
            if (!OwnerCharacter.InCombat) { return; }

            base.Tick(timeDelta);

            if (_cooldownTimer > 0)
            {
                _cooldownTimer -= timeDelta;
                if (_cooldownTimer <= 0f)
                {
                    _wavesRemaining = _waveCount;
                    // The value 0.1 makes the first wave fire shortly after the burst is armed.
                    // Later waves wait _timeBetweenWaves.
                    _waveTimer = 0.1f;
                    // Only index 1 of each half is compared, so each half needs at least two
                    // origins. A tie selects the first half.
                    var x = _origins1[1];
                    var z = _origins2[1];

                    bool useArray1 = true;
                    Vector3 playerPos = S_Player_Character.instance.transform.position;
                    if ((x.position - playerPos).magnitude > (z.position - playerPos).magnitude)
                    {
                        useArray1 = false;
                    }

                    if (useArray1)
                    {
                        // A fresh list for each burst lets each wave take out its origin without
                        // touching the stored arrays.
                        _originsRemaining = new List<Transform>(_origins1);
                    }
                    else
                    {
                        _originsRemaining = new List<Transform>(_origins2);
                    }
                }
                else
                {
                    return;
                }
            }

            // During a burst, _cooldownTimer is at or below 0, so the block above is skipped.
            if (_wavesRemaining > 0 && _waveTimer > 0)
            {
                _waveTimer -= timeDelta;
                if (_waveTimer < 0f)
                {
                    _wavesRemaining--;
                    _waveTimer = _timeBetweenWaves;
                    //Spawn Hitbox
                    Transform origin = _originsRemaining.GetRandomItemAndRemove();
                    DamageFlag flags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
                    S_BoxSweep sweep = S_CombatManager.GetBoxSweep();
                    // _damageRange is cloned and then scaled by the current stats on every wave.
                    S_DamageRange[] scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange.Clone(), false, flags);
                    S_Damage damageInst = new S_Damage(OwnerCharacter, scaledRanges, 0f, OwnerCharacter.transform.position, true, flags, SkillType);

                    // _waveDuration * _waveSpeed is the distance covered at _waveSpeed over
                    // _waveDuration. For example, 2 seconds at 5 units per second gives 10. It is
                    // passed to Init along with the duration itself.
                    sweep.Init(origin.position, origin.forward, _waveAOE, _waveAOE, 0f, _waveDuration * _waveSpeed, _waveDuration, OwnerCharacter, damageInst);

                    sweep.OnCharacterHit.AddListener((S_Character target) =>
                    {
                        // Every character this sweep hits gets a Chilled buff applied by the
                        // owner.
                        S_CombatManager.GetBuffOfType(BuffType.Chilled).GetBuffInstance(SkillType, OwnerCharacter, target).ApplyBuff();
                    });

                    IPoolableVFX vfx = S_VFXManager.PlayEffect(VFXEffect.FrostWave, origin.position, origin.forward);
                    sweep.AssignVFX(vfx);

                    if (_wavesRemaining == 0)
                    {
                        // The cooldown starts when the last wave is launched, not when that wave
                        // ends.
                        _cooldownTimer = _cooldown;
                    }
                }
            }
        }
    }
}
