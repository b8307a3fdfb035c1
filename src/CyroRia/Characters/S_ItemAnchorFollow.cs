/*
 * Each frame, turns this object so its up axis points at lookAtReference while its forward stays
 * as close as it can to forwardReference's forward.
 */
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_ItemAnchorFollow : MonoBehaviour
    {
        #region - Serialized Variables

        [SerializeField] private Transform forwardReference, lookAtReference;

        #endregion

        #region - Private variables

        private Vector3 startPosition;

        #endregion

        #region - Monobehavior methods

        void Start()
        {
            startPosition = transform.localPosition;
        }

        void Update()
        {
            Vector3 forward = forwardReference.forward;
            Vector3 up = lookAtReference.position - transform.position;
            Vector3 right = Vector3.Cross(forward, up);
            // Rebuilding forward as up × right makes it perpendicular to up, so LookRotation keeps
            // both axes exactly; if forward is parallel to up, both crosses are zero.
            forward = Vector3.Cross(up, right);
            
            transform.rotation = Quaternion.LookRotation(forward, up);
        }
        #endregion
    }
}
