/*
 * Plays boss music while this enemy is in combat. Start wires combat enter to start the music, and
 * wires combat leave, the enemy's death and the player's death to stop it. Destroying the object
 * also stops the music.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.Characters;

public class S_FMOD_PlaceholderBossMusic : MonoBehaviour
{
    public S_Character_EnemyBase thisEnemy;
    public EventReference bossMusic;
    public FMOD.Studio.EventInstance bossMusicInstance;
    private bool isPLaying;
    public S_Player_Character playerCharacter;

    // Start is called before the first frame update
    void Start()
    {
        playerCharacter = S_Player_Character.instance;
        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
        thisEnemy.OnCombatLeave.AddListener(OnCombatEnd);
        thisEnemy.OnDeath.AddListener(OnCombatEnd);
        playerCharacter.OnDeath.AddListener(OnCombatEnd);
    }

    public void OnCombatEnter()
    {
        // isPLaying stops repeated combat-enter events from starting overlapping instances.
        // OnCombatEnd clears it, so the next fight starts a new instance.
        if (isPLaying == false)
        {
            bossMusicInstance = RuntimeManager.CreateInstance(bossMusic);
            bossMusicInstance.start();
            bossMusicInstance.release();
            isPLaying = true;
        }
    }
    public void OnCombatEnd()
    {
        bossMusicInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        isPLaying = false;
    }
    public void OnDestroy()
    {
        bossMusicInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        isPLaying = false;
    }
}
