/*
 * Serializable integer bounds with a random pick.
 */
using UnityEngine;

[System.Serializable]

public struct IntRange
{
    public int Min;
    public int Max;
    /// <summary>
    /// Unity's int Random.Range excludes its top, so +1 makes Max reachable: Min 2, Max 4 gives 2,
    /// 3 or 4.
    /// </summary>
    public int ValueInRange => Random.Range(Min, Max + 1);
}
