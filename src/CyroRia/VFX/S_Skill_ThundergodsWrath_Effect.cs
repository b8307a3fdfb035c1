/*
 * Pooled effect that orbits its owner and periodically fires a chain lightning at the closest
 * enemy in range. The parameterless Init prepares it once for the pool; the parameterised Init
 * sets the strike values, resets the countdown and starts the firing coroutine. Update moves the
 * orb and runs the countdown, while TickChainLightningIE waits for zero, fires, and restarts
 * itself. Stop halts firing at once and disposes five seconds later.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.VFX
{
    public class S_Skill_ThundergodsWrath_Effect : MonoBehaviour, IPoolableVFX
    {
        [SerializeField] private ParticleSystem chainLightningShootImpact;
        [SerializeField] private ParticleSystem mainEffect;

        float _cooldownRemaining;

        S_DamageRange _damageRange;
        S_Character _owner;
        float _range;
        float _cooldown;
        float _movementSpeed;
        float _jumpDamageMultiplier;
        int _numberOfJumps;

        public UnityEvent OnDisposed;
        public UnityEvent OnFire;
        Coroutine _runningC;

        UnityEvent IPoolableVFX.OnDisposed => OnDisposed;

        public VFXEffect EffectType => VFXEffect.ThundergodsWrath;

        public bool Available => !this.gameObject.activeSelf;

        public Transform Transform => this.transform;

        public void Init()
        {
            this.gameObject.SetActive(false);
            this.OnFire = new UnityEvent();
            this.OnDisposed = new UnityEvent();
        }

        public void Init(S_Character owner, float range, S_DamageRange damageRange, float ticksEvery, float movementSpeed, int numberOfJumps, float jumpDamageMultiplier)
        {
            _range = range;
            _damageRange = damageRange;
            _owner = owner;
            _cooldown = ticksEvery;
            _movementSpeed = movementSpeed;
            _numberOfJumps = numberOfJumps;
            _jumpDamageMultiplier = jumpDamageMultiplier;
            _cooldownRemaining = _cooldown;

            this.gameObject.SetActive(true);

            // Skipped when a firing coroutine is already running, so re-initialising never starts
            // a second one.
            if (_runningC == null)
            {
                _runningC = StartCoroutine(TickChainLightningIE());
            }

            // Replacing OnFire drops any listener added before this call.
            this.OnFire = new UnityEvent();
        }

        /// <summary>
        /// These values take effect from the next shot, and the running countdown is left as it is.
        /// </summary>
        public void SetLevelValues(S_DamageRange damageRange, float ticksEvery, int numberOfJumps)
        {
            _damageRange = damageRange;
            _cooldown = ticksEvery;
            _numberOfJumps = numberOfJumps;
        }

        public void OverrideCooldown(float cooldown)
        {
            _cooldown = cooldown;
        }

        void Update()
        {
            // The orbit phase comes from Time.time, so every instance circles at the same angle.
            // The orb moves at _movementSpeed and stops chasing within about 0.32 units, which is
            // a squared distance of 0.1.
            var desiredPosition = _owner.transform.position + Quaternion.Euler(0, 180 * Time.time, 0) * Vector3.forward + Vector3.up * 2;
            var directionToDesirePosition = desiredPosition - transform.position;

            if (directionToDesirePosition.sqrMagnitude > 0.1f)
            {
                transform.Translate(directionToDesirePosition.normalized * Time.deltaTime * _movementSpeed, Space.World);
            }

            if (_cooldownRemaining > 0)
            {
                // Dividing by the multiplier rescales the countdown; for example, a multiplier of
                // 0.8 drains a 4-second cooldown in 3.2 seconds.
                _cooldownRemaining -= Time.deltaTime / _owner.Stats.CalculateMultiplier(StatType.CooldownReduction);
            }
        }

        System.Collections.IEnumerator TickChainLightningIE()
        {
            yield return new WaitUntil(() => _cooldownRemaining <= 0);

            var enemies = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(_owner, this.transform.position, _range);

            // With no enemies, the countdown stays at or below zero, so the retry checks again
            // every quarter second.
            if (enemies.Length == 0)
            {
                yield return new WaitForSeconds(0.25f);
                _runningC = StartCoroutine(TickChainLightningIE());
                yield break;
            }

            _cooldownRemaining = _cooldown;

            S_Character closest = enemies.GetClosestTarget(this.transform.position);

            var obj = S_VFXManager.PlayEffect(VFXEffect.ChainLightning, this.transform.position);

            obj.Transform.GetComponent<S_Skill_ChainLightning_Effect>()
                .Init(_owner, closest, this.transform, _range, _damageRange, 100,
                _numberOfJumps - 1, _jumpDamageMultiplier, new System.Collections.Generic.List<S_Character>(), SkillType.ThundergodsWrath);

            // The next tick starts and its handle is stored before OnFire is raised, so Stop and
            // Dispose always stop the newest coroutine.
            _runningC = StartCoroutine(TickChainLightningIE());

            this.OnFire.Invoke();
        }

        public void Dispose()
        {
            if (_runningC != null)
            {
                this.StopCoroutine(this._runningC);
                this._runningC = null;
            }

            this.gameObject.SetActive(false);
            S_VFXManager.Dispose(this);
        }

        public void OnEnded()
        {
            
        }

        public void Play()
        {
            mainEffect.Play();
        }

        public void Play(Direction desiredDirection, bool allied)
        {
            mainEffect.Play();
        }

        public void Play(float radius, bool allied)
        {
            mainEffect.Play();
        }

        public void Stop()
        {
            mainEffect.Stop();

            this.StartCoroutine(DelayedTurnOffIE());
        }

        System.Collections.IEnumerator DelayedTurnOffIE()
        {
            // Firing stops at once, while the object stays active for five more seconds before
            // disposal.
            if (_runningC != null)
            {
                StopCoroutine(_runningC);
                _runningC = null;
            }
            yield return new WaitForSeconds(5);
            Dispose();
        }

        /// <summary>
        /// Reads 0 just after a shot and 1 when ready; for example, a cooldown of 4 with 1 second
        /// left gives 0.75.
        /// </summary>
        public float CooldownFraction => 1 - (this._cooldownRemaining / this._cooldown);
    }
}
