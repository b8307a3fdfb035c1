/*
 * On Start, hides every configured prop, then shows a random set of distinct props sized by
 * rounding up the given fraction of the array length.
 */
using UnityEngine;

public class S_PropRandomizer : MonoBehaviour
{
    [SerializeField] private GameObject[] _propsToRandomize;
    [SerializeField] private float _minimalPercentageOfPropsToActivate = 0.5f;

    private void Start()
    {
        InitRandomProps();
    }

    private void InitRandomProps()
    {
        // Rounds up, so 5 props at 0.5 activate 3.
        int propsToRandomize = Mathf.CeilToInt(_propsToRandomize.Length * _minimalPercentageOfPropsToActivate);

        foreach (GameObject prop in _propsToRandomize)
        {
            prop.SetActive(false);
        }

        for (int i = 0; i < propsToRandomize; i++)
        {
            int randomIndex = Random.Range(0, _propsToRandomize.Length);
            // Picks again until it lands on an inactive prop, so no prop is chosen twice.
            while (_propsToRandomize[randomIndex].activeSelf)
            {
                randomIndex = Random.Range(0, _propsToRandomize.Length);
            }

            _propsToRandomize[randomIndex].SetActive(true);
        }
    }


}
