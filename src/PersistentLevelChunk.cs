using UnityEngine;

/// <summary>
/// One chunk of street laid by PersistentLevelChunkPlacer: a copy of a chunk asset built item by
/// item under baseTransform, a few items per frame.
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

    public PersistentLevelChunk()
    {
    }

    /// <summary>
    /// baseTransform is the chunk's own object; source is the chunk asset it is built from, and
    /// random the chunk's seeded sequence.
    /// </summary>
    public void Init(Transform baseTransform, Transform source, System.Random random)
    {
        this.baseTransform = baseTransform;
        this.sourceTransform = source;
        this.random = random;
    }

    /// <summary>
    /// Builds the next item; false when nothing was left to build, with finished set once the
    /// chunk is complete.
    /// </summary>
    public bool CreateNextItem(out bool finished)
    {
        // Laying the chunk's items comes with the street issue; until then a chunk is complete
        // and empty at once.
        isFullyCreated = true;
        isFullyCreatedWithMeshes = true;
        finished = true;
        return false;
    }

    public void Destroy()
    {
        if (baseTransform != null)
        {
            Object.Destroy(baseTransform.gameObject);
        }
    }
}
