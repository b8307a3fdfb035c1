/*
 * Feeds the distance from this object to the player into the emitter's distanceToPlayer parameter
 * every frame. Start seeds the parameter at 150, and later updates happen only within 100 units.
 * Beyond that range the parameter holds its last sent value, which is 150 until the player first
 * comes near. The distance can optionally be logged.
 */
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;

public class S_FMOD_GetPlayerDistance : MonoBehaviour
{
    public S_Player_Character playerCharacter;
    public StudioEventEmitter fmodSound;
    public bool printDistance;
    // Start is called before the first frame update
    void Start()
    {
        playerCharacter = S_Player_Character.instance;
        fmodSound.SetParameter("distanceToPlayer", 150);
    }

    // Update is called once per frame
    void Update()
    {
        float distance = Vector3.Distance(transform.position, playerCharacter.transform.position);
        if (distance <= 100)
        {
            fmodSound.SetParameter("distanceToPlayer", distance);
        }
        if (printDistance)
        {
            Debug.Log(distance);
        }
    }
}
