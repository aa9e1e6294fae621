/*
 * Checks world unlocking by distance walked, the world select choice, missions taken from the
 * stand or activated directly, combo text after steps in a row, and the time-based score of one
 * world, all on games started through TestGame. The local Boot wraps TestGame.Boot so a distance
 * can be written into the first world's saved value before the scene is built, which lets the
 * tests reach worlds without walking. The selected world, an active mission and best scores are
 * then read back after a Boot with keepProgress, proving they were saved and not just held in the
 * scene.
 */
using static TestGame;
using UnityEngine;
using Xunit;

// The worlds' and the missions' jobs, run on the scene the start builds.
public class WorldAndMissionTests
{
    // A new start of the program, with the saved progress kept or wiped (plus the given distance
    // reached in the first world).
    static Game Boot(bool keepProgress = false, int distance = 0)
    {
        return TestGame.Boot(keepProgress, () =>
        {
            // A distance of 0 leaves the saved value alone, so a kept or wiped save decides it.
            if (distance > 0)
                World.worlds[0].DistanceReachedBaseValue.Value = distance;
        });
    }


    [Fact]
    public void AWorldUnlocksAtItsDistanceAndTheChoiceIsKept()
    {
        // 99 stops one short of the 100 that unlocks the city.
        Game game = Boot(distance: 99);
        World city = World.GetWorldForType(WorldType.City), holiday = World.GetWorldForType(WorldType.Holiday);
        Assert.False(city.IsUnlocked());
        World.worlds[0].DistanceReachedBaseValue.Value = 100;
        Assert.True(city.IsUnlocked());
        Assert.False(holiday.IsUnlocked());
        // What is walked in any world counts: 200 in all opens the presents world, which comes
        // after two worlds the game doesn't have.
        city.DistanceReachedBaseValue.Value = 100;
        Assert.True(holiday.IsUnlocked());
        // The first world, the city and the presents world are now open.
        Assert.Equal(3, World.NumberOfUnlockedWorlds());

        game.IsInWorldSelect = true;
        Run(1.5f);
        // Scrolling by 2 lands on the presents world, as the title key check confirms.
        game.worldSelectMenu.ScrollInDirection(2);
        Run(2f);
        Assert.Equal("WorldHolidayTitle", game.worldSelectMenu.worldTitleText.translationKey.Key);
        game.worldSelectMenu.AcceptWorld();
        Run(3f);
        Assert.Equal(WorldType.Holiday, World.Instance.worldType);
        Assert.True(game.IsInGameplay);

        Boot(keepProgress: true);
        Assert.Equal(WorldType.Holiday, World.Instance.worldType);
        // The presents world scores by what is collected.
        Assert.Equal(World.ScoreType.COLLECTED, World.Instance.scoreType);

        // A Highscore mission offered here aims at this world's best score, not the first world's.
        World.Instance.BestScore.Value = 40;
        var highscore = new MissionController();
        highscore.Prepare(Resources.Load("Missions/4") as MissionInfo);
        // The target scales this world's best of 40, e.g. an increment of 2 gives (int)(40 * 1.0)
        // = 40.
        Assert.Equal((int)(40 * (0.5f + 0.25f * highscore.increment)), highscore.Target);
    }

    [Fact]
    public void AMissionFromTheStandCountsDownPaysAndCanBeCancelled()
    {
        Game game = Boot(distance: 200);
        game.IsInWorldSelect = true;
        Run(1.5f);
        game.worldSelectMenu.AcceptWorld();
        Run(3f);
        MissionStand stand = MissionStand.ActiveInstance;
        Assert.NotNull(stand);
        // WorldButton and then AcceptButton take a mission from the stand, with frames run between
        // them for the stand to respond.
        stand.WorldButton();
        Run(1.5f);
        stand.AcceptButton();
        Run(0.5f);
        Assert.True(Mission.Instance.HasActiveMission);
        game.missionDisplay.CancelQuest();
        Assert.False(Mission.Instance.HasActiveMission);
        // Cancelling also clears the saved mission id to an empty string.
        Assert.Equal("", Inventory.Instance.GetString("currentMissionID").Value);

        var steps = new MissionController();
        steps.Prepare(Resources.Load("Missions/0") as MissionInfo);
        Mission.Instance.ActivateMission(steps);
        // Starting at 1 leaves exactly one step to go, and the coins action after it must not
        // change the step count, so the counter shows 1.
        for (int i = 1; i < steps.Target; i++)
            Mission.Instance.OnAction(MissionInfo.ActionType.Step);
        Mission.Instance.OnAction(MissionInfo.ActionType.Coins, 5f);
        Run(0.5f);
        Assert.Equal(1, game.missionDisplay.counter.desiredValue);
        int target = steps.Target;

        // The accepted mission and its count survive a restart of the program.
        Boot(keepProgress: true);
        MissionController mission = Mission.Instance.ActiveMission;
        Assert.Equal(target, mission.Target);
        Assert.Equal(1, mission.Remaining);
        int coins = Inventory.Instance.Coins.Value;
        // The last step completes the mission, and its reward reaches the coins within the next
        // two seconds.
        Mission.Instance.OnAction(MissionInfo.ActionType.Step);
        Assert.False(Mission.Instance.HasActiveMission);
        Run(2f);
        Assert.Equal(coins + mission.Reward, Inventory.Instance.Coins.Value);
    }

    [Fact]
    public void ThreeStepsInARowInThePresentsWorldShowTheirComboText()
    {
        Boot(distance: 300);
        // The world choice is written into the save, then a restart with progress kept starts the
        // scene in that world.
        Inventory.Instance.SelectedWorldType.Value = 2;
        Boot(keepProgress: true);
        for (int i = 0; i < 3; i++)
            Step(ontoCrack: false);
        Run(2f);
        // Three steps in a row must show the combo text with the count of 3.
        Assert.Contains(Object.FindObjectsOfType<FontRenderer>(), t => t.name == "ComboText(Clone)" && Program.ShownText(t) == "Combo +3");
    }

    [Fact]
    public void TheTimedWorldScoresTimeAndKeepsTheShortestAsBest()
    {
        Boot(distance: 300);
        Inventory.Instance.SelectedWorldType.Value = 3;
        Boot(keepProgress: true);
        Assert.Equal(WorldType.RaceTrack, World.Instance.worldType);
        Run(2f);
        int score = Score.Instance.score;
        Assert.True(score > 0);
        // The score is the elapsed time in tenths, e.g. 2.35 s gives FloorToInt(23.5) = 23.
        Assert.Equal(Mathf.FloorToInt(Score.Instance.totalGameTime * 10f), score);
        // Falling ends the run, which is when the score is checked against the best.
        BiPed.Instance.FallOver(BiPed.DeathType.Crack, null);
        Run(0.5f);
        Assert.Equal(score, Inventory.Instance.BestScore.Value);

        Boot(keepProgress: true);
        Run(4f);
        // This run lasts longer and so scores more, yet the best stays the earlier, shorter score,
        // so in this world a lower score is the better one.
        BiPed.Instance.FallOver(BiPed.DeathType.Crack, null);
        Run(0.5f);
        Assert.Equal(score, Inventory.Instance.BestScore.Value);
    }
}
