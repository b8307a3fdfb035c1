/*
 * Shared combat object pools and physics queries, exposed as static methods that all read one
 * registered instance. Init must run first: it sets that instance and fills the area sweep, area
 * grow and box sweep pools with five inactive copies each. It also creates empty missile and trap
 * pools keyed by type and builds GeneralCombatStats from the config. Get methods pop from a pool
 * and grow it when it is empty, and users return objects through the matching Dispose method. The
 * query methods overlap colliders on the combat mask and filter the components or characters they
 * find by team, life, visibility, angle or box.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Enviroment;
using CyroRia.Stats;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Combat
{
    public class S_CombatManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; every static member that reads prefabs, masks or buffs goes through it.
        /// </summary>
        static S_CombatManager instance;

        [SerializeField]
        LayerMask WalkingMask;
        [SerializeField]
        LayerMask CombatMask;

        [Header("Buffs")]
        [SerializeField]
        SO_BaseBuff[] AvailableBuffs;

        [Header("Prefabs")]
        [SerializeField]
        GameObject AreaSweepPrafab;
        [SerializeField]
        GameObject AreaGrowPrafab;
        [SerializeField]
        GameObject BoxSweepPrefab;

        [Header("Missiles")]
        [SerializeField]
        GameObject[] MisslePrefabs;

        [Header("Traps")]
        [SerializeField]
        GameObject[] TrapPrefabs;

        [Header("General Combat Stats")]
        [SerializeField]
        SO_GeneralCombatStats GeneralCombatStatsConfig;

        //Pools
        static Stack<GameObject> availableAreaSweeps;
        static Stack<GameObject> availableAreaGrows;
        static Stack<GameObject> availableBoxSweeps;

        //Projectiles are split into stacks based on type
        static Dictionary<MissileType, Stack<IMissile>> missileStacks;
        /// <summary>
        /// Count of instances ever created per missile type; when that type's stack runs dry, this
        /// many more are added.
        /// </summary>
        static Dictionary<MissileType, int> totalMissileInstances;

        //Traps are split into stacks based on type
        static Dictionary<TrapType, Stack<ITrap>> trapStacks;
        static Dictionary<TrapType, int> totalTrapInstances;

        public static S_GeneralCombatStats GeneralCombatStats { get; private set; }
        /// <summary>
        /// Chain count stored by the last LaunchMissile call; LaunchProjectile passes along
        /// whatever value is stored here.
        /// </summary>
        static int projectileChain;

        public void Init()
        {
            instance = this;

            // Clearing the statics first makes InitializeStack build new stacks, so a second Init
            // doesn't keep objects left over from an earlier pool.
            availableAreaSweeps = availableAreaGrows = availableBoxSweeps = null;
            InitializeStack(ref availableAreaSweeps, AreaSweepPrafab, 5);
            InitializeStack(ref availableAreaGrows, AreaGrowPrafab, 5);
            InitializeStack(ref availableBoxSweeps, BoxSweepPrefab, 5);

            missileStacks = new Dictionary<MissileType, Stack<IMissile>>();
            totalMissileInstances = new Dictionary<MissileType, int>();

            trapStacks = new Dictionary<TrapType, Stack<ITrap>>();
            totalTrapInstances = new Dictionary<TrapType, int>();

            GeneralCombatStats = new S_GeneralCombatStats(GeneralCombatStatsConfig);
        }

        /// <summary>
        /// Linear search that returns the first configured buff with a matching BuffType, or null
        /// when none matches.
        /// </summary>
        public static SO_BaseBuff GetBuffOfType(BuffType buffType)
        {
            for (int i = 0; i < instance.AvailableBuffs.Length; i++)
            {
                if (instance.AvailableBuffs[i].BuffType == buffType)
                    return instance.AvailableBuffs[i];
            }

            return null;
        }

        #region Projectiles
        static IMissile GetFirstAvailableMissile(MissileType missile)
        {
            //If no stack is present then create one
            if (!missileStacks.ContainsKey(missile))
                RegisterMissilePool(missile, 1);

            else if (missileStacks[missile].Count == 0)
                RegisterMissilePool(missile, 10);

            return missileStacks[missile].Pop();
        }

        /// <summary>
        /// Hands out a pooled missile enabled at origin, with no damage or chain data set; it goes
        /// back through DisposeMissile.
        /// </summary>
        public static IMissile SpawnMissileAtLocation(MissileType missile, Vector3 origin, Vector3 direction, Transform parent, Collider ignore)
        {
            var missileObj = GetFirstAvailableMissile(missile);

            missileObj.EnableAtLocation(origin, direction, parent, ignore);

            return missileObj;
        }

        public static IMissile LaunchMissile(MissileType missile, S_Damage damage, Vector3 origin, Vector3 targetPosition, Collider ignore, float range)
        {
            // The chain count is the source's ProjectilesChain stat rounded to an int, so
            // damage.Source must be non-null. Example: 2.4 becomes 2.
            projectileChain = Mathf.RoundToInt(damage.Source.Stats.GetStatAmount(StatType.ProjectilesChain));

            var missileObj = GetFirstAvailableMissile(missile);
            missileObj.Launch(origin, targetPosition, ignore, projectileChain, range);
            missileObj.SetDamage(damage);

            return missileObj;
        }

        public static IMissile LaunchMissile(MissileType missile, S_Damage damage, Vector3 origin, S_Character seekTarget, Collider ignore, float range)
        {
            projectileChain = Mathf.RoundToInt(damage.Source.Stats.GetStatAmount(StatType.ProjectilesChain));

            var missileObj = GetFirstAvailableMissile(missile);
            missileObj.Launch(origin, seekTarget, ignore, projectileChain, range);
            missileObj.SetDamage(damage);

            return missileObj;
        }

        public static IMissile LaunchProjectile(MissileType projectile, Vector3 origin, Vector3 destination, float impactRadius, bool allied)
        {
            // The as-cast yields null unless the type's prefab component is an S_Projectile. The
            // projectile launches with no ignored collider, range 0 and the stored chain count,
            // then shows an impact-radius indicator marked allied or not.
            var projectileObj = GetFirstAvailableMissile(projectile) as S_Projectile;

            projectileObj.Launch(origin, destination, null, projectileChain, 0);
            projectileObj.ShowIndicatorRadius(impactRadius, allied);

            return projectileObj;
        }

        /// <summary>
        /// Picks the prefab whose IMissile reports this type; the loop doesn't stop early, so the
        /// last match wins, and nothing is created if none matches. A new type gets capacity
        /// instances. An empty existing stack instead gets as many as already exist, which doubles
        /// the total and ignores capacity. A non-empty stack is left as is. Example: 1 is created
        /// on first request, then refills add 1, 2, 4.
        /// </summary>
        public static void RegisterMissilePool(MissileType missile, int capacity)
        {
            GameObject missileObj = null;
            for (int i = 0; i < instance.MisslePrefabs.Length; i++)
            {
                if (instance.MisslePrefabs[i].GetComponent<IMissile>().Type == missile)
                    missileObj = instance.MisslePrefabs[i];
            }

            if (missileObj != null)
            {
                if (!missileStacks.ContainsKey(missile))
                {
                    Stack<IMissile> stack = new Stack<IMissile>(capacity);

                    for (int i = 0; i < capacity; i++)
                    {
                        // New instances are parented under the manager and get Init once here,
                        // before entering the stack.
                        IMissile parsedMissile = Instantiate(missileObj, instance.transform).GetComponent<IMissile>();
                        parsedMissile.Init();
                        stack.Push(parsedMissile);
                    }

                    missileStacks.Add(missile, stack);
                    totalMissileInstances.Add(missile, capacity);
                }

                else if (missileStacks[missile].Count == 0)
                {
                    int current = totalMissileInstances[missile];

                    for (int i = 0; i < current; i++)
                    {
                        IMissile parsedMissile = Instantiate(missileObj, instance.transform).GetComponent<IMissile>();
                        parsedMissile.Init();
                        missileStacks[missile].Push(parsedMissile);
                    }

                    totalMissileInstances[missile] += current;
                }
            }
        }
        #endregion

        /// <summary>
        /// Pushes onto the stack for the missile's Type, which exists for any missile this manager
        /// created.
        /// </summary>
        public static void DisposeMissile(IMissile missile)
        {
            missileStacks[missile.Type].Push(missile);
        }

        #region Traps
        /// <summary>
        /// Pops a trap of the given type, binds it to its owner and skill, then plants it with
        /// ready-made damage.
        /// </summary>
        public static ITrap PlantTrap(Vector3 position, S_Damage damage, float radius, float tickRate, float maxLifetime, float lifetimeAfterHit, bool IsActivated, TrapType trapType, S_Character owner, SkillType ownerSkill)
        {
            var trapObj = GetFirstAvailableTrap(trapType);
            trapObj.Init(owner, ownerSkill);

            trapObj.Plant(damage, position, radius, tickRate, maxLifetime, lifetimeAfterHit, IsActivated);

            return trapObj;
        }

        /// <summary>
        /// Turns a dot into per-tick trap damage. Example: 100 over 5 s with tickRate 0.5 gives 10
        /// per tick. That value is scaled by the owner's dot stats and wrapped as non-critting,
        /// knockback-free damage flagged Skill, Dot and AreaOfEffect.
        /// </summary>
        public static ITrap PlantTrap(Vector3 position, S_DotInstance dot, float radius, float tickRate, float maxLifetime, bool isActivated, TrapType trapType, S_Character owner, SkillType ownerSkill)
        {
            var trapObj = GetFirstAvailableTrap(trapType);
            trapObj.Init(owner, ownerSkill);

            //Logic for flat dot house that needs to be applied to the trap's tickrate
            S_DamageInstance[] damageInstances = new S_DamageInstance[] { dot.ToTickInstance(tickRate) };
            // NonUltimateSkill is passed only when a skill owns the trap; with SkillType.None, no
            // flag (0) is passed.
            owner.Stats.ScaleDotDamageInstances(ref damageInstances, (ownerSkill == SkillType.None ? 0 : DamageFlag.NonUltimateSkill));

            S_Damage damage = new S_Damage(owner, damageInstances.ToDamageRanges(), 0, Vector3.zero, false, 
                DamageFlag.Skill | DamageFlag.Dot | DamageFlag.AreaOfEffect, ownerSkill);

            // The dot's duration fills the slot the other overloads use for lifetimeAfterHit.
            trapObj.Plant(damage, position, radius, tickRate, maxLifetime, dot.DotDuration, isActivated);

            return trapObj;
        }

        /// <summary>
        /// Buff-applying variant: same pop and Init, but the trap carries buffs instead of damage.
        /// </summary>
        public static ITrap PlantTrap(Vector3 position, SO_BaseBuff[] buffs, float radius, float tickRate, float maxLifetime, float lifetimeAfterHit, bool IsActivated, TrapType trapType, S_Character owner, SkillType ownerSkill)
        {
            var trapObj = GetFirstAvailableTrap(trapType);
            trapObj.Init(owner, ownerSkill);

            trapObj.Plant(buffs, position, radius, tickRate, maxLifetime, lifetimeAfterHit, IsActivated);

            return trapObj;
        }

        /// <summary>
        /// Creates the stack if it is null, then adds instances that are parented under the manager
        /// and inactive. The " (i)" suffix restarts at 0 on each call, so a refill of five repeats
        /// the names (0) to (4).
        /// </summary>
        void InitializeStack(ref Stack<GameObject> stack, GameObject prefab, int instances)
        {
            if (stack == null)
                stack = new Stack<GameObject>(instances);

            for (int i = 0; i < instances; i++)
            {
                var spawnedObj = Instantiate(prefab, transform);
                spawnedObj.SetActive(false);
                spawnedObj.name += string.Format(" ({0})", i.ToString());

                stack.Push(spawnedObj);
            }
        }

        static ITrap GetFirstAvailableTrap(TrapType trap)
        {
            //If no stack is present then create one
            if (!trapStacks.ContainsKey(trap))
                RegisterTrapPool(trap, 1);

            //If stack is empty add more instances to it
            else if (trapStacks[trap].Count == 0)
                RegisterTrapPool(trap, 10);

            return trapStacks[trap].Pop();
        }

        public static void DisposeTrap(ITrap trap)
        {
            trapStacks[trap.TrapType].Push(trap);
        }

        /// <summary>
        /// Same lookup and doubling rules as RegisterMissilePool. Trap names count across batches:
        /// the first trap is (0), the first refill adds (1), and the next adds (2) and (3).
        /// </summary>
        public static void RegisterTrapPool(TrapType trap, int capacity)
        {
            GameObject trapPrefab = null;
            for (int i = 0; i < instance.TrapPrefabs.Length; i++)
            {
                if (instance.TrapPrefabs[i].GetComponent<ITrap>().TrapType == trap)
                    trapPrefab = instance.TrapPrefabs[i];
            }

            if (trapPrefab != null)
            {
                if (!trapStacks.ContainsKey(trap))
                {
                    Stack<ITrap> stack = new Stack<ITrap>(capacity);

                    for (int i = 0; i < capacity; i++)
                    {
                        ITrap parsedTrap = Instantiate(trapPrefab, instance.transform).GetComponent<ITrap>();
                        parsedTrap.Init();
                        parsedTrap.Transform.name = "Trap_" + trap.ToString() + " (" + i + ")";
                        stack.Push(parsedTrap);
                    }

                    trapStacks.Add(trap, stack);
                    totalTrapInstances.Add(trap, capacity);
                }

                else if (trapStacks[trap].Count == 0)
                {
                    int current = totalTrapInstances[trap];

                    for (int i = 0; i < current; i++)
                    {
                        ITrap parsedTrap = Instantiate(trapPrefab, instance.transform).GetComponent<ITrap>();
                        parsedTrap.Transform.name = "Trap_" + trap.ToString() + " (" + (current+i) + ")";
                        parsedTrap.Init();
                        trapStacks[trap].Push(parsedTrap);
                    }

                    totalTrapInstances[trap] += current;
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns an inactive object on first use, or whatever state it was pushed back in. An
        /// empty pool gets five more before popping.
        /// </summary>
        public static S_AreaSweep GetAreaSweep()
        {
            //If theres none available instantiate more
            if (availableAreaSweeps.Count > 0)
                return availableAreaSweeps.Pop().GetComponent<S_AreaSweep>();

            else
            {
                instance.InitializeStack(ref availableAreaSweeps, instance.AreaSweepPrafab, 5);
                return availableAreaSweeps.Pop().GetComponent<S_AreaSweep>();
            }
        }
        /// <summary>
        /// Pushes only onto the area sweep pool, so box sweeps and area grows must use their own
        /// Dispose method.
        /// </summary>
        public static void DisposeSweep(GameObject sweep)
        {
            availableAreaSweeps.Push(sweep);
        }

        public static S_AreaGrow GetAreaGrow()
        {
            //If theres none available instantiate more
            if (availableAreaGrows.Count > 0)
                return availableAreaGrows.Pop().GetComponent<S_AreaGrow>();

            else
            {
                instance.InitializeStack(ref availableAreaGrows, instance.AreaGrowPrafab, 5);
                return availableAreaGrows.Pop().GetComponent<S_AreaGrow>();
            }
        }
        public static void DisposeAreaGrow(GameObject grow)
        {
            availableAreaGrows.Push(grow);
        }

        public static S_BoxSweep GetBoxSweep()
        {
            //If theres none available instantiate more
            if (availableBoxSweeps.Count > 0)
                return availableBoxSweeps.Pop().GetComponent<S_BoxSweep>();

            else
            {
                instance.InitializeStack(ref availableBoxSweeps, instance.BoxSweepPrefab, 5);
                return availableBoxSweeps.Pop().GetComponent<S_BoxSweep>();
            }
        }
        public static LayerMask CombatLayerMask { get { return instance.CombatMask; } }
        public static LayerMask WalkingLayerMask { get { return instance.WalkingMask; } }

        /// <summary>
        /// S_BoxSweep calls this itself when it finishes or is stopped.
        /// </summary>
        public static void DisposeBoxSweep(GameObject box)
        {
            availableBoxSweeps.Push(box);
        }

        /// <summary>
        /// Sphere overlap on the combat mask, ignoring triggers. Components are collected without
        /// repeats, so an object with several colliders appears once.
        /// </summary>
        public static T[] GetObjectsInRange<T>(Vector3 origin, float range)
        {
            var n = Physics.OverlapSphere(origin, range, instance.CombatMask, QueryTriggerInteraction.Ignore);

            List<T> list = new List<T>(n.Length);

            for (int i = 0; i < n.Length; i++)
            {
                T component = n[i].GetComponent<T>();
                if (component != null && !list.Contains(component))
                    list.Add(component);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Keeps living non-enemies of target and excludes target itself; unlike the enemy query,
        /// visibility is not checked.
        /// </summary>
        public static S_Character[] GetAlliesOfCharacterInRange(S_Character target, Vector3 origin, float range)
        {
            var n = Physics.OverlapSphere(origin, range, instance.CombatMask, QueryTriggerInteraction.Ignore);

            List<S_Character> list = new List<S_Character>(n.Length);

            for (int i = 0; i < n.Length; i++)
            {
                var character = n[i].GetComponent<S_Character>();
                if (character != null && character != target && character.Alive && !character.IsEnemyOf(target) && !list.Contains(character))
                    list.Add(character);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Keeps characters that are alive, visible and enemies of target.
        /// </summary>
        public static S_Character[] GetEnemiesOfCharacterInRange(S_Character target, Vector3 origin, float range)
        {
            var n = Physics.OverlapSphere(origin, range, instance.CombatMask, QueryTriggerInteraction.Ignore);

            List<S_Character> list = new List<S_Character>(n.Length);

            for (int i = 0; i < n.Length; i++)
            {
                var character = n[i].GetComponent<S_Character>();
                if (character != null && character.Alive && character.IsVisible && character.IsEnemyOf(target) && !list.Contains(character))
                    list.Add(character);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Uses no physics; it walks target's RegisteredEnemies and compares squared distances
        /// against the squared range. Example: range 5 compares against 25. Visibility is not
        /// checked.
        /// </summary>
        public static S_Character[] GetRegisteredEnemiesOfCharacterInRange(S_Character target, Vector3 origin, float range)
        {
            List<S_Character> list = new List<S_Character>();
            range *= range;

            for (int i = 0; i < target.RegisteredEnemies.Count; i++)
            {
                var character = target.RegisteredEnemies[i];
                if (character != null)
                {
                    float sqrDistance = (character.transform.position - origin).sqrMagnitude;
                    if (character.Alive && sqrDistance <= range && target.RegisteredEnemies.Contains(character))
                        list.Add(character);
                }
            }
            return list.ToArray();
        }

        public static T[] GetObjectsInRangeWithinAngle<T>(Vector3 origin, Vector3 forward, float range, float angle)
        {
            var n = Physics.OverlapSphere(origin, range, instance.CombatMask, QueryTriggerInteraction.Ignore);

            List<T> list = new List<T>(n.Length);

            for (int i = 0; i < n.Length; i++)
            {
                var component = n[i].GetComponent<T>();
                var collider = n[i];

                // The direction to each collider is flattened onto the ground plane before
                // measuring, so height is ignored. The angle is a half-angle: 45 accepts a
                // 90-degree cone around forward.
                if (((object)component) != null && Vector3.Angle(forward, Vector3.ProjectOnPlane(collider.transform.position - origin, Vector3.up)) <= angle && !list.Contains(component))
                    list.Add(component);
            }

            return list.ToArray();
        }

        public static T[] GetObjectsInBox<T>(Vector3 origin, Vector3 forward, float width, float length, float height)
        {
            // Length runs along forward through LookRotation, and the sizes are halved into
            // extents. Example: width 2, height 3, length 0.12 gives extents (1, 1.5, 0.06).
            // Unlike the sphere queries, repeats are kept, so an object with several colliders can
            // appear more than once.
            var n = Physics.OverlapBox(origin, new Vector3(width / 2, height / 2, length / 2), Quaternion.LookRotation(forward), instance.CombatMask, QueryTriggerInteraction.Ignore);

            List<T> list = new List<T>(n.Length);

            for (int i = 0; i < n.Length; i++)
            {
                T component = n[i].GetComponent<T>();
                if (component != null)
                    list.Add(component);
            }

            return list.ToArray();
        }
    }
}
