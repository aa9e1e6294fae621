/*
 * Spawns tagged assets under the direct children of its transform, treating each child as a slot,
 * choosing assets through TaggedAssets and placement through the inherited random. Spawning begins
 * on OnEnable or Start, whichever runs first, and then moves through the slots in order:
 * LoadNextAsset rolls a SpawnState and an asset for the current slot, holds them across Update
 * calls while the asset loads, and places at most one object per frame unless loading instantly.
 * OnDisable destroys what was placed and resets the progress, so the next enable spawns a fresh
 * set.
 */
using UnityEngine;

public class TaggedAssetLoader : RandomisedLevelComponent {
    public struct SpawnState {
        public Vector3 offset;
        public Vector3 scale;
        public float assetRandomness;
        public bool spawn;
    }

    /// <summary>
    /// Probability handed to Utils.NextBool; when that roll comes up true, the spawn flag is false
    /// and the slot is skipped unless it is forceOnChild.
    /// </summary>
    public float chanceOfNothing;

    public int maxTransformDepth;

    public Vector3 spawnOffsetMin;

    public Vector3 spawnOffsetMax;

    /// <summary>
    /// Per-axis base that is raised to a random exponent: for example, a variance of 2 with an
    /// exponent of 0.5 gives a scale of about 1.414, while a variance of 1 always keeps scale 1.
    /// </summary>
    public Vector3 scaleVariance = Vector3.one;

    public Vector3 chanceOfSwappingAxis = Vector3.zero;

    public bool uniformScale;

    /// <summary>
    /// A value of zero or less leaves offsets continuous; a positive value snaps each offset axis
    /// to a multiple of it.
    /// </summary>
    public float spawnOffsetGridSize;

    public bool forceAtLeastOne;

    public float minScaleThreshold;

    public TagConditionsSerialized tags;

    private bool hasMultipleSpawners;

    /// <summary>
    /// Starting as true means the guard in BeginSpawningAssets does not hold back OnEnable, which
    /// Unity calls before Start; Start's own call then returns because spawning has already begun.
    /// </summary>
    private bool hasStartedScript = true;

    private bool hasStartedSpawning;

    private int currentlySpawningChild = -1;

    /// <summary>
    /// The value -1 means no slot is forced to spawn.
    /// </summary>
    private int forceOnChild = -1;

    private TaggedAsset nextAssetToSpawn;

    private SpawnState nextAssetSpawnState;

    private void Start() {
        hasStartedScript = true;
        BeginSpawningAssets();
    }

    private void OnEnable() {
        BeginSpawningAssets();
    }

    public override void OnDisable() {
        // Only the first child of each slot is destroyed, matching the single object LoadNextAsset
        // parents there.
        if (hasStartedSpawning) {
            for (int i = 0; i < base.transform.childCount; i++) {
                Transform slot = base.transform.GetChild(i);
                if (slot.transform.childCount > 0) {
                    Utils.DestroyObject(slot.transform.GetChild(0).gameObject, false);
                }
            }
            hasStartedSpawning = false;
        }
        nextAssetToSpawn = null;
        currentlySpawningChild = 0;
        base.OnDisable();
    }

    private void BeginSpawningAssets() {
        if (!hasStartedScript || hasStartedSpawning) {
            return;
        }
        // With no child slots at all, a single "origin" child is created so the loader still has
        // one slot at its own position.
        if (base.transform.childCount == 0) {
            GameObject origin = new GameObject("origin");
            origin.transform.SetParent(base.transform, false);
        }
        hasStartedSpawning = true;
        // The random draw happens before forceAtLeastOne is checked, so the later rolls from the
        // random are the same whichever way the flag is set.
        forceOnChild = random.Next(0, base.transform.childCount);
        if (!forceAtLeastOne) {
            forceOnChild = -1;
        }
        currentlySpawningChild = 0;
        // With Game.loadThingsInstantly set, every slot is filled within this call; otherwise
        // Update carries on the work.
        LoadNextAsset(Game.loadThingsInstantly);
    }

    private void Update() {
        if (hasStartedSpawning) {
            LoadNextAsset(false);
        }
    }

    /// <summary>
    /// Draws from rand in a fixed order: asset randomness, the spawn roll, three scale exponents, a
    /// mirror roll per axis, then three offsets. uniformScale copies the x exponent but still draws
    /// y and z, so the number of draws does not depend on it. A successful mirror roll negates that
    /// axis of the scale.
    /// </summary>
    public SpawnState GetSpawnState(System.Random rand) {
        SpawnState result = new SpawnState();
        result.assetRandomness = Utils.NextUnilateral(rand);
        result.spawn = !Utils.NextBool(rand, chanceOfNothing);
        result.scale = Vector3.one;
        Vector3 scaleExponents = new Vector3(Utils.NextUnilateral(rand), Utils.NextUnilateral(rand), Utils.NextUnilateral(rand));
        if (uniformScale) {
            scaleExponents.y = scaleExponents.x;
            scaleExponents.z = scaleExponents.x;
        }
        for (int i = 0; i < 3; i++) {
            result.scale[i] *= Mathf.Pow(scaleVariance[i], scaleExponents[i]);
            if (Utils.NextBool(rand, chanceOfSwappingAxis[i])) {
                result.scale[i] = 0f - result.scale[i];
            }
        }
        result.offset = Vector3.zero;
        result.offset.x = Mathf.Lerp(spawnOffsetMin.x, spawnOffsetMax.x, Utils.NextUnilateral(rand));
        result.offset.y = Mathf.Lerp(spawnOffsetMin.y, spawnOffsetMax.y, Utils.NextUnilateral(rand));
        result.offset.z = Mathf.Lerp(spawnOffsetMin.z, spawnOffsetMax.z, Utils.NextUnilateral(rand));
        if (spawnOffsetGridSize > 0f) {
            // Example: an offset of 0.7 with a grid size of 0.5 gives Round(1.4) = 1, so the
            // offset becomes 0.5.
            result.offset.x = Mathf.Round(result.offset.x / spawnOffsetGridSize) * spawnOffsetGridSize;
            result.offset.y = Mathf.Round(result.offset.y / spawnOffsetGridSize) * spawnOffsetGridSize;
            result.offset.z = Mathf.Round(result.offset.z / spawnOffsetGridSize) * spawnOffsetGridSize;
        }
        return result;
    }

    private void LoadNextAsset(bool instantly) {
        int attempts = 0;
        while (currentlySpawningChild < base.transform.childCount) {
            if (nextAssetToSpawn == null) {
                nextAssetSpawnState = GetSpawnState(random);
                nextAssetToSpawn = TaggedAssets.Instance.FindAssetMatchingTag(nextAssetSpawnState.assetRandomness, tags, base.transform);
                // With no matching asset, or a roll that says spawn nothing on a slot that is not
                // forced, the loop advances to the next slot without instantiating anything.
                if (nextAssetToSpawn == null || (!nextAssetSpawnState.spawn && forceOnChild != currentlySpawningChild)) {
                    currentlySpawningChild++;
                    continue;
                }
            }
            // In asynchronous mode the loop stops here and resumes on the same slot next Update,
            // keeping the chosen asset and its spawn state.
            if (!instantly && !nextAssetToSpawn.isAssetLoaded) {
                break;
            }
            if (nextAssetToSpawn.isAssetLoaded) {
                Transform parent = base.transform.GetChild(currentlySpawningChild);
                GameObject spawned = (nextAssetToSpawn.InstantiateAsset() as GameObject);
                // The pending asset is cleared and the slot advanced before the null check, so a
                // failed instantiation still moves on to the next slot.
                nextAssetToSpawn = null;
                currentlySpawningChild++;
                if (spawned != null) {
                    // Local position and scale are set before SetParent with worldPositionStays
                    // false, so those values end up relative to the slot.
                    spawned.transform.localPosition = nextAssetSpawnState.offset;
                    spawned.transform.localScale = nextAssetSpawnState.scale;
                    spawned.transform.SetParent(parent.transform, false);
                    spawned.SetActive(true);
                    // In asynchronous mode only one object is placed per frame.
                    if (!instantly) {
                        break;
                    }
                }
            } else if (++attempts > 1000) {
                Debug.LogError("SOMETHING HAS GONE WRONG. Could not load asset " + nextAssetToSpawn.loadPath);
                break;
            }
        }
    }
}
