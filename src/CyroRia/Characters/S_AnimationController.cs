/*
 * Drives a character's Animator and relays its callbacks to listeners. Init stores the owning
 * character, caches the controller's parameter names in properties, sets attack speed to 1 and
 * fires an optional start trigger. Many setters then check that cache, so a controller lacking a
 * parameter is skipped rather than written to. Gameplay code calls setters such as Attack,
 * SetStunned or Block and reads state back through the properties at the end, which inspect state
 * tags on the attack layer or layer 0. The remaining public methods copy any argument into a
 * public field and raise a UnityEvent, so listeners read that field during the callback.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.Characters {
    public class S_AnimationController : MonoBehaviour {
        /// <summary>
        /// Scales anim.velocity in RootMotionVelocity; for example 1.5 turns a clip velocity of
        /// (0,0,2) into (0,0,3).
        /// </summary>
        [SerializeField] protected float RootMotionDistanceMultiplier = 1f;
        /// <summary>
        /// Animator layer read by IsCasting, InAttackState, CurrentlyInAttackState, IsBlocking and
        /// IsUsingMagicOffHand, while SetStunned and IsUncontrollable read layer 0 instead.
        /// </summary>
        [SerializeField] protected int AttackLayer = 1;

        /// <summary>
        /// Animator parameter names and state tags; lookups are by string, so each must match the
        /// controller exactly.
        /// </summary>
        protected const string FORWARD_SPEED = "ForwardSpeed";
        protected const string RIGHT_SPEED = "RightSpeed";
        protected const string IN_COMBAT = "InCombat";
        protected const string ATTACK = "Attack";
        protected const string REVIVE = "Revive";
        protected const string ATTACK_FLOW = "AttackFlow";
        protected const string ATTACKING = "Attacking";
        protected const string BLOCKING = "Blocking";
        protected const string USING_MAGIC_OFF_HAND = "UsingMagicOffhand";
        protected const string UNCONTROLLABLE = "Uncontrollable";
        protected const string CASTING = "Casting";
        protected const string DEAD = "Dead";
        protected const string ATTACK_INDEX = "AttackIndex";
        protected const string JUMP = "Jump";
        protected const string FALL_ATTACK = "FallAttack";
        protected const string INTERRUPT = "Interrupt";
        protected const string CAST_SPELL = "CastSpell";
        protected const string ATTACK_SPEED = "AttackSpeed";
        protected const string IS_FALLING = "IsFalling";
        protected const string DASHING = "Dashing";
        protected const string IS_STUNNED = "Stunned";

        [SerializeField] protected Animator anim;
        [SerializeField] protected ParticleSystem LeftFootDecal;
        [SerializeField] protected ParticleSystem RightFootDecal;
        /// <summary>
        /// When true, Update turns applyRootMotion on while attacking and off otherwise; when
        /// false, applyRootMotion is left as configured.
        /// </summary>
        [SerializeField] protected bool AttacksTriggerRootMotion;
        [SerializeField] protected VisualEffect BreathingVFX;
        /// <summary>
        /// Layer 0 state names during which SetStunned does nothing.
        /// </summary>
        [SerializeField] protected string[] StatesPreventingStun;
        /// <summary>
        /// Trigger fired once by Init; when empty, nothing is fired.
        /// </summary>
        [SerializeField] protected string StartTrigger;

        /// <summary>
        /// Last forward axis from SetDirectionalParameters; the footstep decals compare against it.
        /// </summary>
        private protected float _forwardSpeed;

        public UnityEvent OnDeathDrop;
        public UnityEvent OnAttackWindup;
        public UnityEvent<SwingType> OnAttackAnim; 
        public UnityEvent OnAttackDone;
        public UnityEvent OnSpellWindup;
        public UnityEvent OnSpellCast;
        public UnityEvent OnSpellCastAnimEnd;
        public UnityEvent OnStep;
        public UnityEvent OnLand;
        public UnityEvent OnAnimationSpecial;
        public UnityEvent OnFmodAttackGroundStart;
        public UnityEvent OnFmodAttackSingleStart;
        public UnityEvent OnFmodAttackDoubleStart;
        public UnityEvent OnFmodAttackSword;
        public UnityEvent OnFmodAttackStart_RFoot;
        public UnityEvent OnMatronAttack;
        /// <summary>
        /// Fields like this hold the argument of the latest event method, so listeners of the
        /// paired UnityEvent can read it while it fires; the next call overwrites them.
        /// </summary>
        public string attackSwordAnimationPhase;
        public string inquisitor_AttackState_RFoot;
        /// <summary>
        /// Set to 0, 1 or 2 by FMOD_MatronAttack_Basic, _Swords and _Scream respectively, which all
        /// share OnMatronAttack.
        /// </summary>
        public int matronAttackType;
        public string matronAttackPhase;

        public UnityEvent OnFmodFootstep;
        public UnityEvent OnFmodPresence;
        public UnityEvent OnFmodAttackEnd;
        public UnityEvent OnFmodBreath;
        public UnityEvent OnFmodProjectileThrow;
        public UnityEvent OnFmodBowDraw;

        public float footstepStrength;
        public string breathState;

        public UnityEvent OnFmodGenericAttack;
        public string fmodGenericAttackType;

        public UnityEvent OnJump;

        public UnityEvent OnAnimationEvent;
        public string animationEvent;
        /// <summary>
        /// True only when the current controller has an IsFalling parameter; SetIsFalling writes
        /// nothing otherwise.
        /// </summary>
        private bool _canFall;
        /// <summary>
        /// Parameter names of the current controller. It is empty when the Animator has no
        /// controller, so every Contains-guarded write is skipped.
        /// </summary>
        protected List<string> properties;
        protected S_Character _owner;

        /// <summary>
        /// Must run before the guarded methods, since properties is built here; ATTACK_SPEED starts
        /// at 1.
        /// </summary>
        public virtual void Init(S_Character owner) {
            _owner = owner;
            UpdateAnimationProperties();
            SetAnimAttackSpeed(1f);
            if (!string.IsNullOrEmpty(StartTrigger)) anim.SetTrigger(StartTrigger);
        }

        /// <summary>
        /// Must be called again after any change of runtimeAnimatorController, as the player
        /// subclass does, or the guards test the old controller's parameters.
        /// </summary>
        protected void UpdateAnimationProperties() {
            properties = new List<string>();
            if (anim.runtimeAnimatorController == null) return;

            foreach (AnimatorControllerParameter param in anim.parameters) {
                properties.Add(param.name);
            }
            _canFall = false;
            if (properties.Contains(IS_FALLING)) _canFall = true;
            
        }

        /// <summary>
        /// Uses the Revive trigger when the controller has one; otherwise it switches the
        /// Animator's GameObject off and on, which by default restarts its state machine from the
        /// default state.
        /// </summary>
        public void Revive() {
            if (properties.Contains(REVIVE)) {
                anim.SetTrigger(REVIVE);
            } else {
                anim.gameObject.SetActive(false);
                anim.gameObject.SetActive(true);
            }
        }

        public void SetDirectionalParameters(Vector2 axis) {
            // y drives ForwardSpeed and is kept for the footstep decal thresholds; x drives
            // RightSpeed.
            _forwardSpeed = axis.y;
            anim.SetFloat(FORWARD_SPEED, axis.y);
            anim.SetFloat(RIGHT_SPEED, axis.x);
        }

        /// <summary>
        /// Returns early when there is no controller, since there are no parameters to write;
        /// SetWeaponSet calls it after assigning the new controller.
        /// </summary>
        public void SetAnimAttackSpeed(float AttackSpeed) {
            if (anim.runtimeAnimatorController == null) return;

            anim.SetFloat(ATTACK_SPEED, AttackSpeed);
        }

        public void SetInCombat(bool inCombat) {
            anim.SetBool(IN_COMBAT, inCombat);
        }

        public void SetIsFalling(bool isFalling) {
            if (_canFall) anim.SetBool(IS_FALLING, isFalling);
        }

        /// <summary>
        /// Speed 0 holds the current pose without changing state; Unfreeze sets speed 1, not any
        /// earlier custom speed.
        /// </summary>
        public void Freeze() { anim.speed = 0f; }
        public void Unfreeze() { anim.speed = 1f; }

        /// <summary>
        /// Only layer 0's current state is checked. If its name matches any entry, the request is
        /// dropped in either direction. For example, with entries {"Dodge"} while in Dodge,
        /// SetStunned(false) leaves Stunned as it was.
        /// </summary>
        public void SetStunned(bool stunned) {
            for (int i = 0; i < StatesPreventingStun.Length; i++) {
                if (anim.GetCurrentAnimatorStateInfo(0).IsName(StatesPreventingStun[i])) return;
            }
            if (properties.Contains(IS_STUNNED)) anim.SetBool(IS_STUNNED, stunned);
        }

        /// <summary>
        /// Stunned is cleared first so the Animator is no longer flagged stunned when the Dead
        /// trigger fires.
        /// </summary>
        public void SetDead() {
            if (properties.Contains(IS_STUNNED)) anim.SetBool(IS_STUNNED, false);
            anim.SetTrigger(DEAD);
        }

        public void SetCrouching(bool crouching) {
            anim.SetBool("Crouching", crouching);
        }

        public void BowDraw(){
        
        }
        /// <summary>
        /// The decal plays only while the forward axis exceeds 0.5 and the owner is grounded;
        /// OnStep fires on every call, even with no decal assigned.
        /// </summary>
        public void FootL() {
            if (LeftFootDecal != null && _forwardSpeed > .5f && _owner.isGrounded) {
                LeftFootDecal.Play();
            }
            OnStep?.Invoke();
        }

        public void FootR() {
            if (RightFootDecal != null && _forwardSpeed > .5f && _owner.isGrounded) {
                RightFootDecal.Play();
            }
            OnStep?.Invoke();
        }

        public void Breathe() {
            if (BreathingVFX != null) {
                BreathingVFX.Play();
            }
        }

        /// <summary>
        /// Hit and HitR differ only in the swing direction passed to OnAttackAnim; Shoot passes
        /// SwingType.None.
        /// </summary>
        public void Hit() {
            OnAttackAnim.Invoke(SwingType.SwingRightToLeft);
        }
        public void HitR() {
            OnAttackAnim.Invoke(SwingType.SwingLeftToRight);
        }
        public void AttackWindup() {
            OnAttackWindup.Invoke();
        }

        public void AreaHit() {
            OnAttackAnim.Invoke(SwingType.AreaHit);
        }

        public void Stab() {
            OnAttackAnim.Invoke(SwingType.Stab);
        }

        public void Shoot() {
            OnAttackAnim.Invoke(SwingType.None);
        }

        public void Drop() {
            OnDeathDrop.Invoke();
        }

        public void CastWindup() {
            OnSpellWindup.Invoke();
        }

        public void Cast() {
            OnSpellCast.Invoke();
        }

        public void CastEnd() {
            OnSpellCastAnimEnd.Invoke();
        }

        public void Land() {
            OnLand.Invoke();
        }

        public void OnSpecial() {
            OnAnimationSpecial.Invoke();
        }
        /// <summary>
        /// Stores the strength before raising the event so listeners read the current value.
        /// </summary>
        public void FMOD_Footstep(float footstepAnimationStrength) {
            footstepStrength = footstepAnimationStrength;
            OnFmodFootstep.Invoke();
        }
        public void FMOD_Presence() {
            OnFmodPresence.Invoke();
        }

        public virtual void FMOD_Breath(string animationBreathState) {
            breathState = animationBreathState;
            OnFmodBreath.Invoke();
        }

        public void FMOD_AttackGround_Start() {
            OnFmodAttackGroundStart.Invoke();
        }

        public void FMOD_AttackSingle_Start() {
            OnFmodAttackSingleStart.Invoke();
        }

        public void FMOD_AttackDouble_Start() {
            OnFmodAttackDoubleStart.Invoke();
        }

        public void FMOD_AttackEnd() {
            OnFmodAttackEnd.Invoke();
        }

        public void FMOD_Inquisitor_AttackSword(string animationPhase){
            attackSwordAnimationPhase = animationPhase;
            OnFmodAttackSword.Invoke();
        }

        public void FMOD_Inquisitor_AttackStart_RFoot(string state){
            inquisitor_AttackState_RFoot = state;
            OnFmodAttackStart_RFoot.Invoke();
        }

        public void FMOD_MatronAttack_Basic(string attackPhase) {
            matronAttackType = 0;
            matronAttackPhase = attackPhase; 
            OnMatronAttack.Invoke();
        }
        public void FMOD_MatronAttack_Swords(string attackPhase) {
            matronAttackType = 1;
            matronAttackPhase = attackPhase;
            OnMatronAttack.Invoke();
        }
        public void FMOD_MatronAttack_Scream(string attackPhase) {
            matronAttackType = 2;
            matronAttackPhase = attackPhase;
            OnMatronAttack.Invoke();
        }

        public void FMOD_GenericEnemyAnimationEvent(string currentAnimationEvent) {
            animationEvent = currentAnimationEvent;
            OnAnimationEvent.Invoke();
        }

        public void FMOD_Drop() {

        }

        public void FMOD_GenericAttackStart(string attackPhase) {
            fmodGenericAttackType = attackPhase;
            OnFmodGenericAttack.Invoke();
        }

        public void FMOD_ProjectileThrow() {
            OnFmodProjectileThrow.Invoke();
        }
        public void FMOD_BowDraw(string drawPhase){
            OnFmodBowDraw.Invoke();
        }
        /// <summary>
        /// Sets AttackIndex only when the controller has it, then goes through Attack() so the
        /// trigger rules are the same.
        /// </summary>
        public void Attack(int attackIndex) {
            if (properties.Contains(ATTACK_INDEX)) anim.SetInteger(ATTACK_INDEX, attackIndex);
            Attack();
        }

        /// <summary>
        /// The trigger is set only when not already pending, because GetBool reads a trigger's set
        /// state. AttackFlow is raised so IsAttacking stays true until StopAttackFlow or
        /// InterruptAttack clears it.
        /// </summary>
        public void Attack() {
            if (properties.Contains(ATTACK) && !anim.GetBool(ATTACK)) {
                anim.SetTrigger(ATTACK);
            }
            if (properties.Contains(ATTACK_FLOW)) {
                anim.SetBool(ATTACK_FLOW, true);
            }
        }

        public void AttackDone() {
            OnAttackDone.Invoke();
        }

        /// <summary>
        /// Unlike Attack, it writes AttackIndex and CastSpell without checking properties, so the
        /// controller must define both.
        /// </summary>
        public void CastSpell(int spellIndex) {
            anim.SetInteger(ATTACK_INDEX, spellIndex);
            anim.SetTrigger(CAST_SPELL);
        }

        /// <summary>
        /// Fires Interrupt only if not already pending, then writes false to AttackFlow and Attack
        /// so IsAttacking falls back to InAttackState alone.
        /// </summary>
        public void InterruptAttack() {
            if (properties.Contains(INTERRUPT) && !anim.GetBool(INTERRUPT)) {
                anim.SetTrigger(INTERRUPT);
            }
            if (properties.Contains(ATTACK_FLOW)) {
                anim.SetBool(ATTACK_FLOW, false);
            }
            if (properties.Contains(ATTACK)) { 
                anim.SetBool(ATTACK, false);
            }
        }

        public void StopAttackFlow() {
            if (properties.Contains(ATTACK_FLOW)) {
                anim.SetBool(ATTACK_FLOW, false);
            }
        }

        /// <summary>
        /// OnJump is raised in the same call that sets the trigger, before the Animator evaluates
        /// the transition.
        /// </summary>
        public void Jump() {
            anim.SetTrigger(JUMP);
            OnJump.Invoke();
        }

        public void FallAttack() {
            anim.SetTrigger(FALL_ATTACK);
        }

        public void Dash(bool isDashing) {
            anim.SetBool(DASHING, isDashing);
        }

        public void Block(bool isBlocking) {
            anim.SetBool(BLOCKING, isBlocking);
        }

        public void UseMagicOffHand(bool isUsing) {
            anim.SetBool(USING_MAGIC_OFF_HAND, isUsing);
        }


        protected void Update() {
            if (AttacksTriggerRootMotion) {
                if (IsAttacking) anim.applyRootMotion = true;
                else anim.applyRootMotion = false;
            }
        }

        /// <summary>
        /// Base controllers never report idling; the player subclass overrides this.
        /// </summary>
        public virtual bool Idling {get { return false; } }
        public bool RootMotionAttacks { get { return AttacksTriggerRootMotion; } }
        public virtual bool IsCasting { get { return anim.GetCurrentAnimatorStateInfo(AttackLayer).IsTag(CASTING); } }
        /// <summary>
        /// Example: Attack and AttackFlow are both false, but the attack layer is blending into a
        /// state tagged Attacking, so this returns true through InAttackState.
        /// </summary>
        public virtual bool IsAttacking {
            get {
                if (properties.Contains(ATTACK) && anim.GetBool(ATTACK)) return true;
                if (properties.Contains(ATTACK_FLOW) && anim.GetBool(ATTACK_FLOW)) return true;
                return InAttackState;
            }
        }
        /// <summary>
        /// Also counts the next state, so it is true from the start of a transition into an attack.
        /// </summary>
        public virtual bool InAttackState { get { return anim.GetCurrentAnimatorStateInfo(AttackLayer).IsTag(ATTACKING) || anim.GetNextAnimatorStateInfo(AttackLayer).IsTag(ATTACKING); } }
        /// <summary>
        /// False during any transition on the attack layer, including blends into or out of an
        /// attack.
        /// </summary>
        public virtual bool CurrentlyInAttackState { get { return (!anim.IsInTransition(AttackLayer) && anim.GetCurrentAnimatorStateInfo(AttackLayer).IsTag(ATTACKING)); } }
        public virtual bool IsUsingOffHand { get { return IsBlocking || IsUsingMagicOffHand; } }
        public virtual bool IsBlocking { get { return anim.GetCurrentAnimatorStateInfo(AttackLayer).IsTag(BLOCKING); } }
        public virtual bool IsUsingMagicOffHand { get { return anim.GetCurrentAnimatorStateInfo(AttackLayer).IsTag(USING_MAGIC_OFF_HAND); } }
        public virtual bool IsUncontrollable { get { return anim.GetCurrentAnimatorStateInfo(0).IsTag(UNCONTROLLABLE); } }
        /// <summary>
        /// Both return zero unless applyRootMotion is on, so callers can add them without checking.
        /// </summary>
        public Vector3 RootMotionVelocity { get { if (anim.applyRootMotion) return anim.velocity * RootMotionDistanceMultiplier; else return Vector3.zero; } }
        public Vector3 RootMotionRotation { get { if (anim.applyRootMotion) return anim.angularVelocity; else return Vector3.zero; } }
    }
}
