/*
 * Serializable float bounds; ValueInRange returns a random float between Min and Max.
 */
using UnityEngine;

[System.Serializable]

public struct FloatRange
{
    public float Min;
    public float Max;
    public float ValueInRange => Random.Range(Min, Max);
}
