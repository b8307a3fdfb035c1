using CyroRia.Characters;
using CyroRia.Enviroment;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Combat
{
    /// <summary>
    /// Tracks characters inside a trigger sphere and keeps one enemy in focus. The focus is chosen
    /// as the closest visible enemy that is alive, not a ghost, in line of sight, and inside the
    /// view cone.
    /// </summary>
    public class S_PerceptionController : MonoBehaviour
    {
        protected const float GAMEPAD_DETECTION_RADIUS = 17f; // How far can a character be in order to be detected or be an enemy
        protected const float CURSOR_DETECTION_RADIUS = 10f; // How far can a character be in order to be detected or be an enemy using cursor control
        protected const float DETECTION_DOT_THRESHOLD = 0.3f; // How close the enemy midpoint must be to the direction the player is targeting in cursor control
        protected S_Character owner; //The character this PerceptionController belongs to
        protected float range; //How far can it detect enemies and allies
        protected float originalRange; //Used to store the base detection range
        protected float viewAngle; //How wide its detection span is
        protected float interestRange; //How far can an enemy be without loosing interest
        protected SphereCollider perceptionSphere; //We use a sphere collider placed on the character and sized according to range to detect and keep track of enemies.
        protected List<S_Character> overlappedCharacters; //List of characters that the controller has detected
        protected S_Character enemyInFocus; //Which character within range is currently the target of the controller to attack or follow
        protected float distanceToEnemy; //Cached values for the distance to the enemy in focus
        protected bool canLoseInterest;

        public virtual void Init(S_Character owner, float range, float angle, float loseInterestRange, bool canLoseInterest)
        {
            this.canLoseInterest = canLoseInterest;
            // A second Init call only updates canLoseInterest and returns early, so the sphere and
            // death listeners are never added twice.
            if (overlappedCharacters == null)
                overlappedCharacters = new List<S_Character>();
            else
                return;

            this.owner = owner;
            this.range = range;
            originalRange = range;
            viewAngle = angle;
            interestRange = loseInterestRange;

            //Perception now works using a collider attached to each character
            //that updates a list of targets when other characters enter or exit their perception radius.
            //the perceptionSphere.radius could be set depending on the mode to be gamepad or mouse, but
            //the max range for the collider must at least include both.

            perceptionSphere = gameObject.AddComponent<SphereCollider>();
            // The trigger radius comes from the range given at init; the detection radius
            // constants are not applied here.
            perceptionSphere.radius = range;
            perceptionSphere.isTrigger = true;

            owner.OnDeath.AddListener(DisablePerception);
            owner.OnRevive.AddListener(EnablePerception);
        }

        public void SetCanLoseInterest(bool canLoseInterest)
        {
            this.canLoseInterest = canLoseInterest;
        }

        private void DisablePerception()
        {
            perceptionSphere.enabled = false;
            overlappedCharacters.Clear();
            enemyInFocus = null;
        }

        public void EnablePerception()
        {
            perceptionSphere.enabled = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Trigger colliders are skipped, so other characters' perception spheres do not
            // register as bodies.
            if (other.isTrigger == false)
            {
                S_Character enteringCharacter = other.GetComponent<S_Character>();
                if (enteringCharacter != null && enteringCharacter.Alive)
                {
                    // Entries are added without a duplicate check, so a character with several
                    // non-trigger colliders can be listed more than once.
                    overlappedCharacters.Add(enteringCharacter);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.isTrigger == false)
            {
                S_Character leavingCharacter = other.GetComponent<S_Character>();
                if (leavingCharacter != null)
                {
                    overlappedCharacters.Remove(leavingCharacter);

                    if (owner.InCombat && leavingCharacter.IsEnemyOf(owner) == false)
                    {
                        owner.UnregisterAlly(leavingCharacter);
                    }
                }
            }
        }

        public virtual void ClearFocusTarget()
        {
            distanceToEnemy = Mathf.Infinity;
            enemyInFocus = null;
        }

        public void Tick()
        {
            if (enemyInFocus == null)
            {
                // Only the first registered enemy is considered. A dead one is unregistered and
                // the tick ends early, so a stack of dead entries is cleared one per tick.
                if (owner.RegisteredEnemies.Count > 0)
                {
                    S_Character registeredEnemy = owner.RegisteredEnemies[0];
                    if (registeredEnemy.Alive == false)
                    {
                        owner.UnregisterEnemy(registeredEnemy);
                        return;
                    }
                    else
                    {
                        enemyInFocus = owner.RegisteredEnemies[0];
                    }
                }
            }
            else
            {
                //If the current enemy in focus is dead, set it to null.
                if (enemyInFocus.Alive == false)
                {
                    enemyInFocus = null;
                }
            }

            PickNewFocusTarget();
        }

        //This gets called from Tick
        public virtual bool PickNewFocusTarget()
        {
            float closestDistance = Mathf.Infinity;
            //Check if the enemy that the controller was already focussing is still alive and visible. If it is save that variable.
            //If not, begin by a new list of all characters detected and filter those characters that are visible and alive.

            //If the current target is set to null or dead, look for another candidate:
            if (enemyInFocus != null && enemyInFocus.Alive == true && enemyInFocus.Stats.IsGhost == false)
            {
                float focusedDistance = (enemyInFocus.transform.position - owner.transform.position).sqrMagnitude;
                // Squared distances are compared. For example, an interestRange of 20 drops focus
                // beyond 20 m, measured as 400 squared. Both sides unregister each other.
                if (canLoseInterest && focusedDistance > interestRange * interestRange)
                {
                    enemyInFocus.UnregisterEnemy(owner);
                    owner.UnregisterEnemy(enemyInFocus);
                    ClearFocusTarget();
                }
                else
                {
                    // The current focus sets the bar, so a new enemy replaces it only when it is
                    // strictly closer.
                    closestDistance = focusedDistance;
                    distanceToEnemy = Mathf.Sqrt(focusedDistance);
                }
            }
            else
            {
                enemyInFocus = null;
            }

            //If nothing was detected so far (list is empty) then enemyInFocus will be null and no change will happen. Otherwise we cache the distance and continue
            S_Character aggroTarget = null; //A possible target to aggro if an enemy is in sight
            int overlappedCount = overlappedCharacters.Count;
            if(overlappedCount>0)
            {
                for(int i=0;i< overlappedCount;i++)
                {
                    S_Character c = overlappedCharacters[i];

                    if (c.Alive==false)
                    {
                        //This just ensures that we remove dead characters from the perception list when another character needs to look for new targets before
                        //the timer has updated the list. It also ensures it doesn't skip any characters.
                        overlappedCharacters.RemoveAt(i);
                        --i;
                        --overlappedCount;
                        continue;
                    }

                    //If at this point c is not the destroyed character, it can now check if this new target is in line of sight. If its closer than the current target.
                    if (c!= enemyInFocus && owner.IsEnemyOf(c) && c.Stats.IsGhost==false && c.IsVisible && CharacterInLineOfSight(c))
                    {

                        float overlappedDistance = (c.transform.position - owner.transform.position).sqrMagnitude;
                        if (overlappedDistance < closestDistance && TargetInViewCone(c.transform)) //Pick the closest enemy within the view cone as new target
                        {
                            aggroTarget = c;
                            closestDistance = overlappedDistance;
                        }
                    }
                }
            }

            if(aggroTarget != null)
            {
                enemyInFocus = aggroTarget;
                owner.RegisterEnemy(aggroTarget);
                distanceToEnemy = Mathf.Sqrt(closestDistance);
                return true;
            }
            else if(enemyInFocus != null)
            {
                return true;
            }
            else
            {
                distanceToEnemy = Mathf.Infinity;
                enemyInFocus = null;
                return false;
            }
        }

        public virtual void ManuallyFocusTarget(S_Character newTarget)
        {
            enemyInFocus = newTarget;
            distanceToEnemy = CalculateDistanceToEnemy();
        }

        public S_Character EnemyInFocus
        {
            get
            {
                if (enemyInFocus == null)
                    return null;
                else
                {
                    if(enemyInFocus.Alive == false || enemyInFocus.Stats.IsGhost == true)
                    {
                        enemyInFocus = null;
                        return null;
                    }
                }

                return enemyInFocus;
            }
        }

        public float DistanceToEnemy
        {
            get { return distanceToEnemy; }
        }

        public float CalculateDistanceToEnemy()
        {
            if (enemyInFocus == null)
            {
                return Mathf.Infinity;
            }
            return (enemyInFocus.transform.position - owner.transform.position).magnitude;
        }

        public bool CharacterInLineOfSight(S_Character target)
        {
            // If nothing lies on the path, the method returns false, which means the target's own
            // collider must be hit for the check to pass. The extra metre makes sure it is
            // reached.
            float distance = (target.Head.position - owner.Head.position).magnitude + 1; //We add one meter to make sure raycast gets all possible collisions on the way.
            RaycastHit[] hits = Physics.RaycastAll(owner.Head.position, target.Head.position - owner.Head.position, distance, S_CombatManager.CombatLayerMask, QueryTriggerInteraction.Ignore);

            if (hits == null || hits.Length == 0)
            {
                return false; 
            }

            List<RaycastHit> sortedHits = new List<RaycastHit>(hits);
            sortedHits.Sort((RaycastHit a, RaycastHit b) =>
            {
                return a.distance.CompareTo(b.distance);
            });

            for (int i = 0; i < sortedHits.Count; i++)
            {
                // Other characters in the way do not block sight; only non-character geometry
                // does. Anything beyond the target is ignored.
                if (sortedHits[i].transform != target.transform)
                {
                    if (sortedHits[i].transform.GetComponent<S_Character>() == null)
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }

            return true;
        }

        //This method calculates our enemy detection angle
        //between the vector from the user to the target, projected onto the ground,
        //and the owner's forward direction.
        public float AngleToTarget(Transform target)
        {
            Vector3 dirToEnemy = Vector3.ProjectOnPlane(target.position - transform.position, Vector3.up); //This ensures its parallel to ground
            Vector3 forward = owner.ForwardDirection;
            return Vector3.Angle(dirToEnemy, forward);
        }

        //Set a cone in front of the character for the range perception
        public bool TargetInViewCone(Transform target)
        {
            // viewAngle is the full width of the cone. For example, 120 accepts targets up to 60
            // degrees either side of forward.
            return (AngleToTarget(target) <= viewAngle / 2);
        }

        //If using a ShooterPerception, this variation can be used to check if the enemy in focus is within our view.
        public bool FocusedEnemyInViewCone()
        {
            // The focused enemy must not be null here.
            return (TargetInViewCone(enemyInFocus.transform));
        }

        public bool FocusedEnemyBehindBack()
        {
            // More than 105 degrees from forward on the ground plane counts as behind.
            return (AngleToTarget(enemyInFocus.transform) > 105f);
        }
    } 
}
