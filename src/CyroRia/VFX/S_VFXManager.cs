/*
 * Pools and spawns combat effects, loot drops and quest bubbles through static methods that all
 * rely on one scene instance. Init must run before any pooling call: it stores that instance,
 * pre-instantiates drop and bubble objects, creates the effect dictionaries and registers four
 * effect pools. Callers take an object with PlayEffect, GetFirstAvailable or a Spawn/Show method
 * and hand it back through the matching Dispose method; an empty pool is grown on demand rather
 * than failing. Status materials are given out as fresh copies of inspector templates, and the
 * latest buff VFX is remembered so it can be moved onto a newly equipped weapon.
 */
using System.Collections.Generic;
using UnityEngine;

using static CyroRia.Characters.S_Character;
using static CyroRia.Buffs.S_BaseBuffInstance;
using static CyroRia.Inventory.S_ItemVisual;

using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Buffs;
using static CyroRia.Console.S_Console;

namespace CyroRia.VFX
{
    public class S_VFXManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; every static member that reads prefabs, templates or the parent transform
        /// goes through it.
        /// </summary>
        private static S_VFXManager instance;
        
        [SerializeField] private AnimationCurve HitDisipationCurve;

        [Header("VFX")]
        [SerializeField] private GameObject[] VFXPrefabs;

        [Header("Drops")]
        [SerializeField] private GameObject XPDropPrefab;
        [SerializeField] private GameObject GoldDropPrefab;
        [SerializeField] private GameObject ItemDropPrefab;

        [Header("Various")]
        [SerializeField] private GameObject QuestBubblePrefab;

        [SerializeField] private Material BurningTemplateMaterial;
        [SerializeField] private Material ChilledTemplateMaterial;
        [SerializeField] private Material FrozenTemplateMaterial;
        [SerializeField] private Material PoisonedTemplateMaterial;

        /// <summary>
        /// Drop and bubble pools hold inactive GameObjects parented under the manager.
        /// </summary>
        private static Stack<GameObject> availableXPDrops;
        private static Stack<GameObject> availableGoldDrops;
        private static Stack<GameObject> availableItemDrops;
        private static Stack<GameObject> availableQuestBubbles;

        /// <summary>
        /// One stack of ready effects per effect type, filled by RegisterPool and refilled by
        /// Dispose.
        /// </summary>
        private static Dictionary<VFXEffect, Stack<IPoolableVFX>> stacks;
        /// <summary>
        /// Counts every object ever created per effect, whether pooled or in use; the growth branch
        /// of RegisterPool adds this many more, so each refill doubles the total.
        /// </summary>
        private static Dictionary<VFXEffect, int> totalInstances;

        /// <summary>
        /// Only the most recent InstantiateBuffVfx call is kept here, for SwapWeaponVFX.
        /// </summary>
        private S_BaseBuffInstance buffInstanceHolder;
        private S_VFX vfxHolder;
        
        public void Init() 
        {
            availableXPDrops = new Stack<GameObject>();
            availableGoldDrops = new Stack<GameObject>();
            availableItemDrops = new Stack<GameObject>();
            availableQuestBubbles = new Stack<GameObject>();

            // RegisterPool reads instance.VFXPrefabs and instance.transform, so instance must be
            // assigned before the registrations below.
            instance = this;
            
            InitializeStack(ref availableXPDrops, XPDropPrefab, 10);
            InitializeStack(ref availableGoldDrops, GoldDropPrefab, 5);
            InitializeStack(ref availableItemDrops, ItemDropPrefab, 3);
            InitializeStack(ref availableQuestBubbles, QuestBubblePrefab, 5);
            
            // Both dictionaries must exist before RegisterPool, which adds to them.
            stacks = new Dictionary<VFXEffect, Stack<IPoolableVFX>>();
            totalInstances = new Dictionary<VFXEffect, int>();

            #region VFX Pool Registration
            RegisterPool(VFXEffect.SlashSweep, 10);
            RegisterPool(VFXEffect.AreaStrike, 10);
            RegisterPool(VFXEffect.StabAttack, 10);
            RegisterPool(VFXEffect.SlashShockwave, 10);
            #endregion
        }

        /// <summary>
        /// Through the ref parameter a null static field is replaced with a new stack; otherwise
        /// objects are added to the existing one. Each copy is a child of the manager and starts
        /// inactive.
        /// </summary>
        private void InitializeStack(ref Stack<GameObject> stack, GameObject prefab, int instances)
        {
            if(stack == null)
                stack = new Stack<GameObject>(instances);

            for (int i = 0; i < instances; i++)
            {
                GameObject vfx = Instantiate(prefab, transform);
                vfx.SetActive(false);
                stack.Push(vfx);
            }
        }

        /// <summary>
        /// Returns a new Material per call so a character's changes never touch the shared
        /// template; None, an unknown status or a missing instance gives null.
        /// </summary>
        public static Material GetStatusMaterialInstance(StatusEffect status)
        {
            if (instance == null)
                return null;

            switch (status)
            {
                case StatusEffect.None:
                    return null;
                case StatusEffect.Burning:
                    return new Material(instance.BurningTemplateMaterial);
                case StatusEffect.Chilled:
                    return new Material(instance.ChilledTemplateMaterial);
                case StatusEffect.Poisoned:
                    return new Material(instance.PoisonedTemplateMaterial);
                case StatusEffect.Frozen:
                    return  new Material(instance.FrozenTemplateMaterial);
                default:
                    return null;
            }
        }

        public static AnimationCurve GlobalHitDisipationCurve => instance.HitDisipationCurve;

        /// <summary>
        /// Pops a pooled effect without positioning or playing it. An unknown type gets a pool of
        /// one; an exhausted pool is grown. Pop needs a stack for the effect, which RegisterPool
        /// creates only when VFXPrefabs holds a prefab of that type.
        /// </summary>
        public static IPoolableVFX GetFirstAvailable(VFXEffect effect)
        {
            if (effect == VFXEffect.None)
                return null;

            if (!stacks.ContainsKey(effect))
            {
                RegisterPool(effect, 1);
            }
            else if (stacks[effect].Count == 0)
            {
                RegisterPool(effect, 10);
            }

            return stacks[effect].Pop();
        }

        public static void InstantiateBuffVfx(GameObject vfxPrefab, S_Character character, S_BaseBuffInstance buffInstance)
        {
            // A fresh, unpooled instance; it replaces whatever the holder fields referenced
            // before.
            instance.vfxHolder = Instantiate(vfxPrefab).GetComponent<S_VFX>();
            instance.buffInstanceHolder = buffInstance;

            // The VFX's own anchor decides which part of the character's visuals receives it; with
            // no matching visual nothing is attached.
            S_BaseVisuals baseVisual = character.CharacterVisuals.GetVFXAnchor(instance.vfxHolder.anchor);
            if (baseVisual != null)
            {
                baseVisual.AddBuffVisual(instance.vfxHolder, buffInstance);

                // Each call adds another death listener that clears all buff visuals on that
                // anchor.
                character.OnDeath.AddListener(() => { baseVisual.RemoveAllBuffVisuals(); });
            }
        }

        public static void SwapWeaponVFX(S_ItemVisual weapon)
        {
            // Only a remembered buff VFX anchored to the weapon is moved to the new weapon visual.
            if (instance.vfxHolder == null || instance.vfxHolder.anchor != VFXAnchor.Weapon) return;

            weapon.AddBuffVisual(instance.vfxHolder, instance.buffInstanceHolder);
        }

        public static IPoolableVFX PlayEffect(VFXEffect effect, Vector3 origin, Vector3 direction)
        {
            if (effect == VFXEffect.None)
                return null;

            if (!stacks.ContainsKey(effect))
            {
                RegisterPool(effect, 1);
            }
            else if (stacks[effect].Count == 0)
            {
                RegisterPool(effect, 10);
            }

            IPoolableVFX vfx = stacks[effect].Pop();

            vfx.Transform.position = origin;
            vfx.Transform.forward = direction;

            vfx.Play();

            return vfx;
        }

        public static IPoolableVFX PlayEffect(VFXEffect effect, Vector3 origin, float radius, bool allied)
        {
            if (effect == VFXEffect.None)
                return null;

            if (!stacks.ContainsKey(effect))
            {
                RegisterPool(effect, 1);
            }
            else if (stacks[effect].Count == 0)
            {
                RegisterPool(effect, 10);
            }

            IPoolableVFX vfx = stacks[effect].Pop();

            vfx.Transform.position = origin;
            // Area effects get a random yaw between 0 and 360 degrees about the Y axis, so
            // repeated strikes do not look identical.
            vfx.Transform.rotation = Quaternion.Euler(0,Random.Range(0f,360f),0);

            vfx.Play(radius, allied);

            return vfx;
        }

        public static IPoolableVFX PlayEffect(VFXEffect effect, Vector3 origin, Vector3 facingDirection, float attackRange, Direction orientationDirection, bool allied)
        {
            if (effect == VFXEffect.None)
                return null;

            if (!stacks.ContainsKey(effect))
            {
                RegisterPool(effect, 1);
            }
            else if (stacks[effect].Count == 0)
            {
                RegisterPool(effect, 10);
            }

            // Like the other overloads, this one skips None. The pooled object must be a slash effect, because
            // it is played with an orientation and a range.
            S_VFX_SlashEffect vfx = stacks[effect].Pop() as S_VFX_SlashEffect;

            vfx.Transform.position = origin;
            vfx.Transform.forward = facingDirection;
            
            vfx.Play(orientationDirection, attackRange, allied);

            return vfx;
        }

        public static IPoolableVFX PlayEffect(VFXEffect effect, Vector3 origin)
        {
            if (effect == VFXEffect.None)
                return null;

            // Defaults the facing to Vector3.back.
            return PlayEffect(effect, origin, Vector3.back);
        }

        /// <summary>
        /// Does nothing when no prefab matches or when a non-empty stack already exists. For a new
        /// effect it builds capacity objects; for an empty stack it ignores capacity and adds as
        /// many as were ever created, e.g. a pool of 10 that runs dry grows to 20, then 40.
        /// </summary>
        public static void RegisterPool(VFXEffect effect, int capacity)
        {
            GameObject prefab = null;

            // The loop does not stop at a match, so with duplicates the last prefab of that type
            // wins; every prefab must carry an IPoolableVFX component.
            for (int i = 0; i < instance.VFXPrefabs.Length; i++)
            {
                if(instance.VFXPrefabs[i].GetComponent<IPoolableVFX>().EffectType == effect)
                    prefab = instance.VFXPrefabs[i];
            }

            if (prefab != null)
            {
                if (!stacks.ContainsKey(effect))
                {
                    Stack<IPoolableVFX> stack = new Stack<IPoolableVFX>(capacity);
                    for (int i = 0; i < capacity; i++)
                    {
                        IPoolableVFX vfx = Instantiate(prefab, instance.transform).GetComponent<IPoolableVFX>();
                        // Names look like "VFX_SlashSweep (0)"; numbering lets instances be told
                        // apart in the hierarchy.
                        vfx.Transform.name = "VFX_" + effect.ToString() + " (" + i + ")";
                        vfx.Init();

                        stack.Push(vfx);
                    }

                    stacks.Add(effect, stack);
                    totalInstances.Add(effect, capacity);
                }
                else if(stacks[effect].Count == 0)
                {
                    int instances = totalInstances[effect];
                    for (int i = 0; i < instances; i++)
                    {
                        IPoolableVFX vfx = Instantiate(prefab, instance.transform).GetComponent<IPoolableVFX>();
                        // Numbering continues after the existing objects: with 10 already made,
                        // the new ones are (10) to (19).
                        vfx.Transform.name = "VFX_" + effect.ToString() + " (" + (instances + i) + ")";
                        vfx.Init();

                        stacks[effect].Push(vfx);
                    }

                    totalInstances[effect] += instances;
                }
            }
        }

        /// <summary>
        /// Returns an effect to the stack of its own type and puts it back under the manager if it
        /// was reparented, e.g. onto a character; the type's stack must already exist.
        /// </summary>
        public static void Dispose(IPoolableVFX vfx)
        {
            stacks[vfx.EffectType].Push(vfx);

            if (vfx.Transform.parent != instance.transform)
            {
                vfx.Transform.SetParent(instance.transform);
            }
        }

        public static void SpawnXPDropAt(Vector3 position)
        {
            // An empty XP pool grows by 10, twice its initial size of 5 per refill above... the
            // initial fill is 10 as well.
            if (availableXPDrops.Count == 0)
                instance.InitializeStack(ref availableXPDrops, instance.XPDropPrefab, 10);

            availableXPDrops.Pop().GetComponent<S_XP_Drop>().Activate(position);
        }
        /// <summary>
        /// Only pushes the object back; any deactivation is left to the drop itself.
        /// </summary>
        public static void DisposeXPDrop(GameObject drop) {  availableXPDrops.Push(drop); }

        public static void SpawnGoldDropAt(Vector3 position, int amount)
        {
            // Gold starts with 5 objects but each refill adds 10.
            if (availableGoldDrops.Count == 0)
                instance.InitializeStack(ref availableGoldDrops, instance.GoldDropPrefab, 10);

            // The amount is set before Activate so the drop is active with its final value.
            S_Coin_Drop coinDrop = availableGoldDrops.Pop().GetComponent<S_Coin_Drop>();
            coinDrop.SetAmount(amount);
            coinDrop.Activate(position);
        }
        public static void DisposeGoldDrop(GameObject drop) {  availableGoldDrops.Push(drop); }

        public static void SpawnItemDropAt(Vector3 position, S_InventoryItem item)
        {
            // Item drops start with 3 and refill 3 at a time.
            if (availableItemDrops.Count == 0)
                instance.InitializeStack(ref availableItemDrops, instance.ItemDropPrefab, 3);

            availableItemDrops.Pop().GetComponent<S_ItemRewardDrop>().Activate(item, position);
        }
        public static void DisposeItemDrop(GameObject drop) { availableItemDrops.Push(drop); }


        /// <summary>
        /// Returns the bubble's GameObject, which the caller must later pass to DisposeQuestBubble;
        /// position is set before activation, then offset and blending are applied.
        /// </summary>
        public static GameObject ShowQuestBubbleAt(Vector3 position, float zOffset = 0, bool blendable = false, float blendingLayer = 0)
        {
            if (availableQuestBubbles.Count == 0)
                instance.InitializeStack(ref availableQuestBubbles, instance.QuestBubblePrefab, 5);

            S_VFX_QuestBubble questBubble = availableQuestBubbles.Pop().GetComponent<S_VFX_QuestBubble>();
            
            questBubble.transform.position = position;
            questBubble.gameObject.SetActive(true);
            questBubble.SetZOffset(zOffset);
            questBubble.SetBlendLayer(blendable, blendingLayer);

            return questBubble.gameObject;
        }

        /// <summary>
        /// Unlike the drop disposers, this one deactivates the bubble and reparents it under the
        /// manager before pooling it.
        /// </summary>
        public static void DisposeQuestBubble(GameObject questBubble)
        {
            questBubble.SetActive(false);
            questBubble.transform.SetParent(instance.transform);
            availableQuestBubbles.Push(questBubble);
        }
    }
}
