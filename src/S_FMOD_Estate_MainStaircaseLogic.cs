/*
 * Watches a staircase trigger volume for the player's capsule collider and drives the global
 * StairsElevation FMOD parameter while the player is on it. Entering raises OnStairsEntered, which
 * the estate manager handles, and then starts the college audio directly; exiting raises
 * OnStairsExited. While the player is on the stairs, Update sends their height above
 * elevationReference. Once the player is off the stairs inside the Estate region, it sends 0 a
 * single time and uses isAtMax to skip repeats.
 */
using FMODUnity;
using CyroRia.Characters;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_Estate_MainStaircaseLogic : MonoBehaviour
{
    public S_Player_Character playerCharacter;
    public GameObject elevationReference;
    bool isInEstate;
    bool isInStaircase;
    bool isAtMax;

    public UnityEvent OnStairsEntered;
    public UnityEvent OnStairsExited;

    // Start is called before the first frame update
    void Start()
    {
        S_FMOD_Estate_AudioManager.instance.estateTriggered.AddListener(onEstateTriggered);
        S_FMOD_Estate_AudioManager.instance.estateStopped.AddListener(onEstateStopped);
        playerCharacter = S_Player_Character.instance;
    }

    public void onEstateTriggered()
    {
        isInEstate = true;
    }

    public void onEstateStopped()
    {
        isInEstate = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        //Detect when player enters staircase
        if (other.tag == "Player" && other is CapsuleCollider)
        {
            isInStaircase = true;

            OnStairsEntered.Invoke();
            // Runs after the OnStairsEntered listeners, so estate start logic runs before the
            // college audio starts.
            S_FMOD_College_AudioManager.instance.OnStartCollege();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        //Detect when player exits staircase
        if (other.tag == "Player" && other is CapsuleCollider)
        {
            isInStaircase = false;

            OnStairsExited.Invoke();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isInStaircase)
        {
            // Heights over 100 are not sent and do not clear isAtMax.
            float elevation = playerCharacter.transform.position.y - elevationReference.transform.position.y;
            if (elevation <= 100)
            {
                RuntimeManager.StudioSystem.setParameterByName("StairsElevation", elevation);
                isAtMax = false;
            }
        }
        else if (!isAtMax && S_WorldManager.WorldData.CurrentRegion == WorldRegions.Estate)
        {
            RuntimeManager.StudioSystem.setParameterByName("StairsElevation", 0);
            isAtMax = true;
        }
    }
}
