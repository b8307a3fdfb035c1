/*
 * Component exposing a public array of visual GameObjects assigned to it.
 */
using UnityEngine;

public class S_WearableVisual : MonoBehaviour
{
    public GameObject[] Visuals;
}
