/*
 * Drives an enemy character through two behavior-tree brains, one for idle and one for combat,
 * plus a perception component that Init creates. Each Update ticks the brain that matches
 * InCombat, meaning whether perception has an enemy in focus; a brain tick that returns true
 * refreshes perception and facing. The public movement methods compute or clear a NavMesh path in
 * currentPath, and FixedUpdate follows that path corner by corner through MoveToTargetPosition,
 * which feeds a direction into the character's input. Update also claims, positions and releases a
 * health display during combat. Until Init sets the character, Update and FixedUpdate do nothing.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using CyroRia.Characters;
using CyroRia.Controllers.AI;
using CyroRia.UI;
using CyroRia.Combat;
using Debug = UnityEngine.Debug;

namespace CyroRia.Controllers
{
    public class S_EnemyController : MonoBehaviour
    {
        [SerializeField]
        protected SO_BehaviorTree idleBT;

        [SerializeField]
        protected SO_BehaviorTree combatBT;

        [SerializeField]
        protected float outOfCombatSpeedMultiplier = 0.2f;

        [SerializeField]
        protected float interestRangeOverride;

        [SerializeField]
        public Transform[] referenceTransforms;

        [SerializeField]
        protected bool dontShowHealthBar;

        [SerializeField]
        protected bool canLoseInterest;

        protected const float TIME_TO_REPATH = 0.25f;

        /// <summary>
        /// The enemy character this controller steers; its opponent comes from
        /// perceptionController.EnemyInFocus instead.
        /// </summary>
        protected S_Character_EnemyBase targetCharacter;

        protected S_PerceptionController perceptionController;

        private S_AI_Brain aiBrainInCombat;

        private S_AI_Brain aiBrainIdle;

        protected SO_EnemyControllerConfig config;

        protected S_UI_EnemyHPDisplay hpDisplay;

        //BRAINLESS STUFF ***********************************************
        protected NavMeshPath currentPath;

        protected bool searchingForPath;

        /// <summary>
        /// Index into currentPath.corners of the corner being steered towards; FindPathToPoint
        /// resets it to 1, skipping corner 0, which is the path's start.
        /// </summary>
        protected int pickedPoint;

        protected float timeSinceLastRepath;

        protected float attackRangeBias;

        protected float timeSinceLastMove;

        //Selecting between multiple attacks in the range
        protected int selectedAttackIndex;

        /// <summary>
        /// Horizontal distance to the focused enemy within which FixedUpdate stops pushing the
        /// character while in combat; Init sets 2 and MoveTowardsEnemy overwrites it with its
        /// argument.
        /// </summary>
        protected float movementDistanceThreshold;


        public virtual void Init
            (
                S_Character_EnemyBase targetCharacter, 
                SO_EnemyControllerConfig config
            )
        {
            this.targetCharacter = targetCharacter;
            this.config = config;
            attackRangeBias = config.PercentOfAttackRangeToConsiderInRange;
            // Example: an override of 0 falls back to config.ViewRange, while an override of 12
            // gives a search range of 12.
            float searchRange = interestRangeOverride > Mathf.Epsilon ? interestRangeOverride : config.ViewRange;
            // The perception component is added at runtime, and InCombat, movement and facing all
            // read it from here on.
            perceptionController = gameObject.AddComponent<S_PerceptionController>();
            perceptionController.Init(targetCharacter, searchRange, config.ViewAngle, config.LoseInterestRange, canLoseInterest);
            
            // On death the health bar is released; Update later disables this component once the
            // display is gone and the character is dead, and the revive listener below turns it
            // back on.
            this.targetCharacter.OnDeath.AddListener(() =>
            {
                if (hpDisplay != null) hpDisplay.UnregisterCharacter();
            });

            this.targetCharacter.OnRevive.AddListener(() =>
            {
                this.enabled = true;    
            });

            selectedAttackIndex = 0;

            // Either tree may be left unassigned; the matching brain then stays null and Update
            // skips deciding anything in that state.
            if(idleBT != null)
            {
                aiBrainIdle = new S_AI_Brain(idleBT, this);

            }

            if(combatBT != null)
            {
                aiBrainInCombat = new S_AI_Brain(combatBT, this);
            }

            movementDistanceThreshold = 2f;
        }

        /// <summary>
        /// Needs Init to have run first, since perceptionController is only created there.
        /// </summary>
        public void SetCanLoseInterest(bool canLoseInterest)
        {
            this.canLoseInterest = canLoseInterest;
            perceptionController.SetCanLoseInterest(canLoseInterest);
        }

        /// <summary>
        /// True after StopMoving, before any path request, or after CalculatePath fails and clears
        /// the path.
        /// </summary>
        public bool Stationary
        {
            get { return currentPath == null; }
        }

        public virtual void FixedUpdate()
        {
            // For a missing, dead or ephemeral character nothing is sent, so the last input the
            // character received is left in place.
            if (targetCharacter == null || !targetCharacter.Alive || targetCharacter.IsEphemeral) return;
            if (InCombat)
            {
                if (currentPath == null)
                {
                    targetCharacter.AddInput(Vector3.zero);
                    return;
                }


                Vector3 enemyFocus = perceptionController.EnemyInFocus.transform.position;

                // Stops short when within movementDistanceThreshold horizontally and 2 units
                // vertically of the focused enemy, or while attacking or casting, so the character
                // neither presses into its target nor walks during an attack.
                if (!InRangeOfNavmeshPoint(enemyFocus, movementDistanceThreshold) && !targetCharacter.IsAttacking && !targetCharacter.IsCasting)
                {
                    MoveToTargetPosition();
                }
                else
                {
                    targetCharacter.AddInput(Vector3.zero);
                }
            }
            else
            {
                // Out of combat any held path is followed, and MoveToTargetPosition scales it down
                // by outOfCombatSpeedMultiplier.
                if (currentPath != null)
                {
                    MoveToTargetPosition();
                }
                else
                {
                    targetCharacter.AddInput(Vector3.zero);
                }
            }
        }

        public bool MoveTowardsObject(Transform target)
        {
            return MoveTowardsPosition(target.position);
        }

        public bool MoveTowardsPosition(Vector3 position)
        {
            // Within 1 unit of full 3D distance counts as arrived and returns true without
            // touching the current path; otherwise a new path is requested on every call and false
            // is returned.
            if((position - transform.position).magnitude < 1)
            {
                return true;
            }

            FindPathToPoint(position);
            return false;
        }

        public bool MoveTowardsEnemy(float destinationDistance)
        {
            // The threshold is stored before the check so FixedUpdate stops at the same distance.
            // Example: called with 3 while the enemy is 5 away, a path to the enemy is computed
            // and false returned; once the distance is 3 or less, true is returned.
            movementDistanceThreshold = destinationDistance;
            if(perceptionController.DistanceToEnemy <= destinationDistance)
            {
                return true;
            }
            else
            {
                FindPathToPoint(perceptionController.EnemyInFocus.transform.position);
                return false;
            }
        }

        /// <summary>
        /// Clearing the path makes FixedUpdate send zero input and Stationary read true; the extra
        /// zero input here takes effect at once.
        /// </summary>
        public void StopMoving()
        {
            currentPath = null;
            if(!targetCharacter.IsEphemeral)
                targetCharacter.AddInput(Vector3.zero);
        }

        /// <summary>
        /// Turns the held path into one frame of steering input: picks the next corner not yet
        /// reached, heads for it on the horizontal plane, and tells the character whether to face
        /// its enemy.
        /// </summary>
        protected virtual void MoveToTargetPosition()
        {
            if (currentPath == null) return;

            if (targetCharacter.IsEphemeral) return;

            Vector3 direction = Vector3.zero;

            // Only a path that PathViable accepts yields a direction; otherwise direction stays
            // zero and the character receives zero input.
            if (currentPath.PathViable())
            {

                //ALways picked point and the one in front of it are left to check
                Vector3 closestNonVisitedPoint = currentPath.corners[pickedPoint];
                // Advances past corners the character already stands within 0.316 units of.
                // Example with corners A, B, C and pickedPoint 1: far from B, the loop breaks and
                // steers to B; within range of B, it moves on to C and pickedPoint becomes 2.
                // pickedPoint never passes the last index.
                for(int i = pickedPoint; i < currentPath.corners.Length; i++)
                {
                    if (!InRangeOfNavmeshPoint(closestNonVisitedPoint, 0.316f))
                        break;
                    closestNonVisitedPoint = currentPath.corners[i];
                    pickedPoint = i;
                }



                // Flattened and normalized, so speed comes from the multiplier below rather than
                // the distance; standing on the corner horizontally gives a zero vector.
                direction = Vector3.ProjectOnPlane(closestNonVisitedPoint - targetCharacter.transform.position, Vector3.up).normalized;
                // A two-corner path is a straight line from start to goal, so the character faces
                // its enemy directly.
                bool directlyTowardsPlayer = currentPath.corners.Length == 2;

                if (!directlyTowardsPlayer)
                {
                    float pathLength = 0f;
                    for(int i = 1; i < currentPath.corners.Length; i++)
                    {
                        // The figure compared with 4 is the square root of the summed squared
                        // segment lengths; example: segments of 2 and 3 give sqrt(13), about 3.61,
                        // under 4, so facing turns on.
                        pathLength += (currentPath.corners[i - 1] - currentPath.corners[i]).sqrMagnitude;
                    }
                    pathLength = Mathf.Sqrt(pathLength);

                    if(pathLength < 4f)
                    {
                        directlyTowardsPlayer = true;
                    }
                }

                targetCharacter.SetFaceEnemy(directlyTowardsPlayer);
            }

            // Applied after facing is decided, so only the strength of the input changes out of
            // combat, not its direction.
            if (!InCombat) direction *= outOfCombatSpeedMultiplier;
            targetCharacter.AddInput(direction);
        }

        private bool FindPathToPoint(Vector3 destination)
        {
            // Snaps the destination onto the NavMesh within 3 units and the start within 5. If the
            // destination cannot be snapped, currentPath is left unchanged and false is returned;
            // if only the start cannot be snapped, false is returned with currentPath holding the
            // new, uncalculated path; if CalculatePath fails, currentPath becomes null.
            if (NavMesh.SamplePosition(destination, out NavMeshHit destinationHit, 3f, NavMesh.AllAreas))
            {
                destination = destinationHit.position;
                pickedPoint = 1;
                currentPath = new NavMeshPath();
                Vector3 position = transform.position;
                if (NavMesh.SamplePosition(position, out NavMeshHit positionHit, 5f, NavMesh.AllAreas))
                {
                    position = positionHit.position;
                }
                else
                {
                    return false;
                }
                if (NavMesh.CalculatePath(position, destination, NavMesh.AllAreas, currentPath))
                {
                    return true;
                }
                else
                {
                    currentPath = null;
                }
            }

            return false;
        }
        
        public virtual void Update()
        {
            if(targetCharacter != null && targetCharacter.Alive)
            {
                if (InCombat)
                {

                    // A display is claimed once per combat: bosses register with the status bar,
                    // and others take the first free floating display unless dontShowHealthBar is
                    // set.
                    if(hpDisplay == null)
                    {
                        if (targetCharacter.IsBoss)
                            hpDisplay = S_UI_StatusBar.RegisterBoss(targetCharacter);
                        else if (!dontShowHealthBar)
                        {
                            hpDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableDisplay();
                            hpDisplay.Init(targetCharacter);
                        }
                    }

                    // The combat brain ticks only for bosses, enemies tagged DarknessEnemy, or
                    // while the player is not in darkness; otherwise the enemy stays in combat
                    // without deciding anything.
                    if(targetCharacter.IsBoss || targetCharacter.HasTag(EnemyTags.DarknessEnemy) || !S_DarknessArenaController.PlayerInDarkness)
                    {
                        // Perception and facing are refreshed only on frames where the brain's
                        // Tick returns true, and keep their previous state in between.
                        if (aiBrainInCombat != null && aiBrainInCombat.Tick(Time.deltaTime))
                        {
                            perceptionController.Tick();
                            SetFacingTarget();
                        }
                    }

                }
                else
                {
                    if (aiBrainIdle != null && aiBrainIdle.Tick(Time.deltaTime))
                    {
                        perceptionController.Tick();
                        SetFacingTarget();
                    }

                    // Leaving combat releases the display; the block below drops the reference
                    // once the display's GameObject is inactive.
                    if (hpDisplay != null)
                    {
                        hpDisplay.UnregisterCharacter();
                    }
                }
            }


            // Runs even for a dead character, so the display released by the OnDeath listener is
            // noticed and the component can disable itself.
            if(hpDisplay != null)
            {
                if (hpDisplay.gameObject.activeSelf)
                {
                    if (!targetCharacter.IsEphemeral)
                    {
                        // Places the bar 0.5 units above the capsule top; a shrouded character's
                        // bar is drawn at 0.1 visibility instead of 1.
                        hpDisplay.UpdatePosition(targetCharacter.transform.position + Vector3.up * (targetCharacter.CapsuleHeight + 0.5f));
                        if(targetCharacter.IsShrouded)
                            hpDisplay.UpdateVisibility(0.1f);
                        else
                            hpDisplay.UpdateVisibility(1f);
                    }
                }    
                else
                {
                    hpDisplay = null;

                    // Disabling stops Update and FixedUpdate until the OnRevive listener from Init
                    // enables the component again.
                    if (!targetCharacter.Alive)
                        this.enabled = false;
                }
            }
        }

        /// <summary>
        /// Called after a brain tick refreshes perception: faces the focused enemy in combat and
        /// clears facing otherwise.
        /// </summary>
        protected virtual void SetFacingTarget()
        {
            if (InCombat)
            {
                targetCharacter.SetFacingCharacter(perceptionController.EnemyInFocus);
            }
            else
            {
                targetCharacter.SetFacingCharacter(null);
            }
        }
        //TEST PATH CALCULATION NO BRAINS 


        //Returns true if the point is within the threshold and approximately in the same height
        private bool InRangeOfNavmeshPoint(Vector3 point, float thresholdDistance)
        {
            Vector3 enemyPosition = targetCharacter.transform.position;
            // A height gap over 2 units rules the point out whatever the horizontal distance;
            // example: a point 1.5 units away horizontally but 3 units up returns false.
            if (Mathf.Abs(enemyPosition.y - point.y) > 2f)
                return false;

            Vector3 upperDimPoint = point;
            upperDimPoint.y = 0;
            enemyPosition.y = 0;

            // Squared values are compared to avoid a square root; a threshold of 2 is compared
            // against 4.
            return (upperDimPoint - enemyPosition).sqrMagnitude <= thresholdDistance * thresholdDistance;
        }

        /// <summary>
        /// Sum of the true segment lengths of the whole path from corner 0, whatever the progress
        /// along it; 0 when no path is held.
        /// </summary>
        public float PathLength
        {
            get
            {
                float length = 0;
                if (currentPath != null)
                {
                    for(int i = 1; i < currentPath.corners.Length; i++)
                    {
                        length += (currentPath.corners[i - 1] - currentPath.corners[i]).magnitude;
                    }
                }

                return length;
            }
        }

        /// <summary>
        /// Straight-line distance from this object to the picked corner plus every segment after
        /// it. Example with corners A, B, C and pickedPoint 1: |B - position| + |B - C|.
        /// </summary>
        public float PathRemaining
        {
            get
            {
                if (currentPath == null) return 0;

                // When pickedPoint equals the corner count, only the distance to the last corner
                // is measured.
                if(pickedPoint == currentPath.corners.Length)
                {
                    return (currentPath.corners[pickedPoint - 1] - transform.position).magnitude;
                }

                float length = (currentPath.corners[pickedPoint] - transform.position).magnitude;
                for (int i = pickedPoint; i < currentPath.corners.Length - 1; i++)
                {
                    length += (currentPath.corners[i] - currentPath.corners[i + 1]).magnitude;
                }

                return length;
            }
        }

        /// <summary>
        /// Combat is defined only by perception having an enemy in focus, so this needs Init to
        /// have run.
        /// </summary>
        public bool InCombat
        {
            get
            {
                return perceptionController.EnemyInFocus != null;
            }
        }

        public S_Character Character
        {
            get
            {
                return targetCharacter;
            }
        }

        public S_PerceptionController Perception
        {
            get
            {
                return perceptionController;
            }
        }

        public Transform[] ReferencedObjects
        {
            get
            {
                return referenceTransforms;
            }
        }
    }
}
