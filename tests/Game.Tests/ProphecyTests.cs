using System.Linq;
using CyroRia;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.NPC;
using CyroRia.ProphecyCards;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProphecyTests
    {
        /// <summary>
        /// Raises the world manager's enemy-death event directly, with no tags and no status
        /// effects, so a kill is counted without any enemy being spawned or fought.
        /// </summary>
        static void Kill() => S_WorldManager.OnEnemyDeath.Invoke(new EnemyDeathData { Tags = new EnemyTags[0], StatusEffects = new StatusEffect[0] });

        /// <summary>
        /// Confirms whichever card the prophecies screen has selected; callers assert on the
        /// claim's results only after the wait inside this method.
        /// </summary>
        static void Claim()
        {
            Host.Program.Run("/press PauseMenu/Confirm");
            Host.Program.Wait(12); // the claimed clip, then the drawn cards flip one by one
        }

        [Fact]
        public void KillCardIsStartedFulfilledByKillsAndClaimedAtTheProphet()
        {
            // Each test opens a run under its own name before it starts or completes any card.
            var hero = ItemTests.NewRun("proph-claim");
            ItemTests.Console("propheciesstart Exterminator");
            Assert.True(S_AccountManager.ProphecyActive(ProphecyCardType.Exterminator));
            // Three enemies appear 20 units along z from the hero; the test expects that killing
            // them all fulfils Exterminator.
            for (int i = 0; i < 3; i++) CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 20));
            ItemTests.Console("killall");
            Assert.True(S_AccountManager.GetProphecyFulfilled(ProphecyCardType.Exterminator));
            // Single throws unless exactly one card trophy exists, counting inactive objects too.
            var trophy = Object.FindObjectsByType<CyroRia.Enviroment.S_ProphecyCardDestroy>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single().gameObject;
            Assert.True(trophy.activeSelf);                                         // hidden only once its card is claimed

            var prophet = Object.FindObjectOfType<S_ProphetNPC>();
            hero.transform.position = prophet.transform.position;
            // Game time runs for 0.2 seconds with the hero standing at the prophet before the
            // interact press.
            Host.Program.Wait(0.2f);
            // Interact opens the dialogue, two Continue presses step through it, and one second
            // passes before the screen is checked.
            Host.Program.Run("/press Player/Interract");
            Host.Program.Run("/press IngameDialogs/Continue");
            Host.Program.Run("/press IngameDialogs/Continue");
            Host.Program.Wait(1);
            var screen = Object.FindObjectOfType<S_UI_PropheciesController>();
            Assert.True(screen.Visible);
            // Meeting the prophet fulfils the first card; claiming it draws the cards it unlocks.
            Assert.Equal(new[] { ProphecyCardType.BeginningOfTheEnd, ProphecyCardType.Exterminator }, S_PropheciesManager.GetAllClaimableCards().Select(c => c.CardID));
            Claim();
            Assert.True(S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.BeginningOfTheEnd));
            Assert.Equal(1, S_PropheciesManager.UnlockedSkillSlots);
            Assert.True(S_AccountManager.ProphecyActive(ProphecyCardType.HundredManSlayer));

            // Two RightButton presses move the selection off the first drawn card and onto the
            // Exterminator card.
            Host.Program.Run("/press PauseMenu/RightButton"); // the first card selected, then the one beside it
            Host.Program.Run("/press PauseMenu/RightButton");
            Claim();
            Assert.True(S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.Exterminator));
            // The 20 coins read here are asserted again as the next run's starting coin amount
            // below.
            Assert.Equal(20, S_PropheciesManager.TotalStartingCoins);
            Assert.False(trophy.activeSelf);

            // Resuming closes the pause menu before the run save is deleted and the scene is
            // loaded again.
            Host.Program.Run("/press PauseMenu/Resume");
            Assert.False(S_RunManager.IsPaused);
            // The next run starts with the card's coins.
            S_WorldManager.DeleteRunSaveSilently();
            Booted.Scene(1, 5);
            Assert.Equal(20, S_WorldManager.WorldData.GetCoinAmount());
        }

        [Fact]
        public void PerkIsAllocatedAtTheWellWithStrayStarsAndGivenBackOnReset()
        {
            var hero = ItemTests.NewRun("proph-perks");
            // Two stars are given: enough for Perk1 and Perk2, with none left over for Perk3.
            ItemTests.Console("addcurrency StrayStar 2");
            var well = Object.FindObjectOfType<CyroRia.Stars.S_WellOfStars>();
            hero.transform.position = well.transform.position;
            Host.Program.Wait(0.2f);
            // Hit points and armor are read before any perk is taken, and the later checks compare
            // against them to 3 decimal places.
            float hp = hero.Stats.GetStatAmount(StatType.HitPoints), armor = hero.Stats.GetStatAmount(StatType.Armor);
            // The first use heals and refills the curse; the next opens the perks.
            Host.Program.Run("/press Player/Interract");
            // After the first press the well is recorded as completed under its object name.
            Assert.True(S_WorldManager.IsCompleted(well.name));
            Host.Program.Run("/press Player/Interract");
            Host.Program.Wait(1);
            Assert.True(S_UI_WellOfStars.Showing);

            Host.Program.Run("/click Star Perk (Perk3)"); // not linked to an allocated perk
            Assert.Equal(0, S_AccountManager.GetPerkLevel(3));
            // Each perk click spends one star, so 2 − 1 − 1 leaves 0, giving +10 hit points and +5
            // armor in total.
            Host.Program.Run("/click Star Perk (Perk1)");
            Host.Program.Run("/click Star Perk (Perk2)");
            Assert.Equal(0, S_AccountManager.GetRemainingStarsForCharacter());
            Assert.Equal(hp + 10, hero.Stats.GetStatAmount(StatType.HitPoints), 3);
            Assert.Equal(armor + 5, hero.Stats.GetStatAmount(StatType.Armor), 3);
            Host.Program.Run("/click Star Perk (Perk3)"); // linked now, but no star is left
            Assert.Equal(0, S_AccountManager.GetPerkLevel(3));

            // Resetting returns both stars and brings the stats back to the baseline values read
            // earlier.
            Host.Program.Run("/click resetAllButton");
            Assert.Equal(2, S_AccountManager.GetRemainingStarsForCharacter());
            Assert.Equal(hp, hero.Stats.GetStatAmount(StatType.HitPoints), 3);
            Assert.Equal(armor, hero.Stats.GetStatAmount(StatType.Armor), 3);
        }

        [Fact]
        public void CompendiumEntryReachesItsTiersAsTheMerchantIsMet()
        {
            var hero = ItemTests.NewRun("proph-compendium");
            var merchant = Object.FindObjectOfType<S_MerchantNPC>();
            // Reads the profile's _compendiumData field, and its unlock count serves as the
            // baseline for each tier check.
            var data = ItemTests.Field<S_CompendiumData>(S_AccountManager.GetCurrentProfile(), "_compendiumData");
            int tiers = data.GetCurrentUnlocks();
            hero.transform.position = merchant.transform.position;
            Host.Program.Wait(0.2f);
            // The first talk counts twice (meeting and talking), reaching the second threshold.
            Host.Program.Run("/press Player/Interract");
            Assert.Equal(2, S_AccountManager.GetCompendiumEntryProgress("Merchant"));
            Assert.Equal(tiers + 2, data.GetCurrentUnlocks());
            // The first talk passes through two dialogue lines before the shop opens; later talks
            // go straight to the shop, which Shop/Close shuts.
            Host.Program.Run("/press IngameDialogs/Continue");
            Host.Program.Run("/press IngameDialogs/Continue");
            Host.Program.Wait(1);
            Host.Program.Run("/press Shop/Close");
            Host.Program.Wait(1);
            Host.Program.Run("/press Player/Interract");
            Assert.Equal(3, S_AccountManager.GetCompendiumEntryProgress("Merchant"));
            // A progress of 3 still gives tiers + 2, so the next threshold lies above 3.
            Assert.Equal(tiers + 2, data.GetCurrentUnlocks());
            Host.Program.Run("/press Shop/Close");
            Host.Program.Wait(1);
            Host.Program.Run("/press Player/Interract");
            // A third talk raises the unlocks to tiers + 3.
            Assert.Equal(tiers + 3, data.GetCurrentUnlocks());
            Host.Program.Run("/press Shop/Close");
        }

        [Fact]
        public void TimedCardCountsEachFilledWindowOnceAfterALoadAndForgetsOldKills()
        {
            ItemTests.NewRun("proph-timed");
            ItemTests.Console("propheciesstart QuickAsTheWind");
            Host.Program.Run("/press Console/Toggle");
            // The run is saved with the timed card started, so the reload below loads this same
            // run instead of beginning a new one.
            S_WorldManager.SaveWorld();
            Booted.Scene(1, 5); // the run loaded again: the manager starts its timed cards anew
            Kill();
            // Traced: the kill before this 11-second wait is forgotten, so the next kill alone
            // leaves 0, a third brings 1, and two more bring 2, which fulfils the card.
            Host.Program.Wait(11);
            Kill();
            Assert.Equal(0, S_AccountManager.GetProphecyProgress(ProphecyCardType.QuickAsTheWind).CurrentValue);
            Kill();
            Assert.Equal(1, S_AccountManager.GetProphecyProgress(ProphecyCardType.QuickAsTheWind).CurrentValue);
            Kill();
            Kill();
            Assert.Equal(2, S_AccountManager.GetProphecyProgress(ProphecyCardType.QuickAsTheWind).CurrentValue);
            Assert.True(S_AccountManager.GetProphecyFulfilled(ProphecyCardType.QuickAsTheWind));
        }

        [Fact]
        public void ClaimedCardTotalsApplyAtOnceAndAgainInTheNextRunUntilReset()
        {
            var hero = ItemTests.NewRun("proph-totals");
            // The kill limit and hit points are taken as baselines before either card is
            // completed.
            int limit = S_WorldManager.WorldData.GetKillLimit();
            float hp = hero.Stats.GetStatAmount(StatType.HitPoints);
            ItemTests.Console("propheciescomplete HundredManSlayer");
            ItemTests.Console("propheciescomplete Juggernaut");
            // Both totals apply within the current run, before any reload.
            Assert.Equal(limit + 10, S_WorldManager.WorldData.GetKillLimit());
            Assert.Equal(hp + 10, hero.Stats.GetStatAmount(StatType.HitPoints), 3);

            S_WorldManager.DeleteRunSaveSilently();
            Booted.Scene(1, 5);
            // In the fresh run the darkness-limit bonus of 10 accounts for the kill limit staying
            // 10 above the baseline.
            Assert.Equal(10, S_PropheciesManager.TotalDarknessLimitBonus);
            Assert.Equal(limit + 10, S_WorldManager.WorldData.GetKillLimit());
            // The hero is read from S_Player_Character.instance because the scene has been loaded
            // anew.
            Assert.Equal(hp + 10, S_Player_Character.instance.Stats.GetStatAmount(StatType.HitPoints), 3);
            Assert.Equal(1, S_PropheciesManager.SkillSlotsLimitedByProphecies);

            // Resetting only HundredManSlayer brings the bonus back to 0 and the kill limit back
            // to its baseline in the next run, which ties the +10 limit to that card.
            ItemTests.Console("propheciesreset HundredManSlayer");
            S_WorldManager.DeleteRunSaveSilently();
            Booted.Scene(1, 5);
            Assert.Equal(0, S_PropheciesManager.TotalDarknessLimitBonus);
            Assert.Equal(limit, S_WorldManager.WorldData.GetKillLimit());
        }
    }
}
