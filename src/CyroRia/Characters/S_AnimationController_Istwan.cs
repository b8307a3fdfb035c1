/*
 * Extends the base controller with two trigger starters and five relays. StartFlying and
 * StartLightningAttack set the HolyJump and LightningAttack Animator triggers, which the assigned
 * controller must define. The other methods each raise their matching UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Characters
{
    public class S_AnimationController_Istwan : S_AnimationController
    {
        public UnityEvent OnTakeOff;
        public UnityEvent OnAirBuff;
        public UnityEvent OnBeginLanding;
        public UnityEvent OnLightningBuff;
        public UnityEvent OnLightningAttack;

        public void StartFlying() {
            anim.SetTrigger("HolyJump");
        }
        public void StartLightningAttack() {
            anim.SetTrigger("LightningAttack");
        }

        public void TakeOff() {
            OnTakeOff.Invoke();
        }
        public void AirBuff() {
            OnAirBuff.Invoke();
        }
        public void BeginLanding() {
            OnBeginLanding.Invoke();
        }
        public void LightningBuff() {
            OnLightningBuff.Invoke();
        }
        public void LightningAttack() {
            OnLightningAttack.Invoke();
        }
    }
}
