/*
 * On Start, sets the Animator's AnimOffset float to a random value from 0 to 1.
 */
using UnityEngine;

namespace CyroRia.Characters
{
    public class S_RandomAnimOffset : MonoBehaviour
    {
        #region - Monobehavior methods
        private void Start()
        {
            GetComponent<Animator>().SetFloat("AnimOffset", Random.value);
        }
        #endregion
    }
}
