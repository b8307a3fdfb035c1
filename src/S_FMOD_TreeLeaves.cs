/*
 * Plays a looping tree sound while the player is within distanceThreshold. CheckDistance creates
 * the instance on entering range and stops and releases it on leaving, checking every updateTick
 * seconds. Update measures the distance every frame and sends it to the instance whenever the
 * player is in range. Because the two run on different clocks, the instance appears up to
 * updateTick seconds after the player comes into range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;

public class S_FMOD_TreeLeaves : MonoBehaviour
{
    [Header("Tree with leaves Sound")]
    [SerializeField]
    public EventReference treeSound;

    public FMOD.Studio.EventInstance treeInstance;

    public S_Player_Character playerCharacter;

    /// <summary>
    /// Seconds between range checks; the distance parameter is still updated every frame.
    /// </summary>
    public float updateTick = 2f;

    public float distanceThreshold = 30f;

    private bool isPlayingSound;

    public bool printDebugDistance;

    void Start()
    {
        playerCharacter = S_Player_Character.instance;

        StartCoroutine(CheckDistance());
    }

    public IEnumerator CheckDistance()
    {
        while (true)
        {
            if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (isPlayingSound == false)
                {    
                    treeInstance = RuntimeManager.CreateInstance(treeSound);
                    RuntimeManager.AttachInstanceToGameObject(treeInstance, transform);
                    treeInstance.start();

                    isPlayingSound = true;
                }
            }
            else if (isPlayingSound == true)
            {             
                releaseSound();
                isPlayingSound = false;
            }

            yield return new WaitForSeconds(updateTick);
        }
    }

    void Update()
    {
        float distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
        if (distanceToPlayer < distanceThreshold)
        {
          // Uses the same strict less-than test as CheckDistance, so both agree on what counts as
          // in range.
          treeInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        }

        if (printDebugDistance)
        {
            Debug.Log(distanceToPlayer);
        }
    }

    private void OnDestroy()
    {
        releaseSound();
        StopCoroutine(CheckDistance());
    }

    /// <summary>
    /// Stops with fade-out and releases the instance; a later range check creates a new one.
    /// </summary>
    public void releaseSound()
    {
        treeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        treeInstance.release();
    }
}
