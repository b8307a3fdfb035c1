/*
 * Spins its object each frame around localAxis in local space, at speed degrees per second.
 */
using UnityEngine;

public class S_ContinuousRotation : MonoBehaviour
{
    [SerializeField]
    private Vector3 localAxis;
    [SerializeField]
    private float speed;

    private void Update()
    {
        transform.Rotate(localAxis,speed * Time.deltaTime,Space.Self);
    }
}
