/*
 * On Start, creates an invasion that uses this object's spawn points and has no replaceable
 * objects, then begins it one second later through a coroutine.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.World
{
    public class S_EndlessArenaController : MonoBehaviour
    {
        [SerializeField] private Transform[] spawnPoints;
        [SerializeField] private SO_InvasionDefinition invasion;

        private S_InvasionEvent invasionEvent;

        private void Start()
        {
            invasionEvent = new S_InvasionEvent(invasion, spawnPoints, null);
            StartCoroutine(DelayedStartIE());
        }

        private System.Collections.IEnumerator DelayedStartIE()
        {
            // WaitForSeconds uses scaled time, so this delay lengthens if Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(1f);
            invasionEvent.StartInvasion();
        }
    }
}
