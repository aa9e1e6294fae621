/*
 * Boots a fresh game through TestGame and checks stepping over or onto a crack, that a chunk index
 * always rebuilds the same street, that the crack list stays ordered and honours overlap lenience,
 * and that the best score survives a restart. Each case that needs a clean scene calls Boot again,
 * which resets the player loop and, unless progress is kept, wipes PlayerPrefs. The local Step
 * adds a tenth of a second of frames after TestGame.Step so score and death state settle before
 * the asserts. Cracks walks the ground's circular crack list from its sentinel.
 */
using static TestGame;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The street's jobs, run on the scene the start builds.
public class StreetTests
{
    static void Step(Ground ground, bool ontoCrack, bool justClear = false)
    {
        TestGame.Step(ontoCrack, ground, justClear);
        // Six frames at 60 per second, so effects of the landing such as the score change are in
        // place before the caller reads them.
        Run(0.1f);
    }

    static List<Crack> Cracks(Ground ground)
    {
        var list = new List<Crack>();
        // The list is circular around a sentinel node: the walk starts at the sentinel's next and
        // stops on returning to it, so a ground with no cracks gives an empty list.
        for (Crack c = ground.crackListSentinel.next; c != ground.crackListSentinel; c = c.next)
            list.Add(c);
        return list;
    }

    [Fact]
    public void SteppingOverACrackScoresAndLandingOnOneKills()
    {
        Game game = Boot();
        Step(game.mainPlayerGround, ontoCrack: false);
        Assert.Equal(1, Score.Instance.score);
        // ClosestCrackAfterPosition(-1f) is the first crack ahead of the start, the one Step aimed
        // past, so it must be the one recorded as stepped over.
        Assert.Equal(game.mainPlayerGround.ClosestCrackAfterPosition(-1f), BiPed.Instance.lastCrackSteppedOver);
        Assert.False(BiPed.Instance.hasFallenOver);

        // A heel landing just past a hole stands; the check under heel or toe takes that point alone.
        game = Boot();
        Crack hole = game.mainPlayerGround.ClosestCrackAfterPosition(-1f);
        Step(game.mainPlayerGround, ontoCrack: false, justClear: true);
        // The heel lands between 0 and half a foot length past the hole's far edge, the margin
        // that justClear asks Step to aim for.
        Assert.InRange(BiPed.Instance.inFrontFoot.heelPos.z - hole.maxPos, 0f, BiPed.Instance.inFrontFoot.footLength * 0.5f);
        Assert.False(BiPed.Instance.hasFallenOver);

        game = Boot();
        Step(game.mainPlayerGround, ontoCrack: true);
        Assert.Equal(BiPed.DeathType.Crack, BiPed.Instance.deathType);
        Assert.Equal(-1, BiPed.Instance.killedByCrack.stepCount);
        Assert.True(game.HasPlayerDied);
        Assert.True(game.youDied.activeSelf);
    }

    // The street of a chunk index: the chunk asset, its cracks and coins and the scenery picked in
    // it, the same when rebuilt and after a restart of the program.
    static string Street(Game game)
    {
        var s = new System.Text.StringBuilder();
        var chunks = game.levelChunks.transform;
        for (int i = 0; i < chunks.childCount; i++)
        {
            Transform chunk = chunks.GetChild(i);
            s.Append(chunk.name + "@" + chunk.localPosition.z + ":");
            // Every line of the fingerprint starts with the chunk name and its z offset, then each
            // loaded prop's name and local position. Skip(1) drops the child itself, because
            // GetComponentsInChildren returns the object's own Transform first.
            foreach (var loader in chunk.GetComponentsInChildren<TaggedAssetLoader>())
                for (int j = 0; j < loader.transform.childCount; j++)
                    foreach (Transform prop in loader.transform.GetChild(j).GetComponentsInChildren<Transform>().Skip(1))
                        s.Append(prop.name + prop.localPosition + ",");
            s.AppendLine();
        }
        // Cracks are appended by far edge, with $ marking a coin and B a coin bag, so a change in
        // coin placement also changes the string.
        foreach (Crack c in Cracks(game.mainPlayerGround))
            s.Append(c.maxPos + (c.hasCoin ? "$" : "") + (c.isCoinBag ? "B" : "") + " ");
        return s.ToString();
    }

    [Fact]
    public void TheChunkForAnIndexIsTheSameOnEveryLoad()
    {
        Game game = Boot();
        // Coins must be allowed, or the "$" check below could not pass.
        game.mainPlayerGround.allowCoins = true;
        game.levelChunks.SetBaseChunkIndex(0, true);
        Run(1f);
        string first = Street(game);
        Assert.Contains("$", first);
        Assert.Equal(100, Cracks(game.mainPlayerGround).Count);

        // Rebuilding the same index in the same session must give an identical street.
        game.levelChunks.SetBaseChunkIndex(0, true);
        Run(1f);
        Assert.Equal(first, Street(game));

        // A fresh boot must give the same street too, so the layout cannot depend on anything left
        // over from the earlier build.
        game = Boot();
        game.mainPlayerGround.allowCoins = true;
        game.levelChunks.SetBaseChunkIndex(0, true);
        Run(1f);
        Assert.Equal(first, Street(game));
    }

    [Fact]
    public void CrackListStaysSortedAndOverlapRespectsLenience()
    {
        Game game = Boot();
        Ground ground = game.mainPlayerGround;
        var paver = new GameObject("Paver").transform;
        paver.position = new Vector3(0f, 0f, 300f);
        // The cracks are laid out of order, so the checks below prove that Lay inserts each one by
        // position and keeps crackIndex consecutive.
        foreach (float z in new[] { 2f, 0f, 1f })
        {
            var crack = new Crack { localStartPoint = z };
            crack.Lay(ground, paver, 0.25f);
        }
        List<Crack> cracks = Cracks(ground);
        for (int i = 1; i < cracks.Count; i++)
        {
            Assert.True(cracks[i - 1].maxPos <= cracks[i].maxPos);
            Assert.Equal(cracks[i - 1].crackIndex + 1, cracks[i].crackIndex);
        }

        // With the paver at z 300, the crack after 300.5 has its far edge at 301.
        Crack hole = ground.ClosestCrackAfterPosition(300.5f);
        Assert.Equal(301f, hole.maxPos);
        // A foot 0.4 long centred 0.15 before the hole reaches 0.05 into it.
        Assert.True(hole.IsOverlapping(300.6f, 0.4f));
        Assert.Same(hole, ground.CrackOverlapping(300.6f, 0.4f));
        // A lenience of 0.25 excuses that 0.05 overlap, and CrackOverlapping follows the crack's
        // own test, while a foot 0.1 further in still counts.
        hole.OverlapLenience = 0.25f;
        Assert.False(hole.IsOverlapping(300.6f, 0.4f));
        Assert.Null(ground.CrackOverlapping(300.6f, 0.4f));
        Assert.True(hole.IsOverlapping(300.7f, 0.4f));
    }

    [Fact]
    public void BestScoreIsKeptAcrossARestart()
    {
        Game game = Boot();
        Step(game.mainPlayerGround, ontoCrack: false);
        // A single step over a crack sets the best score to 1.
        Assert.Equal(1, Inventory.Instance.BestScore.Value);

        // A restart with progress kept must keep the best score but start the current score again
        // from 0.
        Boot(keepProgress: true);
        Assert.Equal(1, Inventory.Instance.BestScore.Value);
        Assert.Equal(0, Score.Instance.score);
    }
}
