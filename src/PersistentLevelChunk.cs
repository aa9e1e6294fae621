using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One chunk of street laid by PersistentLevelChunkPlacer: a copy of a chunk asset built item by
/// item under baseTransform, a few items per frame. The first item is the chunk's stretch of
/// cracks, laid into every player's Ground; the others are the asset's direct children.
/// </summary>
public class PersistentLevelChunk
{
    public int chunkIndex;
    public WorldType madeForWorldType;
    public PersistentLevelChunkPlacer.EnvironmentType startEnviron;
    public PersistentLevelChunkPlacer.EnvironmentType endEnviron;
    public Transform baseTransform;
    public bool isFullyCreated;
    public bool isFullyCreatedWithMeshes;

    Transform sourceTransform;
    System.Random random;
    // -1: the cracks are next; then the index of the next child of the source.
    int nextItem = -1;
    List<Crack> cracks = new List<Crack>();

    // One paver a unit of distance, so a crack's number matches the distance at its far edge.
    const float PaverSpacing = 1f;
    const float CrackHoleLength = 0.125f;
    const float CoinChance = 0.08f;
    const float CoinBagChance = 0.1f;
    const int SpeedupCrackEvery = 10;

    public PersistentLevelChunk()
    {
    }

    /// <summary>
    /// baseTransform is the chunk's own object; source is the chunk asset it is built from, and
    /// random the chunk's seeded sequence. chunkIndex must be set first.
    /// </summary>
    public void Init(Transform baseTransform, Transform source, System.Random random)
    {
        this.baseTransform = baseTransform;
        this.sourceTransform = source;
        this.random = random;
        // Scenery takes its seed from the nearest RandomisedLevelComponent above it; one fixed by
        // the chunk index makes a rebuilt chunk the same.
        baseTransform.gameObject.AddComponent<RandomisedLevelComponent>().RecalcSeedForIndex(chunkIndex);
    }

    /// <summary>
    /// Builds the next item; false when nothing was left to build, with finished set once the
    /// chunk is complete.
    /// </summary>
    public bool CreateNextItem(out bool finished)
    {
        finished = isFullyCreated;
        if (finished)
        {
            return false;
        }

        if (nextItem < 0)
        {
            // Cracks first, so what the items place along the street finds them.
            LayCracks();
        }
        else
        {
            var source = sourceTransform.GetChild(nextItem).gameObject;
            var item = Object.Instantiate(source, baseTransform);
            item.name = source.name;
        }
        nextItem++;

        if (nextItem >= sourceTransform.childCount)
        {
            isFullyCreated = true;
            isFullyCreatedWithMeshes = true;
            finished = true;
        }
        return true;
    }

    /// <summary>
    /// Lays the chunk's stretch of street: a crack at the start of every paver, ending at local z
    /// 0, 1, 2... Coins and speed-up cracks come from the chunk's seeded sequence, so the same
    /// chunk index always gets the same street. The pavers listed in the asset's ChunkObstacles
    /// carry obstacles.
    /// </summary>
    void LayCracks()
    {
        var game = Game.Instance;
        bool speedupWorld = World.Instance.comboType == World.ComboType.SPEEDUP;
        int count = Mathf.RoundToInt(Game.LengthPerChunk / PaverSpacing);
        var obstacles = sourceTransform.GetComponent<ChunkObstacles>();
        for (int i = 0; i < count; i++)
        {
            bool coin = random.NextDouble() < CoinChance;
            bool coinBag = random.NextDouble() < CoinBagChance;
            bool speedup = random.Next(SpeedupCrackEvery) == 0 && speedupWorld;
            var carried = obstacles != null ? obstacles.ForPaver(i) : null;
            foreach (var ground in new Ground[] { game.mainPlayerGround, game.opponentPlayerGround })
            {
                if (ground == null)
                {
                    continue;
                }
                var crack = new Crack();
                crack.localStartPoint = i * PaverSpacing;
                crack.length = PaverSpacing - CrackHoleLength;
                crack.allowMidgroundCharacters = true;
                crack.isSpeedupCrack = speedup;
                crack.hasCoin = coin && ground.allowCoins && !speedup;
                crack.isCoinBag = crack.hasCoin && coinBag;
                if (carried != null)
                {
                    carried.Carry(crack, ground == game.mainPlayerGround, baseTransform, random);
                }
                crack.Lay(ground, baseTransform, CrackHoleLength);
                cracks.Add(crack);
            }
        }

        // A checkpoint flag stands on the main player's street at each crack whose previous crack
        // is at a checkpoint distance: Checkpoint.OnEnable reads its distance back that way.
        var checkpointPrefab = Resources.Load("Checkpoint") as GameObject;
        foreach (var crack in cracks)
        {
            int distance = crack.prevCrack != null ? crack.prevCrack.DistanceReachedForCrack : -1;
            if (crack.ground == game.mainPlayerGround && distance >= 0 && World.Instance.GetLastCheckpointAtDistance(distance) == distance)
            {
                Object.Instantiate(checkpointPrefab, baseTransform.TransformPoint(Vector3.forward * crack.localStartPoint), Quaternion.identity, baseTransform);
            }
        }
    }

    public void Destroy()
    {
        foreach (var crack in cracks)
        {
            crack.RemoveFromList();
            ObstacleObject.ReleaseObstacle(crack.obstacle);
        }
        cracks.Clear();
        if (baseTransform != null)
        {
            Object.Destroy(baseTransform.gameObject);
        }
    }
}
