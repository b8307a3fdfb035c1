/*
 * Sets up and runs the player character. Init builds the stats controller from save data or
 * starting stats, gathers proficiencies, creates the inventory, equips gear, adds starting skills,
 * subscribes to world events, gives the dash indicator its own material, registers console
 * commands and wires idle tracking. Update publishes the player position to shaders, records up to
 * five safe positions that Revive returns to, and drives the dash indicator. Init also sets the
 * static instance that AddXP, AddInventoryItem and PlayerCharacterStats read, so it must run
 * before those and before Update, which use the list and material it creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Stats;
using CyroRia.Inventory;
using CyroRia.Controllers;
using CyroRia.Skills;
using System;
using CyroRia.Console;
using CyroRia.Combat;
using CyroRia.World;
using CyroRia.UI;
using CyroRia.Compendium;

namespace CyroRia.Characters
{
    public class S_Player_Character : S_Character
    {
        #region -  Singleton
        /// <summary>
        /// Assigned in Init, so it is null until then, and a later Init on another player replaces
        /// it.
        /// </summary>
        public static S_Player_Character instance;
        #endregion

        #region - Constants
        /// <summary>
        /// Shader property names: the first is set as a global vector each frame, the rest on the
        /// dash indicator's material.
        /// </summary>
        private const string GLOBAL_SHADER_PLAYER_POSITION = "_PlayerPosition";
        private const string DASH_COUNT = "_DashCount";
        private const string DASHES_AVAILABLE = "_DashesAvailable";
        private const string ALPHA = "_Alpha";
        #endregion

        #region - Serialized Variables

        [SerializeField] private PlayerCharacter character;
        [SerializeField] private SO_PlayerControllerConfig config;
        [SerializeField] private SO_CompendiumConfig_Character compendiumConfig;

        [SerializeField] private SO_StatScaling StatScalingConfig;
        [SerializeField] private SO_CharacterStats StartingStats;
        [SerializeField] private SO_SkillConfig[] StartingSkills;

        [SerializeField] private SO_HoldableBaseDefinition[] StartingHoldables;
        [SerializeField] private SO_WearableBaseDefinition[] StartingWearables;

        [SerializeField] protected Transform dashCircle;
        #endregion

        #region - Private Variables
        private S_InventoryController inventory;

        /// <summary>
        /// Copied from StartingStats in Init; SkillsPerLevelUp subtracts the ruin modifier from it.
        /// </summary>
        private int skillChoicesPerLevelUp;

        private S_ProficiencyArmor[] armorProficiencies;
        private S_ProficiencyWeapon[] weaponProficiencies;
        private S_ProficiencyOffHand[] offHandProficiencies;
        /// <summary>
        /// Armor, weapon and off-hand proficiencies joined in that order, built once in Init.
        /// </summary>
        private S_ProficiencyBase[] _allProficiencies;

        /// <summary>
        /// 0 below ruin level 5, 1 at level 5 or higher; set by OnRuinLevelChanged.
        /// </summary>
        private int _skillChoicesRuinModifier;

        /// <summary>
        /// Up to five snapped safe positions, oldest first; GetLastSafeSpot returns the oldest.
        /// </summary>
        private List<Vector3> _lastSafePositions;
        /// <summary>
        /// Counts up only while the safe conditions hold and is not reset when they fail, so safe
        /// time in separate stretches adds up to the next sample.
        /// </summary>
        private float _safePositionTimer;

        protected Transform _mainCam;
        protected Material _dashMaterial;
        /// <summary>
        /// Drops by one per second while idle or dead and snaps back to 1 otherwise; only the
        /// clamped 0–1 value reaches the shader.
        /// </summary>
        protected float _dashMaterialAlpha;

        /// <summary>
        /// Seconds spent stationary outside combat and dialogue; movement, attacks, holding the
        /// off-hand and Prod reset it.
        /// </summary>
        private float _idleTime;
        private bool isUsingOffhand;

        #endregion

        #region - Getters
        public SO_SkillConfig[] ClassStartingSkills { get { return StartingSkills; } }
        public SO_CompendiumConfig_Character CompendiumConfig { get { return compendiumConfig; } }
        #endregion

        #region - Private methods
        /// <summary>
        /// Order matters: the stats controller comes first because the inventory takes it, the
        /// inventory is created before EquipInitialGear so that method skips its own fallback
        /// creation, and skills exist before console commands bind to skillsController. A null
        /// worldData means no save: null stats go to the controller and starting gear is generated.
        /// </summary>
        public void Init(S_UICharacterRenderer uiCamRenderer, S_WorldData worldData)
        {
            instance = this;

            skillChoicesPerLevelUp = StartingStats.SkillChoicesPerLevelUp;
            // The null-conditional passes null stats when there is no world data.
            statsController = new S_StatsController_Player(worldData?.PlayerSaveData.Stats,StartingStats, StatScalingConfig, this);

            // Cloning lets the player's arrays have elements replaced without changing the arrays
            // held by the StartingStats asset.
            armorProficiencies = (S_ProficiencyArmor[])StartingStats.ArmorProficiencies.Clone();
            weaponProficiencies = (S_ProficiencyWeapon[])StartingStats.WeaponProficiencies.Clone();
            offHandProficiencies = (S_ProficiencyOffHand[])StartingStats.OffHandProficiencies.Clone();
            // Sized to hold all three kinds; e.g. 3 armor, 2 weapon and 1 off-hand give 6 slots:
            // armor at 0–2, weapon at 3–4, off-hand at 5.
            _allProficiencies = new S_ProficiencyBase[armorProficiencies.Length + weaponProficiencies.Length + offHandProficiencies.Length];

            int index = 0;

            for (int i = 0; i < armorProficiencies.Length; i++)
            {
                _allProficiencies[index++] = armorProficiencies[i];
            }
            for (int i = 0; i < weaponProficiencies.Length; i++)
            {
                _allProficiencies[index++] = weaponProficiencies[i];
            }
            for (int i = 0; i < offHandProficiencies.Length; i++)
            {
                _allProficiencies[index++] = offHandProficiencies[i];
            }

            uiCamRenderer.Visuals.Init(this, false);

            inventory = new S_InventoryController(StatsController, visuals, (S_AnimationController_Player)animationController);
            inventory.RegisterUIVisuals(uiCamRenderer.Visuals);
            base.Init();

            EquipInitialGear(worldData);

            //Equip starting skills
            for (int i = 0; i < StartingSkills.Length; i++)
            {
                // Each starting skill is created at level 1.
                skillsController.AddSkill(S_SkillsGenerator.CreateSkillInstance(this, StartingSkills[i], 1), true);
            }

            //Subscribe to enemy death updates
            S_WorldManager.OnEnemyDeath.AddListener(EnemyDied);
            // Both listeners, and the ruin listener below, are removed in OnDestroy with the same
            // method groups.
            S_WorldManager.OnDamageReceived.AddListener(DamageDone);

            //Set up the darkness spawn Mechanic
            _lastSafePositions = new List<Vector3>(5);

            //Give the dash indicator its own material instance
            MeshRenderer dashRenderer = dashCircle.GetComponent<MeshRenderer>();
            // A copy of the shared material, so the per-frame SetFloat calls in Update change only
            // this indicator and not the asset or other renderers using it.
            _dashMaterial = new Material(dashRenderer.sharedMaterial);
            dashRenderer.sharedMaterial = _dashMaterial;

            // Must follow skill setup, since some commands capture skillsController's methods when
            // they are registered.
            RegisterConsoleCommands();

            //Idle time tracking
            OnStationary.AddListener((float time) =>
            {
                // In combat or dialogue the idle time is held at zero rather than paused, so
                // idling starts over afterwards.
                if (InCombat || S_UI_DialogueController.DialogueRunning)
                {
                    _idleTime = 0f;
                    return;
                }
                // The reported time is added as is; e.g. three calls with 0.5 give 1.5 seconds
                // idle.
                _idleTime += time;
            });
            OnMovement.AddListener((float distance) => _idleTime = 0f);
            OnAttack.AddListener(() => _idleTime = 0f);
            OnOffhandStart.AddListener(() => isUsingOffhand = true);
            OnOffhandEnd.AddListener(() => isUsingOffhand = false);

            OnEnemyKilled.AddListener(OnEnemySlain);

            // Called once directly so the modifier matches the current ruin level before any
            // change event fires.
            OnRuinLevelChanged();
            S_WorldManager.OnRuinLevelChanged.AddListener(OnRuinLevelChanged);
        }

        /// <summary>
        /// Hurts the player by the DamageTakenPerKill stat when an enemy that contributes to
        /// darkness dies. The enemy must be an S_Character_EnemyBase, since the as-cast is used
        /// without a null check. Amounts under 0.5 deal nothing; e.g. 0.3 is skipped, 2 deals 2
        /// true damage with the enemy as the source, flagged Reflected.
        /// </summary>
        private void OnEnemySlain(S_Character enemy)
        {
            if (!(enemy as S_Character_EnemyBase).ContributesToDarkness)
                return;

            float damageToTake = Stats.GetStatAmount(StatType.DamageTakenPerKill);
            if(damageToTake < 0.5f)
                return;

            S_Damage reflectedDamage = new S_Damage(enemy, 
                                                    new S_DamageRange(DamageType.True, damageToTake), 
                                                    0f,
                                                    enemy.transform.position, 
                                                    false, 
                                                    DamageFlag.Reflected, 
                                                    SkillType.None);
            TakeDamage(reflectedDamage);
        }

        private void OnRuinLevelChanged()
        {
            // Example: with 3 skill choices per level-up, ruin level 4 keeps 3 and ruin level 6
            // gives SkillsPerLevelUp 2.
            _skillChoicesRuinModifier = S_AccountManager.GetSelectedRuinLevel() < 5 ? 0 : 1;
        }

        private void OnDestroy()
        {
            // Guards for destruction before Init has created skills or the dash skill.
            if (skillsController != null && skillsController.DashSkill != null)
            {
                skillsController.DashSkill.UnsubscribeActions();
            }
            S_WorldManager.OnEnemyDeath.RemoveListener(EnemyDied);
            S_WorldManager.OnDamageReceived.RemoveListener(DamageDone);
            S_WorldManager.OnRuinLevelChanged.RemoveListener(OnRuinLevelChanged);
        }

        /// <summary>
        /// Registers the in-game console commands and their key bindings (H heals, Z adds 10 XP, K
        /// with LeftAlt kills the player).
        /// </summary>
        private void RegisterConsoleCommands()
        {
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "heal", "Heals player to full health.", string.Empty,
                new UnityAction[] { HealToFullHP }));
            S_Console.RegisterBinding("heal", new KeyCode[] { KeyCode.H });

            S_Console.RegisterCommand(new ConsoleCommand<string>(S_Console.ConsoleContext.InGame, "heal X", "Heals player by X, where X is a number (like 43) or a percentage (like 40%).", string.Empty,
                new UnityAction<string>[] { HealConsole }));

            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "addxp X", "Adds X experience to the player.", string.Empty,
                new UnityAction<int>[] { AddXP }));
            S_Console.RegisterBinding("addxp 10", new KeyCode[] { KeyCode.Z });

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "levelup", "Levels up the player.", string.Empty,
                new UnityAction[] { () => AddXP(instance.StatsController.CalculateRequiredXPToLevelUp()) }));

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "unlockskillslot", "Unlocks one skill slot.", string.Empty,
                new UnityAction[] { skillsController.UnlockAdditionalSkillSlot }));

            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "unlockskillslot X", "Unlocks X skill slots.", string.Empty,
                new UnityAction<int>[] { skillsController.UnlockAdditionalSkillSlots }));

            S_Console.RegisterCommand(new ConsoleCommand<int, int>(S_Console.ConsoleContext.InGame, "setskilllevel X Y", "Sets the level of skill in slot X to Y.", string.Empty,
                new UnityAction<int, int>[] { (int slot, int level) =>
                {
                    if (!skillsController.SetSkillInSlotToLevel(slot, level))
                    {
                        S_Console.PrintErrorToConsole("No skill found at that slot, or that skill can't have its level changed.");
                    }
                } }));

            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "removeskill X", "Removes the skill in slot X.", string.Empty,
                new UnityAction<int>[] { (int slot) =>
                {
                    List<S_SkillInstance> activeSkills = skillsController.ActiveSkills;
                    // Slots are zero-based indexes into ActiveSkills; anything outside 0..Count-1
                    // is rejected.
                    if (slot < 0 || slot >= activeSkills.Count)
                    {
                        S_Console.PrintErrorToConsole("Invalid slot.");
                        return;
                    }
                    skillsController.RemoveSkill(activeSkills[slot]);
                } }));

            ConsoleCommand<string> addSkillCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.InGame, "addskill X", "Adds skill of type X to the player.", string.Empty,
                new UnityAction<string>[] { (string skill) =>
                {
                    // Enum.TryParse is case-sensitive here and also accepts numeric strings, so
                    // the null check below matters for values with no skill behind them.
                    if (!Enum.TryParse(skill, out SkillType skillType))
                    {
                        S_Console.PrintErrorToConsole("Invalid skill type.");
                        return;
                    }
                    S_SkillInstance skillInstance = S_SkillsGenerator.CreateSkillInstanceOfTypeForPlayer(skillType);
                    if (skillInstance == null)
                    {
                        S_Console.PrintErrorToConsole("Skill type not found.");
                        return;
                    }
                    skillsController.AddSkill(skillInstance, true);
                    S_SkillsGenerator.ForceUpdateAvailableSkillsPool();
                } });
            // Names of every registered skill type become the command's allowed first arguments.
            SkillType[] registeredSkills = S_SkillsGenerator.GetAllRegisteredSkills();
            string[] skillNames = new string[registeredSkills.Length];
            for (int i = 0; i < registeredSkills.Length; i++)
            {
                skillNames[i] = registeredSkills[i].ToString();
            }
            addSkillCommand.SetAllowedFirstArguments(skillNames);
            S_Console.RegisterCommand(addSkillCommand);

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "godmode", "Makes the player invulnerable/vulnerable.", string.Empty,
                new UnityAction[] { () =>
                {
                    Stats.SetInvulnerable(!Stats.IsInvulnerable);
                    S_Console.PrintLineToConsole("God mode: " + (Stats.IsInvulnerable ? "ON" : "OFF"));
                } }));

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "destroyer", "Makes the player always deal lethal damage.", string.Empty,
                new UnityAction[] { () =>
                {
                    Stats.SetDestroyer(!Stats.IsDestroyer);
                    S_Console.PrintLineToConsole("Destroyer mode: " + (Stats.IsDestroyer ? "ON" : "OFF"));
                } }));

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "daddy", "Adds godmode and destroyer modes.", string.Empty,
                new UnityAction[] { () =>
                {
                    // Turns both modes off only if both are on; otherwise turns both on. E.g. god
                    // mode on and destroyer off gives bothActive false, so both end up on.
                    bool bothActive = Stats.GetDestroyer() && Stats.GetInvulnerable();
                    Stats.SetDestroyer(!bothActive);
                    Stats.SetInvulnerable(!bothActive);
                    S_Console.PrintLineToConsole("Daddy mode: " + (!bothActive ? "ON" : "OFF"));
                } }));

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "ghost", "Makes the player undetectable by enemies.", string.Empty,
                new UnityAction[] { () =>
                {
                    Stats.SetGhost(!Stats.IsGhost);
                    S_Console.PrintLineToConsole("Ghost mode: " + (Stats.IsGhost ? "ON" : "OFF"));
                } }));

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "die", "Kills the player instantly.", string.Empty,
                new UnityAction[] { () => Stats.Die(SkillType.None, DamageType.Physical) }));
            S_Console.RegisterBinding("die", new KeyCode[] { KeyCode.K, KeyCode.LeftAlt });

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "addrerolls", "Adds one reroll.", string.Empty,
                new UnityAction[] { () => statsController.AddStat(new S_Stat(StatType.Rerolls) { Amount = 1f }) }));

            S_Console.RegisterCommand(new ConsoleCommand<string>(S_Console.ConsoleContext.InGame, "addrerolls X", "Adds X rerolls.", string.Empty,
                new UnityAction<string>[] { (string amount) =>
                {
                    if (!float.TryParse(amount, out float parsedAmount))
                    {
                        S_Console.PrintErrorToConsole("That is not a valid amount.");
                        return;
                    }
                    // The parsed float is rounded to a whole number with Mathf.RoundToInt; e.g.
                    // "2.6" adds 3.
                    statsController.AddStat(new S_Stat(StatType.Rerolls) { Amount = Mathf.RoundToInt(parsedAmount) });
                } }));

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "addbanishes", "Adds one banish.", string.Empty,
                new UnityAction[] { () => statsController.AddStat(new S_Stat(StatType.Banishes) { Amount = 1f }) }));

            S_Console.RegisterCommand(new ConsoleCommand<string>(S_Console.ConsoleContext.InGame, "addbanishes X", "Adds X banishes.", string.Empty,
                new UnityAction<string>[] { (string amount) =>
                {
                    if (!float.TryParse(amount, out float parsedAmount))
                    {
                        S_Console.PrintErrorToConsole("That is not a valid amount.");
                        return;
                    }
                    // Same parsing and rounding as the reroll command.
                    statsController.AddStat(new S_Stat(StatType.Banishes) { Amount = Mathf.RoundToInt(parsedAmount) });
                } }));
        }

        /// <summary>
        /// "40%" strips the sign and heals 40% via HealPercent(0.4); "43" heals 43 points. Text
        /// that does not parse as a float in the current culture is ignored without any message.
        /// </summary>
        private void HealConsole(string stringAmount)
        {
            if (stringAmount.Contains('%'))
            {
                stringAmount = stringAmount.Replace("%", "");
                if (float.TryParse(stringAmount, out float percent))
                {
                    statsController.HealPercent(percent / 100f);
                }
                return;
            }

            if (float.TryParse(stringAmount, out float amount))
            {
                statsController.Heal(amount);
            }
        }

        /// <summary>
        /// Moves to the oldest safe spot before base.Revive, then sets the collider object and its
        /// children back to the Player layer; with no spot recorded the player stays where it is.
        /// </summary>
        public override void Revive()
        {
            transform.position = GetLastSafeSpot();
            base.Revive();
            Extensions.SetLayerRecursively(capsuleCollider.gameObject, LayerMask.NameToLayer("Player"));
        }

        /// <summary>
        /// Does nothing without an off-hand. The start event fires for every off-hand type, which
        /// sets isUsingOffhand via Init's listener, but only shields and magic off-hands start an
        /// animation.
        /// </summary>
        public override void StartUsingOffhand()
        {
            if (inventory.Offhand == null)
                return;

            HoldableType type = Inventory.EquippedItems[InventorySlots.OffHand].HoldableType;
            OnOffhandStart?.Invoke();
            switch (type)
            {
                case HoldableType.Shield:
                    animationController.Block(true);
                    break;
                case HoldableType.MagicOffhand:
                    animationController.UseMagicOffHand(true);
                    break;
            }
        }

        /// <summary>
        /// Mirror of StartUsingOffhand, ending the event and the matching animation.
        /// </summary>
        public override void StopUsingOffhand()
        {
            if (inventory.Offhand == null)
                return;

            HoldableType type = Inventory.EquippedItems[InventorySlots.OffHand].HoldableType;
            OnOffhandEnd?.Invoke();
            switch (type)
            {
                case HoldableType.Shield:
                    animationController.Block(false);
                    break;
                case HoldableType.MagicOffhand:
                    animationController.UseMagicOffHand(false);
                    break;
            }
        }

        /// <summary>
        /// Returns the oldest of up to five stored points, so the revive spot lags several safe
        /// seconds behind; e.g. samples taken at safe seconds 1 to 5 return the one from second 1.
        /// </summary>
        public Vector3 GetLastSafeSpot()
        {
            if (_lastSafePositions.Count > 0)
                return _lastSafePositions[0];
            return transform.position;
        }

        /// <summary>
        /// Public and callable without Init, so it creates the inventory and initializes the world
        /// visuals itself when none exists. With no save data it generates and equips starting
        /// holdables, then wearables. Otherwise it equips copies of the saved equipped-item and
        /// consumable lists, so the save data lists are not changed, and applies the saved weapon
        /// set last, after every item is equipped.
        /// </summary>
        public void EquipInitialGear(S_WorldData worldData)
        {
            if (inventory == null)
            {
                inventory = new S_InventoryController(StatsController, visuals, (S_AnimationController_Player)animationController);
                visuals.Init(this, true);
            }

            //Manually equip items for the world if there's no save data
            if (worldData == null || !worldData.PlayerSaveData.Inventory.IsInitialized)
            {
                for (int i = 0; i < StartingHoldables.Length; i++)
                {
                    inventory.EquipItem(S_ItemGenerator.GenerateItem(StartingHoldables[i]));
                }
                for (int i = 0; i < StartingWearables.Length; i++)
                {
                    inventory.EquipItem(S_ItemGenerator.GenerateItem(StartingWearables[i]));
                }
                return;
            }

            List<S_InventoryItem> itemsToEquip = new List<S_InventoryItem>(worldData.PlayerSaveData.Inventory.EquippedItems);
            List<S_InventoryItem> consumablesToEquip = new List<S_InventoryItem>(worldData.PlayerSaveData.Inventory.EquippedConsumables);
            // Removing an entry shifts later ones left, so i steps back to check the same index
            // again; e.g. [A, null, null, B] becomes [A, B].
            for (int i = 0; i < itemsToEquip.Count; i++)
            {
                if (itemsToEquip[i] == null)
                {
                    itemsToEquip.RemoveAt(i);
                    i -= 1;
                }
            }

            //If we're equipping a 2 handed weapon, we want to do it first so that it replaces the other gear
            //instead of the other way around
            if (worldData.PlayerSaveData.Inventory.WeaponSet == WeaponSet.TwoHanded)
            {
                // Each two-handed weapon is moved to the front; e.g. [Helmet, Sword, TwoHander]
                // becomes [TwoHander, Helmet, Sword]. Moving item i shifts only earlier, already
                // checked entries, so the scan still sees every item.
                for (int i = 0; i < itemsToEquip.Count; i++)
                {
                    S_InventoryItem item = itemsToEquip[i];
                    if (item.Type == ItemType.Holdable && item.HoldableType == HoldableType.TwoHandedWeapon)
                    {
                        itemsToEquip.RemoveAt(i);
                        itemsToEquip.Insert(0, item);
                    }
                }
            }

            foreach (S_InventoryItem item in itemsToEquip)
            {
                if (item != null)
                {
                    inventory.EquipItem(item, true);
                }
            }

            foreach (S_InventoryItem item in consumablesToEquip)
            {
                // Consumables are not pre-filtered, so nulls are skipped here.
                if (item != null)
                {
                    inventory.EquipConsumable(item);
                }
            }

            inventory.SetWeaponSet(worldData.PlayerSaveData.Inventory.WeaponSet);
        }

        /// <summary>
        /// A kill with no skill is credited to the weapon; any other kill goes to the skill that
        /// made it.
        /// </summary>
        private void EnemyDied(EnemyDeathData data)
        {
            if (data.KilledBySkill == SkillType.None)
            {
                inventory.EnemyKilledByWeapon();
                return;
            }
            skillsController.EnemyKilledBySkill(data.KilledBySkill);
        }

        /// <summary>
        /// Damage with a skill owner is added to that skill's tally; all other damage dealt is
        /// added to the weapon's.
        /// </summary>
        private void DamageDone(DamageReceivedData data)
        {
            // Damage the hero takes is no damage done by its weapon or skills.
            if (data.Character == this)
                return;
            if (data.SkillOwner != SkillType.None)
            {
                skillsController.SkillDidDamage(data.SkillOwner, data.Damage.Amount);
                return;
            }
            inventory.WeaponDidDamage(data.Damage.Amount);
        }



        protected override void Update()
        {
            base.Update();
            Shader.SetGlobalVector(GLOBAL_SHADER_PLAYER_POSITION, transform.position);

            //Handle last safe spot calculations
            if (Alive)
            {
                // Only alive, out of combat, grounded and reported safe by the darkness arena;
                // every full second of such time takes one sample.
                if (!InCombat && isGrounded && S_DarknessArenaController.PlayerIsSafe)
                {
                    _safePositionTimer += Time.deltaTime;
                    if (_safePositionTimer >= 1f)
                    {
                        _safePositionTimer = 0f;
                        Vector3 pos = transform.position;
                        // Snaps to the nearest NavMesh point within 5 units in any area; if none
                        // is found, nothing is stored, though the timer has already restarted.
                        if (UnityEngine.AI.NavMesh.SamplePosition(pos, out UnityEngine.AI.NavMeshHit hit, 5f, -1))
                        {
                            pos = hit.position;
                            _lastSafePositions.Add(pos);
                            // Keeps at most five positions by dropping the oldest.
                            if (_lastSafePositions.Count > 5)
                                _lastSafePositions.RemoveAt(0);
                        }
                    }
                }
            }

            //Dash indicator
            if (_mainCam == null)
                _mainCam = S_CameraController.ActiveCamera.transform;

            // Points the indicator horizontally toward the camera by dropping the vertical part of
            // the reversed camera forward.
            dashCircle.forward = Vector3.ProjectOnPlane(-_mainCam.forward, Vector3.up);
            _dashMaterial.SetFloat(DASH_COUNT, skillsController.DashSkill.MaxStacks);
            _dashMaterial.SetFloat(DASHES_AVAILABLE, skillsController.DashSkill.TotalStacks);

            // Fades over one second; e.g. after 0.25 s idle the alpha is 0.75, and any active
            // frame while alive restores full opacity.
            if (animationController.Idling || !Alive)
                _dashMaterialAlpha -= Time.deltaTime;
            else
                _dashMaterialAlpha = 1f;
            _dashMaterial.SetFloat(ALPHA, Mathf.Clamp01(_dashMaterialAlpha));

            // Holding the off-hand keeps idle time at zero every frame.
            if (isUsingOffhand)
                _idleTime = 0f;
        }
        #endregion

        #region - Protected Methods
        /// <summary>
        /// Keeps the base result and sticks to the ground it hit when grounded; otherwise a
        /// 0.2-unit ray from 0.1 above the origin finds walkable ground up to 0.1 below it,
        /// ignoring triggers. E.g. ground 0.05 below still counts, but StickToGround is not called
        /// in that case.
        /// </summary>
        protected override bool IsGrounded()
        {
            bool grounded = base.IsGrounded();
            if (grounded)
            {
                StickToGround(_lastGroundHit);
            }
            else
            {
                grounded = Physics.Raycast(transform.position + Vector3.up * 0.1f, 
                                            Vector3.down, 
                                            0.2f, 
                                            S_CombatManager.WalkingLayerMask, 
                                            QueryTriggerInteraction.Ignore);
            }
            return grounded;
        }

        /// <summary>
        /// The camera is told only when the base actually added the enemy, so its list follows the
        /// character's.
        /// </summary>
        public override bool RegisterEnemy(S_Character enemy)
        {
            bool didAdd = base.RegisterEnemy(enemy);
            if(didAdd)
                S_CameraController.RegisterEnemy(enemy);
            return didAdd;
        }

        /// <summary>
        /// As with registration, the camera is told only when the base removed the enemy.
        /// </summary>
        public override bool UnregisterEnemy(S_Character enemy)
        {
            bool didRemove = base.UnregisterEnemy(enemy);
            if(didRemove)
                S_CameraController.UnregisterEnemy(enemy);
            return didRemove;
        }

        /// <summary>
        /// Idle time resets whether or not the attack succeeds.
        /// </summary>
        public override bool Attack(int attackIndex)
        {
            _idleTime = 0f;
            return base.Attack(attackIndex);
        }

        public override bool Attack()
        {
            _idleTime = 0f;
            return base.Attack();
        }
        #endregion

        #region - Public static methods

        /// <summary>
        /// Adds the BonusXPPerKill stat, rounded, to every grant and clamps at zero; e.g. 10 with
        /// bonus 2.4 gives 12, while 10 with bonus -15 gives 0, and then no text, XP or sound.
        /// Needs instance, so it only works after Init.
        /// </summary>
        public static void AddXP(int amount)
        {
            amount = Mathf.Max(0, amount + Mathf.RoundToInt(instance.statsController.GetStatAmount(StatType.BonusXPPerKill)));
            if(amount > 0)
            {
                S_UI_FloatingDisplaysController.ShowXPText(instance.DamageNumberAnchorPosition + Vector3.up, amount);
                instance.StatsController.AddExp(amount);
                S_FMOD_AudioSettings.instance.onPickupXP();
            }
        }

        /// <summary>
        /// Goes through instance, so it needs Init to have run.
        /// </summary>
        public static void AddInventoryItem(S_InventoryItem item)
        {
            instance.inventory.AcquireNewItem(item);
        }
        #endregion


        #region - Public methods

        /// <summary>
        /// Compares centre-to-centre distance with the current attack range; a null target is out
        /// of range.
        /// </summary>
        public bool TargetInCurrentAttackRange(S_Character target)
        {
            if (target == null)
                return false;
            return Vector3.Distance(target.transform.position, transform.position) <= Stats.CurrentAttackRange;
        }

        /// <summary>
        /// Clears only vertical velocity before setting the height, so horizontal motion continues;
        /// e.g. velocity (3, -8, 1) becomes (3, 0, 1).
        /// </summary>
        public void OverrideVerticalPosition(float value)
        {
            rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
            transform.position = new Vector3(transform.position.x, value, transform.position.z);
        }

        public void Prod()
        {
            _idleTime = 0f;
        }

        #endregion

        #region - Getters
        /// <summary>
        /// False when there is no facing character, since TargetInCurrentAttackRange rejects null.
        /// </summary>
        public bool FacingTargetInAttackRange => TargetInCurrentAttackRange(FacingCharacter);
        public SO_PlayerControllerConfig Config { get { return config; } }
        public S_InventoryController Inventory => inventory;
        public override bool HasShield => inventory.HasShield;
        /// <summary>
        /// The integer value of the current weapon-set enum.
        /// </summary>
        public override int SelectedAttackIndex => (int)inventory.CurrentWeaponSet;
        public override bool CanAttackWhileMoving => inventory.AttackAvailability == AttackAvailability.Always;
        public bool ActiveWeaponAttackReady => Stats.CurrentAttackReady;
        /// <summary>
        /// Base choices minus 0 or 1 from the ruin level; e.g. 3 at ruin 5 or higher gives 2.
        /// </summary>
        public int SkillsPerLevelUp => skillChoicesPerLevelUp - _skillChoicesRuinModifier;
        public S_ProficiencyArmor[] ArmorProficiencies => armorProficiencies;
        public S_ProficiencyWeapon[] WeaponProficiencies => weaponProficiencies;
        public S_ProficiencyOffHand[] OffHandProficiencies => offHandProficiencies;
        public S_ProficiencyBase[] Proficiencies => _allProficiencies;
        /// <summary>
        /// Static access through instance; requires Init.
        /// </summary>
        public static SO_CharacterStats PlayerCharacterStats => instance.StartingStats;
        public SO_CharacterStats CharacterStats => StartingStats;
        public PlayerCharacter PlayerCharacter => character;
        /// <summary>
        /// Init always stores an S_StatsController_Player, so the cast holds after Init.
        /// </summary>
        public S_StatsController_Player StatsController => (S_StatsController_Player)statsController;
        public float IdleTime => _idleTime;
        #endregion
    }
}
