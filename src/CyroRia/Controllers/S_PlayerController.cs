/*
 * Turns player input into movement, attacks, weapon swaps and target selection for one player
 * character. Init wires the character, camera, a perception component, UI registrations and
 * input-action handlers; OnDestroy unhooks the input handlers. FixedUpdate reads the move action
 * each physics step, turns it into a smoothed camera-relative direction and feeds it to the
 * character. Update runs a 0.1-second perception timer and on each tick picks or refreshes the
 * focused enemy, by cursor on keyboard or by nearest enemy on gamepad, then updates facing and the
 * selection reticle. Init must run before Update or FixedUpdate, since both use fields only Init
 * sets.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using CyroRia.Characters;
using CyroRia.Console;
using CyroRia.UI;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using Debug = UnityEngine.Debug;

namespace CyroRia.Controllers
{
    public class S_PlayerController : MonoBehaviour
    {
        private S_Player_Character targetPlayer;

        private S_CameraController cameraController;

        private S_UI_IngameUI ingameUIInstance;

        private S_PerceptionController_Player perceptionController;

        /// <summary>
        /// Taken from the in-game input context in InitPlayerActions and read by FixedUpdate as a
        /// 2D value.
        /// </summary>
        private InputAction move;

        /// <summary>
        /// Accumulates frame time for TickPerception; it keeps any time left over past the
        /// interval.
        /// </summary>
        private float perceptionTickTimer;

        /// <summary>
        /// PlayerPrefs key holding 0 or 1 for middle-click teleporting.
        /// </summary>
        private const string TELEPORTING_ALLOWED = "TeleportingAllowed";

        private const float PERCEPTION_TICK_INTERVAL = 0.1f;

        //We have a small hysteresis loop on the middle mouse target acquistion
        private const float TARGET_SELECT_CURSOR_IDLE_THRESHOLD = 0.1f;
        private const float TARGET_SELECT_CURSOR_COMBAT_THRESHOLD = 0.11f;

        /// <summary>
        /// Each release value is larger than its select value, and the two are passed together to
        /// FindEnemyCloseToCursor; combat uses a slightly wider pair than idle.
        /// </summary>
        private const float TARGET_SELECT_CURSOR_IDLE_RELEASE = 0.15f;
        private const float TARGET_SELECT_CURSOR_COMBAT_RELEASE = 0.16f;

        /// <summary>
        /// Seconds of character IdleTime after which FixedUpdate plays the sit-down animation.
        /// </summary>
        private const float IDLE_TIME_BEFORE_SITTING = 30f;

        /// <summary>
        /// Seconds that must pass after a swap before SwapWeapons accepts another.
        /// </summary>
        private float swapCooldown = 0.5f;

        private float swapCoolDownRemaining;

        private float inputLenght;

        /// <summary>
        /// Smoothed world-space movement input carried across physics steps and lerped towards each
        /// new input.
        /// </summary>
        private Vector3 _lastFrameInput;

        /// <summary>
        /// Set during a dash; FixedUpdate returns early and OnAttack ignores presses while it is
        /// set.
        /// </summary>
        private bool _inputDisabled;
        private S_UI_SelectionReticle _activeReticle;
        /// <summary>
        /// Both are set on an attack press and cleared on release or blocked input; _attackHeld is
        /// also cleared on a device change and drives chained attacks, while _wantsToAttack steers
        /// targeting in Update.
        /// </summary>
        private bool _wantsToAttack;
        private bool _attackHeld;
        private bool _teleportingAllowed;
        protected S_UI_EnemyHPDisplay hpDisplay;
        /// <summary>
        /// Set only when ProcessAttackQueue falls back to the animation controller's Attack;
        /// releasing the button then interrupts that animation.
        /// </summary>
        private bool _attackInterruptible;

        public void Init(S_Player_Character targetPlayer, S_UI_IngameUI ingameUI, S_CameraController cameraController, S_UICharacterRenderer uicamRenderer, S_WorldData worldData)
        {
            this.targetPlayer = targetPlayer;
            this.cameraController = cameraController;

            targetPlayer.Init(uicamRenderer, worldData);
            cameraController.Init();

            perceptionController = gameObject.AddComponent<S_PerceptionController_Player>();
            perceptionController.Init(targetPlayer, targetPlayer.Config.ViewRange, targetPlayer.Config.ViewAngle, targetPlayer.Config.LoseInterestRange, true);

            InitPlayerActions();

            ingameUIInstance = ingameUI;
            ingameUIInstance.StatusBar.RegisterCharacter(targetPlayer);
            ingameUIInstance.ItemRewardsController.RegisterCharacter(targetPlayer);
            targetPlayer.Inventory.OnItemAcquired.AddListener(ingameUIInstance.AddRewardToQueue);
            S_UI_IngameUI.CharacterDisplayController.RegisterCharacter(targetPlayer);
            ingameUI.RegisterPlayer(targetPlayer);
            cameraController.AttachToPlayer(targetPlayer);

            // Revival reattaches the camera to the player character.
            targetPlayer.OnRevive.AddListener(() =>
            {
                cameraController.AttachToPlayer(targetPlayer);
            });

            // Dashing blocks movement and attack input until the dash ends.
            targetPlayer.OnDashStart.AddListener(DisableInput);
            targetPlayer.OnDashEnd.AddListener(ResumeInput);
            targetPlayer.OnAttack.AddListener(ProcessAttackQueue);
            targetPlayer.OnClearAttackQueue.AddListener(ClearAttackQueue);
            ingameUI.StatusBar.OnSwapPressed.AddListener(SwapWeapons);

            // On first run 0 is stored, so teleporting starts off; only the exact value 1 enables
            // it.
            if (!PlayerPrefs.HasKey(TELEPORTING_ALLOWED))
                PlayerPrefs.SetInt(TELEPORTING_ALLOWED, 0);
            _teleportingAllowed = PlayerPrefs.GetInt(TELEPORTING_ALLOWED) == 1;

            InitConsoleCommands();
            
            S_InputManager.OnDeviceChanged.AddListener(OnDeviceChanged);

            // The player's own floating health display, released when the character dies.
            hpDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableDisplay();
            hpDisplay.Init(targetPlayer);

            targetPlayer.OnDeath.AddListener(() =>
            {
                if (hpDisplay != null) hpDisplay.UnregisterCharacter();
            });
        }

        private void InitConsoleCommands()
        {
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "middleclickteleporting", "Toggles ability to teleport using middle click on and off.", string.Empty,
                () =>
                {
                    // 1 minus the stored value flips 0 and 1; reading it back keeps the field in
                    // step with the stored pref.
                    PlayerPrefs.SetInt(TELEPORTING_ALLOWED, 1 - PlayerPrefs.GetInt(TELEPORTING_ALLOWED));
                    _teleportingAllowed = PlayerPrefs.GetInt(TELEPORTING_ALLOWED) == 1;
                    S_Console.PrintLineToConsole($"Teleporting allowed: {(_teleportingAllowed ? "ON" : "OFF")}");
                }
                )
            );
        }

        private void InitPlayerActions()
        {
            move = S_InputManager.IngameContext.Move;

            // Attack and offhand subscribe to both performed and canceled, so one handler sees
            // both press and release.
            S_InputManager.IngameContext.Attack.performed += OnAttack;
            S_InputManager.IngameContext.Attack.canceled += OnAttack;
            S_InputManager.IngameContext.UseOffhand.performed += OnUseOffhand;
            S_InputManager.IngameContext.UseOffhand.canceled += OnUseOffhand;
            S_InputManager.IngameContext.Swap.performed += SwapWeapon;
            S_InputManager.IngameContext.Pause.performed += Pause;
            S_InputManager.IngameContext.TargetSelect.performed += SelectTargetInDirection;
            S_InputManager.IngameContext.TargetNearest.performed += ToggleNearestTargetGamepad;
            S_InputManager.SwitchContext(InputContext.Ingame);
        }

        /// <summary>
        /// Sends zero input at once, because FixedUpdate returns early while disabled and would
        /// otherwise leave the last input applied.
        /// </summary>
        public void DisableInput()
        {
            _inputDisabled = true;
            targetPlayer.AddInput(Vector3.zero);
        }
        public void ResumeInput()
        {
            _inputDisabled = false;
        }

        /// <summary>
        /// Removes the input-action handlers and the device-change listener that Init and
        /// InitPlayerActions added to S_InputManager, so they stop calling this component once it
        /// is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            S_InputManager.IngameContext.Attack.performed -= OnAttack;
            S_InputManager.IngameContext.Attack.canceled -= OnAttack;
            S_InputManager.IngameContext.UseOffhand.performed -= OnUseOffhand;
            S_InputManager.IngameContext.UseOffhand.canceled -= OnUseOffhand;
            S_InputManager.IngameContext.Swap.performed -= SwapWeapon;
            S_InputManager.IngameContext.Pause.performed -= Pause;
            S_InputManager.IngameContext.TargetSelect.performed -= SelectTargetInDirection;
            S_InputManager.IngameContext.TargetNearest.performed -= ToggleNearestTargetGamepad;
            S_InputManager.OnDeviceChanged.RemoveListener(OnDeviceChanged);
        }

        public void FixedUpdate()
        {
            if (_inputDisabled) return;
            // The Vector2 becomes a Vector3 with x and y set and z zero; y is later mapped onto
            // camera forward.
            Vector3 input = move.ReadValue<Vector2>();

            //BLOCK INPUT IF CERTAIN UI IS OPEN
            if (ingameUIInstance.InputBlocked)
                input = Vector3.zero;

            inputLenght = input.magnitude;
            if (targetPlayer.Alive)
            {
                if (inputLenght > Mathf.Epsilon)
                {
                    // Example: a stick tilt of 0.1 is raised to 0.3, a tilt of 0.6 is kept, and an
                    // input of length 1.41 is cut to 1.
                    if (inputLenght < 0.3f)
                    {
                        input = input.normalized * 0.3f;
                    }
                    else if (inputLenght > 1f)
                    {
                        input = input.normalized;
                    }

                    // Maps input y onto camera forward flattened to the ground and x onto camera
                    // right, so pushing up moves away from the camera whatever its pitch.
                    input = Vector3.ProjectOnPlane(cameraController.transform.forward, Vector3.up).normalized * input.y + cameraController.transform.right * input.x;
                    // The lerp factor is fixedDeltaTime times CurrentAcceleration; example: 0.02 ×
                    // 10 = 0.2 moves a fifth of the way each step, so higher acceleration reaches
                    // full input sooner.
                    _lastFrameInput = Vector3.Lerp(_lastFrameInput, input, Time.fixedDeltaTime * targetPlayer.Stats.CurrentAcceleration);
                    targetPlayer.AddInput(_lastFrameInput);
                }
                else
                {
                    // With no input the smoothed vector decays towards zero at the same rate
                    // instead of stopping at once.
                    _lastFrameInput = Vector3.Lerp(_lastFrameInput, Vector3.zero, Time.fixedDeltaTime * targetPlayer.Stats.CurrentAcceleration);
                    targetPlayer.AddInput(_lastFrameInput);
                }

                // Checked every physics step, so the character sits after the idle limit and
                // returns to combat animations as soon as IdleTime drops below it.
                if (targetPlayer.IdleTime >= IDLE_TIME_BEFORE_SITTING)
                {
                    (targetPlayer.AnimationController as S_AnimationController_Player).SitDown();
                }
                else
                {
                    (targetPlayer.AnimationController as S_AnimationController_Player).ResumeCombatAnimations();
                }
            }
        }

        

        private void ToggleNearestTargetGamepad(InputAction.CallbackContext callback)
        {
            // Toggling updates facing and the reticle at once instead of waiting for the next
            // perception tick.
            perceptionController.ToggleNearest(callback);
            targetPlayer.SetFacingCharacter(perceptionController.EnemyInFocus);
            UpdateActiveReticle(perceptionController.EnemyInFocus);
        }

        private void SelectTargetInDirection(InputAction.CallbackContext callback)
        {
            perceptionController.DirectionalTargetSelect(callback);
        }

        public void Update()
        {
            if (targetPlayer.Alive)
            {
                hpDisplay.UpdatePosition(targetPlayer.transform.position + Vector3.up * (targetPlayer.CapsuleHeight + 1f));
                UpdateSwapCooldown();

                // Middle click teleports the player to the point hit on the walking layer within
                // 300 units, only while the console toggle has enabled it.
                if (_teleportingAllowed && Input.GetMouseButtonDown(2) && Physics.Raycast(S_CameraController.ActiveCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 300, (int)S_CombatManager.WalkingLayerMask, QueryTriggerInteraction.Ignore))
                {
                    S_Player_Character.instance.Teleport(hit.point);
                }

                Device currentDevice = S_InputManager.CurrentDevice;
                // Any attack intent wakes the character from sitting.
                if (_wantsToAttack)
                    (targetPlayer.AnimationController as S_AnimationController_Player).ResumeCombatAnimations();

                // Called on every frame so its timer keeps advancing even when the result goes
                // unused.
                bool perceptionTicked = TickPerception();

                if (!targetPlayer.InCombat)
                {
                    // Out of combat the target is reacquired on perception ticks, unless the
                    // player is attacking and already has a focus, which keeps the target fixed
                    // during an attack.
                    if (perceptionTicked && (!_wantsToAttack || perceptionController.EnemyInFocus == null))
                    {
                        if (currentDevice == Device.Keyboard)
                        {
                            perceptionController.FindEnemyCloseToCursor(TARGET_SELECT_CURSOR_IDLE_THRESHOLD, TARGET_SELECT_CURSOR_IDLE_RELEASE);
                        }
                        else if (currentDevice == Device.GamePad)
                        {
                            //Find all enemies within sound perimeter, prioritize those in sight
                            perceptionController.Tick();
                        }
                    }

                    if (_wantsToAttack)
                    {
                        //If there is no target selected, select the first one within the view cone
                        if (perceptionController.EnemyInFocus == null && currentDevice == Device.GamePad)
                        {
                            //We want to only look for an enemy in the view cone, as there are no enemies nearby
                            if (targetPlayer.InCombat)
                            {
                                perceptionController.FindNearestEnemy(false);
                            }
                            else
                            {
                                perceptionController.FindNearestEnemy(true);
                            }
                        }

                        if(perceptionController.EnemyInFocus != null)
                        {
                            //If player wants to attack re-ups that the current target
                            targetPlayer.RegisterEnemy(perceptionController.EnemyInFocus);
                        }
                    }

                    // Out of combat, facing and reticle follow the focus every frame, not only on
                    // ticks.
                    targetPlayer.SetFacingCharacter(perceptionController.EnemyInFocus);
                    UpdateActiveReticle(perceptionController.EnemyInFocus);
                }
                else if (perceptionTicked)
                {
                    if (!_wantsToAttack)
                    {
                        // Prunes the registered enemies, dropping null entries and any enemy no
                        // longer in combat or outside range 20; each removal is followed by i-- so
                        // the next pass re-reads the same index.
                        bool anyEnemyWithinRange = false;

                        for(int i = 0; i < targetPlayer.RegisteredEnemies.Count; i++)
                        {
                            S_Character registeredEnemy = targetPlayer.RegisteredEnemies[i];
                            if(registeredEnemy == null)
                            {
                                targetPlayer.UnregisterEnemy(registeredEnemy);
                                i--;
                                continue;
                            }

                            //Makre sure enemy is still in combat
                            if (registeredEnemy.InCombat && perceptionController.CharacterInRange(registeredEnemy, 20))
                            {
                                anyEnemyWithinRange = true;
                            }
                            else
                            {
                                targetPlayer.UnregisterEnemy(registeredEnemy);
                                i--;
                            }
                        }
                        // With no attack intent and no registered enemy still fighting nearby, the
                        // rest of this tick is skipped, leaving target and reticle as they were.
                        if (!anyEnemyWithinRange) return;
                    }

                    // Keyboard uses the wider combat cursor thresholds; the gamepad list refreshes
                    // only while not attacking, so the focus holds mid-attack.
                    if (currentDevice == Device.Keyboard)
                    {
                        perceptionController.FindEnemyCloseToCursor(TARGET_SELECT_CURSOR_COMBAT_THRESHOLD, TARGET_SELECT_CURSOR_COMBAT_RELEASE);
                    }
                    else if(currentDevice == Device.GamePad && !_wantsToAttack)
                    {
                        //Refresh enemy list
                        perceptionController.Tick();
                    }

                    // Attack intent with no focus falls back to FindNearestEnemy(false).
                    if(_wantsToAttack && perceptionController.EnemyInFocus == null)
                        perceptionController.FindNearestEnemy(false);

                    targetPlayer.SetFacingCharacter(perceptionController.EnemyInFocus);
                    UpdateActiveReticle(perceptionController.EnemyInFocus);
                }
            }
        }

        /// <summary>
        /// Subtracting the interval keeps the leftover time; example: a timer at 0.09 plus a 0.03
        /// frame reaches 0.12, returns true and keeps 0.02. At most one tick is reported per frame,
        /// even after a long frame.
        /// </summary>
        private bool TickPerception()
        {
            perceptionTickTimer += Time.deltaTime;
            if(perceptionTickTimer >= PERCEPTION_TICK_INTERVAL)
            {
                perceptionTickTimer -= PERCEPTION_TICK_INTERVAL;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps at most one reticle: the same target returns early, while any change hides the old
        /// reticle and shows one for the new target, calling Prod on the character after each
        /// change.
        /// </summary>
        private void UpdateActiveReticle(S_Character newTarget)
        {
            if (_activeReticle != null)
            {
                if(newTarget == null)
                {
                    _activeReticle.Hide();
                    _activeReticle = null;
                    targetPlayer.Prod();
                }
                else
                {
                    if(newTarget != _activeReticle.Target)
                    {
                        _activeReticle.Hide();
                        _activeReticle = null;
                        targetPlayer.Prod();
                    }
                    else
                    {
                        return;
                    }
                }
            }

            if(newTarget != null)
            {
                _activeReticle = S_UI_FloatingDisplaysController.ShowSelectionReticle(newTarget);
                targetPlayer.Prod();
            }
        }

        /// <summary>
        /// Counts down by frame time and can end slightly below zero, which SwapWeapons treats as
        /// ready.
        /// </summary>
        private void UpdateSwapCooldown()
        {
            if (swapCoolDownRemaining > 0)
                swapCoolDownRemaining -= Time.deltaTime;
        }

        private void SwapWeapon(InputAction.CallbackContext context)
        {
            SwapWeapons();
        }

        /// <summary>
        /// Reached from both the swap input and the status bar button; ignored during cooldown or
        /// while UI blocks input, and an ongoing attack is force-stopped before the weapon sets
        /// swap.
        /// </summary>
        private void SwapWeapons()
        {
            if (swapCoolDownRemaining > 0 || ingameUIInstance.InputBlocked) return;
            if (targetPlayer.StatsController.CurrentAttack.Ongoing)
                targetPlayer.StatsController.CurrentAttack.ForceStop();
            swapCoolDownRemaining = swapCooldown;
            targetPlayer.Inventory.SwapWeapons();
        }

        /// <summary>
        /// Clearing _attackHeld stops chained attacks, so no follow-up chains from a press made on
        /// the previous device.
        /// </summary>
        private void OnDeviceChanged(Device newDevice)
        {
            _attackHeld = false;
        }

        /// <summary>
        /// Blocked input clears both attack flags and ignores the event; a press tries the
        /// character's Attack and, when that returns false, calls the animation controller's Attack
        /// instead.
        /// </summary>
        private void OnAttack(InputAction.CallbackContext callback)
        {
            if (_inputDisabled || ingameUIInstance.InputBlocked)
            {
                _attackHeld = false;
                _wantsToAttack = false;
                return;
            }

            if (callback.performed)
            {
                _attackInterruptible = false;
                _attackHeld = true;
                _wantsToAttack = true;
                if (!targetPlayer.Attack())
                {
                    targetPlayer.AnimationController.Attack();
                }
            }


            if (callback.canceled)
            {
                _attackHeld = false;
                _wantsToAttack = false;
                // Only a follow-up started by ProcessAttackQueue's fallback is interrupted on
                // release; StopAttackFlow runs on every release.
                if (_attackInterruptible)
                {
                    _attackInterruptible = false;
                    targetPlayer.AnimationController.InterruptAttack();
                }
                targetPlayer.AnimationController.StopAttackFlow();
            }

        }

        /// <summary>
        /// Runs on the character's OnAttack event; while the button stays held it tries another
        /// attack, falling back to AnimationController.Attack(0) and marking that attack
        /// interruptible.
        /// </summary>
        private void ProcessAttackQueue()
        {
            if (ingameUIInstance.InputBlocked) return;
            if (_attackHeld)
            {
                if (!targetPlayer.Attack())
                {
                    targetPlayer.AnimationController.Attack(0);
                    _attackInterruptible = true;
                }
            }
        }

        /// <summary>
        /// If the button is already released when the character clears its attack queue, the
        /// pending animation is interrupted.
        /// </summary>
        private void ClearAttackQueue()
        {
            if (!_attackHeld)
                targetPlayer.AnimationController.InterruptAttack();
        }

        private void Pause(InputAction.CallbackContext context)
        {
            ingameUIInstance.TogglePauseMenu();
        }

        /// <summary>
        /// Offhand use starts only on a press with the one-handed weapon set; any release, or a
        /// press with another set, calls StopUsingOffhand.
        /// </summary>
        private void OnUseOffhand(InputAction.CallbackContext callback)
        {
            if(callback.performed && targetPlayer.Inventory.CurrentWeaponSet == WeaponSet.OneHanded)
            {
                targetPlayer.StartUsingOffhand();
            }
            else
            {
                targetPlayer.StopUsingOffhand();
            }
        }
    }
}
