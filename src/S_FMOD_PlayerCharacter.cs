/*
 * Turns player character events into FMOD sounds: footsteps, weapon swings and hits, dashes,
 * damage, block, dodge, level-up and a global death flag. Start takes the player singleton, pulls
 * its animation controller out of a non-public field by reflection, and subscribes handlers to
 * events on both. Footsteps go from the animation OnStep event through a moving, speed and time
 * gate into surfaceCheck, which creates the step instance and sets its surface. armorCheck then
 * adds the boots armor type to that same instance. The weapon type and set captured at swing
 * windup are kept in fields and reused when the attack lands.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

public class S_FMOD_PlayerCharacter : MonoBehaviour
{
    [Header("Player Character FMOD Sound Cues")]
    public FMODUnity.EventReference footstepCue;
    public FMODUnity.EventReference attackSwingCue;
    public FMODUnity.EventReference attackHitCue;
    public FMODUnity.EventReference dashCue;
    public FMODUnity.EventReference hitReceiveCue;
    public FMODUnity.EventReference levelUpCue;

    #region Header General Information

    [Header("General Information")]
    [Header("")]
    [Header("List of walkable surfaces.")]
    [SerializeField] private int surfaceStone = 1;
    [SerializeField] private int surfaceGrass = 2;
    [SerializeField] private int surfaceDirt = 3;
    [SerializeField] private int surfaceCobble = 4;
    [SerializeField] private int surfaceWood = 5;
    [SerializeField] private int surfaceBridge = 6;
    [SerializeField] private int surfaceDefault = 0;

    [Header("List of Armor Types.")]
    [SerializeField] private int armorTypeNone = 0;
    [SerializeField] private int armorTypeCloth = 1;
    [SerializeField] private int armorTypeMedium = 2;
    [SerializeField] private int armorTypeHeavy = 3;
    #endregion Header General Information

    #region Header FootStep Properties Modifiers
    /// <summary>
    /// onStep plays a footstep only when the velocity magnitude is strictly above speedThreshold,
    /// so with the default 0.2 a speed of exactly 0.2 is silent.
    /// </summary>
    [Header("Character speed footstep threshold: ")]

    public float speedThreshold = 0.2f;

    /// <summary>
    /// Steps that arrive sooner than this are dropped, not delayed, and oldTime only advances when
    /// a step is actually played.
    /// </summary>
    [Header("Minimum milliseconds between footsteps: ")]

    public int timeThreshhold = 300;

    /// <summary>
    /// The ray in surfaceCheck starts one unit above the player's position, so the default length
    /// of 2 reaches one unit below the feet.
    /// </summary>
    public float raycastDistance = 2f;
    #endregion

    private S_Player_Character playerCharacter;
    /// <summary>
    /// Found by reflection in Start, not through a public member of the player character.
    /// </summary>
    private S_AnimationController playerAnimationController;

    private ArmorType armorTypeBoots;
    private WeaponType weaponType;
    private WeaponSet weaponSet;
    /// <summary>
    /// Set by the player's movement and stationary events; onStep plays nothing while it is false.
    /// </summary>
    private bool playerIsMoving;

    private float playerSpeed;
    /// <summary>
    /// Holds the most recent footstep instance so armorCheck can set a parameter on the step that
    /// surfaceCheck has just created.
    /// </summary>
    private FMOD.Studio.EventInstance footstepInstance;
    private FMOD.Studio.EventInstance attackSwingInstance;
    private FMOD.Studio.EventInstance attackHitInstance;

    /// <summary>
    /// Milliseconds within the current wall-clock hour; oldTime holds the value from the last
    /// played footstep.
    /// </summary>
    int currentTime;
    int oldTime;
    /// <summary>
    /// Weapon type converted to a 1-based bit index at windup and reused later by onAttackLanded.
    /// </summary>
    private int logWeaponType;

    int stepCounter;
    /// <summary>
    /// Names of ground objects already reported as having no Renderer, so each name logs its
    /// warning only once.
    /// </summary>
    List<string> _noMaterialsFound;

    void Start()
    {
        _noMaterialsFound = new List<string>();
        // The player singleton must already be assigned when this Start runs, because every
        // subscription below goes through it.
        playerCharacter = S_Player_Character.instance;

        // Scans the non-public instance fields of the player's runtime type for one of type
        // S_AnimationController. If none matches, the OnStep subscription below throws a null
        // reference.
        foreach (FieldInfo field in playerCharacter.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.FieldType == typeof(S_AnimationController))
            {
                playerAnimationController = (S_AnimationController)field.GetValue(playerCharacter);
            }
        }

        playerCharacter.OnMovement.AddListener(onMovement);
        playerCharacter.OnStationary.AddListener(onStationary);

        playerCharacter.OnAttackLanded.AddListener(onAttackLanded);
        playerCharacter.OnDamageReceived.AddListener(onDamageReceived);
        playerCharacter.OnBlock.AddListener(onBlock);
        playerCharacter.OnDodge.AddListener(onDodge);

        playerCharacter.OnDashStart.AddListener(onDashStart);
        playerCharacter.OnDashEnd.AddListener(onDashEnd);

        playerCharacter.OnDeath.AddListener(onDeath);
        playerCharacter.StatsController.OnLevelUp.AddListener(onLevelUp);

        playerAnimationController.OnStep.AddListener(onStep);

        playerAnimationController.OnAttackWindup.AddListener(onAttackWindup);
        playerAnimationController.OnAttackAnim.AddListener(onAttackNormal);

        // Clears the global PlayerDead parameter at startup; onDeath later sets it to 1.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("PlayerDead", 0f, false);
    }

    void onMovement(float distance)
    {
        playerIsMoving = true;
    }

    void onStationary(float distance)
    {
        playerIsMoving = false;
    }


    #region Player Character FootSteps

    void onStep()
    {
        // Speed is read once here and also sent to the global playerSpeed parameter in
        // surfaceCheck.
        playerSpeed = playerCharacter.Velocity.magnitude;

        // Milliseconds within the current hour, for example 2 min 5.300 s gives 125300. At the top
        // of the hour the value wraps to near 0, so the difference is taken modulo one hour.
        currentTime = (DateTime.Now.Minute * 60000) + (DateTime.Now.Second * 1000) + (DateTime.Now.Millisecond); 
        // Example: oldTime 3599900 and currentTime 100 give (100 - 3599900 + 3600000) % 3600000 =
        // 200, which is not above 300, so the step is skipped.
        if (playerIsMoving & playerSpeed > speedThreshold && ((currentTime - oldTime + 3600000) % 3600000 > timeThreshhold))
        {
            stepCounter += 1;
            // Order matters: surfaceCheck creates footstepInstance, and armorCheck then writes to
            // whichever instance was created last.
            surfaceCheck();
            characterCheck();
            armorCheck();
            // Because oldTime moves only here, skipped steps don't push the next allowed step
            // further out.
            oldTime = currentTime;
        }
    }

    void surfaceCheck()
    {
        // The ray ignores triggers and only hits colliders on the combat manager's walking layers.
        if (Physics.Raycast(playerCharacter.transform.position + Vector3.up, Vector3.down, out RaycastHit hit, raycastDistance,
                S_CombatManager.WalkingLayerMask, QueryTriggerInteraction.Ignore))
        {
            // With no footstep cue assigned, no step sound plays and no surface is set.
            if (footstepCue.IsNull)
            {
                return;
            }
            footstepInstance = FMODUnity.RuntimeManager.CreateInstance(footstepCue);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(footstepInstance, playerCharacter.transform, false);
            footstepInstance.start();
            // Releasing right after start lets FMOD free the instance once it finishes playing,
            // while its parameters can still be set below as it runs.
            footstepInstance.release();

            // playerSpeed is set on the Studio system, so it is a global parameter rather than one
            // on this step instance.
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerSpeed", playerSpeed, false);

            Renderer rend = hit.collider.GetComponent<Renderer>();
            GameObject gObject = hit.transform.gameObject;

            if (rend != null)
            {
                Material material = rend.sharedMaterial;
                string name = material.name.ToLower();
                // The hit object's name is tested before the material name, so bridge, scaffold,
                // roof and plank objects keep their own surface whatever their material is called.
                string tag = gObject.name.ToLower();


                // The chain stops at the first match; for example, an object named
                // Old_Bridge_Plank matches bridge first and gets surfaceBridge, not surfaceWood.
                if (tag.Contains("bridge"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceBridge, false);
                }
                else if (tag.Contains("scaffold"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceWood, false);
                }
                else if (tag.Contains("roof"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceCobble, false);
                }
                else if (tag.Contains("plank"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceWood, false);
                }
                else if (name.Contains("terrain"))
                {
                    // On terrain the surface is chosen per point from the material's _LayersMask
                    // texture at the ray hit's UV.
                    Texture2D tex = material.GetTexture("_LayersMask") as Texture2D;

                    Vector2 textureCoord = hit.textureCoord;
                    // UV is scaled to pixels and clamped; with a 512-wide texture, u = 0.5 gives
                    // 256, and u = 1.0 gives 512, which is clamped to 511.
                    int textureX = Mathf.Clamp(Mathf.RoundToInt(textureCoord.x * tex.width), 0, tex.width - 1);
                    int textureY = Mathf.Clamp(Mathf.RoundToInt(textureCoord.y * tex.height), 0, tex.height - 1);

                    Color pixel = tex.GetPixel(textureX, textureY);

                    // Channels are tested in the order red, green, blue, so a pixel (0.7, 0.8, 0)
                    // counts as cobble even though green is higher. A pixel with no channel over
                    // its threshold counts as dirt.
                    if (pixel.r > 0.6f)
                    {
                        footstepInstance.setParameterByName("surfaceType", surfaceCobble, false);
                    }
                    else if (pixel.g > 0.5f)
                    {
                        footstepInstance.setParameterByName("surfaceType", surfaceGrass, false);
                    }
                    else if (pixel.b > 0.6f)
                    {
                        footstepInstance.setParameterByName("surfaceType", surfaceStone, false);
                    }
                    else
                    {
                        footstepInstance.setParameterByName("surfaceType", surfaceDirt, false);
                    }
                }
                else if (name.Contains("stone"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceStone, false);
                }
                else if (name.Contains("grass"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceGrass, false);
                }
                else if (name.Contains("dirt"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceDirt, false);
                }
                else if (name.Contains("cobble"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceCobble, false);
                }
                else if (name.Contains("wood"))
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceWood, false);
                }
                else
                {
                    footstepInstance.setParameterByName("surfaceType", surfaceDefault, false);
                }
            }
            else
            {
                // Without a renderer, the object's name drives a once-per-name warning, and the
                // default surface is set only inside that first-time branch.
                string name = hit.collider.gameObject.name;

                if (!_noMaterialsFound.Contains(name))
                {
                    _noMaterialsFound.Add(name);
                    Debug.LogWarning($"No renderer found for {name}.");
                    footstepInstance.setParameterByName("surfaceType", surfaceDefault, false);
                }
            }
        }
        else
        {
            // On a miss no step sound plays, but onStep has already counted the step, and oldTime
            // still advances after armorCheck.
            Debug.Log("Raycast fail");
        }
    }

    void characterCheck()
    {

    }

    void armorCheck()
    {
        // Written to the instance surfaceCheck just created, with the enum sent as its integer
        // value.
        armorTypeBoots = playerCharacter.Inventory.GetArmorTypeOfBoots();
        footstepInstance.setParameterByName("armorTypeBoots", (int)armorTypeBoots);
    }
    #endregion

    #region Dash Sounds
    void onDashStart()
    {
        if (dashCue.IsNull)
        {
            return;
        }
        FMOD.Studio.EventInstance dashInstance = FMODUnity.RuntimeManager.CreateInstance(dashCue);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(dashInstance, playerCharacter.transform, false);
        dashInstance.start();
        dashInstance.release();

        // The dash footstep goes through onStep's moving, speed and time gate, so it can be
        // skipped.
        onStep();
    }

    void onDashEnd()
    {
        // The end of a dash requests a footstep through the same gate.
        onStep();
    }
    #endregion

    #region Player Character WeaponSwing Sounds
    void onAttackWindup()
    {
        if (attackSwingCue.IsNull)
        {
            return;
        }
        // Type and set are stored in fields because onAttackLanded reuses them for the hit sound.
        weaponType = playerCharacter.Inventory.GetWeaponType();
        weaponSet = playerCharacter.Inventory.GetWeaponSet();
        attackSwingInstance = FMODUnity.RuntimeManager.CreateInstance(attackSwingCue);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(attackSwingInstance, playerCharacter.transform, false);

        attackSwingInstance.start();
        attackSwingInstance.release();

        // Turns a single-bit weapon type into a 1-based index: a value of 1 gives 0 + 1 = 1, a
        // value of 4 gives 2 + 1 = 3, and a value of 8 gives 4.
        logWeaponType = (int)Mathf.Log((int)weaponType, 2f)+1;

        attackSwingInstance.setParameterByName("playerWeaponType", logWeaponType, false);
        attackSwingInstance.setParameterByName("playerWeaponSet", (int)weaponSet, false);
    }

    void onAttackNormal(SwingType swingType)
    {
    }

    #endregion

    #region Player Character Weapon Hit Sound
    /// <summary>
    /// Uses the weapon values from the most recent windup; before any windup, logWeaponType is
    /// still 0 and weaponSet holds its default.
    /// </summary>
    void onAttackLanded()
    {
        attackHitInstance = FMODUnity.RuntimeManager.CreateInstance(attackHitCue);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(attackHitInstance, playerCharacter.transform, false);

        attackHitInstance.start();
        attackHitInstance.release();

        attackHitInstance.setParameterByName("playerWeaponType", logWeaponType, false);
        attackHitInstance.setParameterByName("playerWeaponSet", (int)weaponSet, false);
    }
    #endregion

    #region Player Character Receive Hit Sounds
    void onDamageReceived(S_Damage damage, float amount)
    {
        if (hitReceiveCue.IsNull)
        {
            return;
        }
        // Only the dominant damage type of the hit is sent, as its integer enum value.
        int damageType = (int) damage.GetDominantType();
        FMOD.Studio.EventInstance hitReceiveInstance = FMODUnity.RuntimeManager.CreateInstance(hitReceiveCue);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(hitReceiveInstance, playerCharacter.transform, false);

        // A single hit-receive event serves damage, block and dodge, selected by hitReceiveEvents:
        // 0 here, 1 in onBlock and 2 in onDodge.
        hitReceiveInstance.setParameterByName("hitReceiveEvents", 0);
        hitReceiveInstance.setParameterByName("DamageType", damageType);

        hitReceiveInstance.start();
        hitReceiveInstance.release();
    }

    /// <summary>
    /// Block variant of the shared hit-receive event, started with hitReceiveEvents set to 1.
    /// </summary>
    void onBlock()
    {
        if (hitReceiveCue.IsNull)
        {
            return;
        }
        FMOD.Studio.EventInstance hitReceiveInstance = FMODUnity.RuntimeManager.CreateInstance(hitReceiveCue);

        FMODUnity.RuntimeManager.AttachInstanceToGameObject(hitReceiveInstance, playerCharacter.transform, false);
        hitReceiveInstance.setParameterByName("hitReceiveEvents", 1);

        hitReceiveInstance.start();
        hitReceiveInstance.release();
    }

    /// <summary>
    /// Dodge variant of the shared hit-receive event, started with hitReceiveEvents set to 2.
    /// </summary>
    void onDodge()
    {
        if (hitReceiveCue.IsNull)
        {
            return;
        }
        FMOD.Studio.EventInstance hitReceiveInstance = FMODUnity.RuntimeManager.CreateInstance(hitReceiveCue);

        FMODUnity.RuntimeManager.AttachInstanceToGameObject(hitReceiveInstance, playerCharacter.transform, false);
        hitReceiveInstance.setParameterByName("hitReceiveEvents", 2);

        hitReceiveInstance.start();
        hitReceiveInstance.release();
         
    }

    public void onLevelUp()
    {
        // The one-shot is attached to this component's GameObject, whereas the other handlers
        // attach their sounds to the player character's transform.
        FMODUnity.RuntimeManager.PlayOneShotAttached(levelUpCue, gameObject);
    }

    public void onDeath()
    {
        // Sets the global PlayerDead parameter; within this class, only Start sets it back to 0.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("PlayerDead", 1f, false);
    }
    #endregion
}
