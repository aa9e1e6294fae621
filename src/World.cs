using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One playable world's settings. The worlds are loaded from Resources/Worlds/<WorldType>, in
/// WorldType order; each keeps its own progress in the Inventory under "<WorldType>.<name>".
/// </summary>
[CreateAssetMenu]
public class World : ScriptableObject
{
    public enum ComboType
    {
        NORMAL,
        SPEEDUP,
    }

    public enum ScoreType
    {
        // Plain step scoring; the first value so a world scores normally unless told otherwise.
        NORMAL,
        COLLECTED,
        TIMED,
    }

    /// <summary>
    /// The world's own step sounds on its pavers, played instead of the character's when its legs
    /// allow it; none set means the character's own.
    /// </summary>
    [Serializable]
    public class PaverSounds
    {
        public RandomSoundCollection heelSounds;
        public RandomSoundCollection toeSounds;

        public bool HasCustom(Crack crack)
        {
            return heelSounds != null || toeSounds != null;
        }

        public void Preload(Crack crack)
        {
            RandomSoundCollectionHelper.PreloadNextClip(heelSounds);
            RandomSoundCollectionHelper.PreloadNextClip(toeSounds);
        }

        public void PlayHeel(Crack crack)
        {
            RandomSoundCollectionHelper.PlayNextSound(heelSounds, AudioMixerType.Foley);
        }

        public void PlayToe(Crack crack)
        {
            RandomSoundCollectionHelper.PlayNextSound(toeSounds, AudioMixerType.Foley);
        }
    }

    [Serializable]
    public class TimeOfDay
    {
        public LightingState settings;
    }

    [Serializable]
    public class Weather
    {
        public TimeOfDay midday;
    }

    public WorldType worldType;
    public TranslationReference title;
    public TranslationReference info;
    public TranslationReference unlockRequirement;
    // Total distance (Inventory.TotalDistanceReached) needed to unlock this world.
    public int unlockRequirementInsertNumber;
    public Mesh minimapMesh;
    public Vector3 minimapMeshOffset;

    public ComboType comboType;
    public ScoreType scoreType;
    public ReviveRule reviveRule = new ReviveRule();
    public bool AutoRevive;
    public int scoreStartDistance;
    public bool forceTutorialAtStart;

    public int chunkLength = 50;
    public int forceNumberOfChunksToLoad;
    public PersistentLevelChunkPlacer.Difficulty[] difficulties;
    public PersistentLevelChunkPlacer.EnvironmentType[] environments;
    public Weather[] weathers;

    public int checkpointLength = 50;
    public bool everIncreasingCheckpointSize;
    public int checkpointGoldCoinsAmount;
    public int checkpointNormalCoinsAmount;
    public bool allowSpeedCheckpoints;
    public bool showCheckpointGoalText;
    public AudioClip checkpointCompleteOverrideSound;
    public float[] incrementalSpeeds = { 1f };
    public AudioClip[] speedupSounds;

    public bool useCheckpointCameras;
    public float playerCameraTransitionDist = 1f;
    // Per-world camera offsets by index; empty falls back to Game's gameplay camera arrays.
    public Vector3[] cameraPositions;
    public Vector3[] cameraOffsets;

    public float maxStretchLength;
    public bool noOverStretchDeath;
    public bool noRedStepEffect;
    public bool noStepEffects;
    public float playerFrictionIfBellowGround;
    public PaverSounds paverSounds = new PaverSounds();

    public Vector3 characterDepthOffset;
    public GameObject characterStandLarge;
    public GameObject characterStandSmall;
    public int charaterRemoveCPOffset;
    public int minUpsellDistance;
    public int costumeUpsellMinCheckpointsToReach;
    public double costumeUpsellMinWaitTime;
    public bool allowOnesieUpsell;
    public double missionMinTimeToWait;
    public float deliveryTruckHeight;
    public float opponentPlayerOffset;

    static World[] s_worlds;

    public static World[] worlds
    {
        get
        {
            if (s_worlds == null)
            {
                var loaded = new List<World>();
                foreach (WorldType type in Enum.GetValues(typeof(WorldType)))
                {
                    var world = Resources.Load("Worlds/" + type) as World;
                    if (world != null)
                    {
                        loaded.Add(world);
                    }
                }
                s_worlds = loaded.ToArray();
            }
            return s_worlds;
        }
        set { s_worlds = value; }
    }

    /// <summary>
    /// The world of the selected type (Game.currentWorldType), or the saved selection before a
    /// Game exists.
    /// </summary>
    public static World Instance
    {
        get
        {
            var game = Game.Instance;
            return GetWorldForType(game != null ? game.currentWorldType : worlds[Utils.Mod(Inventory.Instance.SelectedWorldType.Value, worlds.Length)].worldType);
        }
    }

    /// <summary>
    /// Marker types (AllWorlds, RandomWorld) and missing worlds give the first world.
    /// </summary>
    public static World GetWorldForType(WorldType type)
    {
        var all = worlds;
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].worldType == type)
            {
                return all[i];
            }
        }
        return all.GetElementOrDefault(0);
    }

    public static int NumberOfUnlockedWorlds()
    {
        int count = 0;
        foreach (var world in worlds)
        {
            if (world.IsUnlocked())
            {
                count++;
            }
        }
        return count;
    }

    #region Saved progress
    InventoryItem GetItem(string key)
    {
        return Inventory.Instance.GetItem(worldType + "." + key);
    }

    public InventoryItem DistanceReachedBaseValue { get { return GetItem("DistanceReached"); } }
    public InventoryItem BestScore { get { return GetItem("BestScore"); } }
    public InventoryItem BestScoreWithoutRevive { get { return GetItem("BestScoreWithoutRevive"); } }
    public InventoryItem CostumeUpsellNextCheckpoint { get { return GetItem("CostumeUpsellNextCheckpoint"); } }
    public InventoryItem MissionDistance { get { return GetItem("MissionDistance"); } }

    // Nameless, so never saved: a loaded challenge runs from its own distance without touching the
    // world's saved progress.
    [NonSerialized]
    InventoryItem m_challengeDistanceReached = new InventoryItem();

    public InventoryItem DistanceReached
    {
        get
        {
            var game = Game.Instance;
            bool isLoadedChallengeWorld = game != null && game.IsChallengeLoaded && SteppyChallenges.currentChallengeInfo.world == this;
            return isLoadedChallengeWorld ? m_challengeDistanceReached : DistanceReachedBaseValue;
        }
    }

    public bool HasBeenSeen
    {
        get { return GetItem("HasBeenSeen").Bool; }
        set { GetItem("HasBeenSeen").Bool = value; }
    }
    #endregion

    /// <summary>
    /// Inventory.TotalDistanceReached is brought up to the sum of the distances reached in every
    /// world, so what is walked anywhere counts towards the next unlock.
    /// </summary>
    public bool IsUnlocked()
    {
        int total = 0;
        foreach (var world in worlds)
        {
            total += world.DistanceReachedBaseValue.Value;
        }
        return Inventory.Instance.TotalDistanceReached.SetMax(total) >= unlockRequirementInsertNumber;
    }

    public bool IsUnlockedOrIsCurrentChallengeWorld()
    {
        var challenge = SteppyChallenges.currentChallengeInfo;
        return IsUnlocked() || (challenge.IsValidChallenge && challenge.world == this);
    }

    /// <summary>
    /// Worlds open from the start are never shown as new.
    /// </summary>
    public bool ShouldShowNewIndicator
    {
        get { return unlockRequirementInsertNumber > 0 && IsUnlocked() && !HasBeenSeen; }
    }

    #region Checkpoints
    /// <summary>
    /// Fixed worlds have a checkpoint every checkpointLength (50 gives 0, 50, 100...); growing
    /// worlds have checkpoint n at the triangular number n(n+1)/2 (0, 1, 3, 6, 10...).
    /// </summary>
    public int GetLastCheckpointAtDistance(int distance)
    {
        if (everIncreasingCheckpointSize)
        {
            return Utils.GetSumOfAllNumbersUpToNumber(Utils.GetNumberThatIsForSumOfAllNumbersUpToNumber(distance));
        }
        return Utils.RoundedFloor(distance, checkpointLength);
    }

    public int GetNextCheckpointAtDistance(int distance)
    {
        if (everIncreasingCheckpointSize)
        {
            return Utils.GetSumOfAllNumbersUpToNumber(Utils.GetNumberThatIsForSumOfAllNumbersUpToNumber(distance) + 1);
        }
        return Utils.RoundedFloor(distance, checkpointLength) + checkpointLength;
    }

    public int LastCheckpointDistance
    {
        get { return GetLastCheckpointAtDistance(DistanceReached.Value); }
    }

    public int NextCheckpointDistance
    {
        get { return GetNextCheckpointAtDistance(DistanceReached.Value); }
    }

    /// <summary>
    /// Growing worlds count distance in cracks numbered from the level's start, so they always
    /// load from chunk 0; fixed worlds restart at the chunk holding the last checkpoint.
    /// </summary>
    public int LastCheckpointChunk
    {
        get { return everIncreasingCheckpointSize ? 0 : Utils.RoundedFloor(LastCheckpointDistance, chunkLength) / chunkLength; }
    }
    #endregion

    public Vector3 CamPos(int index)
    {
        return (cameraPositions.IsNullOrEmpty() ? Game.Instance.gameplayCameraPositions : cameraPositions).GetClampedElementOrDefault(index);
    }

    public Vector3 CamOffset(int index)
    {
        return (cameraOffsets.IsNullOrEmpty() ? Game.Instance.gameplayCameraOffsets : cameraOffsets).GetClampedElementOrDefault(index);
    }

    public void PlaySpeedupSound(int index, float volume)
    {
        Utils.PlayUI(speedupSounds.GetClampedElementOrDefault(index), volume);
    }
}
