/*
 * Boots the game through TestGame with chosen starting progress, then walks the player, reaches
 * checkpoints by stepping at a chosen crack, and presses the run-end buttons by name. Each test
 * checks the coin balance, the revive and gift state, and the scheduled reminders in the inventory
 * and menus. Local Boot and Step wrap the shared ones: Boot seeds distance, coins and games during
 * the start, and Step waits long enough for a step or a whole death to finish. Tests that change
 * static debug flags restore them in a finally block, so later tests start clean.
 */
using static TestGame;
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The coins' jobs: checkpoints, revives, the free gift and the interstitial ad, run on the scene
// the start builds.
public class CoinsAndRevivesTests
{
    // A new start of the program, with the saved progress kept or wiped (plus the given distance
    // reached in the first world and coins).
    static Game Boot(bool keepProgress = false, int distance = 0, int coins = 0, int games = 0)
    {
        // The callback runs during the start, so the seeded values are in place before the game
        // reads them; a zero argument leaves the value as the start made it.
        return TestGame.Boot(keepProgress, () =>
        {
            if (distance > 0)
                World.worlds[0].DistanceReachedBaseValue.Value = distance;
            if (coins > 0)
                Inventory.Instance.Coins.Value = coins;
            if (games > 0)
                Inventory.Instance.Games.Value = Inventory.Instance.LastForcedQuickmatchPopupForGame.Value = games;
        });
    }


    static void Step(bool ontoCrack)
    {
        TestGame.Step(ontoCrack);
        // A crack step kills the player, so it waits 4 s for the fall and the run end; an ordinary
        // step needs only 1 s to land.
        Run(ontoCrack ? 4f : 1f);
    }

    static bool Shown(string button)
    {
        // A button counts as shown only if it is active, enabled and not scaled to zero, so one
        // shrunk to nothing reads as hidden.
        return UnityEngine.Object.FindObjectsOfType<MeshButton>().Any(b => b.isActiveAndEnabled && b.transform.lossyScale != Vector3.zero && b.name == button);
    }

    // Where a step past the crack at that distance lands: the checkpoint there is reached.
    static void ReachDistance(int distance)
    {
        Crack crack = Game.Instance.mainPlayerGround.FindCrackWithIndex(distance + 1024);
        // The crack's coin is cleared so the balances asserted below come from the checkpoint
        // payouts alone.
        crack.hasCoin = false;
        crack.SteppedInBetween(BiPed.Instance.inFrontFoot);
        Run(2f);
    }

    [Fact]
    public void ACheckpointPaysOnceAndMoneybagsDoublesIt()
    {
        Game game = Boot();
        Assert.Contains(Checkpoint.checkpoints, c => c.DistanceRequired == 50);
        ReachDistance(50);
        // The checkpoint at 50 pays 5 coins and raises the speedup index to 1; reaching 51 must
        // pay nothing more.
        Assert.Equal(5, Inventory.Instance.Coins.Value);
        Assert.Equal(1, game.currentSpeedupIndex);
        ReachDistance(51);
        Assert.Equal(5, Inventory.Instance.Coins.Value);

        // A restart begins at that checkpoint: its flag is up and pays nothing more.
        Boot(keepProgress: true);
        Assert.Equal(5, Inventory.Instance.Coins.Value);
        // The moneybags purchase is paid for through the purchasing stub, after which the
        // checkpoint at 100 adds 10 coins, taking 5 to 15.
        UnityEngine.Purchasing.UnityPurchasing.PayForTest("character.moneybags");
        Assert.True(Game.CoinDoublerOwned);
        ReachDistance(100);
        Assert.Equal(15, Inventory.Instance.Coins.Value);
    }

    [Fact]
    public void ReviveRuleRefusesANewBestAShortRunAndTheCutoffs()
    {
        Boot(distance: 50, games: 2);
        Step(ontoCrack: false);
        // One ordinary step gives an effective score of 1 against a best of 10, and with distance
        // 50 every condition of the rule below is met.
        Assert.Equal(1, Score.effectiveScore);
        Inventory.Instance.BestScore.Value = 10;
        var rule = new ReviveRule
        {
            minDistanceReached = 50,
            bestScoreCutoff = new[] { new ReviveRule.BestScoreCutoff { minScore = 10, minGames = 1 } },
            effectiveScoreCuttoff = new[] { new ReviveRule.EffectiveScoreCuttoff { minScore = 1, minPercentBestScore = 0.5f, chanceToShow = 1f } },
        };
        Assert.True(rule.CanRevive);

        Inventory.Instance.BestScore.Value = 1;
        Assert.False(rule.CanRevive);
        Inventory.Instance.BestScore.Value = 10;
        // Each change below turns the answer false on its own; the distance needed is raised to
        // 51, one past the 50 reached.
        rule.minDistanceReached = 51;
        Assert.False(rule.CanRevive);
        rule.minDistanceReached = 50;
        Inventory.Instance.BestScoreWithoutRevive.Value = 3;
        Assert.False(rule.CanRevive);
        Inventory.Instance.BestScoreWithoutRevive.Value = 0;
        // With no games played, the minGames of 1 in the best-score cutoff is no longer met.
        Inventory.Instance.Games.Value = 0;
        Assert.False(rule.CanRevive);
    }

    [Fact]
    public void PayingForAReviveTakesTheCoinsAndRewinds()
    {
        Game game = Boot(distance: 50, coins: 100);
        Inventory.Instance.TimeOfLastAdWatch.SetToNow();
        // The flag is static, so the finally block clears it even if the step throws, keeping the
        // revive offer out of later tests.
        DebugOptions.ForceAlwaysShowReviveOption = true;
        try
        {
            Step(ontoCrack: true);
        }
        finally
        {
            DebugOptions.ForceAlwaysShowReviveOption = false;
        }
        Assert.True(game.HasPlayerDied);
        Assert.True(game.mainButtons.shouldShowReviveMenu);

        Program.Click("PayForRevive");
        // Paying takes 100 - 60 = 40 coins and starts the rewind at once; 8 s lets it finish
        // before the player is checked alive.
        Assert.Equal(60, Inventory.Instance.Coins.Value);
        Assert.True(BiPed.Instance.isReversingDeath);
        Run(8f);
        Assert.False(game.HasPlayerDied);
        Assert.Equal(1, BiPed.Instance.numberOfRevives);
        Assert.Equal(BiPed.DeathType.NotDead, BiPed.Instance.deathType);
    }

    [Fact]
    public void TheFreeGiftPaysAndSetsTheNextGiftTime()
    {
        // The first gift waits until the end of the 8th game past the tutorial.
        Game game = Boot(distance: 50, games: 6);
        Step(ontoCrack: true);
        Run(2f);
        // After the first death no gift button shows yet; Continue starts the next game, whose
        // death brings it up.
        Assert.False(Shown("FreeGift"));
        Program.Click("Continue");
        Run(3f);
        Step(ontoCrack: true);
        Run(2f);
        Program.Click("FreeGift");
        Run(2f);
        Assert.Equal(100, Inventory.Instance.Coins.Value);
        Assert.False(Inventory.CanOpenNextFreeGift);
        // The first gift pays 100 from a balance of 0, and the next one is due in about 2 minutes;
        // the range leaves room for time passed in Run.
        Assert.InRange(Inventory.Instance.TimeOfNextFreeGift.TimeUntil.TotalMinutes, 1.9, 2);

        // The next one waits 20 minutes, which is worth a reminder; the waits end at 6 hours.
        Inventory.Instance.TimeOfNextFreeGift.TimeUntil = TimeSpan.FromSeconds(-1);
        int coins = Inventory.Instance.Coins.Value + Inventory.Instance.CoinsToAwardNextGift.Value;
        game.mainButtons.OpenFreeGift();
        Run(2f);
        Assert.Equal(coins, Inventory.Instance.Coins.Value);
        Assert.InRange(Inventory.Instance.TimeOfNextFreeGift.TimeUntil.TotalMinutes, 19.9, 20);
        Assert.True(game.mainButtons.shouldShowSetReminderMenu);
        Run(4f);
        // Some seconds of the 20-minute wait have passed in the runs, so the text starts at 19
        // minutes.
        Assert.StartsWith("Delivery in 19m", Program.ShownText(game.mainButtons.timeTillFreeGiftReminderText));

        // With reminders on, the game moving itself to the background (Escape on the menu)
        // schedules one for the next gift; with them off, nothing is scheduled.
        var scheduled = UTNotifications.Manager.Instance.scheduled;
        // The list is cleared so only reminders scheduled from here on are counted; the yes button
        // turns reminders on.
        scheduled.Clear();
        Program.Click("YesToSetReminder");
        Run(4f);
        Input.PressKey(KeyCode.Escape);
        Run(0.1f);
        var reminder = Assert.Single(scheduled);
        Assert.Equal(Inventory.Instance.TimeOfNextFreeGift.Value, reminder.time);
        Assert.Equal(Strings.DeliveryReadyNotification.Translation, reminder.text);
        Inventory.Instance.RemindersEnabled.Bool = false;
        Input.PressKey(KeyCode.Escape);
        Run(0.1f);
        // With reminders off, the second Escape schedules nothing, so the single earlier reminder
        // is still the only one.
        Assert.Single(scheduled);

        // With nine gifts opened, the wait after the next one is already at the 6-hour cap.
        Inventory.Instance.GiftsOpened.Value = 9;
        Inventory.Instance.TimeOfNextFreeGift.TimeUntil = TimeSpan.FromSeconds(-1);
        game.mainButtons.OpenFreeGift();
        Run(2f);
        Assert.InRange(Inventory.Instance.TimeOfNextFreeGift.TimeUntil.TotalHours, 5.9, 6);
    }

    [Fact]
    public void DoubleCoinsOfferedAfterAMissionShowsTheRunsCoinsAndTheAdPaysThem()
    {
        Game game = Boot(distance: 50, coins: 10);
        Inventory.Instance.GetItem("doubleCoinsChance", 3).Value = 10;
        // An incentivised ad is fetched first so the double coins offer has one to play.
        SteppyAds.FetchIncentivised();
        Step(ontoCrack: false);
        game.thisGame.missionCompleted = true;
        game.thisGame.coinsCollected = 7;
        // The shared step is called directly, with a wait of 2 s instead of the local helper's 4.
        TestGame.Step(ontoCrack: true);
        Run(2f);
        Assert.True(game.mainButtons.shouldShowDoubleCoinsMenu);
        Assert.Equal("+7 coins", Program.ShownText(game.mainButtons.doubleCoinsNumber));

        Program.Click("WatchAdForDoubleCoins");
        Run(1f);
        // The ad pays the run's 7 coins again, taking the balance from 10 to 17.
        Assert.Equal(17, Inventory.Instance.Coins.Value);
        Assert.Equal("+7 coins", Program.ShownText(game.mainButtons.coinsEarnedFromAdNumberText));
    }

    [Fact]
    public void NoInterstitialWhileMoneybagsIsOwnedOrSoonAfterAPurchase()
    {
        Boot();
        // The curve is 1 at both ends, so chance alone never blocks an interstitial and only
        // ownership and the time since purchase decide.
        var prefs = new Game.ADPrefs { chance = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)), minTimeAfterPurchase = 30f };
        Assert.True(prefs.CanShowInterstitial());
        UnityEngine.Purchasing.UnityPurchasing.PayForTest("character.moneybags");
        Assert.False(prefs.CanShowInterstitial());
        // Clearing ownership still blocks, since the purchase has just happened; 31 minutes since
        // it is past the minimum wait of 30 after a purchase.
        Inventory.Instance.MoneybagsOwned.Bool = false;
        Assert.False(prefs.CanShowInterstitial());
        Inventory.Instance.TimeOfLastPurchase.TimeSince = TimeSpan.FromMinutes(31);
        Assert.True(prefs.CanShowInterstitial());
    }
}
