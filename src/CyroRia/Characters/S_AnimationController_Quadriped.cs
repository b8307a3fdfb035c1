/*
 * Adds four-footed step effects and hound and rat sound relays to the base controller. Each FootXX
 * method plays its own decal only while the forward axis from SetDirectionalParameters exceeds
 * 0.1. That threshold is lower than the base 0.5, and these methods have no grounded check and
 * raise no OnStep. The FMOD_ methods copy their argument into a public field and then raise the
 * paired event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Characters
{
    public class S_AnimationController_Quadriped : S_AnimationController
    {
        [SerializeField] protected ParticleSystem FLFootDecal;
        [SerializeField] protected ParticleSystem FRFootDecal;
        [SerializeField] protected ParticleSystem RLFootDecal;
        [SerializeField] protected ParticleSystem RRFootDecal;

        public string movementType;
        public string attackType;
        public string houndBreathState;
        
        public string jumpBitePhase;
        public UnityEvent OnFmodQuadripedFootstep;
        public UnityEvent OnFmodQuadripedBreath;
        public UnityEvent OnFmodHoundAttackBegin;
        public UnityEvent OnFmodRatFootstep;
        public UnityEvent OnFmodJumpBite;
        

        public void FootRR() {
            if (_forwardSpeed > .1f) RRFootDecal.Play();
        }

        public void FootRL() {
            if (_forwardSpeed > .1f) RLFootDecal.Play();
        }
        public void FootFR() {
            if (_forwardSpeed > .1f) FRFootDecal.Play();
        }

        public void FootFL() {
            if (_forwardSpeed > .1f)  FLFootDecal.Play();
        }
        public void FMOD_Foot(string houndMovementType){
            movementType = houndMovementType;
            OnFmodQuadripedFootstep.Invoke();
        }

        public void FMOD_AttackBegin(string houndAttackType){
            attackType = houndAttackType;
            OnFmodHoundAttackBegin.Invoke();
        }

        /// <summary>
        /// Overrides the base breath relay: the state goes to houndBreathState and
        /// OnFmodQuadripedBreath, and breathState and OnFmodBreath stay untouched.
        /// </summary>
        public override void FMOD_Breath(string houndAnimationBreathState){
            houndBreathState = houndAnimationBreathState;
            OnFmodQuadripedBreath.Invoke();
        }
        public void FMOD_RatFootstep(){
            OnFmodRatFootstep.Invoke();
        }

        public void FMOD_JumpBite(string phase){
            jumpBitePhase = phase;
            OnFmodJumpBite.Invoke();
        }
    }
}
