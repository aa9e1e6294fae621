/*
 * Boots the game through TestGame and drives the badge menu with screen taps and button presses.
 * Run then advances the game's time, and the tests check the outcome through the inventory, the
 * badge table and the body slice on the character turn table. Order reads the menu's private sort
 * order by reflection. Shown maps the menu's current place through that order to a badge. Worn
 * reports the badge model on the selected body. Tests that restart with keepProgress check what
 * survives a relaunch.
 */
using static TestGame;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Badges, achievements and leaderboards, run on the scene the start builds. The badge table:
// 0 Empty, 1 Heart (100), 2 Flower (250), 3 Star (500), 4 Random (1000), then the badges of the
// achievements 5 Cracked (crack_10), 6 Gift (gifts_10), 7 Tyre (car_10), 8 Medal (games_100).
public class BadgeTests
{
    // The badge index shown at each place of the menu's list, and the one at its middle.
    static int[] Order(BadgeSelectMenu menu)
    {
        // GetField returns null if the private field is renamed, so this line would throw
        // NullReferenceException and every test using Order or Shown would fail.
        return (int[])typeof(BadgeSelectMenu).GetField("badgeResortOrder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
    }

    static CharacterBadgeProperty.BadgeInfo Shown(BadgeSelectMenu menu)
    {
        // The menu's place indexes the order, and the order gives the badge table index. With the
        // order {0, 2, 6, 1, ...}, place 1 gives badge 2, Flower.
        return CharacterBadgeProperty.Instance.badges[Order(menu)[menu.currentSelectedBadge]];
    }

    static string Worn(Game game)
    {
        var body = (BodySlice)game.characterTurnTable.GetSelectedSlice(CharacterSlice.Type.Body);
        var badge = body.FindBadge().GetComponent<CharacterBadge>();
        // A badge object with no child has no model loaded, and that counts as wearing nothing
        // (null), whatever its info says.
        return badge.transform.childCount > 0 ? badge.currentLoadedBadgeInfo.name : null;
    }

    [Fact]
    public void BuyingABadgeNeedsItsCoinsThenItIsWornAndKeptAfterARestart()
    {
        Game game = Boot();
        BadgeSelectMenu menu = game.badgeSelectMenu;
        // Opening the menu by the flag, then waiting 2 s, lets it finish opening before the tap; a
        // tap at 90% across and half height moves the list one place, from Empty to Heart.
        game.IsInBadgeSelect = true;
        Run(2f);
        Tap(0.9f, 0.5f);
        Run(1f);
        Assert.Equal("Heart", Shown(menu).name);

        // A fresh start holds fewer than Heart's 100 coins, so accept is off and pressing it
        // anyway neither buys nor leaves the menu.
        Assert.False(menu.acceptButton.interactable);
        menu.acceptButton.OnPressed();
        Run(1f);
        Assert.False(Shown(menu).IsPurchased());
        Assert.True(game.IsInBadgeSelect);

        // The short run lets the menu see the new balance before accept is pressed; buying Heart
        // then leaves 150 - 100 = 50 coins.
        Inventory.Instance.Coins.Value = 150;
        Run(0.1f);
        menu.acceptButton.OnPressed();
        Run(2f);
        Assert.Equal(50, Inventory.Instance.Coins.Value);
        Assert.True(game.IsInCharacterSelect);
        Assert.Equal("Heart", Worn(game));

        // A restart that keeps the saved progress must still show the purchase, the balance and
        // the worn badge.
        game = Boot(keepProgress: true);
        Assert.True(CharacterBadgeProperty.Instance.badges[1].IsPurchased());
        Assert.Equal(50, Inventory.Instance.Coins.Value);
        Assert.Equal("Heart", Worn(game));
    }

    // The random badge wears one of the bought badges, or its own while none is bought.
    [Fact]
    public void TheRandomBadgeWearsABoughtBadgeOrItsOwnWhenNoneIsBought()
    {
        Game game = Boot();
        Inventory.Instance.Coins.Value = 1000;
        game.IsInBadgeSelect = true;
        Run(2f);
        // With nothing bought, the four taps walk Heart, Flower, Star, Random, places 1 to 4.
        for (int i = 0; i < 4; i++)
            Tap(0.9f, 0.5f);
        Run(1f);
        Assert.Equal("Random", Shown(game.badgeSelectMenu).name);
        game.badgeSelectMenu.acceptButton.OnPressed();
        Run(2f);
        Assert.Equal("Random", Worn(game));

        // Star is marked bought straight in the inventory, so after the restart it is the only
        // other bought badge the random one can pick.
        Inventory.Instance.GetItem("badge.Star").Bool = true;
        game = Boot(keepProgress: true);
        Assert.Equal("Star", Worn(game));
    }

    [Fact]
    public void TheBuyABadgeButtonOpensOnTheFirstUnboughtBadgeTheCheapest()
    {
        Game game = Boot();
        // 150 coins afford Heart (100) but not Flower (250), so the menu should open on Heart with
        // accept on.
        Inventory.Instance.Coins.Value = 150;
        game.mainButtons.BuyABadgeButtonPressed();
        Run(2f);
        Assert.Equal("Heart", Shown(game.badgeSelectMenu).name);
        Assert.True(game.badgeSelectMenu.acceptButton.interactable);
    }

    [Fact]
    public void TheMenuListsBoughtThenUnlockedThenLockedBadges()
    {
        Game game = Boot();
        Inventory.Instance.GetItem("badge.Flower").Bool = true;
        // Ten opened gifts meet gifts_10, unlocking Gift (6); the short run lets that register
        // before the menu opens.
        Inventory.Instance.GiftsOpened.Value = 10;
        Run(0.1f);
        game.IsInBadgeSelect = true;
        Run(1f);
        // Empty comes first, then bought Flower, unlocked Gift, the unbought priced badges 1, 3, 4
        // in table order, and last the locked achievement badges 5, 7, 8.
        Assert.Equal(new[] { 0, 2, 6, 1, 3, 4, 5, 7, 8 }, Order(game.badgeSelectMenu));
        // The counter's two are Flower and Gift, out of the eight badges other than Empty.
        Assert.Equal("2/8", Program.ShownText(game.badgeSelectMenu.badgeCounter));
    }

    [Fact]
    public void AnAchievementReachedInARunUnlocksItsBadgeAndTheRunEndShowsItAndSubmitsTheScore()
    {
        Game game = Boot();
        Inventory.Instance.DistanceReached.Value = 100;
        // Nine crack deaths leave crack_10 one short; the hold and release below make one step so
        // a run is under way before the death.
        Inventory.Instance.GetItem("DeathCount_Crack").Value = 9;
        Input.SetHold(true, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        Run(0.3f);
        Input.SetHold(false, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        Run(0.5f);
        Assert.True(CharacterBadgeProperty.Instance.badges[5].IsLocked());

        // This fall is the tenth crack death; the 4 s wait lets the run end play out and show the
        // unlock preview.
        BiPed.Instance.FallOver(BiPed.DeathType.Crack, null);
        Run(4f);
        Assert.False(CharacterBadgeProperty.Instance.badges[5].IsLocked());
        BadgeUnlockUI preview = game.mainButtons.badgeUnlockPreview;
        Assert.True(preview.isActiveAndEnabled);
        Assert.Equal("Cracked(Clone)", preview.transform.GetChild(0).name);
        // The achievement's progress is reported as 100 percent, and the run's score is the last
        // one reported to the Scores board.
        Assert.Contains(("crack_10", 100.0), Social.reportedProgress);
        Assert.Equal(((long)Score.Instance.score, "Scores"), Social.reportedScores.Last(s => s.board == "Scores"));
    }
}
