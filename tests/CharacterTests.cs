using static TestGame;
using UnityEngine;
using Xunit;

// The character's jobs, run on the scene the start builds: the player is the turn table's
// selected character, stepped by holding and releasing.
public class CharacterTests
{
    static Game Boot()
    {
        Game game = TestGame.Boot();
        // Filled cracks can't be stepped on, so only the legs decide where a foot lands.
        Ground ground = game.mainPlayerGround;
        for (Crack c = ground.crackListSentinel.next; c != ground.crackListSentinel; c = c.next)
            c.crackType = Crack.CrackType.FILLED;
        return game;
    }


    static void Hold(bool down, float seconds)
    {
        Input.SetHold(down, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        Run(seconds);
    }

    [Fact]
    public void AStepCarriesTheLiftedFootForwardAndTheNextStepUsesTheOtherFoot()
    {
        Game game = Boot();
        BiPed biPed = BiPed.Instance;
        Foot first = biPed.currentFoot;
        float start = first.solePos.z, startPos = BiPed.InstancePos.z;
        // The player stands where the checkpoint camera expects it.
        Assert.True(game.GetCurrentGameplayCameraPosition(BiPed.InstancePos) == game.checkpointStartCameraPosition);

        Hold(true, 1.5f);
        Assert.False(first.isAttachedToGround);
        Hold(false, 1f);

        Assert.True(first.isAttachedToGround);
        float stride = first.solePos.z - start;
        Assert.True(stride > 2f * first.footLength, "stride " + stride);
        Assert.Equal(startPos + stride / 2f, BiPed.InstancePos.z, 3);

        Hold(true, 0.3f);
        Assert.Same(first.otherFoot, biPed.currentFoot);
        Assert.False(biPed.currentFoot.isAttachedToGround);
        Assert.True(first.isAttachedToGround);
    }

    [Fact]
    public void HoldingUntilTheLegsOverStretchKillsThePlayer()
    {
        Game game = Boot();
        BiPed biPed = BiPed.Instance;
        Input.SetHold(true, Vector2.zero);
        for (int i = 0; i < 600 && !biPed.hasFallenOver; i++)
            MainScene.Frame();

        Assert.Equal(BiPed.DeathType.Stretch, biPed.deathType);
        Assert.True(biPed.differenceBetweenSoles >= biPed.averageLegLength * (game.movementProperties.fullySpreadLength - 0.001f));
        Assert.True(game.HasPlayerDied);
        // The corpse stays the player on screen; a fresh character waits on the turn table.
        Assert.Same(biPed, BiPed.Instance);
        Assert.NotSame(biPed, CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Legs));
    }

    [Fact]
    public void AReleasedTapStillLandsTheFootAMinimumStrideAhead()
    {
        Boot();
        BiPed biPed = BiPed.Instance;
        Foot foot = biPed.currentFoot;
        float start = foot.solePos.z;
        Hold(true, 0.05f);
        Assert.True(biPed.hasLiftedCurrentFoot);
        Input.SetHold(false, Vector2.zero);

        // The released foot is carried on until its predicted landing is 1.5 foot lengths on,
        // then lands where Foot.CalculateLanding said it would.
        float predicted = float.NaN;
        for (int i = 0; i < 120 && !foot.isAttachedToGround; i++)
        {
            MainScene.Frame();
            if (foot.needsToTouchGround && float.IsNaN(predicted))
                predicted = Foot.CalculateLanding(foot).solePos.z;
        }
        Assert.True(foot.isAttachedToGround);
        Assert.True(foot.solePos.z - start >= 1.5f * foot.footLength);
        Assert.Equal(predicted, foot.solePos.z, 2);
    }

    [Fact]
    public void ARevivedPlayerIsRewoundToTheStartOfItsFatalStep()
    {
        Game game = Boot();
        Inventory.Instance.DistanceReached.Value = Game.LengthPerChunk; // past the tutorial, which reloads on death
        BiPed biPed = BiPed.Instance;
        Foot foot = biPed.currentFoot;
        Vector3 liftedFrom = foot.transform.position;
        Input.SetHold(true, Vector2.zero);
        for (int i = 0; i < 600 && !biPed.hasFallenOver; i++)
            MainScene.Frame();
        Hold(false, 0.1f);

        // The rewind plays the stored frames of every body back, newest first.
        Assert.True(biPed.StartRevive());
        for (int i = 0; i < 1200 && biPed.hasFallenOver; i++)
            MainScene.Frame();

        Assert.False(biPed.hasFallenOver);
        Assert.True((foot.transform.position - liftedFrom).magnitude < 0.01f);
        Assert.True(foot.isAttachedToGround);
        Assert.Same(biPed, CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Legs));
        Assert.Null(BiPed.ActiveDeadInstance);
        Hold(true, 0.5f);
        Assert.False(biPed.hasFallenOver);
    }
}
