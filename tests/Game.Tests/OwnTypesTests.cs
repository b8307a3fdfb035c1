using System;
using System.Linq;
using System.Reflection;
using CyroRia;
using CyroRia.Combat;
using CyroRia.Console;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using CyroRia.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's own small types (fade holder, damage flags, input maps, console controls) as their users use them.</summary>
    public class OwnTypesTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);

        [Fact]
        public void ScreensFadeInAndOutAndHandOnWhileTheGameIsPaused()
        {
            Booted.Start();
            Host.Program.Run("createnewprofile");
            CyroRia.World.S_WorldManager.DeleteRunSaveSilently();
            typeof(S_MM_Manager).GetField("_alreadyShownIntroScreen", Any).SetValue(null, true);
            S_MM_Manager.ReturnToCharacterScreen = false;
            Time.timeScale = 1;
            Booted.Scene(0);
            var manager = UnityEngine.Object.FindObjectOfType<S_MM_Manager>();
            var menu = Field<S_UI_FadeInOut>(Field<S_MM_MainMenu>(manager, "_mainMenuScreen"), "_holder");
            var credits = Field<S_UI_FadeInOut>(Field<S_MM_Credits>(manager, "_creditsScreen"), "_holder");
            var controller = Field<S_MM_ControllerSupport>(manager, "_controllerSupportScreen");
            Assert.True(menu.Visible);
            Time.timeScale = 0;
            try
            {
                // The menu fades out, is deactivated at the end and its hide listener enters the chosen screen.
                Host.Program.Run("/click credits");
                Assert.True(menu.gameObject.activeSelf && menu.FadeValue < 1);
                Host.Program.Wait(0.5f);
                Assert.False(menu.gameObject.activeSelf);
                Assert.True(credits.gameObject.activeSelf);
                Assert.Equal(1, credits.FadeValue);
                Host.Program.Run("/press MainMenu/Return");
                Host.Program.Wait(0.5f);
                Assert.False(credits.gameObject.activeSelf);
                Assert.True(menu.Visible);

                // A delayed fade-in raises OnShow once shown: the controller notice takes input only then.
                controller.EnterState();
                Host.Program.Wait(1.2f);
                Assert.False(Field<bool>(controller, "_awaitsInput"));
                Host.Program.Wait(0.7f);
                Assert.True(Field<bool>(controller, "_awaitsInput"));
                controller.ButtonPressed_Confirm();
                Host.Program.Wait(0.5f);
                Assert.False(Field<S_UI_FadeInOut>(controller, "holder").gameObject.activeSelf);
            }
            finally { Time.timeScale = 1; }
        }

        [Fact]
        public void DamageFlagsPickTheMultipliersTheStatsApply()
        {
            var stats = new S_StatsController(new[] {
                new S_Stat(StatType.IncreasedDamageOverTime) { Amount = 50 },
                new S_Stat(StatType.IncreasedSkillDamage) { Amount = 100 },
                new S_Stat(StatType.ProjectileDamage) { Amount = 20 } });
            float Scaled(DamageFlag flags) => stats.ScaleDamageWithStats(new S_DamageRange(DamageType.Physical, 10), false, flags)[0].MinValue;
            Assert.Equal(10, Scaled(DamageFlag.Attack | DamageFlag.Melee), 3);
            Assert.Equal(12, Scaled(DamageFlag.Attack | DamageFlag.Projectile), 3);
            Assert.Equal(15, Scaled(DamageFlag.AnyDamageOverTime), 3);
            Assert.Equal(30, Scaled(DamageFlag.Skill | DamageFlag.Dot | DamageFlag.AreaOfEffect), 3);

            // A trap's ticks as S_CombatManager.PlantTrap scales them: NonUltimateSkill carries Skill.
            float Tick(DamageFlag flags)
            {
                var ticks = new[] { new S_DamageInstance { Type = DamageType.Fire, Amount = 10 } };
                stats.ScaleDotDamageInstances(ref ticks, flags);
                return ticks[0].Amount;
            }
            Assert.Equal(15, Tick(0), 3);
            Assert.Equal(30, Tick(DamageFlag.NonUltimateSkill), 3);
        }

        [Fact]
        public void EachInputContextEnablesExactlyItsOwnMap()
        {
            Booted.Start();
            var asset = S_InputManager.InputActions.asset;
            string[] maps = { "Player", "MainMenu", "PauseMenu", "IngameRewards", "IngameDialogs", "IngamePopup", "Shop", "VirtualKeyboard", "Ruin" };
            var before = S_InputManager.CurrentContext;
            try
            {
                // A rebind leaves its action enabled whatever the context; each switch then turns the left map off whole.
                string previous = null;
                foreach (InputContext context in Enum.GetValues(typeof(InputContext)).Cast<InputContext>().Skip(1).Append(InputContext.None))
                {
                    S_InputManager.SwitchContext(context);
                    string map = context == InputContext.Ingame ? "Player" : context.ToString();
                    if (previous != null) Assert.DoesNotContain(asset.FindActionMap(previous).actions, a => a.enabled);
                    if (context != InputContext.None) Assert.All(asset.FindActionMap(map).actions, a => Assert.True(a.enabled));
                    previous = map;
                }
                Assert.DoesNotContain(maps, m => asset.FindActionMap(m).actions.Any(a => a.enabled));
            }
            finally { S_InputManager.SwitchContext(before); }
        }

        [Fact]
        public void TabCompletesACommandOnlyWhileTheConsoleIsOpen()
        {
            Booted.Start();
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            var input = console.GetComponentInChildren<TMP_InputField>(true);
            if (!S_Console.IsOpen) Press("Console/Toggle");
            input.text = "";
            input.TypeText("createnewpro");
            Host.Program.Frames(1);
            Press("Console/AutoComplete");
            Assert.Equal("createnewprofile", input.text);

            Press("Console/Toggle");
            Assert.False(S_Console.IsOpen);
            input.text = "createnewpro";
            Press("Console/AutoComplete");
            Assert.Equal("createnewpro", input.text);
            input.text = "";
        }

        static void Press(string action)
        {
            InputSystem.Press(action);
            Host.Program.Frames(1);
            InputSystem.Release(action);
            Host.Program.Frames(1);
        }
    }
}
