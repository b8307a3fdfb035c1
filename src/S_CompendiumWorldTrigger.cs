/*
 * When a non-trigger collider tagged Player enters, this advances progress on the assigned
 * compendium entry, then deactivates its object so it stops firing.
 */
using CyroRia.Compendium;
using CyroRia.UI;
using UnityEngine;

public class S_CompendiumWorldTrigger : MonoBehaviour
{
    [SerializeField] 
    private SO_CompendiumConfig _compendiumConfig;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger && other.CompareTag("Player"))
        {
            S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);

            gameObject.SetActive(false);
        }
    }
}
