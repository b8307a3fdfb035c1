/*
 * Teleports the player to the nearest of the listed locations when their position lies outside
 * every bounds collider; only box and sphere colliders are tested, and any other type counts as
 * outside.
 */
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.Enviroment
{
    public class S_CombatVacuum : MonoBehaviour
    {
        [SerializeField] private Collider[] bounds;
        [SerializeField] private Transform[] possibleTeleportLocations;

        public void VacuumPlayer()
        {
            Vector3 playerPosition = transform.position;
            playerPosition = S_Player_Character.instance.transform.position;

            bool inside = false;
            foreach (Collider bound in bounds)
            {
                inside = inside || PointInCollider(bound, playerPosition);
            }
            //Teleportar player para o mais perto
            if (!inside)
            {
                // Linear search for the smallest distance; the first location seeds the result, so
                // at least one location is needed.
                float closestDistance = Mathf.Infinity;
                Vector3 destination = possibleTeleportLocations[0].position;
                foreach(Transform teleportLocation in possibleTeleportLocations)
                {
                    float d = (teleportLocation.position - playerPosition).magnitude;
                    if(d < closestDistance)
                    {
                        closestDistance = d;
                        destination = teleportLocation.position;
                    }
                }
                S_Player_Character.instance.Teleport(destination);
            }
        }

        /// <summary>
        /// Geometric containment test without physics queries; the box test works in the box's
        /// local space, the sphere test in world space.
        /// </summary>
        private bool PointInCollider(Collider collider, Vector3 point)
        {
            BoxCollider boxCollider = collider as BoxCollider;
            if (boxCollider != null)
            {
                Vector3 center = boxCollider.transform.TransformPoint(boxCollider.center);
                // Converts to local space and subtracts the center, so the box's rotation and
                // scale are absorbed; e.g. size (4,2,4) gives half-size (2,1,2), and a local
                // offset of (1.5, 0.5, -2.5) fails on z.
                Vector3 localPoint = boxCollider.transform.InverseTransformPoint(point) - boxCollider.center;
                Vector3 halfSize = boxCollider.size * 0.5f;

                return Mathf.Abs(localPoint.x) <= halfSize.x &&
                       Mathf.Abs(localPoint.y) <= halfSize.y &&
                       Mathf.Abs(localPoint.z) <= halfSize.z;
            }

            SphereCollider sphereCollider = collider as SphereCollider;
            if (sphereCollider != null)
            {
                Vector3 center = sphereCollider.transform.TransformPoint(sphereCollider.center);
                return Vector3.Distance(point, center) <= sphereCollider.radius;
            }

            return false;
        }
    }
}
