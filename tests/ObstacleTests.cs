using static TestGame;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// Obstacles, traffic, music and nearby score sharing, run on the scene the start builds.
public class ObstacleTests
{
    // A new start of the program with wiped progress, at the given distance in the first world
    // (100 starts on the chunk with the web, the crossing and the geysers).
    static Game Boot(int distance = 0)
    {
        return TestGame.Boot(false, () => World.worlds[0].DistanceReachedBaseValue.Value = distance);
    }


    // Holds until the lifted foot would land on the next crack or clear past it, lets go and waits.
    static void Step(bool ontoCrack)
    {
        BiPed biPed = BiPed.Instance;
        Ground ground = Game.Instance.mainPlayerGround;
        Crack next = ground.ClosestCrackAfterPosition(biPed.inFrontFoot.tippyToePos.z);
        Hold(true);
        for (int i = 0; i < 900; i++)
        {
            Foot foot = biPed.currentFoot;
            float z = Foot.CalculateLanding(foot).solePos.z;
            if (i > 10 && (ontoCrack ? ground.CrackOverlapping(z, foot.footCollision) == next && z > next.centerOfCrackHole.z - 0.02f
                : ground.CrackOverlapping(z + 0.04f, foot.footCollision + 0.08f) == null && z - foot.footLength > next.maxPos))
                break;
            MainScene.Frame();
        }
        Hold(false);
        Run(2f);
    }

    static List<Crack> ObstacleCracks(Ground ground)
    {
        var list = new List<Crack>();
        for (Crack c = ground.crackListSentinel.next; c != ground.crackListSentinel; c = c.next)
            if (c.crackType == Crack.CrackType.GEYSER || c.crackType == Crack.CrackType.WEB)
                list.Add(c);
        return list;
    }

    // The crack just ahead of the player, made to carry the named obstacle as the chunk code does.
    static Crack CarryOnNextCrack(Game game, string obstacle)
    {
        Crack crack = game.mainPlayerGround.ClosestCrackAfterPosition(BiPed.Instance.inFrontFoot.tippyToePos.z);
        new ChunkObstacles.Entry { obstacle = obstacle }.Carry(crack, true, game.levelChunks.GetChunkAtIndex(2).baseTransform, new System.Random(0));
        return crack;
    }

    [Fact]
    public void GeysersFireOnTheirCycleAndBurnAPlayerStandingOverOne()
    {
        Game game = Boot(100);
        List<Crack> cracks = ObstacleCracks(game.mainPlayerGround);
        Assert.Equal(new[] { Crack.CrackType.WEB, Crack.CrackType.GEYSER, Crack.CrackType.GEYSER, Crack.CrackType.GEYSER }, cracks.Select(c => c.crackType));
        Assert.All(cracks, c => Assert.NotNull(c.obstacle.visual));
        Assert.Empty(ObstacleCracks(game.opponentPlayerGround).Where(c => c.obstacle != null));

        // Each shot blocks from the frame its time is reached: 2, 2.5 and 3 (= 0) into a 3 s cycle
        // (reload 2, three shots 0.5 apart), shifted by the crack's time offset; the last geyser
        // runs its custom stats (reload 1, two shots 0.25 apart: a 1.25 s cycle).
        Crack[] geysers = cracks.Skip(1).ToArray();
        var shots = geysers.Select(g => new List<float>()).ToArray();
        bool[] wasBlocking = geysers.Select(g => g.obstacle.IsBlocking).ToArray();
        for (int frame = 0; frame < 3.75f * 60f; frame++)
        {
            MainScene.Frame();
            for (int i = 0; i < geysers.Length; i++)
            {
                ObstacleObject o = geysers[i].obstacle;
                if (o.IsBlocking && !wasBlocking[i])
                    shots[i].Add((Time.time - Time.deltaTime + geysers[i].obstacleTimeOffset) % o.Stats.CycleTime);
                wasBlocking[i] = o.IsBlocking;
            }
        }
        Func<float, float, float[], bool> onShot = (phase, cycle, times) => times.Any(t => Mathf.Repeat(t - phase, cycle) < Time.deltaTime + 0.001f);
        Assert.True(shots[0].Count >= 3 && shots[1].Count >= 3 && shots[2].Count >= 5);
        Assert.All(shots[0].Concat(shots[1]), p => Assert.True(onShot(p, 3f, new[] { 0f, 2f, 2.5f }), "shot at " + p));
        Assert.All(shots[2], p => Assert.True(onShot(p, 1.25f, new[] { 0f, 1f }), "shot at " + p));

        // A geyser on the next crack: stepping over it leaves the feet around the vent.
        CarryOnNextCrack(game, "Geyser");
        Step(ontoCrack: false);
        for (int i = 0; i < 240 && !BiPed.Instance.hasFallenOver; i++)
            MainScene.Frame();
        Assert.Equal(BiPed.DeathType.Burned, BiPed.Instance.deathType);
        Run(1f);
        Assert.True(game.HasPlayerDied);

        // The fallen body keeps burning while a part of it reaches over the flame, here the left
        // foot lying across its right edge.
        BiPed.Instance.MoveWholeBody(Vector3.right * 0.35f);
        float burnedAt = BiPed.Instance.m_lastBurnedAtTime;
        Run(3.2f);
        Assert.True(BiPed.Instance.m_lastBurnedAtTime > burnedAt);
    }

    [Fact]
    public void AWebHoldsTheFootThatLandsInItFor33HeldStepsOfPulling()
    {
        Game game = Boot(100);
        Crack web = CarryOnNextCrack(game, "Web");
        Step(ontoCrack: true);
        BiPed biPed = BiPed.Instance;
        Foot stuck = biPed.inFrontFoot;
        Assert.True(stuck.IsStuckToGround);
        Assert.False(biPed.hasFallenOver);
        Assert.True(web.obstacle.particleSystems[(int)Child.WebEmitter0].isPlaying);

        // The other foot steps on; then the stuck one is pulled while the input is held. Letting
        // go early starts the count again.
        Step(ontoCrack: false);
        Hold(true);
        Run(0.2f);
        Assert.Same(stuck, biPed.currentFoot);
        Assert.True(stuck.StuckPercentage() < 1f);
        Hold(false);
        Run(0.1f);
        Assert.Equal(1f, stuck.StuckPercentage());
        Hold(true);
        int pulledFrom = biPed.fixedFrameCount;
        while (stuck.IsStuckToGround)
        {
            Assert.True(stuck.isAttachedToGround);
            MainScene.Frame();
        }
        Assert.Equal(33, biPed.fixedFrameCount - pulledFrom);
        Assert.True(web.obstacle.particleSystems[(int)Child.WebEmitter1].isPlaying);
        Run(0.1f);
        Assert.False(stuck.isAttachedToGround);
    }

    [Fact]
    public void ACarCrossesWhenTheRoadIsClearAndItsHitKnocksThePlayerOver()
    {
        Game game = Boot(100);
        var prefab = Resources.Load("Cars/Car") as GameObject;
        // A car on the main road just ahead of the crossing holds the side-road car back.
        Car onMainRoad = UnityEngine.Object.Instantiate(prefab, new Vector3(Car.MainRoadXPos, 0f, 10f), Quaternion.identity, game.carsRoot).GetComponent<Car>();
        Car atCrossing = UnityEngine.Object.Instantiate(prefab, new Vector3(-4f, 0f, 8f), Quaternion.Euler(0f, 90f, 0f), game.carsRoot).GetComponent<Car>();
        Run(0.5f);
        Assert.True(onMainRoad.isOnMainRoad);
        Assert.False(atCrossing.hasDecidedToCrossCrossing);
        UnityEngine.Object.Destroy(onMainRoad.gameObject);
        Run(0.1f);
        Assert.True(atCrossing.hasDecidedToCrossCrossing);
        // It drives across, turns and goes on up the main road.
        Run(2.5f);
        Assert.True(atCrossing.isOnMainRoad);
        Assert.InRange(atCrossing.transform.position.z, 10f, 20f);

        // The engine reports the car touching the player's foot: the player is knocked over there.
        BiPed biPed = BiPed.Instance;
        Collider foot = biPed.currentFoot.bodyContainer.colliders[0];
        var hit = new Collision { collider = foot, gameObject = foot.gameObject,
            contacts = new[] { new ContactPoint { point = new Vector3(0f, 0.1f, 0f) }, new ContactPoint { point = new Vector3(0f, 0.3f, 0.2f) } } };
        typeof(Car).GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(atCrossing, new object[] { hit });
        Assert.Equal(BiPed.DeathType.HitByCar, biPed.deathType);
        Assert.Equal(new Vector3(0f, 0.2f, 0.1f), biPed.wasHitByCarAtPoint);
        Assert.All(biPed.allBodies, b => Assert.False(b.isKinematic));
        Run(1f);
        Assert.True(game.HasPlayerDied);
    }

    [Fact]
    public void TheMusicRocksWhileThePlayerStepsAndTurnsToTheMenuAfterDeath()
    {
        Game game = Boot(100);
        PlayMusicWithSteps music = game.music;
        Assert.NotSame(music.menu, music.currentlyMainTrack);
        // The intro and the solo take turns at the end of a bar.
        var heard = new HashSet<PlayMusicWithSteps.Track>();
        for (int i = 0; i < 8 * 60; i++)
        {
            MainScene.Frame();
            heard.Add(music.currentlyMainTrack);
        }
        Assert.Equal(2, heard.Count);
        Assert.Contains(music.intro, heard);
        Assert.Contains(music.solo, heard);
        // It keeps rocking for 5 s after a death.
        Step(ontoCrack: true);
        Assert.True(game.HasPlayerDied);
        Assert.NotSame(music.menu, music.currentlyMainTrack);
        Run(4f);
        Assert.Same(music.menu, music.currentlyMainTrack);
    }

    [Fact]
    public void TheNearbyPacketCarriesTheScoreSignedByLifeAndTheCharacter()
    {
        Game game = Boot(100);
        SROptions.Current.UnlockAllCostumes();
        Inventory.Instance.SelectedLegs.Value = 1;
        Inventory.Instance.SelectedBody.Value = 2;
        Inventory.Instance.SelectedHead.Value = 3;
        game.characterTurnTable.Reload();
        Run(1f);
        Assert.DoesNotContain("shared nearby", Program.ScreenText());
        Step(ontoCrack: false);
        Assert.Equal(new byte[] { 0xFF, 0xFF, 1, 2, 3 }, Packet());
        Assert.Contains("shared nearby: score -1, legs 1, body 2, head 3", Program.ScreenText());
        BiPed.Instance.FallOver(BiPed.DeathType.Crack, null);
        Run(1f);
        Assert.Equal(new byte[] { 1, 0, 1, 2, 3 }, Packet());
    }

    static byte[] Packet()
    {
        var buffer = (IntPtr)typeof(RealtimeScoreSharing).GetField("__unmanagedAddr", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var bytes = new byte[Marshal.SizeOf<RealtimeScoreSharing.DataPacket>()];
        Marshal.Copy(buffer, bytes, 0, bytes.Length);
        return bytes;
    }
}
