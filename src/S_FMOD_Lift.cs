/*
 * Plays start and stop sounds for an S_Lift by watching this transform move between frames rather
 * than listening to lift events. Both instances are created once in Start, reused for every trip
 * and released only in OnDestroy. A 3 s timer started at each departure keeps a brief pause from
 * counting as an arrival. While the lift moves, both instances get the current distance to the
 * player.
 */
using UnityEngine;
using FMODUnity;
using CyroRia.Enviroment;
using CyroRia.Characters;

public class S_FMOD_Lift : MonoBehaviour
{
    private S_Lift thisLift;
    public EventReference liftStartSound;
    private FMOD.Studio.EventInstance liftStartSoundInstance;

    public EventReference liftStopSound;
    private FMOD.Studio.EventInstance liftStopSoundInstance;

    private Vector3 previousPosition;

    private bool isMoving;

    /// <summary>
    /// False for 3 s after each departure; an arrival can only be detected once it is true again.
    /// </summary>
    private bool timerFinished = true;

    private bool soundIsPlaying;

    private S_Player_Character playerCharacter;

    public bool printDebug;

    // Start is called before the first frame update
    void Start()
    {
        thisLift = GetComponent<S_Lift>();
        previousPosition = transform.position;

        playerCharacter = S_Player_Character.instance;

        liftStartSoundInstance = RuntimeManager.CreateInstance(liftStartSound);
        RuntimeManager.AttachInstanceToGameObject(liftStartSoundInstance, transform);

        liftStopSoundInstance = RuntimeManager.CreateInstance(liftStopSound);
        RuntimeManager.AttachInstanceToGameObject(liftStopSoundInstance, transform);

        // Starting value used until the lift first moves, because the distance is only updated
        // while isMoving is true.
        liftStartSoundInstance.setParameterByName("distanceToPlayer", 100f);
        liftStopSoundInstance.setParameterByName("distanceToPlayer", 100f);
    }

    // Update is called once per frame
    void Update()
    {
        if (isMoving == false)
        {
            // For example, the lift starts moving and its sound plays, stops at 1 s and moves
            // again at 2 s. No arrival is registered, because the timer has not finished. The
            // first still frame after 3 s calls OnLiftArrived.
            if (transform.position != previousPosition && timerFinished == true)
            {
                isMoving = true;
                OnLiftStarted();
                timerFinished = false;
                Invoke("OnTimerFinished", 3f);
            }
        }
        else if (isMoving == true)
        {
            if (transform.position == previousPosition && timerFinished == true && soundIsPlaying == true)
            {
                isMoving = false;
                OnLiftArrived();
            }

            float distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            liftStartSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            liftStopSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        }

        // Must run after the comparisons above so that each frame compares against the previous
        // frame's position.
        previousPosition = transform.position;
    }

    private void OnLiftStarted()
    {
        liftStartSoundInstance.start();

        if (printDebug)
        Debug.Log("Lift started.");

        soundIsPlaying = true;
    }

    private void OnLiftArrived()
    {
        liftStopSoundInstance.start();

        liftStartSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        if (printDebug)
        Debug.Log("Lift arrived.");
    }

    private void OnTimerFinished()
    {
        timerFinished = true;
    }

    public void OnDestroy()
    {  
        liftStartSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        liftStartSoundInstance.release();

        liftStopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        liftStopSoundInstance.release();
    }

}
