/*
 * Streams level chunks along local z around the player, or around the main-menu camera offset once
 * the player has died. Each frame Update works out a window of chunk indices from that position
 * and drops chunks built for another world type. It then creates each missing chunk by a weighted
 * pick among tagged assets, using a generator seeded from the chunk index, and advances each
 * existing chunk by a bounded number of CreateNextItem steps. baseIndex is the chunk index at
 * local z 0; SetBaseChunkIndex and OnCheckpointChange prune chunks outside the window, and
 * allChunksAreLoaded reports whether every chunk in it is fully built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PersistentLevelChunkPlacer : MonoBehaviour
{
    /// <summary>
    /// Chunk index placed at local z 0. A z position maps to round(z / LengthPerChunk) + baseIndex,
    /// and a chunk sits at (chunkIndex - baseIndex) * LengthPerChunk.
    /// </summary>
    int                         baseIndex;
    /// <summary>
    /// Unordered list of live chunks; lookups by index scan it linearly.
    /// </summary>
    List<PersistentLevelChunk>  chunks = new List<PersistentLevelChunk>();
    RestrictedTagIdentifiers    restrictionsForChunk = new RestrictedTagIdentifiers();

    /// <summary>
    /// Covers length consecutive chunk indices, and its tags weight which asset a chunk in that
    /// span gets.
    /// </summary>
    [Serializable]
    public class Difficulty
    {
        public int                  length;
        public TagConditionsSerialized tags;
    }

    /// <summary>
    /// Tag conditions applied where chunks start, end or stay inside this environment;
    /// chunksRequiredBefore and chunksRequiredAfter widen the load window.
    /// </summary>
    [Serializable]
    public class EnvironmentType
    {
        public string               name;
        public int[]                possibleCameras;
        public TagConditionsSerialized tagConditionsForStartOfChunk;
        public TagConditionsSerialized tagConditionsForEndOfChunk;
        public TagConditionsSerialized tagConditionsForMiddleChunks;
        public int                  chunksRequiredBefore = 1;
        public int                  chunksRequiredAfter = 1;
        public TagWithIdentifier[]  restrictTags;

        /// <summary>
        /// Cameras change every 5 chunks: chunk 12 gives slot 2. With no listed cameras, the slot
        /// is taken modulo the game's camera positions; otherwise it wraps over possibleCameras.
        /// </summary>
        public int GetCameraIndexForChunk(int chunkIndex)
        {
            chunkIndex /= 5;
            if (possibleCameras.IsNullOrEmpty())
            {
                return chunkIndex.Mod(Game.Instance.gameplayCameraPositions.Length);
            }
            else
            {
                return possibleCameras.GetWrappedElementOrDefault(chunkIndex);
            }
        }
    }

    /// <summary>
    /// Multiplied into an asset's chance only when the previous chunk's environment differs from
    /// this chunk's.
    /// </summary>
    public TagConditionsSerialized tagConditionIfChunkEnvironmentsAreDifferent;

    /// <summary>
    /// Walks the difficulties, summing their lengths. With lengths 5 and 10, chunks 1–4 get the
    /// first, chunks 5–14 the second, and 15 onward the last. Index 0 or below takes the first
    /// element directly.
    /// </summary>
    public Difficulty DifficultyForChunk(int chunkIndex)
    {
        var difficulties = World.Instance.difficulties;
        var chunkCounter        = 0;
        if (chunkIndex > 0)
        {
            foreach (var currentDifficulty in difficulties)
            {
                if (chunkIndex >= chunkCounter && chunkIndex < chunkCounter + currentDifficulty.length)
                {
                    return currentDifficulty;
                }
                else
                {
                    chunkCounter += currentDifficulty.length;
                }
            }

            return difficulties.GetLastElementOrDefault();
        }
        else
        {
            return difficulties.GetElementOrDefault(0);
        }
    }

    /// <summary>
    /// Returns null when no live chunk has that index.
    /// </summary>
    public PersistentLevelChunk GetChunkAtIndex(int index)
    {
        for (int i = 0; i < chunks.Count; i++)
        {
            var chunk = chunks[i];
            if (chunk.chunkIndex == index)
            {
                return chunk;
            }
        }

        return null;
    }

    /// <summary>
    /// True only if the chunk under zPos exists and isFullyCreated. With LengthPerChunk 10, z 14
    /// rounds to chunk 1 + baseIndex.
    /// </summary>
    public bool IsChunkCompleteAtPos(float zPos)
    {
        var chunk = GetChunkAtIndex(Mathf.RoundToInt(zPos / Game.LengthPerChunk) + baseIndex);
        return chunk != null && chunk.isFullyCreated;
    }

    /// <summary>
    /// Environment changes every 10 chunks, wrapping over the list: chunk 25 gives element 2.
    /// Indices below 10, including -1 when chunk 0 asks for its predecessor, use the first
    /// environment.
    /// </summary>
    public EnvironmentType GetEnvironmentTypeForChunkIndex(int chunkIndex)
    {
        var environments = World.Instance.environments;

        if (chunkIndex < 10)
        {
            return environments.GetElementOrDefault(0);
        }
        else
        {
            return environments.GetWrappedElementOrDefault(chunkIndex / 10);
        }
    }

    public int GetGameplayCameraIndexForChunk(int chunkIndex)
    {
        return GetEnvironmentTypeForChunkIndex(chunkIndex).GetCameraIndexForChunk(chunkIndex);
    }

    /// <summary>
    /// True only when every index in the current window has a chunk with meshes fully built for the
    /// current world type.
    /// </summary>
    public bool allChunksAreLoaded
    {
        get
        {
            var currentWorldType = Game.Instance.currentWorldType;
            float currentChunkPos = BiPed.InstancePos.z;
            if (Game.Instance.HasPlayerDied)
            {
                currentChunkPos = Game.Instance.mainMenuCameraZOffset;
            }
            // Forcing a chunk count centres the window on local z 0, which is chunk baseIndex.
            if (World.Instance.forceNumberOfChunksToLoad > 0)
            {
                currentChunkPos = 0;
            }

            int currentChunk = Mathf.RoundToInt(currentChunkPos / Game.LengthPerChunk) + baseIndex;
            var minChunk = GetMinChunkToLoadForChunk(currentChunk);
            var maxChunk = GetMaxChunkToLoadForChunk(currentChunk);
            
            for (int chunk = minChunk; chunk <= maxChunk; chunk++)
            {
                var persistentChunk = GetChunkAtIndex(chunk);
                if (persistentChunk == null || !persistentChunk.isFullyCreatedWithMeshes || persistentChunk.madeForWorldType != currentWorldType)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Destroys chunks outside the window or built for another world type. Iterating backwards
    /// keeps RemoveAt from skipping the element after a removed one.
    /// </summary>
    public void OnCheckpointChange()
    {
        { 
            float currentChunkPos = BiPed.InstancePos.z;
            if (Game.Instance.HasPlayerDied)
            {
                currentChunkPos = Game.Instance.mainMenuCameraZOffset;
            }
            WorldType currentWorldType = Game.Instance.currentWorldType;

            int currentChunk = Mathf.RoundToInt(currentChunkPos / Game.LengthPerChunk) + baseIndex;
            var minChunk = GetMinChunkToLoadForChunk(currentChunk);
            var maxChunk = GetMaxChunkToLoadForChunk(currentChunk);

            for (int i = chunks.Count - 1; i >= 0; i--)
            {
                var chunk = chunks[i];
                if (chunk.madeForWorldType != currentWorldType ||
                    chunk.chunkIndex < minChunk ||
                    chunk.chunkIndex > maxChunk)
                {
                    chunk.Destroy();
                    chunks.RemoveAt(i);
                }
            }
        }
    }

    void Update()
    {
        // Runs before streaming, so a test pass finishes before this frame's chunks are placed.
        RunTest();

        {
            var currentWorldType = Game.Instance.currentWorldType;
            float currentChunkPos = BiPed.InstancePos.z;
            if (Game.Instance.HasPlayerDied)
            {
                currentChunkPos = Game.Instance.mainMenuCameraZOffset;
            }
            int currentChunk = Mathf.RoundToInt(currentChunkPos / Game.LengthPerChunk) + baseIndex;
            var minChunk = GetMinChunkToLoadForChunk(currentChunk);
            var maxChunk = GetMaxChunkToLoadForChunk(currentChunk);

            // Only a world-type mismatch is pruned here; chunks that leave the window stay until
            // OnCheckpointChange or SetBaseChunkIndex.
            for (int i = chunks.Count - 1; i >= 0; i--) 
            {
                var chunk = chunks[i];
                if (chunk.madeForWorldType != currentWorldType)
                {
                    chunk.Destroy();
                    chunks.RemoveAt(i);
                }
            }

            // Every missing index in the window is created in this same frame; existing ones are
            // advanced instead.
            for (int chunk = minChunk; chunk <= maxChunk; chunk++)
            {
                var persistentChunk = GetChunkAtIndex(chunk);
                if (persistentChunk == null)
                {
                    // Seeding with the index makes a given index repeat the same pick and
                    // contents. Before use, chunk % 31 - 1 draws are discarded: chunk 36 gives 5,
                    // so Next(4) down to Next(1) run.
                    var chunkRand = new System.Random(chunk);
                    int counter = chunk % 31;
                    while (--counter > 0)
                    {
                        chunkRand.Next(counter);
                    }

                    var difficulty = DifficultyForChunk(chunk);

                    restrictionsForChunk.Clear();
                    // Chunk N spans the boundary from chunk N-1's environment into its own.
                    var prevChunkEnviron     = GetEnvironmentTypeForChunkIndex(chunk - 1);
                    var currentChunkEnviron  = GetEnvironmentTypeForChunkIndex(chunk);
                    TaggedAssets taggedAssets = TaggedAssets.Instance;
                    s_reusableTagMatches.Reset(taggedAssets.assets.Count);

                    for (int i = 0; i < taggedAssets.assets.Count; i++)
                    {
                        var currentAsset = taggedAssets.assets[i];
                        // Chance is a product of factors, and once it reaches 0 the remaining
                        // lookups are skipped.
                        float chance = 1;

                        if (chance > 0)
                        {
                            chance *= prevChunkEnviron.tagConditionsForStartOfChunk.GetChanceForAssetOrOneIfInvalid(currentAsset);
                        }
                        if (chance > 0)
                        {
                            chance *= currentChunkEnviron.tagConditionsForEndOfChunk.GetChanceForAssetOrOneIfInvalid(currentAsset);
                        }
                        if (chance > 0)
                        {
                            chance *= difficulty.tags.GetChanceForAssetOrOneIfInvalid(currentAsset);
                        }
                        // Exactly one of this condition and the middle-chunk one applies,
                        // depending on whether the environments differ.
                        if (chance > 0 && prevChunkEnviron != currentChunkEnviron)
                        {
                            chance *= tagConditionIfChunkEnvironmentsAreDifferent.GetChanceForAssetOrOneIfInvalid(currentAsset);
                        }
                        if (chance > 0 && prevChunkEnviron == currentChunkEnviron)
                        {
                            chance *= (prevChunkEnviron.tagConditionsForMiddleChunks.GetChanceForAssetOrOneIfInvalid(currentAsset));
                        }

                        // Zero-chance assets are still added, with weight 0.
                        s_reusableTagMatches.AddPossibleMatch(currentAsset, chance);
                    }

                    var currentChunkType = s_reusableTagMatches.PickRandom(chunkRand.NextUnilateral());
                    
                    // On a null or non-instantiable pick nothing is recorded, so the index is
                    // retried next frame with the same seed.
                    if (currentChunkType != null && currentChunkType.canInstantiate)
                    {
                        var newChunk = new PersistentLevelChunk();
                        newChunk.madeForWorldType    = currentWorldType;
                        newChunk.chunkIndex          = chunk;
                        chunks.Add(newChunk);
                        newChunk.startEnviron        = prevChunkEnviron;
                        newChunk.endEnviron          = currentChunkEnviron;

                        var obj                      = new GameObject(currentChunkType.loadedAsset.name);
                        obj.transform.SetParent(transform, worldPositionStays: false);
                        obj.transform.localScale     = Vector3.one;
                        obj.transform.localRotation  = Quaternion.identity;
                        // For example, chunk 7 with baseIndex 5 and LengthPerChunk 20 lands at z
                        // 40.
                        obj.transform.localPosition  = Vector3.forward * (chunk - baseIndex) * Game.LengthPerChunk;
                        // Passes the placement transform, the template asset's transform and the
                        // seeded generator, so the chunk's contents follow its index.
                        newChunk.Init(obj.transform, (currentChunkType.loadedAsset as GameObject).transform, chunkRand);
                    }
                }
                else
                {
                    // Bounds the work per frame. CreateNextItem runs before the counter check, so
                    // each chunk gets at most 21 calls per frame; the loop also stops when a call
                    // returns false or reports finished.
                    int numIterationsAllowed = 20;
                    bool finished = false;
                    while (persistentChunk.CreateNextItem(out finished) && numIterationsAllowed > 0 && !finished)
                    {
                        numIterationsAllowed--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A forced count of 1 loads only this chunk. Otherwise it looks back by the largest
    /// chunksRequiredBefore of this and the previous environment, or the next environment's value
    /// minus 1, clamped at 0. Chunk 30 whose environment needs 2 gives 28.
    /// </summary>
    int GetMinChunkToLoadForChunk(int chunkIndex)
    {
        int numChunks = World.Instance.forceNumberOfChunksToLoad;
        if (numChunks == 1)
        {
            return Utils.Max(chunkIndex, 0);
        }
        else
        {
            var extraChunks = 0;
            extraChunks = Mathf.Max(extraChunks, GetEnvironmentTypeForChunkIndex(chunkIndex    ).chunksRequiredBefore);
            extraChunks = Mathf.Max(extraChunks, GetEnvironmentTypeForChunkIndex(chunkIndex - 1).chunksRequiredBefore);
            extraChunks = Mathf.Max(extraChunks, GetEnvironmentTypeForChunkIndex(chunkIndex + 1).chunksRequiredBefore - 1);
            return Mathf.Max(0, chunkIndex - extraChunks);
        }
    }

    /// <summary>
    /// Mirrors the minimum: it looks ahead by the largest chunksRequiredAfter of this and the next
    /// environment, or the previous environment's value minus 1.
    /// </summary>
    int GetMaxChunkToLoadForChunk(int chunkIndex)
    {
        int numChunks = World.Instance.forceNumberOfChunksToLoad;
        if (numChunks == 1)
        {
            return Utils.Max(chunkIndex, 0);
        }
        else
        {
            var extraChunks = 0;
            extraChunks = Mathf.Max(extraChunks, GetEnvironmentTypeForChunkIndex(chunkIndex).chunksRequiredAfter);
            extraChunks = Mathf.Max(extraChunks, GetEnvironmentTypeForChunkIndex(chunkIndex - 1).chunksRequiredAfter - 1);
            extraChunks = Mathf.Max(extraChunks, GetEnvironmentTypeForChunkIndex(chunkIndex + 1).chunksRequiredAfter);
            return Mathf.Max(0, chunkIndex + extraChunks);
        }
    }

    /// <summary>
    /// Moves the origin to newBaseIndex and shifts each chunk back by the same distance, so chunks
    /// keep their place relative to one another. Going from base 0 to 10 with LengthPerChunk 20
    /// moves each chunk by -200 on z. forceDestroy removes every chunk.
    /// </summary>
    public void SetBaseChunkIndex(int newBaseIndex, bool forceDestroy)
    {
        var offsetAmount = Vector3.forward * (newBaseIndex - baseIndex) * Game.LengthPerChunk;
        baseIndex = newBaseIndex;
        var currentWorldType = Game.Instance.currentWorldType;
        // The window is centred on the new origin chunk, not on the player.
        var minChunk = GetMinChunkToLoadForChunk(baseIndex);
        var maxChunk = GetMaxChunkToLoadForChunk(baseIndex);

        for (int i = chunks.Count - 1; i >= 0; i--)
        {
            var chunk = chunks[i];
            chunk.baseTransform.localPosition -= offsetAmount;
            if (chunk.madeForWorldType != currentWorldType ||
                chunk.chunkIndex < minChunk || 
                chunk.chunkIndex > maxChunk ||
                forceDestroy)
            {
                chunk.Destroy();
                chunks.RemoveAt(i);
            }
        }
    }


    /// <summary>
    /// Shared by all instances; Reset sizes it to the asset count before each pick.
    /// </summary>
    static TaggedAssets.PotentialTagMatches s_reusableTagMatches = new TaggedAssets.PotentialTagMatches();

    /// <summary>
    /// When enableChunkTest is set, builds each index from runTestStartIndex up to but not
    /// including runTestEndIndex, with the same selection as Update. It then destroys each chunk
    /// without adding it to chunks and clears the flag, so each enabling runs once.
    /// </summary>
    void RunTest()
    {
        if (Game.Instance.enableChunkTest)
        {
            for (int chunk = Game.Instance.runTestStartIndex; chunk < Game.Instance.runTestEndIndex; chunk++)
            {
                var chunkRand = new System.Random(chunk);
                int counter = chunk % 31;
                while (--counter > 0)
                {
                    chunkRand.Next(counter);
                }

                var difficulty = DifficultyForChunk(chunk);

                restrictionsForChunk.Clear();
                var prevChunkEnviron = GetEnvironmentTypeForChunkIndex(chunk - 1);
                var currentChunkEnviron = GetEnvironmentTypeForChunkIndex(chunk);
                TaggedAssets taggedAssets = TaggedAssets.Instance;
                s_reusableTagMatches.Reset(taggedAssets.assets.Count);
            
                for (int i = 0; i < taggedAssets.assets.Count; i++)
                {
                    var currentAsset = taggedAssets.assets[i];
                    float chance = 1;

                    if (chance > 0)
                    {
                        chance *= prevChunkEnviron.tagConditionsForStartOfChunk.GetChanceForAssetOrOneIfInvalid(currentAsset);
                    }
                    if (chance > 0)
                    {
                        chance *= currentChunkEnviron.tagConditionsForEndOfChunk.GetChanceForAssetOrOneIfInvalid(currentAsset);
                    }
                    if (chance > 0)
                    {
                        chance *= difficulty.tags.GetChanceForAssetOrOneIfInvalid(currentAsset);
                    }
                    if (chance > 0 && prevChunkEnviron != currentChunkEnviron)
                    {
                        chance *= tagConditionIfChunkEnvironmentsAreDifferent.GetChanceForAssetOrOneIfInvalid(currentAsset);
                    }
                    if (chance > 0 && prevChunkEnviron == currentChunkEnviron)
                    {
                        chance *= (prevChunkEnviron.tagConditionsForMiddleChunks.GetChanceForAssetOrOneIfInvalid(currentAsset));
                    }
                    s_reusableTagMatches.AddPossibleMatch(currentAsset, chance);
                }

                var currentChunkType = s_reusableTagMatches.PickRandom(chunkRand.NextUnilateral());
                    
                if (currentChunkType != null && currentChunkType.canInstantiate)
                {
                    Debug.LogFormat("Chunk placed at index {0}", chunk);
                    var newChunk = new PersistentLevelChunk();
                    newChunk.madeForWorldType    = Game.Instance.currentWorldType;
                    newChunk.chunkIndex          = chunk;
                    newChunk.startEnviron        = prevChunkEnviron;
                    newChunk.endEnviron          = currentChunkEnviron;

                    var obj                      = new GameObject(currentChunkType.loadedAsset.name);
                    obj.transform.SetParent(transform, worldPositionStays: false);
                    obj.transform.localScale     = Vector3.one;
                    obj.transform.localRotation  = Quaternion.identity;
                    obj.transform.localPosition  = Vector3.forward * (chunk - baseIndex) * Game.LengthPerChunk;
                    newChunk.Init(obj.transform, (currentChunkType.loadedAsset as GameObject).transform, chunkRand);
                    bool finished;
                    // Builds until CreateNextItem returns false, ignoring finished.
                    while (newChunk.CreateNextItem(out finished))
                    {
                    }
                    newChunk.Destroy();
                    GC.Collect();
                }
            }

            Game.Instance.enableChunkTest = false;
        }
    }
}
