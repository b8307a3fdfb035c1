/*
 * Runs a pickup that is launched with physics, then flies to the player's head along curves and
 * hides once its particles die out. Activate places and shows the drop, adds it to a list shared
 * by all drops, and starts BehaviorIE. That coroutine waits 2 seconds, calls StartChasing, waits
 * until Update reports arrival by clearing moveToTarget, then calls EndChasing. It then waits for
 * both particle systems to empty before Dispose deactivates the object. DropsTravelling is true
 * from Activate until EndChasing for any drop, since EndChasing removes the drop from the shared
 * list.
 */
using CyroRia.World;
using CyroRia.Characters;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace CyroRia.Inventory
{

    public class S_EnemyDrop : MonoBehaviour
    {
        /// <summary>
        /// Multiplies the launch vector in Activate, so it scales the whole initial velocity.
        /// </summary>
        [SerializeField]
        protected float startingSpeed = 2;
        [SerializeField]
        protected float travelSpeed = 10;
        /// <summary>
        /// Flight duration in seconds, recomputed by StartChasing for each chase; Update divides by
        /// it to get normalized progress.
        /// </summary>
        float travelTime = 1;

        [SerializeField]
        protected Rigidbody rb;
        [SerializeField]
        protected FloatRange heightRange;
        [SerializeField]
        protected Renderer rend;
        [SerializeField]
        protected ParticleSystem system;
        [SerializeField]
        protected ParticleSystem trailSystem;
        /// <summary>
        /// Sampled by Update with normalized chase time; the result is multiplied by travelHeight
        /// and added as upward offset.
        /// </summary>
        [SerializeField]
        protected AnimationCurve heightCurve;
        /// <summary>
        /// Sampled with normalized chase time to get the lerp factor from takeoff point to target.
        /// </summary>
        [SerializeField]
        protected AnimationCurve speedCurve;

        /// <summary>
        /// Non-null only while chasing; Update clears it on arrival, which releases the WaitUntil
        /// in BehaviorIE.
        /// </summary>
        Transform moveToTarget;
        float travelTimer;
        Vector3 takeoffPosition;
        float travelHeight;

        [HideInInspector] public UnityEvent OnActivate;
        [HideInInspector] public UnityEvent OnChaseStart;
        [HideInInspector] public UnityEvent OnChaseEnd;

        #region DROPS TRAVELLING

        /// <summary>
        /// Shared across every drop and created lazily on the first Activate, so it is null until
        /// then.
        /// </summary>
        protected static List<S_EnemyDrop> _currentlyActiveDrops;
        public static bool DropsTravelling
        {
            // Covers the null case so callers can query before any drop has been activated.
            get { return _currentlyActiveDrops != null && _currentlyActiveDrops.Count > 0; }
        }

        #endregion

        public virtual void Activate(Vector3 position)
        {
            if (_currentlyActiveDrops == null) _currentlyActiveDrops = new List<S_EnemyDrop>();
            // Drops entries whose objects were destroyed; the i-- keeps the loop on the element
            // that shifted into the removed index.
            for(int i = 0; i < _currentlyActiveDrops.Count; i++)
            {
                if (_currentlyActiveDrops[i] == null)
                {
                    _currentlyActiveDrops.RemoveAt(i);
                    i--;
                }
            }
            _currentlyActiveDrops.Add(this);
            transform.position = position;
            gameObject.SetActive(true);
            rb.isKinematic = false;
            rb.useGravity = true;
            // Mirroring y puts the random direction in the upper hemisphere, so the drop never
            // launches downward.
            Vector3 dir = UnityEngine.Random.onUnitSphere;
            if (dir.y < 0) dir.y = -dir.y;     // mirror
            // E.g. dir (1,0,0) and startingSpeed 2 give (2,4,0): a mostly upward toss with random
            // sideways spread.
            rb.linearVelocity = (Vector3.up * 2 + dir) * startingSpeed;
            rend.enabled = true;
            system.Play();
            if (trailSystem != null)
            {
                trailSystem.Stop();
            }
            // The coroutine runs on this object, so deactivating it early would stop the sequence.
            StartCoroutine(BehaviorIE());
            OnActivate.Invoke();
        }

        IEnumerator BehaviorIE()
        {
            // wait 2 seconds
            yield return new WaitForSeconds(2);
            // start chasing
            StartChasing();
            // wait until the drop has reached the player
            yield return new WaitUntil(() => moveToTarget == null);
            // end chasing
            EndChasing();
            // wait until all particles are gone
            yield return new WaitUntil(() => system.particleCount == 0);
            // wait until all trail particles are gone
            if (trailSystem != null)
            {
                // Only waited on when a trail exists; Dispose runs after both particle systems are
                // empty.
                yield return new WaitUntil(() => trailSystem.particleCount == 0);
            }
            Dispose();
        }

        /// <summary>
        /// Reads the player singleton's Head, so a player must exist when the 2-second wait ends.
        /// </summary>
        protected virtual void StartChasing()
        {
            moveToTarget = S_Player_Character.instance.Head;
            // Kinematic with no gravity so physics doesn't fight the positions Update writes each
            // frame.
            rb.isKinematic = true;
            rb.useGravity = false;
            takeoffPosition = transform.position;
            float dist = (moveToTarget.position - takeoffPosition).magnitude;
            // E.g. distance 30 at travelSpeed 10 gives 3 s, while distance 60 is capped at 4 s.
            travelTime = Mathf.Min(dist / travelSpeed, 4);
            travelTimer = 0;
            // The bonus is distance / 5, capped at 2: distance 5 adds 1 and anything from 10
            // upward adds 2.
            travelHeight = heightRange.ValueInRange + Mathf.Min(2, dist / 5);
            if (trailSystem != null)
            {
                trailSystem.Play();
            }
            OnChaseStart.Invoke();
        }
        protected virtual void EndChasing()
        {
            // Removing here, not in Dispose, lets DropsTravelling turn false while particles are
            // still fading.
            _currentlyActiveDrops.Remove(this);
            // The renderer is hidden immediately, but the object stays active so the stopped
            // particles can finish.
            rend.enabled = false;
            rb.isKinematic = true;
            system.Stop();
            if (trailSystem != null)
            {
                trailSystem.Stop();
            }
            OnChaseEnd.Invoke();
        }

        protected virtual void Dispose()
        {
            gameObject.SetActive(false);
        }

        void Update()
        {
            if (moveToTarget != null)
            {
                travelTimer += Time.deltaTime;
                float normalized = travelTimer / travelTime;
                // Position is the curve-driven lerp toward the target's current position plus the
                // height curve times travelHeight, so the drop follows a moving target.
                transform.position = Vector3.Lerp(takeoffPosition, moveToTarget.position, speedCurve.Evaluate(normalized)) + (Vector3.up * heightCurve.Evaluate(normalized) * travelHeight);
                transform.LookAt(moveToTarget);
                // Arrival is time-based: once the timer reaches travelTime the chase ends wherever
                // the curves have placed the drop.
                if (normalized >= 1)
                {
                    moveToTarget = null;
                }
            }
            else if (transform.position.y <= -100)
            {
                // When not chasing and fallen to y −100, physics is frozen and y is pinned there
                // so the drop stops falling.
                rb.isKinematic = true;
                transform.position = new Vector3(transform.position.x, -100, transform.position.z);
            }
        }
    }
}
