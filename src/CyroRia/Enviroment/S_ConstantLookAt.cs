/*
 * Rotates this object every frame so its forward axis points at the assigned transform.
 */
using UnityEngine;

namespace CyroRia.Enviroment
{

    public class S_ConstantLookAt : MonoBehaviour
    {
        [SerializeField] private Transform lookAtTransform;
        private void Update()
        {
            transform.LookAt(lookAtTransform);
        }
    }
}
