/*
 * Drives a spawned sphere that glides toward a target point and, after a start delay, fires
 * missiles in bursts; each missile hit spawns an area effect and a nova visual at the impact. Init
 * stores the target, owner, damage and area, then starts the delay coroutine, which enables
 * shooting and arms both timers. Update moves the sphere, then either burns down the burst
 * cooldown or counts down to the next missile. Kill stops emission and shooting and destroys the
 * object five seconds later.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.VFX
{
    public class S_ArcaneSphere_Effect : MonoBehaviour
    {

        [SerializeField] float cooldown = 0.25f;
        [SerializeField] float cooldownBetweenMissiles = 0.25f;
        [SerializeField] float movementSpeed = 2;
        [SerializeField] float shootingStartsAfter = 2;
        [SerializeField] float missileSpeed = 5;
        [SerializeField] private ParticleSystem mainSystem;
        [SerializeField] private MissileType missileTypeToLaunch;
        [SerializeField] private int missilesToShootBeforeCDStars = 20;

        float _cooldownTimer;
        float _shootingTimer;
        bool _shootingEnabled;
        Vector3 _targetDestination;
        S_Character _owner;
        S_Damage _dmg;
        float _area;
        int _missilesRemaining;

        public UnityEvent OnCooldownStarted;
        public UnityEvent OnLifetimeEnd;

        public S_FMOD_ArcaneSphere fmodScript;

        Coroutine _shootingIE;

        public void Init(Vector3 targetDestination, S_Character owner, S_Damage damage, float area)
        {
        	
        	if(fmodScript != null)
            	fmodScript.OnDelayedStart();
            _targetDestination = targetDestination;
            _owner = owner;
            _dmg = damage;
            _area = area;
            _shootingEnabled = false;
            // Replacing the event here drops any listener attached before Init.
            this.OnCooldownStarted = new UnityEvent();
            this._shootingIE = StartCoroutine(StartShootingIE());
        }

        /// <summary>
        /// Both timers start at cooldownBetweenMissiles, and Update drains them one after the
        /// other. With the defaults, the first missile therefore flies about 2 + 0.25 + 0.25 = 2.5
        /// seconds after Init.
        /// </summary>
        System.Collections.IEnumerator StartShootingIE()
        {
            yield return new WaitForSeconds(this.shootingStartsAfter);
            _shootingEnabled = true;
            _shootingTimer = this.cooldownBetweenMissiles;
            this._cooldownTimer = this.cooldownBetweenMissiles;
            _missilesRemaining = missilesToShootBeforeCDStars;
            this._shootingIE = null;
        }

        void Update()
        {
            var distanceToTarget = _targetDestination - this.transform.position;
            float magnitude = distanceToTarget.magnitude;

            if (magnitude > Mathf.Epsilon)
            {
                var moveDirection = _targetDestination - this.transform.position;

                // Speed is capped at movementSpeed and scales down within three units of the
                // target; for example, 1.5 units away at speed 2 gives min(2, 1) = 1 unit per
                // second.
                this.transform.Translate(
                    moveDirection.normalized * Mathf.Min(this.movementSpeed, magnitude / 3 * this.movementSpeed) * Time.deltaTime,
                    Space.World);
            }

            // The early return freezes the missile timer while the burst cooldown runs.
            if (this._cooldownTimer > 0)
            {
                this._cooldownTimer -= Time.deltaTime;
                return;
            }

            if (this._shootingEnabled && this._shootingTimer >= 0)
            {
                this._shootingTimer -= Time.deltaTime;
                if (_shootingTimer <= 0)
                {
                    this._shootingTimer = this.cooldownBetweenMissiles;
                    var missile = S_CombatManager.LaunchMissile(missileTypeToLaunch, _dmg, this.transform.position, S_Player_Character.instance, null, _owner.Stats.CurrentAttackRange) as S_Missile;
                    // On impact, the area effect and the nova centre on the struck character, or
                    // on the missile itself when the hit reports no character.
                    missile.OnHit.AddListener((S_Character target) =>
                    {
                        Vector3 position = target != null ? target.transform.position : missile.transform.position;

                        S_CombatManager.GetAreaGrow().Init(position, 0, this._area, 0.3f, this._owner, this._dmg, new S_Character[]
                        {
                            target
                        });

                        S_VFXManager.PlayEffect(VFXEffect.ArcaneNova, position + Vector3.up * 0.2f, this._area, _owner.IsPlayer);
                    });

                    this._missilesRemaining--;

                    // After missilesToShootBeforeCDStars shots (20 by default), the burst counter
                    // resets and firing pauses for cooldown seconds.
                    if(_missilesRemaining == 0)
                    {
                        OnCooldownStarted.Invoke();
                        this._cooldownTimer = cooldown;
                        _missilesRemaining = missilesToShootBeforeCDStars;
                    }
                }
            }
        }

        /// <summary>
        /// Movement continues in Update until destruction and only shooting stops. A still-pending
        /// start coroutine is cancelled so that it cannot re-enable shooting.
        /// </summary>
        public void Kill()
        {
            this.mainSystem.Stop();
            _shootingEnabled = false;
            if (this._shootingIE != null)
            {
                StopCoroutine(this._shootingIE);
                this._shootingIE = null;
            }
            OnLifetimeEnd.Invoke();
            Destroy(this.gameObject, 5);
        }
    }
}
