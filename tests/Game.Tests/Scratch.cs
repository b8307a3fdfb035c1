using System.Linq;
using CyroRia;
using CyroRia.Characters;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Scratch
    {
        static void P(string s) => System.Console.WriteLine("[scratch] " + s);

        [Fact]
        public void Look()
        {
            var hero = ItemTests.NewRun("scratch");
            var window = Object.FindObjectOfType<S_SettlementWindow>();
            var anim = window.GetComponent<Animator>();
            P($"window at start: Open {anim.GetCurrentAnimatorStateInfo(0).IsName("Open")} Closed {anim.GetCurrentAnimatorStateInfo(0).IsName("Closed")}");
            ItemTests.Console("teleporttolocation SettlementWindow");
            Host.Program.Wait(0.5f);
            P($"window after walking under: Close {anim.GetCurrentAnimatorStateInfo(0).IsName("Close")} Open {anim.GetCurrentAnimatorStateInfo(0).IsName("Open")} Closed {anim.GetCurrentAnimatorStateInfo(0).IsName("Closed")}");

            ItemTests.Console("spawnitem Bow Normal");
            Host.Program.Run("/press Player/ShowItemRewards");
            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Wait(1);
            var bow = Object.FindObjectOfType<CyroRia.Inventory.S_BowVisual>();
            P($"bow {bow?.name} nock {bow?.transform.Find("Nock").position}");
            Host.Program.Run("/press Player/Attack");
            Host.Program.Frames(15);
            P($"bow drawn: nock {bow?.transform.Find("Nock").position} right hand {hero.CharacterVisuals.RightHand.position} string scale {bow?.transform.Find("StringPoint1").localScale}");
            Host.Program.Wait(1);
            P($"bow released: nock {bow?.transform.Find("Nock").position}");
            var holder = (RectTransform)Object.FindObjectOfType<CyroRia.Console.S_Console>().transform.Find("Holder");
            P($"console height before {holder.sizeDelta.y}");
            Host.Program.Run("/press Console/Toggle");
            Host.Program.Run("/click Resizer");
            Host.Program.Run("/press Console/Toggle");
            P($"console height after {holder.sizeDelta.y}");

            ItemTests.Console("teleporttolocation Hub");
            var champ = CombatTests.Spawn("UndyingChampion", hero.transform.position + new Vector3(0, 0, 2));
            champ.OnWindup.AddListener(() => P("champion winds up: " + string.Join(", ", Object.FindObjectsByType<CyroRia.VFX.S_VFX_AttachableEffect>(FindObjectsInactive.Include, FindObjectsSortMode.None).Select(w => w.name + " active " + w.gameObject.activeInHierarchy + " under " + w.transform.parent?.name))));
            for (int i = 0; i < 60; i++)
            {
                Host.Program.Frames(6);
                var w = Object.FindObjectsOfType<CyroRia.VFX.S_VFX_AttachableEffect>();
                if (w.Length > 0) { P($"windup {w[0].name} active under {w[0].transform.parent?.name} at {w[0].transform.position}"); break; }
            }
        }
    }
}
