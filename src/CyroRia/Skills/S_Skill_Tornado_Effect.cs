/*
 * Drives a moving tornado object. It heads for the closest registered enemy of its owner within 20
 * units, or for a point far ahead of the owner, and deals area damage at its own position at fixed
 * intervals. Init stores the parameters, clears the OnExpired listeners and starts the tick
 * coroutine. Each tick re-picks the destination, waits, spawns damage, plays effects and then
 * chains a new coroutine until no ticks remain. On its last tick it stops the effects and invokes
 * OnExpired. Stop ends the object early without invoking OnExpired.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using CyroRia.Stats;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.Skills
{
    public class S_Skill_Tornado_Effect : MonoBehaviour
    {
     
        [SerializeField]
        private ParticleSystem vfx;
        
        [SerializeField]
        private VisualEffect effect;
        
        private S_DamageRange _damageRange;
        private S_Character _owner;
        private Vector3 _destination;
        private float _aoe;
        private float _duration;
        private float _ticksEvery;
        private float _movementSpeed;
        private int _ticksRemaining;
        public UnityEvent OnExpired;

        public void Init(S_DamageRange damageRange, S_Character owner, Vector3 origin, float movementSpeed, float aoe, float duration, float ticksEvery)
        {
            _damageRange = damageRange;
            _owner = owner;
            _movementSpeed = movementSpeed;
            _aoe = aoe;
            _duration = duration;
            _ticksEvery = ticksEvery;
            transform.position = origin;
            // Example: a duration of 3 seconds with ticks every 0.5 seconds gives 6 ticks. If this
            // rounds to 0, the first tick still runs, because the count drops below 1 before the
            // check.
            _ticksRemaining = Mathf.RoundToInt(_duration / _ticksEvery);

            if (OnExpired == null)
            {
                OnExpired = new UnityEvent();
            }

            // Init removes every listener, so callers must subscribe to OnExpired after calling
            // Init.
            OnExpired.RemoveAllListeners();
            StartCoroutine(TicksIE());
        }

        private void PickOutNewDestination()
        {
            // The search is centred on the tornado rather than the owner.
            var potentialTargets = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(_owner, transform.position, 20.0f);
            var target = potentialTargets.GetClosestTarget(transform.position); 
            if (target != null)
            {
                _destination = target.transform.position;
            }
            else
            {
                // With no target found, the tornado heads for a point 100 units ahead of where the
                // owner faces at that moment.
                _destination = _owner.transform.position + _owner.transform.forward * 100.0f;
            }
        }
        
        public void Stop()
        {
            StopAllCoroutines();
            _ticksRemaining = 0;
            // Removing the listeners here means an early stop never reports expiry.
            OnExpired.RemoveAllListeners();
            
            if (effect != null)
            {
                effect.Stop();
            }
            
            if (vfx != null)
            {
                vfx.Stop();
            }
        }
        
        private IEnumerator TicksIE()
        {
            // The destination is chosen before the wait, so the tornado moves toward each target's
            // position as it was at the start of that interval.
            PickOutNewDestination();
            yield return new WaitForSeconds(_ticksEvery);
            var el = S_CombatManager.GetAreaGrow();

            var flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            // Damage is rescaled with the owner's current stats on every tick and centred where
            // the tornado stands when the wait ends.
            var maxDmgs = _owner.Stats.ScaleDamageWithStats(_damageRange, false, flags);
            var dmgInst = new S_Damage(_owner, maxDmgs, 0.0f, transform.position, true, flags, SkillType.Tornado); 
            el.Init(transform.position, 0.0f, _aoe, 0.25f, _owner, dmgInst);
            
            if (vfx != null)
            {
                vfx.Play();
            }
            
            if (effect != null)
            {
                effect.SendEvent("OnArea");
            }
            
            _ticksRemaining--;
            if (_ticksRemaining > 0)
            {
                // Each tick starts a fresh coroutine instead of looping, and StopAllCoroutines in
                // Stop ends the whole chain.
                StartCoroutine(TicksIE());
            }
            else
            {
                if (effect != null)
                {
                    effect.Stop();
                }

                if (vfx != null)
                {
                    vfx.Stop();
                }
                
                OnExpired.Invoke();
            }
        }
        
        private void Update()
        {
            var dir = _destination - transform.position;
            // Movement stops once the tornado is within about 0.32 units of the destination, since
            // the square root of 0.1 is roughly 0.32.
            if (dir.sqrMagnitude > 0.1f)
            {
                transform.Translate(dir.normalized * Time.deltaTime * _movementSpeed, Space.World);
            }
        }
    }
}
