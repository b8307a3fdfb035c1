/*
 * Drives a Unity character. Each frame it turns toward a facing target or the last input, feeds
 * its movement direction to the animation controller, and ticks stats, visuals, buffs and skill
 * actions. Each physics step it tracks grounding and fall distance, while AddInput turns a
 * direction plus decaying external forces into Rigidbody velocity. TakeDamage hands mitigation to
 * the stats controller, then sends the result to world notifications, floating text, knockback,
 * camera shake and enemy registration. Init must run before Update, FixedUpdate or any register,
 * buff or damage call, because it creates the lists, controllers and events those calls use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Controllers;
using CyroRia.Enviroment;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;

namespace CyroRia.Characters
{
    /// <summary>
    /// Implements ITarget. IsPlayer tests for the S_Player_Character subtype, and that test picks
    /// the physics layer, decides which side is an enemy and gates the player-only feedback.
    /// </summary>
    public class S_Character : MonoBehaviour, ITarget
    {
        #region Serialized Fields
        [SerializeField]
        protected Rigidbody rb;
        [SerializeField]
        protected CapsuleCollider capsuleCollider;
        [SerializeField]
        protected S_AnimationController animationController;
        [SerializeField]
        protected S_CharacterVisuals visuals;
        /// <summary>
        /// Typed as a plain ScriptableObject. JumpToLocation accepts only an SO_JumpTrajectory or
        /// an SO_EventBasedJump here, and returns null for anything else, including an unset field.
        /// </summary>
        [SerializeField]
        protected ScriptableObject jumpingConfig;
        /// <summary>
        /// Init copies these straight into registeredAllies without going through RegisterAlly. No
        /// ally events fire, and the allies do not register this character back.
        /// </summary>
        [SerializeField]
        protected List<S_Character> startingAllies;
        #endregion

        #region Unserialized fields
        /// <summary>
        /// Init creates this only when a subclass has not already assigned one, so an override can
        /// set its own controller before calling base.Init.
        /// </summary>
        protected S_StatsController statsController;
        protected S_SkillsController skillsController;

        /// <summary>
        /// Filled by RegisterEnemy and emptied on death. InCombat, InBossFight and the combat
        /// visuals all read whether it holds any entries.
        /// </summary>
        protected List<S_Character> registeredEnemies;
        protected List<S_Character> registeredAllies;

        /// <summary>
        /// Init always replaces these with new instances, so any listener attached before Init is
        /// dropped.
        /// </summary>
        public UnityCharacterEvent OnEnemyRegistered;
        public UnityCharacterEvent OnEnemyUnregistered;
        public UnityCharacterEvent OnAllyRegistered;
        public UnityCharacterEvent OnAllyUnregistered;

        /// <summary>
        /// SetFacingCharacter keeps this as the transform of facingCharacter. While it is set,
        /// rotation aims at it and the animator gets strafing parameters.
        /// </summary>
        protected Transform facingTarget;
        protected S_Character facingCharacter;

        /// <summary>
        /// Horizontal push such as knockback or trap force. AddInput adds it to the Rigidbody
        /// velocity and decays it on each call, and OnCollisionEnter reflects it off surfaces.
        /// </summary>
        protected Vector3 _externalForces;
        /// <summary>
        /// Velocity requested by the last AddInput, before external forces are added. The animation
        /// parameters in Update and the uphill/downhill test in StickToGround also read it.
        /// </summary>
        protected Vector3 desiredVelocity;
        /// <summary>
        /// Horizontal unit vector the body turns toward. RotateTowards eases it toward a new
        /// direction, and Update applies it to the transform.
        /// </summary>
        protected Vector3 lookDirection;
        /// <summary>
        /// Position at the last moving AddInput call or teleport. It is used to measure the
        /// distance passed to OnMovement.
        /// </summary>
        protected Vector3 lastPosition;

        /// <summary>
        /// Die sets this flag and Revive clears it. Alive also reads HP, so this flag alone does
        /// not decide whether the character counts as alive.
        /// </summary>
        protected bool _isDead;

        protected string characterName;
        [HideInInspector]
        public UnityEvent OnAttack, OnAttackCompleted, OnAttackReady, OnClearAttackQueue, OnWindup, OnStunned;
        [HideInInspector]
        public UnityEvent OnSpellBeginCast, OnSpellWindup, OnSpellCast, OnSpellCastAnimEnd;
        [HideInInspector]
        public UnityEvent OnCritScored, OnBlock, OnDodge, OnStep;
        [HideInInspector]
        public UnityEvent OnDashStart, OnDashEnd;
        [HideInInspector]
        public UnityEvent OnOffhandStart, OnOffhandEnd;
        [HideInInspector]
        public UnityEvent<float> OnMovement;
        [HideInInspector]
        public UnityEvent<float> OnStationary;
        [HideInInspector]
        public UnityEvent<S_BaseBuffInstance, S_Character> OnBuffCast;
        [HideInInspector]
        public UnityEvent<S_BaseBuffInstance> OnBuffGained;
        [HideInInspector]
        public UnityEvent<S_BaseBuffInstance> OnBuffRemoved;
        [HideInInspector]
        public UnityEvent<S_Damage, float> OnDamageReceived;
        [HideInInspector]
        public UnityEvent<S_Damage, S_Character, float> OnDamageDealt;
        [HideInInspector]
        public UnityEvent<S_Character> OnEnemyKilled;
        [HideInInspector]
        public UnityEvent OnJumpLanded, OnRevive;
        [HideInInspector]
        public UnityEvent OnAttackLanded, OnAttackBlocked, OnAttackDodged;
        public UnityEvent<S_AreaGrow> OnAreaHitSpawned;
        #region Buffs and Impacts
        public List<S_BaseBuffInstance> ActiveBuffs;
        #endregion

        #region Combat States
        public UnityEvent OnDeath;
        public UnityEvent OnCombatEnter, OnCombatLeave;
        #endregion

        #region Misc
        [HideInInspector]
        public UnityEvent<Vector3, Vector3> OnTeleported;
        //Stationary
        private bool _stationary;
        /// <summary>
        /// Fall distance beyond which IsFalling turns true. From then on IsGrounded skips its
        /// sphere cast and returns false until the fall distance is reset.
        /// </summary>
        private const float FALLING_START_DISTANCE = 3;
        private const float RAYCAST_RADIUS_OVERRIDE = 1;
        /// <summary>
        /// Besides padding the ground sphere cast, this 0.1 also serves as the minimum squared
        /// length for applying a look direction and the minimum input length that changes facing.
        /// </summary>
        private const float RAYCAST_STEP_HEIGHT = 0.1f;
        private const float MAX_DOWNHILL_SLOPE = 45;
        private const float MAX_UPHILL_SLOPE = 45;
        /// <summary>
        /// Ground slope in degrees beyond which StickToGround makes the character slide.
        /// </summary>
        private const float SLIDING_ANGLE_THRESHOLD = 50;
        /// <summary>
        /// While dead, Update clears buff visuals every frame until the timer passes this many
        /// seconds.
        /// </summary>
        private float _vfxClearingThreshold = 1;
        private float _vfxClearingTimer;
        /// <summary>
        /// Non-null for the length of a jump. Jumping reads it, and JumpLanded clears it.
        /// </summary>
        protected S_JumpTrajectoryInstance jumpInstance;

        /// <summary>
        /// FixedUpdate writes this from the sphere cast; OverrideGrounded and SnapToGround can also
        /// write it directly. AddInput ignores steering while it is false.
        /// </summary>
        public bool isGrounded;
        /// <summary>
        /// Hit from the latest successful ground sphere cast. StickToGround reads its normal to
        /// decide whether to slide.
        /// </summary>
        protected RaycastHit _lastGroundHit;
        /// <summary>
        /// Height of the last ground contact. Fall distance is measured from here, which is why
        /// Teleport and landings reset it.
        /// </summary>
        protected float _lastGroundedHeight;
        private bool _wasGrounded;
        /// <summary>
        /// Used in two ways: as the fall distance beyond which StickToGround stops snapping, and as
        /// the 0.3 share of max HP dealt by a fall of 8 to 15.
        /// </summary>
        private const float MAX_STEP_SIZE = 0.3f;
        /// <summary>
        /// Fall-distance tiers for CalculateFallDamage: up to 8 deals no damage, up to 15 deals 0.3
        /// of max HP, up to 25 deals half of max HP, and anything longer kills.
        /// </summary>
        private const float FALL_DAMAGE_TRESHOLD_1 = 8;
        private const float FALL_DAMAGE_TRESHOLD_2 = 15;
        private const float FALLING_DIES_AT = 25;
        /// <summary>
        /// Height dropped since _lastGroundedHeight. FixedUpdate computes it while airborne, and
        /// jumps and landings zero it.
        /// </summary>
        private float _distanceFalling;
        /// <summary>
        /// One-shot flag. AllowSoftLanding sets it, and the next CalculateFallDamage call clears
        /// it.
        /// </summary>
        private bool _allowSoftLanding;
        /// <summary>
        /// AddInput stores this before any stun or death check, so facing can follow input even
        /// while the character cannot move.
        /// </summary>
        private Vector3 _lastInputProvided;
        /// <summary>
        /// Countdown of AddInput calls during which vertical velocity is zeroed. It is reset to 3
        /// while dashing, so it runs on for a few calls after a dash ends.
        /// </summary>
        private int _paddingForDash;
        #region Sliding
        /// <summary>
        /// Lets StickToGround restart the slide at speed 2 only on the first sliding step.
        /// </summary>
        private bool _wasPreviouslySliding;
        private float _slidingSpeed;
        #endregion
        /// <summary>
        /// Set of distinct status effects, maintained by AddBuff and RemoveBuff. The Is... getters
        /// do not use it; they scan ActiveBuffs directly.
        /// </summary>
        private List<StatusEffect> _statusEffectsApplied = new();
        /// <summary>
        /// Despite its name, UpdateDeltaTime assigns the current frame's deltaTime here rather than
        /// summing it. Subclasses can override how it is set.
        /// </summary>
        protected float _accumulatedDeltaTime;
        #endregion

        /// <summary>
        /// Multiplier on delta time for the rotation slerp. Init sets it to 5.
        /// </summary>
        protected float _rotationSpeed;
        /// <summary>
        /// Set at the very start of Init. Subclasses can override the Initialized getter.
        /// </summary>
        protected bool initialized;

        #endregion

        #region Getters
        /// <summary>
        /// Each status getter scans ActiveBuffs for a buff carrying that StatusEffect, so the cost
        /// grows with the number of active buffs.
        /// </summary>
        public bool IsBurning { get { return HasStatusEffect(StatusEffect.Burning); } }
        public bool IsChilled { get { return HasStatusEffect(StatusEffect.Chilled); } }
        public bool IsFrozen { get { return HasStatusEffect(StatusEffect.Frozen); } }
        public bool IsStunned { get { return HasStatusEffect(StatusEffect.Stunned); } }
        public bool IsUnstunnable { get { return HasStatusEffect(StatusEffect.Unstunnable); } }

        public bool IsPoisoned { get { return HasStatusEffect(StatusEffect.Poisoned); } }
        public bool IsShrouded { get { return HasStatusEffect(StatusEffect.Shrouded); } }

        public bool IsBlind { get { return HasStatusEffect(StatusEffect.Blind); } }
        public bool IsBleeding { get { return HasStatusEffect(StatusEffect.Bleeding); } }

        public bool IsBlocking { get { if (animationController == null) return false; return animationController.IsBlocking; } }

        public bool IsPlayer { get { return this is S_Player_Character; } }
        public virtual bool IsElite { get { return false; } }
        public virtual bool IsBoss { get { return false; } }
        public virtual bool HasShield { get { return false; } }
        /// <summary>
        /// True once the drop from _lastGroundedHeight exceeds 3; for example, 4 below the last
        /// ground height counts as falling.
        /// </summary>
        public virtual bool IsFalling { get { return _distanceFalling > FALLING_START_DISTANCE; } }
        public virtual bool IsVisible { get { return true; } }
        /// <summary>
        /// A character without a Rigidbody counts as ephemeral. Velocity and IsGrounded check rb
        /// for null for this case.
        /// </summary>
        public virtual bool IsEphemeral { get { return rb == null; } }
        public string CharacterName { get { return characterName; } }
        /// <summary>
        /// Dash and Charge buffs both count as dashing.
        /// </summary>
        public bool IsDashing { get { return HasBuffOfType(BuffType.Dash) || HasBuffOfType(BuffType.Charge); } }
        public Vector3 Velocity { get { if (rb == null) return Vector3.zero; return rb.linearVelocity; } }

        public Vector3 ForwardDirection { get { return transform.forward; } }
        public bool Jumping { get { return jumpInstance != null; } }
        public S_JumpTrajectoryInstance JumpInstance { get { return jumpInstance; } }
        public virtual bool Initialized { get { return initialized; } }

        public Collider Collider { get { return capsuleCollider; } }
        public float CapsuleHeight { get { return capsuleCollider.height; } }
        public float ColliderRadius { get { return capsuleCollider.radius; } }
        /// <summary>
        /// Returns the capsule centre in world space, or falls back to the visuals' chest transform
        /// when no capsule is assigned.
        /// </summary>
        public Vector3 ColliderCenter
        {
            get
            {
                if (capsuleCollider != null)
                    return capsuleCollider.transform.TransformPoint(capsuleCollider.center);
                else
                    return Chest.position;
            }
        }

        public bool InCombat
        {
            get
            {
                return registeredEnemies != null && registeredEnemies.Count > 0;
            }
        }
        /// <summary>
        /// True when any registered enemy reports IsBoss.
        /// </summary>
        public bool InBossFight
        {
            get
            {
                if (registeredEnemies != null && registeredEnemies.Count > 0)
                {
                    for (int i = 0; i < registeredEnemies.Count; i++)
                    {
                        if (registeredEnemies[i].IsBoss) return true;
                    }
                }
                return false;
            }
        }
        public List<S_Character> RegisteredEnemies { get { return registeredEnemies; } }

        public Transform FacingTarget
        {
            get
            {
                return facingTarget;
            }
        }

        public S_Character FacingCharacter
        {
            get
            {
                return facingCharacter;
            }
        }

        /// <summary>
        /// All three must hold: not flagged dead, a stats controller present, and HP above zero.
        /// </summary>
        public virtual bool Alive { get { return _isDead == false && statsController != null && statsController.CurrentHP > 0; } }
        public List<S_Character> Allies { get { return registeredAllies; } }
        public S_StatsController Stats { get { return statsController; } }
        public S_SkillsController Skills { get { return skillsController; } }
        public virtual int SelectedAttackIndex { get { return 0; } }
        public virtual bool CanAttackWhileMoving { get { return true; } }
        /// <summary>
        /// Counts as attacking when either the animator or the stats controller reports an attack,
        /// so Attack refuses while either one is busy.
        /// </summary>
        public virtual bool IsAttacking
        {
            get
            {
                if (animationController == null) return false;
                return animationController.IsAttacking || statsController.IsAttacking;
            }
        }
        public virtual bool IsCasting
        {
            get
            {
                if (animationController == null) return false;
                return animationController.IsCasting;
            }
        }
        public virtual bool Stationary { get { return _stationary; } }
        /// <summary>
        /// Reads the current attack from the stats controller, so Init must have run first.
        /// </summary>
        public virtual float AttackCooldownProgress { get { return Stats.CurrentAttack.CooldownProgress; } }

        /// <summary>
        /// The offset is not normalised, so 0.4 is a distance along forward rather than an angle. A
        /// point 2 units straight ahead gives 2 and passes; one 0.3 units straight ahead gives 0.3
        /// and fails.
        /// </summary>
        public virtual bool PointInFrontOfCharacter(Vector3 point)
        {
            return Vector3.Dot(transform.forward, (point - transform.position)) > 0.4f;
        }

        public void OnHit(S_Character instigator, DamageType dominantDamageType, SkillType skillType = SkillType.None)
        {

        }

        /// <summary>
        /// Prefers the head, then the chest, then the character's own position, so floating numbers
        /// still appear without visuals.
        /// </summary>
        public Vector3 DamageNumberAnchorPosition { get { if (visuals == null) return transform.position; if (visuals.Head != null) return visuals.Head.position; if (visuals.Chest != null) return visuals.Chest.position; return transform.position; } }

        public virtual int HPNotches { get { return 3; } }
        public Rigidbody Rigidbody { get { return rb; } }
        public S_CharacterVisuals CharacterVisuals { get { return visuals; } }
        public S_AnimationController AnimationController { get { return animationController; } }
        public Transform Head { get { return visuals.Head; } }
        public Transform Chest { get { return visuals.Chest; } }
        public Transform Overhead { get { return visuals.Overhead; } }
        #endregion

        #region Plugins
        #endregion

        #region Initialization
        /// <summary>
        /// Initialize in an overriden version of this function
        /// Different between Enemy and Player
        /// </summary>
        public virtual void Init()
        {
            // Set before anything else here, so Initialized reads true even while the rest of Init
            // is still running.
            initialized = true;

            animationController?.Init(this);
            visuals?.Init(this, reactToEvents: true);
            
            // These events and lists are always replaced, which drops earlier listeners. Events
            // further down that are guarded by a null check keep theirs.
            OnEnemyRegistered = new();
            OnEnemyUnregistered = new();
            registeredEnemies = new();
            OnAllyRegistered = new();
            OnAllyUnregistered = new();
            registeredAllies = new();
            // startingAllies must already be filled at this point; SetStartingAllies only affects
            // Init calls made after it.
            foreach(S_Character character in startingAllies)
            {
                registeredAllies.Add(character);
            }

            lookDirection = transform.forward;

            if (statsController == null)
            {
                statsController = new(this);
            }
            if(skillsController == null)
            {
                skillsController = new(this);
            }
            
            // ClearBuffs and InterruptAttack run whenever OnDeath fires, and Die fires it before
            // setting _isDead.
            if(OnDeath == null) OnDeath = new();
            OnDeath.AddListener(ClearBuffs);
            OnDeath.AddListener(InterruptAttack);

            if(OnCombatEnter == null) OnCombatEnter = new();
            if(OnCombatLeave == null) OnCombatLeave = new();
            if(OnRevive == null) OnRevive = new();

            // The stats controller detects death, and Die runs from this event.
            statsController.OnDeath.AddListener(Die);

            // Spell animation events are routed back through the character's own On... handlers,
            // which ignore them once the character is not alive.
            animationController?.OnSpellCast.AddListener(() => { OnSpellAnim(); });
            animationController?.OnSpellWindup.AddListener(() => { OnSpellWindupEffect(); });
            animationController?.OnSpellCastAnimEnd.AddListener(() => { OnSpellAnimEnd(); });
            animationController?.OnStep.AddListener(() => { OnStep.Invoke(); });

            statsController.OnStatsChanged.AddListener(OnStatsChanged);

            if (OnOffhandStart == null) OnOffhandStart = new();
            if (OnOffhandEnd == null) OnOffhandEnd = new();

            if (OnAttack == null) 
                OnAttack = new();

            if (OnAttackCompleted == null) 
                OnAttackCompleted = new();

            if (OnAttackReady == null) 
                OnAttackReady = new();

            if (OnWindup == null) 
                OnWindup = new();

            if (OnStunned == null)
                OnStunned = new();

            if (OnClearAttackQueue == null)
                OnClearAttackQueue = new();

            // Uses the AnimationController property, which returns the same field, so a missing
            // controller simply skips this hookup.
            AnimationController?.OnAttackDone.AddListener(() => { OnClearAttackQueue.Invoke(); });

            OnSpellBeginCast = new();
            OnSpellCast = new();
            OnSpellCastAnimEnd = new();
            OnCritScored = new();
            OnBlock = new();
            OnDodge = new();

            OnMovement = new();
            OnStationary = new();
            OnBuffCast = new();
            OnBuffGained = new();
            OnBuffRemoved = new();
            OnDamageReceived = new();
            OnDamageDealt = new();
            OnEnemyKilled = new();
            OnStep = new();
            OnAreaHitSpawned = new();
            OnAttackLanded = new();
            OnAttackBlocked = new();
            OnAttackDodged = new();
            OnTeleported = new();

            _rotationSpeed = 5;

            if (OnDashStart == null) OnDashStart = new();
            if (OnDashEnd == null) OnDashEnd = new();

            ActiveBuffs = new();

            // Seeding these from the spawn position makes the first OnMovement distance and the
            // first fall measurement relative to where the character starts.
            lastPosition = transform.position;
            _lastGroundedHeight = transform.position.y;
        }

        /// <summary>
        /// Heals the character and makes it ready for combat
        /// </summary>
        public virtual void Revive()
        {
            // Syncing first makes the physics scene match the transform before HP, animation and
            // layer are restored.
            Physics.SyncTransforms();
            _isDead = false;
            Stats.HealToMaxHealth();
            animationController.Revive();
            OnRevive.Invoke();
            // Moves the collider hierarchy back from the Dead layer to Player or Enemies,
            // depending on IsPlayer.
            if(IsPlayer)
            {
                if(capsuleCollider != null)
                {
                    capsuleCollider.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Player"));
                }
            }
            else
            {
                if (capsuleCollider != null)
                {
                    capsuleCollider.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Enemies"));
                }
            }
        }

        /// <summary>
        /// Teleport without making the teleportation break any physics or weird stuff
        /// </summary>
        /// <param name="newPosition"></param>
        public void Teleport(Vector3 newPosition)
        {
            // The old position is captured before the move so OnTeleported listeners receive both
            // ends.
            Vector3 _old = transform.position;
            transform.position = newPosition;
            // Pushes the new transform to physics at once so casts in the same frame see it.
            // Resetting lastPosition and _lastGroundedHeight keeps the teleport from counting as
            // movement distance or as a fall.
            Physics.SyncTransforms();
            lastPosition = newPosition;
            _lastGroundedHeight = newPosition.y;
            OnTeleported.Invoke(_old, newPosition);
        }
        #endregion

        protected virtual void UpdateDeltaTime()
        {
            _accumulatedDeltaTime = Time.deltaTime;
        }

        #region Update Behavior
        /// <summary>
        /// Each frame, a dead character only ticks its visuals. A living one turns, updates its
        /// animation direction, then ticks stats, visuals, buffs and skill actions in that order.
        /// </summary>
        protected virtual void Update()
        {
            UpdateDeltaTime();
            
            // For about one second after dying, buff visuals are cleared every frame; after that
            // only the visuals tick.
            if (_isDead)
            {
                if(_vfxClearingTimer <= _vfxClearingThreshold)
                {
                    _vfxClearingTimer += _accumulatedDeltaTime;
                    visuals?.ClearAllBuffVisuals();
                }
                visuals?.Tick(_accumulatedDeltaTime);
                return;
            }

            // Combat visuals follow InCombat, that is, whether any enemy is registered.
            visuals?.SetInCombat(InCombat);

            // Frozen or stunned characters keep their facing and their last animation parameters.
            if (!IsFrozen && !IsStunned)
            {
                RotateTowardsFacingTarget();
                // The transform is oriented only when the look direction is long enough, which
                // keeps Quaternion.LookRotation from receiving a zero vector.
                if (lookDirection.sqrMagnitude > RAYCAST_STEP_HEIGHT)
                {
                    transform.rotation = Quaternion.LookRotation(lookDirection);
                    Physics.SyncTransforms();
                }

                //Check if facing target for forward back animation
                if (facingTarget == null)
                {
                    // Without a target, only forward speed feeds the blend: an upward Vector2
                    // whose length is the desired move minus external forces.
                    animationController?.SetDirectionalParameters(((desiredVelocity - _externalForces)).magnitude * Vector2.up);
                }
                else
                {
                    // With a target, the horizontal move is split into right and forward parts
                    // relative to the body. Moving straight sideways at speed s gives (s, 0),
                    // which drives strafing.
                    Vector3 actualMoveDir = Vector3.ProjectOnPlane(desiredVelocity - _externalForces, Vector3.up);
                    float forwardDot = Vector3.Dot(actualMoveDir, transform.forward);
                    float rightDot = Vector3.Dot(actualMoveDir, transform.right);
                    animationController?.SetDirectionalParameters(new Vector2(rightDot, forwardDot));
                }
            }

            // Skill actions tick after buffs, so they see the buff changes made this frame.
            statsController.Tick(_accumulatedDeltaTime);
            visuals?.Tick(_accumulatedDeltaTime);
            TickBuffs();          
            Skills.TickActions(_accumulatedDeltaTime);
        }

        /// <summary>
        /// Signals the start of a dash and optionally plays the dash animation
        /// </summary>
        public void DashStart(bool setAnimation)
        {
            // The event fires before the optional animation, so listeners run even when the
            // animation is skipped.
            OnDashStart.Invoke();
            if(setAnimation)
                animationController.Dash(true);
        }

        /// <summary>
        /// Signals the end of a dash and stops the dash animation
        /// </summary>
        public void DashEnd()
        {
            OnDashEnd.Invoke();
            animationController.Dash(false);
        }

        /// <summary>
        /// Sets the animator block state to true
        /// </summary>
        public virtual void StartUsingOffhand()
        {
            animationController.Block(true);
        }

        /// <summary>
        /// Sets the animator block state to false
        /// </summary>
        public virtual void StopUsingOffhand()
        {
            animationController.Block(false);
        }

        /// <summary>
        /// Finds the angle to rotate to
        /// </summary>
        /// <returns>The new direction normal</returns>
        protected virtual Vector3 RotateTowardsFacingTarget()
        {
            // Priority is the facing target first, then the last input if it is longer than 0.1;
            // otherwise the current look direction is kept.
            Vector3 _newDirection = lookDirection;

            if (facingTarget != null)
            {
                _newDirection = Vector3.ProjectOnPlane((facingTarget.position - transform.position), Vector3.up).normalized;
            }
            else if (_lastInputProvided.magnitude > RAYCAST_STEP_HEIGHT)
            {
                // Input is flattened onto the horizontal plane, so vertical components never tilt
                // the character.
                _newDirection = Vector3.ProjectOnPlane(_lastInputProvided, Vector3.up).normalized;
            }
            RotateTowards(_newDirection);

            return lookDirection;
        }

        /// <summary>
        /// Overridable rotation
        /// </summary>
        /// <param name="newDirection"></param>
        public virtual void RotateTowards(Vector3 newDirection)
        {
            // The slerp fraction is delta time times _rotationSpeed. At 60 frames per second and
            // speed 5 that is about 0.083 of the remaining angle per frame. The result is
            // flattened and renormalised so lookDirection stays horizontal.
            lookDirection = Vector3.Slerp(lookDirection, newDirection, _accumulatedDeltaTime * _rotationSpeed);
            lookDirection = Vector3.ProjectOnPlane(lookDirection, Vector3.up).normalized;
        }

        /// <summary>
        /// Stops any current attacks
        /// </summary>
        public virtual void InterruptAttack()
        {
            if (animationController == null) return;
            if(animationController.IsAttacking)
            {
                animationController?.InterruptAttack();
            }
        }

        /// <summary>
        /// Tries to run an attack and returns whether it was ran
        /// </summary>
        /// <returns></returns>
        public virtual bool Attack()
        {
            // Returns whether the stats controller actually entered an attack, not merely that
            // StartAttack was called.
            if (!Alive) return false;
            if (IsAttacking) return false;
            statsController.StartAttack();
            return statsController.IsAttacking;
        }

        /// <summary>
        /// Attacks according to the AttackData and index received
        /// </summary>
        /// <param name="attackIndex"></param>
        /// <returns></returns>
        public virtual bool Attack(int attackIndex)
        {
            if (!Alive) return false;
            if (IsAttacking) return false;
            statsController.StartAttack(attackIndex);
            return statsController.IsAttacking;
        }
        
        /// <summary>
        /// Runs an spell
        /// </summary>
        /// <param name="spellIndex"></param>
        /// <returns></returns>
        public virtual bool CastSpell(int spellIndex)
        {
            if (!Alive)
                return false;

            // Readiness comes from the skill at this index in the skills controller.
            if (!skillsController.ActiveSkills[spellIndex].IsReady)
                return false;

            if (animationController.IsCasting)
                return false;

            // Only the start is signalled here. Windup, cast and end follow from the animation
            // controller's events wired in Init.
            OnSpellBeginCast.Invoke();
            animationController?.CastSpell(spellIndex);
            return true;
        }

        public void OnStatsChanged(StatType statType)
        {
            if(statType == StatType.AttackSpeed)
            {
                animationController?.SetAnimAttackSpeed(statsController.CalculateAttackSpeed());
            }
        }

        /// <summary>
        /// Does The Windup Effect
        /// </summary>
        public virtual void OnSpellWindupEffect()
        {
            if (!Alive) return;
            OnSpellWindup.Invoke();
        }

        /// <summary>
        /// Executes When the Animation Execution Happens
        /// </summary>
        public virtual void OnSpellAnim()
        {
            if (!Alive) return;
            OnSpellCast.Invoke();
        }

        /// <summary>
        /// Does The Cooldown Effect
        /// </summary>
        public virtual void OnSpellAnimEnd()
        {
            if (!Alive) return;
            OnSpellCastAnimEnd.Invoke();
        }
        /// <summary>
        /// Jump with the assigned parabola/event based trajectory object
        /// </summary>
        /// <param name="position"></param>
        public virtual S_JumpTrajectoryInstance JumpToLocation(Vector3 position)
        {
            // Without visuals no jump starts and null is returned, the same result as an unknown
            // config type.
            if(visuals == null)
            {
                return null;
            }

            // The concrete config type picks the trajectory; the event-based kind also receives
            // this character.
            if(jumpingConfig is SO_JumpTrajectory)
            {
                jumpInstance = (jumpingConfig as SO_JumpTrajectory).CreateInstance(transform.position, position);
            }
            else if(jumpingConfig is SO_EventBasedJump)
            {
                jumpInstance = (jumpingConfig as SO_EventBasedJump).CreateInstance(this, transform.position, position);
            }
            else
            {
                return null;
            }
            // The trajectory's own event reports the landing, and OnCollisionEnter can also end
            // the jump early.
            jumpInstance.OnLanded.AddListener(JumpLanded);
            animationController?.Jump();
            return jumpInstance;
        }

        /// <summary>
        /// Adds external force that will be applied on next fixed update and considered for height, like knockback
        /// </summary>
        /// <param name="force"></param>
        public void AddExternalForce(Vector3 force)
        {
            // Forces accumulate here until AddInput blends them into velocity.
            _externalForces += force;
        }

        /// <summary>
        /// Apply damage the player took from the environment (not reducible by a shield)
        /// </summary>
        /// <param name="instances"></param>
        public void TakeEnvironmentDamage(List<S_DamageRange> instances)
        {
            // Wraps the ranges into an S_Damage with no knockback, the Environment flag and no
            // skill, then sends it through the full TakeDamage path. The outcome flags are
            // discarded.
            bool crit, dodged, blocked;
            TakeDamage(
                new S_Damage(
                    this, 
                    instances.ToArray(), 
                    0, 
                    Vector3.zero, 
                    false, 
                    DamageFlag.Environment, 
                    SkillType.None),
                out crit,
                out dodged, 
                out blocked);
        }

        /// <summary>
        /// Allows landings to not damage this character; Should be used inside spell animations to have 'soft landings' at any height
        /// allowed once per landing and consumed when fall damage is calculated.
        /// </summary>
        public void AllowSoftLanding()
        {
            _allowSoftLanding = true;
        }

        private float CalculateFallDamage()
        {
            // fallAmount is the drop from the last grounded height; for example, 20 down to 8
            // gives 12. It is also written to _distanceFalling.
            float height = transform.position.y;
            float fallAmount = _lastGroundedHeight - height;
            _distanceFalling = fallAmount;
            // A soft landing is consumed here, so it covers exactly one call regardless of height.
            if (_allowSoftLanding)
            {
                _allowSoftLanding = false;
                return 0;
            }
            if (fallAmount <= FALL_DAMAGE_TRESHOLD_1) return 0;           //no damage below 8m;
            if(fallAmount <= FALL_DAMAGE_TRESHOLD_2 && fallAmount >= FALL_DAMAGE_TRESHOLD_1)   //30% hp damage from falling 8m - 15m
            {
                // A fall between 8 and 15 returns MaxHitPoints times 0.3; for example, 60 for 200
                // max HP.
                return statsController.MaxHitPoints * MAX_STEP_SIZE;
            }
            if(fallAmount <= FALLING_DIES_AT && fallAmount >= FALL_DAMAGE_TRESHOLD_2)         //50% hp from falling 15m - 25m
            {
                return statsController.MaxHitPoints * 0.5f;
            }
            // Beyond 25, the stats controller is told to die, and full max HP is also returned as
            // damage.
            Stats.Die(SkillType.None, DamageType.True);                     //kills instantly from 25m+
            return statsController.MaxHitPoints;
        }
        /// <summary>
        /// Receives damage and showcases it if it does not fully block or fully dodge it
        /// </summary>
        /// <param name="damageInstance"></param>
        public void TakeDamage(S_Damage damageInstance)
        {
            TakeDamage(damageInstance, out _, out _, out _);
        }

        /// <summary>
        /// Returns whether any damage was actually taken (could have been fully blocked or dodged)
        /// </summary>
        public bool TakeDamage(S_Damage damageInstance, out bool crit, out bool dodged, out bool fullBlock)
        {
            // All outputs start false so the early returns report no crit, dodge or block.
            crit = dodged = fullBlock = false;
            if (statsController == null) return false;
            //Do not take damage when already dead
            if (!Alive) return false;

            // The stats controller performs mitigation and the crit and dodge rolls; this method
            // only handles the consequences.
            S_DamageInstance[] _damages = statsController.TakeDamage(damageInstance, out crit, out bool _blocked, out dodged);
            // The call counts as a no-op only when there are no damage instances and neither a
            // block nor a dodge happened.
            if(_damages == null && _blocked == false && dodged == false) { return false; }

            // Process regular damage when not dodged
            if (!dodged)
            {
                // _total drives the block check, floating text, hit flash, damage event and camera
                // shake below.
                float _total = _damages.Total();
                if (_damages != null)
                {
                    for (int i = 0; i < _damages.Length; i++)
                    {
                        // Only instances whose amount rounds up to at least 1 are reported to the
                        // world manager; 0.2 is reported, 0 is not.
                        if (Mathf.CeilToInt(_damages[i].Amount) > 0)
                        {
                            S_WorldManager.DamageTaken(this, _damages[i], damageInstance.OwnerSkill, damageInstance.Flags);
                        }
                    }
                }

                // A block counts as full when less than 0.5 damage got through.
                fullBlock = _blocked && _total < 0.5f;

                //Crit
                if (crit)
                {
                    // The crit event fires on the attacker, not on this character.
                    damageInstance.Source.OnCritScored.Invoke();
                }

                //Log Number
                if (_blocked)
                {
                    // On a block, knockback is halved, and blood is spawned only when the
                    // character is moving.
                    OnBlock.Invoke();
                    S_UI_FloatingDisplaysController.ShowBlocked(
                        DamageNumberAnchorPosition,
                        Vector3.up,
                        _total,
                        Mathf.RoundToInt(_total) > 0,
                        IsPlayer,
                        damageInstance.OwnerSkill != SkillType.None);

                    //Add Knockback
                    AddExternalForce((transform.position - damageInstance.DamageOrigin).normalized * damageInstance.KnockbackForce * statsController.CalculateKnockbackResistance() * 0.5f);
                    if (damageInstance.BloodSplatterData != null && !Stationary)
                    {
                        visuals?.SpawnBloodSplatter(damageInstance.BloodSplatterData, Chest.position, crit);
                    }
                }
                else
                {
                    // Unblocked hits show typed damage text, flagged for player source, crit,
                    // skill and damage-over-time, and apply full knockback.
                    S_UI_FloatingDisplaysController.ShowDamageText(
                        DamageNumberAnchorPosition,
                        damageInstance.GetDominantType(),
                        _total,
                        Vector3.up,
                        IsPlayer,
                        damageInstance.Source != null && damageInstance.Source.IsPlayer,
                        crit,
                        damageInstance.OwnerSkill != SkillType.None,
                        damageInstance.Flags.HasFlag(DamageFlag.Dot));

                    //Add Knockback
                    AddExternalForce((transform.position - damageInstance.DamageOrigin).normalized * damageInstance.KnockbackForce * statsController.CalculateKnockbackResistance());
                    if (damageInstance.BloodSplatterData != null)
                    {
                        visuals?.SpawnBloodSplatter(damageInstance.BloodSplatterData, Chest.position, crit);
                    }
                }

                // Damage-over-time ticks never flash the model.
                if(_total > 0.5f && !damageInstance.Flags.HasFlag(DamageFlag.Dot))
                {
                    visuals?.ShowHitFlash();
                }

                //Melee Knockback
                if ((damageInstance.Flags & (DamageFlag.Skill | DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.Projectile)) == 0)
                {
                    // Plain melee hits push the attacker away from this character. The push uses
                    // this character's MeleeAttackerKnockback stat and IncreasedKnockbackForce
                    // multiplier, scaled by the attacker's own knockback resistance.
                    S_Character attacker = damageInstance.Source;
                    if (attacker != null)
                    {
                        float knockbackAmount = Stats.GetStatAmount(StatType.MeleeAttackerKnockback) * Stats.CalculateMultiplier(StatType.IncreasedKnockbackForce);

                        Vector3 direction = (damageInstance.Source.transform.position - transform.position).normalized;
                        attacker.AddExternalForce(direction * knockbackAmount * attacker.statsController.CalculateKnockbackResistance());
                    }
                }

                //Invokes Damage Recieved Event
                // Invoke only on hits
                if (_total > 0.5f)
                {
                    // Listeners are told only of hits above 0.5 damage, so fully blocked hits stay
                    // silent here.
                    OnDamageReceived.Invoke(damageInstance, _total);
                }

                //Player Visuals
                if (IsPlayer)
                {
                    if ((damageInstance.Flags & DamageFlag.Dot) == 0)
                    {
                        // Shake strength is three times the share of max HP lost, capped at 1:
                        // losing 10 of 100 gives 0.3, and losing 40 of 100 gives 1.
                        S_CameraController.ShakeCamera(Mathf.Clamp01(_total / statsController.MaxHitPoints * 3), 0.5f);
                    }
                    // Rumble uses the raw total for both motors, damage-over-time ticks included.
                    S_InputManager.StartRumble(_total, _total, 0.5f);
                }
            }
            // Dodged hit - show the evade display instead of damage text
            else
            {
                S_UI_FloatingDisplaysController.ShowDodged(
                    DamageNumberAnchorPosition,
                    Vector3.up,
                    IsPlayer);
            }

            // The source becomes an enemy even on dodges and blocks. RegisterEnemy rejects null,
            // self, dead and ghost sources.
            RegisterEnemy(damageInstance.Source);
            return true;
        }

        public void HealToFullHP()
        {
            statsController.HealToMaxHealth();
        }

        public void Heal(float amount)
        {
            statsController.Heal(amount);
        }

        protected virtual void Die(EnemyDeathData e)
        {
            // Order matters: OnDeath listeners such as ClearBuffs and InterruptAttack run before
            // the enemy lists are cleared and before _isDead is set.
            OnDeath.Invoke();
            // Each registered enemy drops this character, which may fire that enemy's
            // OnCombatLeave.
            for (int i = 0; i < registeredEnemies.Count; i++)
            {
                registeredEnemies[i].UnregisterEnemy(this);
            }
            registeredEnemies.Clear();
            facingTarget = null;
            facingCharacter = null;
            animationController?.SetDead();
            // Setting the flag switches Update to its dead branch from the next frame.
            _isDead = true;
            if (capsuleCollider != null)
            {
                capsuleCollider.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Dead"));
            }
            if(rb != null)
            {
                // Y rotation is frozen in addition to any existing constraints.
                rb.constraints |= RigidbodyConstraints.FreezeRotationY;
            }
            //Rumble
            S_InputManager.StopRumble();
        }


        /// <summary>
        /// Adds a buff with a set duration, magnitude and origin
        /// </summary>
        /// <param name="buff"></param>
        public virtual void AddBuff(S_BaseBuffInstance buff)
        {
            // The caster is notified of the cast before the target stores the buff.
            buff.BuffCaster.OnBuffCast.Invoke(buff, this);
            // Dash buffs go to the front of the list, so they tick first and GetBuffOfType finds
            // them first.
            if (buff.BuffType == BuffType.Dash)
                ActiveBuffs.Insert(0, buff);
            else ActiveBuffs.Add(buff);
            if (!_statusEffectsApplied.Contains(buff.StatusEffect))
            {
                _statusEffectsApplied.Add(buff.StatusEffect);
            }
            OnBuffGained.Invoke(buff);
            // A stun interrupts the current attack before any listener sees OnStunned.
            if(buff.BuffType == BuffType.Stunned)
            {
                animationController?.InterruptAttack();
                OnStunned.Invoke();
            }
            UpdateStatusesVisualization();
        }

        public bool HasBuff(S_BaseBuffInstance buff)
        {
            return ActiveBuffs.Contains(buff);
        }

        /// <summary>
        /// Removes a buff
        /// </summary>
        /// <param name="buff"></param>
        public virtual bool RemoveBuff(S_BaseBuffInstance buff)
        {
            if (!HasBuff(buff)) 
                return false;
            // The buff leaves the list before OnBuffRemoved and the visual refresh, so both see
            // the state after removal.
            ActiveBuffs.Remove(buff);
            OnBuffRemoved.Invoke(buff);
            UpdateStatusesVisualization();
            // A status stays tracked while another buff still carries it.
            if (!HasStatusEffect(buff.StatusEffect) && _statusEffectsApplied.Contains(buff.StatusEffect))
            {
                _statusEffectsApplied.Remove(buff.StatusEffect);
            }
            return true;
        }

        /// <summary>
        /// Removes all buffs
        /// </summary>
        public void ClearBuffs()
        {
            // The loop keeps taking the first entry until the list is empty, so each instance's
            // RemoveBuff must take it out of ActiveBuffs.
            while(ActiveBuffs.Count > 0)
            {
                ActiveBuffs[0].RemoveBuff();
            }
        }

        /// <summary>
        /// Force the character to update their visuals to fit current effects and animations
        /// </summary>
        public void UpdateStatusesVisualization()
        {
            if (!Alive) return;
            if (IsBurning)
            {
                visuals?.SetBurning(true);
            }
            else
            {
                visuals?.SetBurning(false);
            }

            if (IsChilled)
            {
                visuals?.SetChilled(true, GetBuffOfType(BuffType.Chilled).CurrentStacks);
            }
            else
            {
                visuals?.SetChilled(false);
            }

            if (IsFrozen)
            {
                animationController?.Freeze();
                visuals?.SetFrozen(true);
            }
            else
            {
                animationController?.Unfreeze();
                visuals?.SetFrozen(false);
            }

            if (Alive)
                animationController?.SetStunned(IsStunned);

            if (IsPoisoned)
            {
                visuals?.SetPoisoned(true);
            }
            else
            {
                visuals?.SetPoisoned(false);
            }

            if (IsShrouded)
            {
                visuals?.SetShrouded(true);
            }
            else
            {
                visuals?.SetShrouded(false);
            }
        }

        protected virtual void TickBuffs()
        {
            // Buffs tick with the frame's _accumulatedDeltaTime from Update, so they advance at
            // frame rate rather than physics rate.
            for(int i = 0; i < ActiveBuffs.Count; i++)
            {
                ActiveBuffs[i].Tick(_accumulatedDeltaTime);
            }
        }

        public bool HasBuffOfType(BuffType type)
        {
            for(int i = 0; i < ActiveBuffs.Count; i++)
            {
                if (ActiveBuffs[i].BuffType == type) return true;
            }
            return false;
        }
        
        public bool HasStatusEffect(StatusEffect type)
        {
            for (int i = 0; i < ActiveBuffs.Count; i++)
            {
                if (ActiveBuffs[i].StatusEffect == type) return true;
            }
            return false;
        }

        public StatusEffect[] GetActiveStatuses()
        {
            // Each status appears once, even when several buffs carry it.
            List<StatusEffect> statuses = new();
            for (int i = 0; i < ActiveBuffs.Count; i++)
            {
                StatusEffect status = ActiveBuffs[i].StatusEffect;
                if (!statuses.Contains(status))
                {
                    statuses.Add(status);
                }
            }
            return statuses.ToArray();
        }

        public S_BaseBuffInstance[] GetBuffsWithStatusEffect(StatusEffect statusEffect)
        {
            List<S_BaseBuffInstance> statuses = new();
            for (int i = 0; i < ActiveBuffs.Count; i++)
            {
                if (ActiveBuffs[i].StatusEffect == statusEffect)
                {
                    statuses.Add(ActiveBuffs[i]);
                }
            }
            return statuses.ToArray();
        }

        public void ClearAllBuffsWithStatusEffect(StatusEffect statusEffect)
        {
            // Iterates a copied array, so instances removing themselves do not disturb the loop.
            foreach (var inst in GetBuffsWithStatusEffect(statusEffect))
            {
                inst.RemoveBuff();
            }
        }

        public void RemoveBuffOfType(BuffType buffType)
        {
            // Only the first buff of that type is removed.
            S_BaseBuffInstance buffInst = GetBuffOfType(buffType);
            if(buffInst != null)
            {
                RemoveBuff(buffInst);
            }
        }

        /// <summary>
        /// Returns whether any active buff absorbs damage
        /// </summary>
        /// <returns></returns>
        public bool HasDamageAbsorbtionBuffs()
        {
            for(int i = 0; i < ActiveBuffs.Count; i++)
            {
                if(ActiveBuffs[i] is S_DamageAbsorptionBuffInstance) 
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Takes Dash Absorption Buffs priority over absorption buffs (shields)
        /// </summary>
        /// <returns></returns>
        public S_DamageAbsorptionBuffInstance GetFirstDamageAbsorbtionBuff()
        {
            // A Dash buff is checked first and returned through as. If it is not an absorption
            // instance the result is null, and the list scan below is not reached.
            S_BaseBuffInstance instance = GetBuffOfType(BuffType.Dash);
            if (instance != null) return instance as S_DamageAbsorptionBuffInstance;

            for (int i = 0; i < ActiveBuffs.Count; i++)
            {
                if (ActiveBuffs[i] is S_DamageAbsorptionBuffInstance)
                    return ActiveBuffs[i] as S_DamageAbsorptionBuffInstance;
            }

            return null;
        }

        /// <summary>
        /// Returns the first active buff of the given type, or null
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public S_BaseBuffInstance GetBuffOfType(BuffType type)
        {
            for (int i = 0; i < ActiveBuffs.Count; i++)
            {
                if (ActiveBuffs[i].BuffType == type) return ActiveBuffs[i];
            }
            return null;
        }
        #endregion
               
        #region Movement
        /// <summary>
        /// Sets the wanted direction for the next physics update
        /// </summary>
        /// <param name="direction">Direction, Projected on the plane</param>
        /// <param name="overrideSpeed">If true, MoveSpeed will be ignored</param>
        public virtual void AddInput(Vector3 direction, bool overrideSpeed = false)
        {
            // Raw input is recorded first so RotateTowardsFacingTarget can still use it.
            _lastInputProvided = direction;
            // A stun or freeze zeroes the direction and stops spin. The rest of the method still
            // runs, so external forces and vertical velocity keep applying.
            if (IsStunned || IsFrozen)
            {
                direction = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            // Dead characters skip all movement; only the input record above is kept.
            if (!Alive) return;
            // While jumping, physics velocity and external forces are discarded, and the transform
            // is placed on the trajectory, advanced by one fixed step per call.
            if (Jumping)
            {
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = Vector3.zero;
                }
                _externalForces = Vector3.zero;

                Vector3 pos = jumpInstance.Tick(Time.fixedDeltaTime);
                transform.position = pos;
                Physics.SyncTransforms();
                return;
            }
            // A charge discards any accumulated knockback.
            if (HasBuffOfType(BuffType.Charge)) _externalForces = Vector3.zero;

            float yVelocity = rb.linearVelocity.y;

            // Airborne characters get no steering. Upward velocity is cut to zero so they cannot
            // keep rising, while falling velocity is left alone.
            if (!isGrounded)
            {
                if (yVelocity > 0)
                {
                    rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
                }
                return;
            }

            // The padding is refreshed to 3 on each dashing call and then decremented. Vertical
            // velocity therefore stays zeroed for two more grounded calls after the dash ends: 3
            // becomes 2 on the last dash call, then 2 becomes 1 and 1 becomes 0.
            if (IsDashing) _paddingForDash = 3;
            if(IsDashing || _paddingForDash > 0)
            {
                yVelocity = 0;
            }
            _paddingForDash--;
            if (!overrideSpeed)
            {
                // Inputs longer than 1 are clamped to unit length so they cannot exceed run speed.
                // With overrideSpeed, the vector is used as a velocity unchanged.
                if (direction.sqrMagnitude > 1f)
                {
                    direction.Normalize();
                }
            }
            // Speed is the current run speed times the MovementSpeed multiplier; for example, 5 ×
            // 1.2 = 6.
            float speed = Stats.CurrentRunSpeed * statsController.CalculateMultiplier(StatType.MovementSpeed);
            if (!overrideSpeed)
                desiredVelocity = direction * speed;
            else desiredVelocity = direction;

            // Lerping toward Vector3.down and then zeroing y decays only the horizontal part. With
            // a 0.02 s fixed step the factor is 0.2, so a push of 10 becomes 8, then 6.4.
            _externalForces = Vector3.Lerp(_externalForces, Vector3.down, Time.fixedDeltaTime * 10);
            _externalForces.y = 0;
            if (!rb.isKinematic)
            {
                rb.linearVelocity = desiredVelocity + _externalForces + (Vector3.up * yVelocity);
            }

            // Below a combined horizontal speed of 0.08 the character counts as stationary;
            // otherwise the distance moved since the last moving call is reported.
            if ((_externalForces + desiredVelocity).magnitude < 0.08f)
            {
                OnStationary.Invoke(Time.fixedDeltaTime);
                _stationary = true;
            } else
            {
                float distanceMoved = (transform.position - lastPosition).magnitude;
                lastPosition = transform.position;
                OnMovement.Invoke(distanceMoved);
                _stationary = false;
            }
        }

        protected virtual void FixedUpdate()
        {
            // Grounding is refreshed once per physics step, before fall tracking uses it.
            isGrounded = IsGrounded();

            // Fall distance resets while staying grounded, after reaching higher ground, or during
            // a jump. On the first grounded step after a descent the values are kept; they reset
            // on the next step, once _wasGrounded is true.
            if (isGrounded)
            {
                //initial jump, remove distance fallen
                if (_wasGrounded || _lastGroundedHeight < transform.position.y || Jumping)
                {
                    _distanceFalling = 0;
                    _lastGroundedHeight = transform.position.y;
                }
            }
            else
            {
                // While airborne, the fall distance is the drop from the last ground height. For
                // example, 10 down to 6.5 gives 3.5, which already makes IsFalling true.
                _distanceFalling = _lastGroundedHeight - transform.position.y;
            }
            _wasGrounded = isGrounded;

            // A jump keeps the last grounded height at the current position, so a jump arc never
            // counts as a fall.
            if (Jumping)
            {
                _distanceFalling = 0;
                _lastGroundedHeight = transform.position.y;
                animationController?.SetIsFalling(false);
            }
            else
            {
                animationController?.SetIsFalling(!isGrounded && IsFalling);
            }
            // Skill fixed actions tick after grounding and fall state are updated.
            skillsController.TickActionsFixed(Time.fixedDeltaTime);
        }

        /// <summary>
        /// Checks distance to ground and blocks fall state if within threshold
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsGrounded()
        {
            // Once falling, no cast is made. Grounding returns only after something resets the
            // fall distance, such as a landing in OnCollisionEnter, a jump, or a teleport.
            if (IsFalling) { return false; }
            // Characters without a Rigidbody or a capsule always count as grounded.
            if (rb == null || capsuleCollider == null)
            {
                return true;
            }

            // With radius 0.5, the sphere starts 0.6 above the origin and sweeps 0.7 down, so its
            // lowest point travels from 0.1 above to 0.6 below the origin. Triggers are ignored,
            // and only the combat manager's walking layers count.
            float rayRadius = capsuleCollider.radius * RAYCAST_RADIUS_OVERRIDE;
            float rayStart = capsuleCollider.radius + RAYCAST_STEP_HEIGHT;
            float rayLength = rayStart + RAYCAST_STEP_HEIGHT;
            //Is grounded check
            if (Physics.SphereCast(transform.position + Vector3.up * rayStart, rayRadius, Vector3.down, out _lastGroundHit, rayLength, S_CombatManager.WalkingLayerMask, QueryTriggerInteraction.Ignore))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forcefully sets the isGrounded state
        /// </summary>
        /// <param name="isGrounded"></param>
        public void OverrideGrounded(bool isGrounded)
        {
            this.isGrounded = isGrounded;
        }

        /// <summary>
        /// Recalculate the isGrounded state immediately, without waiting for next fixed update
        /// </summary>
        public void SnapToGround()
        {
            // Runs the same check FixedUpdate uses and stores the result immediately.
            isGrounded = IsGrounded();
        }

        /// <summary>
        /// Stick to ground and adjust position and orientation
        /// </summary>
        /// <param name="hit"></param>
        protected void StickToGround(RaycastHit hit)
        {
            //Check the angle to the ground to check if we should slip
            if (Vector3.Angle(Vector3.up, _lastGroundHit.normal) > SLIDING_ANGLE_THRESHOLD)
            {
                // Sliding starts at speed 2 on the first sliding step, then gains 9.81 per second
                // up to a cap of 5.
                if (!_wasPreviouslySliding)
                {
                    _slidingSpeed = 2;
                }

                _wasPreviouslySliding = true;
                Quaternion rot = Quaternion.Euler(0, 90, 0);

                // The slip direction is the slope's fall line, found by crossing a horizontal
                // tangent of the slope with its normal. The transform and the velocity both
                // receive the step.
                Vector3 slipDir = Vector3.ProjectOnPlane(_lastGroundHit.normal, Vector3.up);
                slipDir = Vector3.Cross(rot * slipDir.normalized, _lastGroundHit.normal);
                Vector3 slipAmount = slipDir.normalized * _slidingSpeed * Time.fixedDeltaTime;
                transform.position += slipAmount;
                rb.linearVelocity += slipAmount;
                _slidingSpeed += Time.fixedDeltaTime * 9.81f;
                if(_slidingSpeed > 5)
                {
                    _slidingSpeed = 5;
                }
            }
            else
            {
                _wasPreviouslySliding = false;
            }

            // Stationary characters still slide but are not snapped in height.
            if (_stationary) return;
            float rayRadius = capsuleCollider.radius * RAYCAST_RADIUS_OVERRIDE;

            // For a contact at horizontal offset d from the origin, sqrt(r² − d²) is the sphere
            // centre's height above the contact. With r = 0.5 and d = 0.3 that is 0.4, so
            // newHeight is hit.y − 0.1.
            Vector3 normalizedDir = Vector3.ProjectOnPlane(hit.point - transform.position, Vector3.up);
            //Account for the difference between raycast start point and collider origin
            float heightDiff = Mathf.Sin(Mathf.Abs(Mathf.Acos(normalizedDir.magnitude / rayRadius))) * rayRadius;
            //Movement on Y
            float newHeight = hit.point.y + heightDiff - rayRadius;
            // If d exceeds the radius, Acos receives a value above 1 and returns NaN, and the snap
            // is skipped.
            if (float.IsNaN(newHeight)) return;

            //If we want to go downhill and terrain that angle is too big (like going off a cliff)
            //Cancel clipping so we fall off
            bool shouldStickToGround = true;
            Vector3 dirToGround = Vector3.ProjectOnPlane(hit.normal, Vector3.up);
            // Only slopes whose normal has a horizontal length above about 0.32 (steeper than
            // roughly 18°) are examined. Both branches then skip sticking when the normal is
            // within 45° of horizontal, which means slopes of 45° or more.
            if (dirToGround.sqrMagnitude > RAYCAST_STEP_HEIGHT)
            {
                if (Vector3.Dot(desiredVelocity, hit.normal) < 0)
                {
                    // going downhill
                    if (Vector3.Angle(hit.normal, dirToGround.normalized) <= MAX_DOWNHILL_SLOPE)
                    {
                        shouldStickToGround = false;
                    }
                }
                else
                {
                    // going uphill
                    if (Vector3.Angle(hit.normal, dirToGround.normalized) <= MAX_UPHILL_SLOPE)
                    {
                        shouldStickToGround = false;
                    }
                }
            }
            // Dropping more than 0.3 below the last grounded height also cancels the snap.
            if(_distanceFalling > MAX_STEP_SIZE)
            {
                shouldStickToGround = false;
                //...then we're definitely falling again to our death
            }

            if (shouldStickToGround)
            {
                Vector3 newPos = new Vector3(transform.position.x, newHeight, transform.position.z);
                transform.position = newPos;
                Physics.SyncTransforms();
            }
        }
        #endregion

        protected virtual void JumpLanded()
        {
            // Called both by the trajectory's landing event and by OnCollisionEnter; clearing
            // jumpInstance ends Jumping.
            OnJumpLanded.Invoke();
            jumpInstance = null;
        }
        #region External Impact

        public virtual void OnCollisionEnter(Collision collision)
        {
            if (!Alive) return;
            // Missile-tagged colliders trigger no landing, trap or fall handling.
            if (collision.transform.CompareTag("Missile")) return;
           
            // During a jump, a first contact whose normal points less than half upward ends the
            // jump at once.
            if (Jumping && collision.contacts[0].normal.y < 0.5f)
            {
                JumpLanded();
            }

            Vector3 selfForce = Vector3.zero;
            List<S_DamageRange> damages = new();

            // Trap damage, and trap knockback along the contact normal, are gathered here and
            // applied together with fall damage below.
            if (collision.transform.CompareTag("Trap"))
            {
                S_EnvironmentTrap trap = collision.gameObject.GetComponent<S_EnvironmentTrap>();
                if(trap != null)
                {
                    damages.Add(trap.GetTrapDamage());
                    selfForce += (collision.contacts[0].normal * trap.GetTrapKnockbackForce());
                }
            }
            // Fall damage is evaluated only on a collision while IsFalling. Values of 1 or less
            // are dropped, and the fall state resets even when no damage results.
            if (IsFalling)
            {
                float fallDamage = CalculateFallDamage();
                if (fallDamage > 1)
                {
                    damages.Add(new S_DamageRange(DamageType.True, fallDamage));
                }
                _lastGroundedHeight = transform.position.y;
                _distanceFalling = 0;
            }
            // All collected ranges go through a single environment damage call.
            if(damages.Count() > 0)
            {
                TakeEnvironmentDamage(damages);
            }

            // External force is mirrored about the contact normal, so knockback into a wall
            // bounces back; trap force is then added.
            _externalForces = Vector3.Reflect(_externalForces, collision.contacts[0].normal) + selfForce;
        }
        #endregion

        #region Debug
        private void OnDrawGizmos()
        {
            if (gameObject == null)
            {
                return;
            }
            // Lines to allies are drawn only when the time scale is 0.1 or more.
            if (registeredAllies != null)
            {
                if (Time.timeScale < 0.1f)
                {
                    return;
                }
                for (int i = 0; i < registeredAllies.Count; i++)
                {
                    if (registeredAllies[i] == null || transform == null)
                    {
                        continue;
                    }
                    Debug.DrawLine(transform.position, registeredAllies[i].transform.position, new Color(0.2f, 1, 0.2f, 0.4f));
                }
            }
        }
        #endregion

        #region Combat Management
        /// <summary>
        /// Sets a transform target to look at
        /// Should be overriden more specifically in player
        /// </summary>
        /// <param name="newTarget"></param>
        public virtual void SetFacingCharacter(S_Character newTarget)
        {
            // Setting the same character again does nothing, so the animator's in-combat flag
            // changes only on an actual switch.
            if (newTarget == facingCharacter) return;
            facingCharacter = newTarget;
            animationController?.SetInCombat(facingCharacter != null);
            if(newTarget == null)
            {
                facingTarget = null;
                return;
            }
            facingTarget = newTarget.transform;
        }

        /// <summary>
        /// Registers this character as an enemy of self and returns whether an enemy was added
        /// </summary>
        /// <param name="enemy"></param>
        /// <returns></returns>
        public virtual bool RegisterEnemy(S_Character enemy)
        {
            // Rejects null, self, dead characters on either side, and ghosts before touching the
            // list.
            if (enemy == null) return false;
            if (!Alive) return false;
            if (enemy == this) return false;
            if (!enemy.Alive) return false;
            if (enemy.Stats.IsGhost) return false;
            if (!registeredEnemies.Contains(enemy))
            {
                // OnCombatEnter fires before the first enemy is added, while InCombat still reads
                // false.
                if (!InCombat)
                {
                    OnCombatEnter.Invoke();
                }
                registeredEnemies.Add(enemy);
                OnEnemyRegistered.Invoke(enemy);
                // Each ally registers the enemy too. The Contains check stops the recursion when
                // it reaches a character that already holds the enemy.
                for (int i = 0; i < registeredAllies.Count; i++)
                {
                    registeredAllies[i]?.RegisterEnemy(enemy);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unregisters this character as an enemy of self and returns whether an enemy was removed from the enemies list
        /// </summary>
        /// <param name="enemy"></param>
        /// <returns></returns>
        public virtual bool UnregisterEnemy(S_Character enemy)
        {
            if (registeredEnemies.Contains(enemy))
            {
                registeredEnemies.Remove(enemy);
                OnEnemyUnregistered.Invoke(enemy);
                // OnCombatLeave fires only when the last enemy is removed.
                if (!InCombat)
                {
                    OnCombatLeave.Invoke();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers this character as an ally of self and returns whether an ally was added
        /// </summary>
        /// <param name="ally"></param>
        /// <returns></returns>
        public virtual bool RegisterAlly(S_Character ally)
        {

            if (ally == null) return false;
            if (!Alive) return false;
            if (ally == this) return false;
            if (!ally.Alive) return false;
            // Registration is made mutual by calling back into the ally, which returns false here
            // because this side already holds it. Every current enemy is then shared with the new
            // ally.
            if (!registeredAllies.Contains(ally))
            {
                registeredAllies.Add(ally);
                OnAllyRegistered.Invoke(ally);
                ally.RegisterAlly(this);
                for (int i = 0; i < registeredEnemies.Count; i++)
                {
                    ally.RegisterEnemy(registeredEnemies[i]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unregisters this character as an ally of self
        /// </summary>
        /// <param name="ally"></param>
        public virtual void UnregisterAlly(S_Character ally)
        {
            // Removal is one-sided: the ally keeps this character in its own list.
            if (registeredAllies.Contains(ally))
            {
                registeredAllies.Remove(ally);
                OnAllyUnregistered.Invoke(ally);
            }
        }
        #endregion


        /// <summary>
        /// Returns whether a character is an enemy
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsEnemyOf(S_Character target)
        {
            // Sides are decided only by IsPlayer, so two non-player characters are never enemies,
            // and neither are two players.
            return target.IsPlayer != this.IsPlayer;
        }


        public void SetStartingAllies(List<S_Character> allies)
        {
            // The list is copied, so later changes to the caller's list do not affect it. Init
            // reads this copy when filling the ally list.
            startingAllies = allies.ToList();
        }
    }
}
