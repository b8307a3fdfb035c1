/*
 * On each enable, turns on one randomly chosen child and turns off every other child.
 */
using UnityEngine;

public class S_EnableRandomChild : MonoBehaviour
{
    private void OnEnable()
    {
        // The upper bound is excluded, so index is a valid child; with no children the loop does
        // nothing.
        int index = Random.Range(0, transform.childCount);

        for(int i=0;i<transform.childCount;i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == index);
        }
    }
}
