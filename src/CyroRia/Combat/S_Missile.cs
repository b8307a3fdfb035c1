using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Characters;
using CyroRia.Enviroment;

namespace CyroRia.Combat
{

    /// <summary>
    /// Pooled projectile driven by a Rigidbody, with a sweep in FixedUpdate so fast shots do not
    /// pass through thin colliders. Init must run once before any Launch, because it creates the
    /// lists and events that Launch and OnHitTarget use.
    /// </summary>
    public class S_Missile : MonoBehaviour, IMissile
    {
        protected const float RICOCHET_RANGE = 10f; //Controls the range where an alternative target will be looked for when ricocheting
        protected const float MIN_DISTANCE = 1000f; //Used to find the closest target when ricocheting
        [SerializeField] protected MissileType MissileType; //Used to find all the missiles of a given type
        [SerializeField] protected Rigidbody Rigidbody; //The object's Rigidbody component
        [SerializeField] protected new Collider Collider; //The object's Collider component to configure collision behaviour
        [SerializeField] protected ParticleSystem StartEffect; //Particle effect played when activated
        [SerializeField] protected ParticleSystem HitEffect; //Particle effect played when it impacts something
        [SerializeField] protected ParticleSystem MissileSystem; //Particle effect showing the trail the missile leaves.
        [SerializeField] protected UnityEngine.VFX.VisualEffect MissileVFX; //Particle effect showing the trail the missile leaves.
        [SerializeField] protected ParticleSystem VisualsSystem;
        [SerializeField] protected GameObject Visuals;
        [SerializeField] protected GameObject VisualsToHideOnImpact;
        [SerializeField] protected float SeekSteering; //Controls how much the projectile might curve towards an enemy when it is close. Only works for seek and shoot
        [SerializeField] protected float SweepRadius; //Used to enable sweeping collisions.
        [SerializeField] protected bool PredictMovement = true; //If true the bullet will try to land on the center of the enemy's body
        [SerializeField] protected float ProjectileSpeed = 20f; //Projectile speed  in metres per second.
        [SerializeField] protected float LifetimeAfterHit = 2f;
        [SerializeField] protected float MaxLifetime = 15f; //Controls how long the missile stays in play.
        protected List<Collider> ignoredColliders; //Which colliders it should ignore when colliding. This is cleared and rebuilt when a new missile is launched.
        protected List<GameObject> ignoredGameObjects;
        protected Vector3 lastPosition; //Used for the raycast over sweep implementation
        protected bool available; //If true the missile is part of a pool of available missiles
        protected S_Character _seekTarget; //The target, used for seek and shoot, and also for destroying the bullet if the target dies
        protected S_Damage damage; //How much damage is transferred to the target and who the damage effect came from
        protected float currentLifetime; //How much time the projectile has left before it disables itself
        protected bool alreadyHit; //Is used to only perform the hit logic once.
        protected Vector3 visualsOffset;
        protected Transform visualsParent;
        protected Vector3 _launchPosition; //Where the projectile was launched from
        protected float _range; // How far does the projectile can go until it stops itself automatically.
        protected Vector3 _destination; //The exact position the projectile was launched at
        public UnityEvent<S_Character> OnHit;
        public UnityEvent OnLaunch;
        public UnityEvent OnEnd;
        protected int remainingProjectileChains; //How many more times the projectile can hit a new target if the last hit was an enemy
        protected List<S_Character> targetsAlreadyHit; //Prevents the projectile from hitting the same target twice
        protected bool _launchedByBounce;
        protected TrailRenderer _trailRenderer;
        protected bool _usesGravity;

        /// <summary>
        /// Puts the missile in its pooled resting state: hidden, collider off, kinematic,
        /// available. It also records the Rigidbody's original useGravity, so the gravity forced on
        /// when a seek target dies can be undone on the next Enable.
        /// </summary>
        public void Init()
        {
            if (MissileSystem != null)
            {
                MissileSystem.Clear();
            }

            if (MissileVFX != null)
            {
                MissileVFX.Stop();
            }

            if (Visuals != null)
            {
                // The parent is cached only once, because DetachVisuals later unparents Visuals
                // and OnEnded needs the original parent to put it back.
                if (visualsParent == null)
                {
                    visualsParent = Visuals.transform.parent;
                }

                Visuals.SetActive(false);
                visualsOffset = Visuals.transform.localPosition;
            }

            ignoredColliders = new List<Collider>();
            ignoredGameObjects = new List<GameObject>();
            gameObject.SetActive(false);

            available = true;
            if (Collider != null)
            {
                Collider.enabled = false;
            }

            Rigidbody.isKinematic = true;
            _usesGravity = Rigidbody.useGravity;
            OnHit = new UnityEvent<S_Character>();
            targetsAlreadyHit = new List<S_Character>();
            _launchedByBounce = false;
            _trailRenderer = GetComponentInChildren<TrailRenderer>(true);
            alreadyHit = false;
        }

        /// <summary>
        /// Shared activation step for Launch and EnableAtLocation. Callers set position and
        /// rotation before calling this, because lastPosition is sampled here and the first sweep
        /// in FixedUpdate starts from it.
        /// </summary>
        protected void Enable()
        {
            bool prevActiveStatus = gameObject.activeSelf;
            gameObject.SetActive(true);

            if (Visuals != null)
            {
                Visuals.transform.localPosition = visualsOffset;
                Visuals.transform.localRotation = Quaternion.identity;
                Visuals.SetActive(true);
            }

            if (VisualsToHideOnImpact != null)
            {
                VisualsToHideOnImpact.SetActive(true);
            }

            lastPosition = transform.position;
            if (VisualsSystem != null)
            {
                VisualsSystem.Play();
            }
            if (Collider != null)
            {
                Collider.enabled = true;
            }

            Rigidbody.isKinematic = false;
            if (MissileSystem != null)
            {
                MissileSystem.Play();
            }
            if (MissileVFX != null)
            {
                MissileVFX.Play();
            }
            if(StartEffect != null)
            {
                StartEffect.Play();
            }

            if (_trailRenderer != null)
            {
                _trailRenderer.Clear();
            }

            available = false;
            alreadyHit = false;

            // Listeners are cleared only when the object was inactive, which is a fresh launch
            // from the pool. A ricochet relaunch happens while the object is still active, so
            // listeners added for the first shot keep firing on every bounce.
            if (!prevActiveStatus)
            {
                OnHit.RemoveAllListeners();
            }

            Rigidbody.useGravity = _usesGravity;
            // Launch(Vector3) leaves the seek target null. The seeking overload assigns it after
            // this call, so the order there must stay as it is.
            _seekTarget = null;
        }

        //This is called after initialising the object to assign it a damage profile. When inherited it could be used to set other values as well, but should call the base.
        //This method in the base class gets all the characters in range and adds them to the ignore list because otherwise the missiles impacts objects on launch
        //that are right next to the damage source.
        public virtual void SetDamage(S_Damage damage)
        {
            this.damage = damage;
            // This relies on _launchPosition, which is set by Launch. If SetDamage is called
            // before Launch, the 100 m search is centred on the previous launch point.
            S_Character[] CharactersInRange = S_CombatManager.GetObjectsInRange<S_Character>(_launchPosition, 100f);

            for(int i = 0; i < CharactersInRange.Length; i++)
            {
                if (CharactersInRange[i].IsEnemyOf(damage.Source) == false)
                {
                    IgnoreCollider(CharactersInRange[i].Collider);
                }
            }
        }

        public S_Damage Damage { get { return damage; } }

        //Used to handle mines, it doesn't call the Launch method directly.
        public void EnableAtLocation(Vector3 origin, Vector3 forwardDirection, Transform parent, Collider ignore)
        {
            EnableAllCollisions();
            transform.parent = parent;
            transform.forward = forwardDirection;
            transform.position = origin;

            IgnoreCollider(ignore); //Enabling all collisions causes the mine to blow up, this prevents it

            currentLifetime = 0f; //This missile has unlimited lifetime

            Enable();
        }

        /// <summary>
        /// Moves the object to the launch position and sets the velocity so that it moves towards it, it also changes forward to look at it.
        /// </summary>
        /// <param name="origin">Missile initial position.</param>
        /// <param name="targetPosition">World space position that the missile will travel to.</param>
        /// <param name="ignore">A collider to ignore when missile first collides. It is usually the collider of the character that fired it.</param>
        /// <param name="projectileChain">How many extra targets can it hit.</param>
        /// <param name="range">How far can it travel before stopping.</param>
        public virtual void Launch(Vector3 origin, Vector3 targetPosition, Collider ignore, int projectileChain = 0, float range = 0f)
        {
            // On a bounce, the hit list and the ignore list from earlier hits are kept so the next
            // target choice skips characters already struck. Only a fresh launch resets them.
            if (_launchedByBounce == false)
            {
                targetsAlreadyHit.Clear();
                EnableAllCollisions();
            }

            _launchedByBounce = false;
            remainingProjectileChains = projectileChain;
            transform.parent = null;
            transform.position = origin;
            _launchPosition = origin;
            _range = range;
            _destination = targetPosition;
            _seekTarget = null;
            transform.rotation = Quaternion.LookRotation(targetPosition - origin);

            Enable();
            CalculateFlightPath();
            // The collider is ignored after Enable and CalculateFlightPath, but still before the
            // next physics step, so the shooter is excluded from the first sweep.
            IgnoreCollider(ignore);
            currentLifetime = MaxLifetime;
        }

        /// <summary>
        /// Moves the object to the launch position and sets the velocity so that it moves towards it, it also changes forward to look at it.
        /// </summary>
        /// <param name="origin">Missile initial position.</param>
        /// <param name="seekTarget">Character that the missile will home in on.</param>
        /// <param name="ignore">A collider to ignore when missile first collides. It is usually the collider of the character that fired it.</param>
        /// <param name="projectileChain">How many extra targets can it hit.</param>
        /// <param name="range">How far can it travel before stopping.</param>
        public void Launch(Vector3 origin, S_Character seekTarget, Collider ignore, int projectileChain = 0, float range = 0f)
        {
            if (_launchedByBounce == false)
            {
                targetsAlreadyHit.Clear();
                EnableAllCollisions();
            }

            _launchedByBounce = false;
            remainingProjectileChains = projectileChain;
            transform.parent = null;
            transform.position = origin;
            _launchPosition = origin;
            _range = range;

            Enable();
            _seekTarget = seekTarget;
            
            // The seek target is dereferenced right away, so it must not be null.
            _destination = _seekTarget.ColliderCenter;
            transform.rotation = Quaternion.LookRotation(_destination - origin);
            
            CalculateFlightPath();
            IgnoreCollider(ignore);
            currentLifetime = MaxLifetime;
            OnLaunch.Invoke();
        }

        protected void CalculateFlightPath()
        {
            Vector3 dirToTarget = _destination - _launchPosition;
            //If the missile is using a seek target and wants to use prediction, we need to calculate where the target will be in order to aim at it
            if (PredictMovement==true && _seekTarget!=null)
            {
                // Time of flight is estimated from straight-line distance at full speed. For
                // example, 30 m at 20 m/s gives 1.5 s, and that time is used to look ahead along
                // the target's motion.
                float timeToArrival = dirToTarget.magnitude/ ProjectileSpeed;

                if (_seekTarget.Jumping==true)//If its jumping it can never make sideways movement
                {
                    S_JumpTrajectoryInstance instance = _seekTarget.JumpInstance;

                    // If the jump finishes before arrival, the missile aims at the landing point.
                    // One unit is added upward so the aim is body height rather than the feet.
                    if (instance.TimeRemaining() < timeToArrival)
                    {
                        //The jump ends before the missile arrives, so aim at where the jump lands.
                        dirToTarget = (instance.JumpDestination + Vector3.up) - _launchPosition;
                    }
                    else
                    {
                         dirToTarget = (instance.GetDestinationAfterTime(timeToArrival) + Vector3.up) - _launchPosition;
                    }
                }
                else if (_seekTarget.IsDashing == false)
                {
                    // A dashing target gets no lead because its velocity would overshoot. A
                    // walking target is led by velocity times flight time; for example, 4 m/s over
                    // 1.5 s adds 6 m.
                    dirToTarget = dirToTarget + (_seekTarget.Velocity * timeToArrival);
                }
            }

            Vector3 velocity = dirToTarget;

            if (Rigidbody.useGravity)
            {
                //The launch direction is corrected by how high the gravity is, so that if there is no prediction it would still always try to hit the enemy.
                velocity = velocity + Vector3.up * (dirToTarget / 9).sqrMagnitude; //This only works when a fixed speed is used, if these settings were handled by the missile, we could adjust the speed according to the gravity.
            }

            Vector3 launchDirection = velocity.normalized * ProjectileSpeed;
            Rigidbody.linearVelocity = launchDirection;
        }

        //Can be overriden to allow multi-hit behaviour
        //If an enemy is hit we save its reference in the targetsAlreadyHit list
        protected virtual void OnHitTarget(Transform hitTransform)
        {
            if (alreadyHit)
                return;

            bool canRicochet = true;
            S_Character hitCharacter = hitTransform.GetComponent<S_Character>();//Get the character controller from the object hit
            // The entry is added even when the hit was not a character, so the list can hold
            // nulls. That does no harm, because only Contains is used on it.
            targetsAlreadyHit.Add(hitCharacter);

            if (hitCharacter != null) //If it was not a character, we proceed to check if it is vulnerable to a missile
            {
                if (hitCharacter.IsEnemyOf(damage.Source)) //If it's not an enemy it should not damage it or cause death.
                {
                    bool hitWasCritical = false;
                    bool hitWasDodged = false;
                    bool killedTarget = false;
                    bool hitTargetDied = hitCharacter.TakeDamage(damage, out hitWasCritical, out hitWasDodged, out killedTarget);

                    if (!hitWasDodged)
                    {
                        alreadyHit = true;
                        // OnHit fires only when TakeDamage returns true without reporting a kill.
                        // The meaning of those two flags comes from TakeDamage.
                        if (killedTarget == false && hitTargetDied == true)
                        {
                            OnHit.Invoke(hitCharacter); //Handle effects that should be triggered when missile hits and is enemy
                        }
                    }
                    else
                    {
                        IgnoreCollider(hitCharacter.Collider); //Ensures the missile will not collide with the character again
                        canRicochet = false; //If the target dodged, it should not bounce off of them.
                    }
                }
                else
                {
                    canRicochet = false; //If not enemy, just hit them normally without additional effects.
                }


                if (canRicochet && remainingProjectileChains > 0)//If the shot hit an enemy and it has can hit chain with others, implement Ricochet
                {
                    List<S_Character> enemiesInRange = S_CombatManager.GetEnemiesOfCharacterInRange(damage.Source, hitTransform.position, RICOCHET_RANGE).ToList(); //Get enemies nearby
                    if (enemiesInRange.Count > 0) //Before any missile instancing find the closest unhit character and aim there.
                    {
                        S_Character nextTarget = CalculateNextTarget(enemiesInRange, hitCharacter);
                        
                        if(nextTarget != null)
                        {
                            // canRicochet is reused here to mean "disable now". Setting it to
                            // false keeps the missile alive because it is relaunched from the
                            // point of impact.
                            canRicochet = false; //The missile bounces on instead of being disabled
                            _launchedByBounce = true;
                            remainingProjectileChains--;
                            // Each bounce multiplies the damage by the falloff again. For example,
                            // with a falloff of 0.7, two bounces leave 0.49 of the original
                            // damage.
                            damage = damage * S_CombatManager.GeneralCombatStats.ChainedProjectilesDamageFalloff;
                            // The character just hit is passed as the ignore collider, so the new
                            // flight does not collide with it again immediately.
                            Launch(transform.position, nextTarget, hitCharacter.Collider, remainingProjectileChains, _range);
                        }
                    }
                }
                
            }
            else if(alreadyHit==false) //If not a character, it checks if it's a target that will react to being hit by the missile. Such as destructibles!
            {
                ITarget targetObj = hitTransform.GetComponent<ITarget>();
                if (targetObj != null)
                {
                    targetObj.OnHit(damage.Source, damage.GetDominantType(), damage.OwnerSkill);
                }
                
                alreadyHit = true;
                OnHit.Invoke(null);
            }

            S_Destructible destructible = hitTransform.GetComponent<S_Destructible>();
            if (destructible != null)
                destructible.DestroyDestructible();

            if (canRicochet)
            {
                Disable();
            }
        }

        //This method is used to pick the next target for ricochet as well as choose not to omit potential targets that are behind walls or obstacles
        protected S_Character CalculateNextTarget(List<S_Character> possibleTargets, S_Character currentTarget)
        {
            //First we must check for targets that are hidden below or behind a wall, first we generate the list of omit targets using those restrictions
            List<S_Character> omitTargets = new List<S_Character>();
            foreach(S_Character character in possibleTargets)
            {
                if (targetsAlreadyHit.Contains(character))
                {
                    omitTargets.Add(character);
                }
                else
                {
                    // A raycast that hits nothing does not exclude the character. Only a nearer
                    // blocker on a layer other than 6 does.
                    if (Physics.Raycast(transform.position, character.ColliderCenter - transform.position, out var hit, RICOCHET_RANGE, S_CombatManager.CombatLayerMask, QueryTriggerInteraction.Ignore) && hit.transform.gameObject.layer != 6)
                    {
                        omitTargets.Add(character);
                    }
                }
            }

            //Then we remove those omit targets.
            foreach (S_Character omitTarget in omitTargets)
            {
                if (possibleTargets.Contains(omitTarget))
                {
                    possibleTargets.Remove(omitTarget);
                }
            }

            //Now we select the closest target from the remaining ones, which should all have not been hit before and be in line of sight from current position to impact
            if (possibleTargets.Count > 0)
            {
                S_Character chosenTarget = possibleTargets[0];
                // 1000 is compared against squared distances, so anything nearer than about 31.6 m
                // can replace the default. The default pick is the first entry, so a candidate is
                // always returned when any remain.
                float closestSqrDistance = MIN_DISTANCE;

                foreach (S_Character possibleTarget in possibleTargets)
                {
                    float sqrDistance = (possibleTarget.transform.position - transform.position).sqrMagnitude;
                    if (sqrDistance < closestSqrDistance)
                    {
                        closestSqrDistance = sqrDistance;
                        chosenTarget = possibleTarget;
                    }
                }

                return chosenTarget;
            }

            return null;
        }

        //Stops the movement and visual updates, turns off collider.
        public virtual void Disable()
        {

            transform.SetParent(null);
            if (Collider != null)
            {
                Collider.enabled = false;
            }

            Rigidbody.isKinematic = true;

            if (VisualsToHideOnImpact != null)
            {
                VisualsToHideOnImpact.SetActive(false);
            }

            DetachVisuals();
            HitVFX();
            StartCoroutine(DelayedTurnOff()); //Allow time to see the VFX before Disable
        }

        private void OnCollisionEnter(Collision collision)
        {
            OnHitTarget(collision.transform);
        }

        /// <summary>
        /// Each step runs in a set order: velocity adjustments, seeking, collision sweep, facing,
        /// lifetime, then range. Any hit found in the sweep stops movement for later steps.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (alreadyHit)
                return;

            //First check adjustments to velocity happen
            AdjustVelocity(Time.fixedDeltaTime);

            if (_seekTarget != null)
            {
                if (_seekTarget.Alive)
                {
                    SeekTarget(Time.fixedDeltaTime);
                }
                else //Let the missile fall if the target is dead
                {
                    Rigidbody.useGravity = true;
                }
            }

            //Sweeping collision
            Collider[] sweptColliders = Physics.OverlapSphere(lastPosition, SweepRadius, S_CombatManager.CombatLayerMask, QueryTriggerInteraction.Ignore);
            if (sweptColliders != null && sweptColliders.Length != 0)
            {
                for (int i = 0; i < sweptColliders.Length; i++)
                {
                    if (ignoredColliders.Contains(sweptColliders[i]) == false && ignoredGameObjects.Contains(sweptColliders[i].gameObject) == false)
                    {
                        OnHitTarget(sweptColliders[i].transform);
                        break;
                    }
                }
            }
            
            if (alreadyHit == false)
            {
                //SphereCast
                if (Physics.SphereCast(lastPosition, SweepRadius, (transform.position - lastPosition).normalized, out RaycastHit info, (lastPosition - transform.position).magnitude, S_CombatManager.CombatLayerMask, QueryTriggerInteraction.Ignore)) //This fails when there is no way of hitting the desired target like rooting or being dashed
                {
                    if (ignoredColliders.Contains(info.collider) == false && ignoredGameObjects.Contains(info.collider.gameObject) == false)
                    {
                        OnHitTarget(info.transform);
                    }
                }
            }

            lastPosition = transform.position;

            // A zero velocity would give an invalid forward direction, so rotation is skipped when
            // the missile is at rest.
            if (Rigidbody.linearVelocity.sqrMagnitude > 0f)
            {
                transform.forward = Rigidbody.linearVelocity.normalized;
            }

            //Then lifetime management
            if (currentLifetime > 0)
            {
                currentLifetime -= Time.fixedDeltaTime; //Can be disabled if there is no lifetime (Mines use this)
                if (currentLifetime <= 0)
                {
                    Disable();
                }
            }

            //And range checks
            if (_range > 0f)
            {
                // Half a metre of slack keeps a shot fired exactly at range from stopping just
                // before it reaches that point. The check compares squared values to avoid a
                // square root.
                float realRange = _range + 0.5f;
                if ((transform.position - _launchPosition).sqrMagnitude > realRange * realRange)
                {
                    OnHit.Invoke(null);
                    alreadyHit = true;
                    Disable();
                }
            }
        }

        //Called to override the autoshot direction
        protected virtual void AdjustVelocity(float deltaTime)
        {

        }

        //This method can be called to slowly curve the missile towards the target in seek and shoot.
        //Certain missiles like Seek and Shoot can have a steering value to slowly adjust to an updated target position
        protected virtual void SeekTarget(float deltaTime)
        {
            if(Rigidbody.isKinematic)
            {
                return;
            }

            if(SeekSteering<=Mathf.Epsilon)
            {
                return;
            }
            //_seekTarget can be null here if this object is child of transform that got deactivated before this object
            Vector3 seekTargetDir = (_seekTarget.ColliderCenter - transform.position).normalized;
            Vector3 seekTargetDirRedistributed = seekTargetDir * Rigidbody.linearVelocity.magnitude; //This is the direction we want to go, but using the speed the missile had. 
            float angle = Vector3.Angle(seekTargetDirRedistributed, Rigidbody.linearVelocity);
            // This caps the turn at SeekSteering degrees per second. The capped angle is then used
            // as the Slerp fraction, so values above 1 clamp to a full snap toward the target.
            if(angle > deltaTime * SeekSteering)
            {
                angle = deltaTime * SeekSteering;
            }

            Rigidbody.linearVelocity = Vector3.Slerp(Rigidbody.linearVelocity, seekTargetDirRedistributed, angle);
        }

        protected void DetachVisuals()
        {
            if (Visuals != null)
            {
                Visuals.transform.SetParent(null);
            }

            if (MissileSystem != null)
            {
                MissileSystem.Stop();
            }

            if (MissileVFX != null)
            {
                MissileVFX.Stop();
            }

            if (VisualsSystem != null)
            {
                VisualsSystem.Stop();
            }
        }

        protected void HitVFX()
        {
            if (HitEffect != null)
            {
                HitEffect.Play();
            }

            OnEnd.Invoke();
        }

        protected IEnumerator DelayedTurnOff()
        {
            yield return new WaitForSeconds(LifetimeAfterHit);
            OnEnded();
        }

        /// <summary>
        /// Can be called directly to skip the delay. It reattaches Visuals before deactivating, so
        /// the next Enable finds them under the original parent.
        /// </summary>
        public void OnEnded()
        {
            if (Visuals != null)
            {
                Visuals.transform.SetParent(visualsParent);
            }
            
            gameObject.SetActive(false);
            Dispose();
        }

        /// <summary>
        /// Undoes physics ignores only between this missile's own collider and the stored
        /// colliders, then empties both lists so the ignore state starts fresh.
        /// </summary>
        private void EnableAllCollisions()
        {
            if (ignoredColliders == null)
            {
                return;
            }

            if (Collider != null)
            {
                for (int i = 0; i < ignoredColliders.Count; i++)
                {
                    Physics.IgnoreCollision(Collider, ignoredColliders[i], false);
                }
            }

            ignoredColliders.Clear();
            ignoredGameObjects.Clear();
        }

        public void IgnoreCollider(Collider target)
        {
            if (target == null)
            {
                return;
            }

            if (ignoredColliders == null)
            {
                ignoredColliders = new List<Collider>();
            }

            if (ignoredGameObjects == null)
            {
                ignoredGameObjects = new List<GameObject>();
            }

            ignoredColliders.Add(target);
            ignoredGameObjects.Add(target.gameObject);
            if (Collider != null)
            {
                Physics.IgnoreCollision(Collider, target);
            }
        }

        //This property returns the approximate distance the missile has travelled as a percentage of its target distance, required for the auto shot Lerp.
        public float PathTraveledRatio
        {
            get
            {
                // If the destination equals the launch point, the distance is zero and the
                // division produces a non-finite value.
                float destDistance = (_launchPosition - _destination).magnitude;
                return Mathf.Clamp01((_launchPosition - transform.position).magnitude / (destDistance));
            }
        }

        //The dispose method makes the missile pool system reuse it if requested
        public void Dispose()
        {
            available = true;
            S_CombatManager.DisposeMissile(this);
        }


        //Missile interface implementation

        public MissileType Type { get { return MissileType; } }

        public bool Available { get { return available; } }

        public Transform Transform { get { return transform;} }

        public Rigidbody RB { get { return Rigidbody; } }

        public float ForwardSpeed { get { return ProjectileSpeed; } }
    }

    /// <summary>
    /// This is a missile that uses a seek target transform to aim its collision/destination.
    /// It has a basic home in on target, depending on the seek steering settings.
    /// </summary>
    public class S_Missile_Seeking : S_Missile
    {

        /// <summary>
        /// Empty world-space marker at the aimed point, steered toward in AdjustVelocity. It is
        /// created lazily and parented back to the missile on Disable, so it is pooled along with
        /// it.
        /// </summary>
        Transform _seekTransform;

        public override void Launch(Vector3 origin, Vector3 targetPosition, Collider ignore, int projectileChain = 0, float range = 0.0f)
        {
            base.Launch(origin, targetPosition, ignore, projectileChain, range);
            if (_seekTransform == null)
            {
                GameObject seekTransformObj = new GameObject("SeekTransform");
                _seekTransform = seekTransformObj.transform;
            }
            else
            {
                _seekTransform.SetParent(null);
            }
            _seekTransform.transform.position = targetPosition;
        }

        public override void Disable()
        {
            if (_seekTransform != null)
            {
                _seekTransform.SetParent(transform);
            }
            base.Disable();
        }


        protected override void AdjustVelocity(float deltaTime)
        {
            if(_seekTransform == null)
            {
                base.AdjustVelocity(deltaTime);
                return;
            }

            if (Rigidbody.isKinematic)
            {
                return;
            }

            if (SeekSteering <= Mathf.Epsilon)
            {
                return;
            }
            Vector3 seekTargetDir = (_seekTransform.position - transform.position).normalized;
            Vector3 seekTargetDirRedistributed = seekTargetDir * Rigidbody.linearVelocity.magnitude; //This is the direction we want to go, but using the speed the missile had. 
            float angle = Vector3.Angle(seekTargetDirRedistributed, Rigidbody.linearVelocity);
            if (angle > deltaTime * SeekSteering)
            {
                angle = deltaTime * SeekSteering;
            }

            Rigidbody.linearVelocity = Vector3.Slerp(Rigidbody.linearVelocity, seekTargetDirRedistributed, angle);
        }

        public override void SetDamage(S_Damage damage)
        {
            base.SetDamage(damage);
        }
    }


}
