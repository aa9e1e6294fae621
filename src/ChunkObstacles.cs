using System;
using UnityEngine;

/// <summary>
/// On a chunk asset's root: the pavers whose crack carries an obstacle. PersistentLevelChunk gives
/// each such crack the obstacle's crack type and, on the main player's ground, the obstacle itself.
/// </summary>
public class ChunkObstacles : MonoBehaviour
{
    [Serializable]
    public class Entry
    {
        // The crack at the start of this paver (see PersistentLevelChunk.LayCracks).
        public int paver;
        // Name of the Obstacle asset in Resources/Obstacles.
        public string obstacle;
        public int obstacleIndexOverride = -1;
        public float obstacleTimeOffset;

        /// <summary>
        /// Called before the crack is laid, so the type is what a reset puts back. The obstacle's
        /// visual goes under parent, the object the crack is laid on.
        /// </summary>
        public void Carry(Crack crack, bool withObstacle, Transform parent, System.Random random)
        {
            crack.crackType = Obstacle.GetLoadInfo(obstacle).crackType;
            crack.obstacleIndexOverride = obstacleIndexOverride;
            crack.obstacleTimeOffset = obstacleTimeOffset;
            if (withObstacle)
            {
                var carried = ObstacleObject.GetNewObstacle(obstacle, random);
                carried.parentCrack = crack;
                carried.visual = UnityEngine.Object.Instantiate(carried.info.visual, parent);
                crack.obstacle = carried;
            }
        }
    }

    public Entry[] cracks;

    public Entry ForPaver(int paver)
    {
        return Array.Find(cracks, entry => entry.paver == paver);
    }
}
