/*
 * Pooled trap that sits at a planted position and, once a living enemy of its owner touches it,
 * activates: it sets the collider radius, switches to its shorter post-hit lifetime and plays a
 * VFX. Every tickRate seconds, Update damages each registered enemy and applies buffs to it. When
 * the lifetime runs out, the trap plays a delayed turn-off and then hands itself back to
 * S_CombatManager. Init() runs once to hide the instance, and Init(owner, skill) supplies the
 * owner and enemy list. Each Plant call then resets the trap for reuse. DisableTrap, fired on
 * owner death or darkness end, fast-forwards it to expiry.
 */
using System.Collections.Generic;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Skills;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Combat
{
    /// <summary>
    /// Trap MonoBehaviour, initially spawned inactive, instantiated from SpawnedPrefab list
    /// </summary>
    public class S_Trap : MonoBehaviour, ITrap, IDurable
    {
        [SerializeField] protected SphereCollider col;
        [SerializeField] protected VFXEffect startEffect;
        [SerializeField] protected float lifetimeAfterHit = 2f;
        [SerializeField] protected float maxLifetime = 15f;
        /// <summary>
        /// Length of the fade-out phase after expiry. Plant copies it into delayTurnOff, and it
        /// also sets the duration of a timed VFX.
        /// </summary>
        [SerializeField] protected float lifetimeAfterDeactivation;

        [SerializeField] public TrapEffectType TrapEffectType;
        [SerializeField] public TrapType Type;
        
        /// <summary>
        /// Trap can be activated when enemy steps into the range
        /// </summary>
        public bool Available { get; }

        [SerializeField] private Animator animator;
        [SerializeField] private GameObject idleEffect;

        protected bool available;
        protected S_Damage damage;
        protected float radius;
        protected float currentLifetime;
        protected float delayTurnOff;
        protected float tickTimer;
        /// <summary>
        /// Default only; every Plant overwrites it.
        /// </summary>
        protected float tickRate = .25f;
        protected SO_BaseBuff[] buffs;

        /// <summary>
        /// Created by Init(owner, skill), so trigger and tick handling need that call first.
        /// Enemies are added without a duplicate check, so one entering twice is ticked twice until
        /// it leaves twice.
        /// </summary>
        private List<S_Character> _registeredEnemies;
        private S_Character _owner;
        private SkillType _ownerSkillType;

        public bool Activated { get; protected set; } = false;
        public Transform Transform => transform;
        public TrapEffectType EffectType => TrapEffectType;

        public TrapType TrapType => Type;

        public UnityEvent OnOwnerSteppedIntoTrap;
        public UnityEvent<S_Trap> OnExpired;
        /// <summary>
        /// Makes OnOwnerSteppedIntoTrap a one-shot per plant; Plant clears it.
        /// </summary>
        private bool _ownerSteppedIntoTrapFired;
        private bool _isBeingDestroyed;

        protected S_BaseBuffInstance[] _buffInstancesToApply;

        private IPoolableVFX _vfx;
        /// <summary>
        /// OnDarknessEnd is static, so this flag keeps reuses from adding DisableTrap more than
        /// once.
        /// </summary>
        private bool _isSubscribedToDarknessEnd;

        public void Init()
        {
            // Keeps the pooled instance hidden until Plant turns it on.
            gameObject.SetActive(false);
            
            // An inspector-assigned event is kept, while OnExpired is always replaced.
            if (OnOwnerSteppedIntoTrap == null) OnOwnerSteppedIntoTrap = new UnityEvent();
            OnExpired = new UnityEvent<S_Trap>();
        }

        public void OverrideBuffInstances(S_BaseBuffInstance[] instances)
        {
            _buffInstancesToApply = instances;
        }
        
        public void Init(S_Character owner, SkillType ownerSkill)
        {
            _owner = owner;
            _registeredEnemies = new List<S_Character>();
            _ownerSkillType = ownerSkill;
            _owner.OnDeath.AddListener(DisableTrap);
        }

        //since these objects are reused while the game is going on, dont rely on Start/OnDestroy - they will rarely be fired.

        public void Update()
        {
            currentLifetime += Time.deltaTime;

            // Expiry runs in two phases: a countdown of delayTurnOff, then disposal. With a zero
            // delay the trap goes straight to disposal and OnExpired is never invoked.
            if (currentLifetime >= maxLifetime)
            {
                if (delayTurnOff > 0f)
                {
                    //begin delayed turn-off, execute only once
                    if (!_isBeingDestroyed)
                    {
                        _isBeingDestroyed = true;
                        if (animator != null)
                        {
                            animator.SetTrigger("Destroy");
                        }
                        if (idleEffect != null)
                        {
                            idleEffect.SetActive(false);
                        }

                        //for timed effects, stop them externally, to make them dissapear before the trap is gone
                        if (_vfx is S_VFX_TimedEffect) (_vfx as S_VFX_TimedEffect).Effect.Stop();
                        if (_vfx is S_VFX_StoppableEffect) _vfx.Stop();
                        
                        // Invoked once, at the start of the fade, not at disposal.
                        OnExpired.Invoke(this);
                    }
                    delayTurnOff -= Time.deltaTime;

                    // Returning here stops all ticks during the fade. For example, with a delay of
                    // 1, enemies inside take nothing for about a second before the trap is
                    // disposed.
                    return;
                }
                else
                {
                    if (idleEffect != null)
                    {
                        // Restores the idle visual hidden during the fade, so the next reuse
                        // starts with it visible.
                        idleEffect.SetActive(true);
                    }
                    _isBeingDestroyed = false;
                    gameObject.SetActive(false);
                    // Override buffs belong to one use only; buffs from the SO array stay until
                    // the next buff Plant.
                    _buffInstancesToApply = null;
                    S_CombatManager.DisposeTrap(this);
                }
            }

            tickTimer += Time.deltaTime;
            if (tickTimer >= tickRate)
            {
                // Resetting to zero drops the overshoot, so each interval lasts at least tickRate,
                // rounded up to a frame.
                tickTimer = 0;
                TickDamage();
                TickBuffs();
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            // Only solid colliders count, so other triggers such as neighbouring traps are
            // ignored.
            if (other.isTrigger) return;
            var char_ = other.GetComponent<S_Character>();
            if (char_ != null && char_.Alive)
            {
                //special case - the owner stepped into the trap
                if (char_ == _owner)
                {
                    if (!_ownerSteppedIntoTrapFired)
                    {
                        _ownerSteppedIntoTrapFired = true;
                        OnOwnerSteppedIntoTrap.Invoke();
                    }
                }
                else if (char_.IsEnemyOf(_owner))
                {
                    // Only the first enemy activates the trap and restarts its timer. Later
                    // enemies, or any enemy after an activated Plant, are only registered.
                    if (!Activated)
                    {
                        ActivateTrap();
                        InstantiateVFX();
                    }
                    _registeredEnemies.Add(char_);
                }
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.isTrigger) return;
            var char_ = other.GetComponent<S_Character>();
            // Alive is not checked here, so a character is removed whatever its state.
            if (char_ != null && char_.IsEnemyOf(_owner))
            {
                _registeredEnemies.Remove(char_);
            }
        }

        private void TickDamage()
        {
            foreach (var enemy in _registeredEnemies)
            {
                enemy.TakeDamage(damage);
            }
        }

        private void TickBuffs()
        {
            foreach (var enemy in _registeredEnemies)
            {
                if (buffs != null)
                {
                    foreach (var buff in buffs)
                    {
                        // A fresh instance is made from each SO per enemy per tick, tied to the
                        // owner and skill.
                        buff.GetBuffInstance(_ownerSkillType, _owner, enemy).ApplyBuff();
                    }
                }

                if (_buffInstancesToApply != null)
                {
                    foreach (var buff in _buffInstancesToApply)
                    {
                        // The override instance is copied onto each enemy instead of being applied
                        // directly. If both arrays are set, both are applied.
                        buff.CopyForOtherTarget(buff, enemy).ApplyBuff();
                    }
                }
            }
        }

        /// <summary>
        /// Activate Trap at specific position. The trap can be activated immediatelly, it will damage enemies meanwhile.
        /// </summary>
        /// <param name="damage">attack instance</param>
        /// <param name="radius">trap radius</param>
        /// <param name="tickRate">time delay between damages</param>
        /// <param name="maxLifetime">maximum lifetime until trap disappears</param>
        public void Plant(S_Damage damage, Vector3 position, float radius, float tickRate, float maxLifetime, float lifetimeAfterhit, bool isActivated = false)
        {
            transform.position = position;
            this.damage = damage;
            this.radius = radius;
            this.tickRate = tickRate;
            this.maxLifetime = maxLifetime;
            this.lifetimeAfterHit = lifetimeAfterhit;
            Activated = isActivated;
            // Update consumes delayTurnOff, so it has to be refilled on every plant.
            this.delayTurnOff = lifetimeAfterDeactivation;
            this.currentLifetime = 0f;

            _ownerSteppedIntoTrapFired = false;
            // Listeners from the previous use are dropped, so callers must subscribe after Plant
            // returns.
            OnOwnerSteppedIntoTrap.RemoveAllListeners();
           
            gameObject.SetActive(true);

            if (isActivated)
            {
                ActivateTrap();
                InstantiateVFX();
            }

            // Cleared after any immediate activation, so listeners added before Plant never see
            // this use's expiry.
            OnExpired.RemoveAllListeners();

            if (!_isSubscribedToDarknessEnd)
            {
                S_DarknessArenaController.OnDarknessEnd.AddListener(DisableTrap);
                _isSubscribedToDarknessEnd = true;
            }

            // Scaling runs after the raw values are stored, so reuse does not compound it. For
            // example, with 15 and 2 at a multiplier of 1.5, the values become 22.5 and 3.
            CalculateDurability();
        }

        /// <summary>
        /// Activate Trap at specific position. The trap can be activated immediatelly, it will apply buffs to enemies meanwhile.
        /// </summary>
        /// <param name="buffs">buffs to apply</param>
        /// <param name="radius">trap radius</param>
        /// <param name="tickRate">time delay between applying of buffs</param>
        /// <param name="maxLifetime">maximum lifetime until trap disappears</param>
        public void Plant(SO_BaseBuff[] buffs, Vector3 position, float radius, float tickRate, float maxLifetime, float lifetimeAfterhit, bool isActivated = false)
        {
            transform.position = position;
            this.buffs = buffs;
            this.radius = radius;
            this.tickRate = tickRate;
            this.maxLifetime = maxLifetime;
            this.lifetimeAfterHit = lifetimeAfterhit;
            Activated = isActivated;
            this.delayTurnOff = lifetimeAfterDeactivation;
            this.currentLifetime = 0f;
            
            _ownerSteppedIntoTrapFired = false;
            OnOwnerSteppedIntoTrap.RemoveAllListeners();
            
            gameObject.SetActive(true);

            if (isActivated)
            {
                ActivateTrap();
                InstantiateVFX();
            }

            OnExpired.RemoveAllListeners();

            if (!_isSubscribedToDarknessEnd)
            {
                S_DarknessArenaController.OnDarknessEnd.AddListener(DisableTrap);
                _isSubscribedToDarknessEnd = true;
            }

            CalculateDurability();
        }

        /// <summary>
        /// Activation swaps the remaining life for the post-hit lifetime, counted from now. With
        /// the scaled example, the trap lasts 3 seconds after its first enemy instead of 22.5
        /// seconds.
        /// </summary>
        private void ActivateTrap()
        {
            Activated = true;
            // Before activation the collider keeps its serialized radius; the planted radius only
            // applies from here.
            col.radius = radius;
            maxLifetime = lifetimeAfterHit;
            currentLifetime = 0f;

            if (animator != null)
            {
                animator.SetTrigger("Trigger");
            }
        }

        //Timed effect manages lifetime on its own, so keepalived instances dismissing effects
        //each time will cause overlapping and delayed start
        private void InstantiateVFX()
        {
            // The effect is scaled by the trap radius, and the owner's player flag is passed
            // along.
            _vfx = S_VFXManager.PlayEffect(startEffect, transform.position, radius, _owner.IsPlayer);
            if (_vfx is S_VFX_TimedEffect)
            {
                var timedVfx = _vfx as S_VFX_TimedEffect;
                // A timed effect runs its own clock, so it is given the trap's post-hit life and
                // fade time to end together with the trap.
                timedVfx.SetLifetime(lifetimeAfterHit);
                timedVfx.SetDuration(lifetimeAfterDeactivation);
            }
            if (_vfx != null) _vfx.Play();
        }
        
        /// <summary>
        /// Shortens the trap's life instead of deactivating it, leaving the normal expiry path in
        /// Update to fade and dispose it.
        /// </summary>
        public void DisableTrap()
        {
            // Remaining life before expiry; for example, a cap of 10 at 3 seconds gives 7.
            var timeLeft = maxLifetime - currentLifetime;
            
            //rush the effects if necessary
            if (_vfx is S_VFX_TimedEffect)
            {
                (_vfx as S_VFX_TimedEffect).SetLifetime(Mathf.Min(timeLeft, .5f));
            }
            if (_vfx is S_VFX_StoppableEffect) _vfx.Stop();
            
            // Pushes lifetime so that at most 0.5 s remains: with cap 10 and lifetime 3, 9.5.
            currentLifetime = Mathf.Max(currentLifetime, maxLifetime - 0.5f);
        }

        public void CalculateDurability()
        {
            // Without an owner, both lifetimes stay unscaled.
            if (_owner == null) return;
            
            // The owner's skill-duration multiplier stretches both the unhit lifetime and the
            // post-hit lifetime.
            maxLifetime *= _owner.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
            lifetimeAfterHit *= _owner.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }
    }
}
