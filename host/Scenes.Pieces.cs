// Scene 1's remaining pieces, as the scene file holds them: the settlement north of the main way, east of the hub (its well, a window, a gate its prophecy opens),
// the enemies' ruin scaling, the champion's windup effect and the reward popup's slot previews.
using System.Linq;
using CyroRia;
using CyroRia.Characters;
using CyroRia.Enviroment;
using CyroRia.Stars;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using UnityEngine;
using UnityEngine.VFX;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>How far north of the main way the settlement lies.</summary>
        static readonly Vector3 North = new Vector3(0, 0, 45);

        static partial void PiecesContent(Transform root)
        {
            var settlement = new GameObject("Settlement").transform;
            settlement.SetParent(root, false);

            // A well that only opens the star screen, at x 70.
            Interactable<S_WellOfStars_World>("WellOfStars_World", settlement, 70, w => Set(w, "_light", Child<Light>("Light", w))).transform.position += North;

            // A window over the way at x 80 (open or closed at random): walking under an open one closes it, under a closed one it may dump.
            Trigger<S_SettlementWindow>("SettlementWindow", settlement, 80, new Vector3(2, 4, 2), w =>
            {
                var anim = w.gameObject.AddComponent<Animator>();
                anim.runtimeAnimatorController = new RuntimeAnimatorController { clipEvents = new (string, float, string, object)[] { ("Close", 0.5f, "SetIsOpenToFalse", null),
                    ("DumpFeces", 0.5f, "PlayEffect", null), ("DumpFeces", 1, "SetIsOpenToTrue", null) } };   // the dump opens the window, which stays open
                Set(w, "_animator", anim);
                Set(w, "_effect", Child<VisualEffect>("FecesEffect", w));
            }).transform.position += North;

            // A gate at x 90 that stands open once its prophecy card is completed.
            var gate = new GameObject("Gate_Prophecy").AddComponent<S_Gate>();
            gate.transform.SetParent(settlement, false);
            gate.transform.position = new Vector3(90, 0, 0) + North;
            Set(gate, "gateCollider", gate.gameObject.AddComponent<BoxCollider>());
            Set(gate, "gateMesh", Child<Transform>("ProphecyGateMesh", gate));
            Set(gate, "traverse", true);
            Set(gate, "travelDepth", 3f);
            Set(gate, "openCurve", Ramp());
            Set(gate, "closeCurve", Ramp());
            Wire(gate);
            Set(gate.gameObject.AddComponent<S_GateProphecy>(), "cardID", ProphecyCardType.CollectorOfHearts);

            // The places `teleporttolocation` names: the well and the window.
            var run = (S_RunManager)_shared[typeof(S_RunManager)];
            var places = (GameObject[])FieldOf(typeof(S_RunManager), "_teleportLocations").GetValue(run);
            Set(run, "_teleportLocations", places.Concat(new[] { ("Settlement Well", 70f), ("Settlement Window", 80f), ("Settlement Gate", 87f) }.Select(p =>
            {
                var go = new GameObject(p.Item1);
                go.transform.SetParent(settlement, false);
                go.transform.position = new Vector3(p.Item2, 0, 0) + North;
                return go;
            })).ToArray());

            // Every enemy kind gains a fifth more HP from ruin level 1.
            var ruin = ScriptableObject.CreateInstance<SO_EnemyRuinScaling>();
            ruin.RuinLevels = new[] { new SO_EnemyRuinScaling.RuinLevel { Level = 1, Stats = new[] { new S_Stat(StatType.HitPointsPercentage) { Amount = 20 } } } };
            var enemies = ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab)).Select(e => e.GetComponent<S_Character_EnemyBase>()).ToArray();
            foreach (var enemy in enemies)
                enemy.Config.RuinScaling ??= ruin;

            // The champion's cleave (his attack 1) winds up with fire in his right hand.
            var champion = enemies.First(e => e.EnemyType == EnemyType.UndyingChampion);
            champion.Config.Attacks[1].Subattacks[0].WindupVFX = VFXEffect.UndyingChampionFireWindup;
            var windup = StandInEngine.NewPrefab("UndyingChampionFireWindup").AddComponent<S_VFX_AttachableEffect>();
            Set(windup, "type", VFXEffect.UndyingChampionFireWindup);
            windup.Anchor = VFXAnchor.OwnerRightHand;
            Wire(windup);
            Set(VfxManagerPrefab, "VFXPrefabs", ((GameObject[])FieldOf(typeof(S_VFXManager), "VFXPrefabs").GetValue(VfxManagerPrefab)).Append(windup.gameObject).ToArray());

            // The reward popup's equipment slots, each lit when the offered item fits it.
            var rewards = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "RewardsDisplayControllerPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_ItemRewardsController>();
            var holder = (GameObject)FieldOf(typeof(S_UI_ItemRewardsController), "_slotPreviewHolder").GetValue(rewards);
            Set(rewards, "_slotPreviews", System.Enum.GetValues(typeof(InventorySlots)).Cast<InventorySlots>().Select(slot =>
            {
                var preview = Child<S_UI_InventorySlotPreview>("SlotPreview_" + slot, holder.transform);
                Set(preview, "_slot", slot);
                Set(preview, "_highlight", Child<Transform>("Highlight_" + slot, preview, false).gameObject);
                return preview;
            }).ToArray());
            // Each view's cards, coin texts and controls stand under that view's holder, the views under the popup's fade holder.
            var fade = ((Component)FieldOf(typeof(S_UI_ItemRewardsController), "holder").GetValue(rewards)).transform;
            foreach (var (view, parts) in new[] { ("singleHolder", "singleItem"), ("doubleHolder", "doubleItem"), ("tripleHolder", "tripleItem"), ("corruptedItemHolder", "corruption") })
            {
                var viewHolder = ((GameObject)FieldOf(typeof(S_UI_ItemRewardsController), view).GetValue(rewards)).transform;
                viewHolder.SetParent(fade, false);
                foreach (var part in typeof(S_UI_ItemRewardsController).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(f => f.Name.StartsWith(parts)))
                    (part.GetValue(rewards) is GameObject go ? go.transform : ((Component)part.GetValue(rewards)).transform).SetParent(viewHolder, false);
            }
        }
    }
}
