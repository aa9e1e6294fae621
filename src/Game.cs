using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Rendering;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using SRDebugger;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Scene-wide controller; other code reaches it through Game.Instance, and much of its per-frame
/// state is read back through properties rather than stored.
/// </summary>
public class Game : MonoBehaviour
{
    public const int CurrentBuildVersion = 2;

    public Transform rootTransform;

    public float roadHeight = -0.16f;
    public GameObject preGamePlatform;

    public ScorePopup scorePopupPrefab;
    /// <summary>
    /// Static, so every Game instance shares one popup pool; InstantiateScorePopup creates it
    /// lazily from the prefab's PoolableAsset on first use.
    /// </summary>
    public static AssetPool scorePopupPool = null;

    public Transform skySphere;
    public PoolableAsset sparklePoolable;
    /// <summary>
    /// Filled in Awake from sparklePoolable; UpdateCoins takes sparkle instances from it while
    /// coins fly.
    /// </summary>
    AssetPool sparklePool;

    public PersistentLevelChunkPlacer levelChunks;
    public OtherPlayers otherPlayers;

    public FontRenderer buildVersion;

    public Transform coinMesh_PostLaunch;
    public Transform coinMesh_MainMenu;
    /// <summary>
    /// Holds one entry per distinct coin value; AddCollectedCoins reuses the first entry whose
    /// valuePerCoin matches and appends a new one otherwise, and UpdateCoins removes coins as they
    /// arrive.
    /// </summary>
    public List<CoinCollection> coinCollections = new List<CoinCollection>();

    /// <summary>
    /// A group of flying coins that share a mesh and a value; a null coinMesh makes UpdateCoins
    /// fall back to the shared coin mesh from GlobalReferences.
    /// </summary>
    public class CoinCollection
    {
        public Mesh coinMesh;
        public int valuePerCoin = 1;
        public List<Coin> coins = new List<Coin>();
    }

    /// <summary>
    /// Kept ordered so presents still flying come first and finished ones sit at the end;
    /// UpdatePresents stops at the first finished entry and AddHolidayPresents recycles from the
    /// tail.
    /// </summary>
    public List<Present> presentCollection = new List<Present>();

    public PerGameStats thisGame = new PerGameStats();

    [NonSerialized]
    public float unscaledTimeOfLevelLoad;
    [NonSerialized]
    public float unscaledTimeOfReset = float.MaxValue;

    /// <summary>
    /// Cached so Update rewrites the physics layer matrix for the player only when the desired
    /// collision state changes (or on the very first frame).
    /// </summary>
    bool playerWasCollidingWithOtherLayers = false;

    public MeshButton restorePurchasesButton;
    public MeshButton privacyPolicyButton;

    public static bool IsDemo
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Returns 0 while the reset time still holds its MaxValue sentinel, and never goes negative;
    /// for example, a reset stamped at 12.0 read at 14.5 gives 2.5.
    /// </summary>
    public float unscaledTimeSinceReset
    {
        get
        {
            float now = unscaledTime;
            if (unscaledTimeOfReset == float.MaxValue)
                return 0f;

            return Utils.Max(now - unscaledTimeOfReset, 0f);
        }
    }

    /// <summary>
    /// Only ever extends the block: a call for 1s at time 10 followed by one for 0.2s at time 10.5
    /// keeps input blocked until 11, not 10.7. Zero or negative durations are ignored.
    /// </summary>
    public void DisableInputForTime(float forTime)
    {
        if (forTime > 0f)
        {
            blockInputUntilTime = Utils.Max(blockInputUntilTime, Game.unscaledTime + forTime);
        }
    }

    /// <summary>
    /// Static and shared by every caller of DisableInputForTime, measured on the debug-scaled
    /// unscaledTime clock.
    /// </summary>
    static float blockInputUntilTime = 0f;
    /// <summary>
    /// Input is blocked while the timed block is running or while MainButtons reports processing
    /// that needs accepting or rejecting; IsInputHeld and the Escape handling in Update both
    /// consult it.
    /// </summary>
    public static bool BlockInput
    {
        get
        {
            if (Game.unscaledTime < Game.blockInputUntilTime)
                return true;

            // Block input if there are buttons popped up that need to be accepted or rejected
            return MainButtons.ProcessingShouldBeVisible();
        }
    }

    /// <summary>
    /// Takes a popup from the shared pool, places and faces it for the current view, and styles its
    /// FontRenderer so the number shows in the combo's colour.
    /// </summary>
    public ScorePopup InstantiateScorePopup(Vector3 pos, int score, int comboNumber)
    {
        if (scorePopupPool == null)
        {
            PoolableAsset poolable = scorePopupPrefab.GetComponent<PoolableAsset>();
            scorePopupPool = AssetPool.GetOrCreateAssetPoolForAsset(poolable);
        }

        AssetPool pool = scorePopupPool;

        ScorePopup scorePopup = pool.InstantiateNewPoolableAsset().GetComponent<ScorePopup>();
        // Detaches the pooled object so it lives at the scene root, with worldPositionStays false,
        // before StartPopup positions it.
        scorePopup.transform.SetParent(null, false);
        scorePopup.StartPopup(pos, score);
        // First-person view tilts the popup 45 degrees about x; the side view turns it -90 degrees
        // about y to face the side-on camera.
        scorePopup.transform.eulerAngles = IsFirstPerson ? new Vector3(45f, 0f, 0f) : new Vector3(0f, -90f, 0f);

        var writer = scorePopup.GetComponent<FontRenderer>();
        writer.numberToInsert = score;
        writer.translationKey = Strings.ComboPointsFormat;
        writer.fontSize = IsFirstPerson ? 0.25f : 0.5f;
        // GetColorForCombo indexes comboColorCycle with combo - 1, so combo 1 takes the first
        // colour.
        Color cycleColor = GetColorForCombo(comboNumber);
        // Text colour sits halfway between the combo colour and white.
        writer.color = Color.Lerp(cycleColor, Color.white, 0.5f);
        // The lerp factor here is the 0.75 presentTimeToFly constant, so the outline ends up three
        // quarters of the way from the combo colour to black.
        writer.outlineColor = Color.Lerp(cycleColor, Color.black, presentTimeToFly);

        scorePopup.gameObject.SetActive(true);
        return scorePopup;
    }

    /// <summary>
    /// Width over height, for example 1920x1080 gives about 1.78; the debug option forces portrait
    /// 9/16 = 0.5625 regardless of the screen.
    /// </summary>
    public static float aspectRatio
    {
        get
        {
            if (DebugOptions.Force_9x16_AspectRatio)
                return 9f / 16f;
            
            return ((float)Screen.width) / Screen.height;
        }
    }

    /// <summary>
    /// Lazily found with FindObjectOfType the first time it is read before Awake has run; Awake
    /// overwrites it with this object.
    /// </summary>
    public static Game Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<Game>();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Prefers the scene's own EventSystem once a Game instance exists, otherwise falls back to
    /// whatever EventSystem.current is.
    /// </summary>
    public static EventSystem eventSystem
    {
        get
        {
            return s_instance != null ? s_instance.mainEventSystem : EventSystem.current;
        }
    }

    /// <summary>
    /// Value of coins still in flight, not of coins already banked; for example, three coins in a
    /// value-1 collection plus two in a value-5 collection gives 13.
    /// </summary>
    public int transientCollectedCoinValue
    {
        get
        {
            int total = 0;
            for (int i = 0; i < coinCollections.Count; ++i)
            {
                total += coinCollections[i].valuePerCoin * coinCollections[i].coins.Count;
            }
            return total;
        }
    }

    /// <summary>
    /// Counts coin objects regardless of value, so the example above gives 5.
    /// </summary>
    public int totalNumberOfTransientCollectedCoinEntities
    {
        get
        {
            int total = 0;
            for (int i = 0; i < coinCollections.Count; ++i)
            {
                total += coinCollections[i].coins.Count;
            }
            return total;
        }
    }

    public static int LengthPerChunk
    {
        get
        {
            return World.Instance.chunkLength;
        }
    }

    /// <summary>
    /// The background stops drawing once the sticker editor is more than halfway in, which also
    /// removes gameplay and skybox layers from the camera's culling mask in Update.
    /// </summary>
    public bool DontDrawBackground
    {
        get
        {
            return stickerEditorMenuAmount > 0.5f || DebugOptions.ForceDontDrawBackground;
        }
    }

    /// <summary>
    /// Records the start of the slowdown so slowdownEffectTimeScale can evaluate timeSlowdownCurve
    /// from it, and applies desiredTimeScale at once instead of waiting for the next Update.
    /// </summary>
    public void DoTimeSlowdown()
    {
        timeSlowdownStartingAtTime = unscaledTime;
        Time.timeScale = desiredTimeScale;
    }

    public Animation bootupAnimation;
    public Animation countdownAnimation;

    public LagToTransform cameraMover;
    public LagToTransform logoMover;

    /// <summary>
    /// Indexed by combo number minus one through GetClampedElementOrDefault.
    /// </summary>
    public Color[] comboColorCycle;

    public GameObject youDied;

    public Ground mainPlayerGround;
    public Ground opponentPlayerGround;

    public Score score;
    public MissionDisplay missionDisplay;

    public Image screenFade;

    public Transform worldStuff;
    public Transform settingsStuff;

    public GameObject settingsMenuCanvas;
    public GameObject settingsLanguageCanvas;

    public GameObject settingsCreditsBack;
    public GameObject settingsCreditsNames;
    public GameObject settingsCreditsStuff;

    public GameObject inputBlocker;
    public MainButtons mainButtons;
    public EventSystem mainEventSystem;
    public CharacterTurnTable characterTurnTable;
    public WorldSelectMenu worldSelectMenu;
    public StickerEditorMenu stickerEditorMenu;
    public BadgeSelectMenu badgeSelectMenu;
    public CharacterLauncherMachine launcherMachine;
    public ChallengePrepareMenu challengePrepareMenu;
    public Transform carsRoot;
    private Transform launchModeGround;

    public AnimationCurve backFootPickupCurve;

    public BiPed.MovementProperties movementProperties;

    public PlayMusicWithSteps music;

    public MeshButton activateButtonNextUpdate;

    public float playerFadeAmount;

    public Vector3[] gameplayCameraPositions;
    public Vector3[] gameplayCameraOffsets;

    public Vector3 settingsCameraPositionOffset;

    public Quaternion settingsCameraRotationOffset;

    public Vector3 creditsCameraPositionOffset;

    public Vector3 creditsCameraLookatOffset;

    public Vector3 preGameCameraPosition;

    public Vector3 preGameCameraLookat;

    public Vector3 launcherSelectCameraPosition;
    public Vector3 launcherSelectCameraLookat;

    public Vector3 startupCameraPosition;
    public Vector3 startupCameraLookDir = UnityEngine.Vector3.left;
    public Quaternion startupCameraRotationOffset = Quaternion.identity;
    /// <summary>
    /// Starts true; Update sets IsInStartupCamera to false once bootupAnimation has been destroyed
    /// or was never assigned.
    /// </summary>
    bool m_IsInStartupCamera = true;

    public float cameraDrag;
    public float cameraAcceleration;

    /// <summary>
    /// Timing fields are compared against the biped's unscaledTimeSinceDeath in
    /// DesiredCameraPositioning; the drag and acceleration pairs are handed to the camera's
    /// LagToTransform for the zoomed-in and zoomed-out phases of the death camera.
    /// </summary>
    [Serializable]
    public struct DeathCamera
    {
        public float zoomOutAtTime;
        public float shakeDoneAtTime;
        public float fieldOfView;
        public Vector3 shakeSize;
        public float dragWhenZoomedIn;
        public float accelerationWhenZoomedOut;
        public float dragWhenZoomingOut;
        public float accelerationWhenZoomingOut;

        public float distanceFromHead;
        public Quaternion rotationOffset;
        public float rotationOffsetStartTime;
        public float rotationOffsetEndTime;
    }

    /// <summary>
    /// Only the lag settings get code defaults; the timing, field-of-view and shake values come
    /// from serialized data.
    /// </summary>
    public DeathCamera deathCamera = new DeathCamera
    {
        dragWhenZoomedIn = 0.6f,
        accelerationWhenZoomedOut = 15f,
        dragWhenZoomingOut = 0.85f,
        accelerationWhenZoomingOut = 3f
    };

    public Quaternion gameplayRotationOffset = Quaternion.identity;

    /// <summary>
    /// Scales the settings and credits camera offsets in DesiredCameraPositioning; the main menu
    /// offset along z is added unscaled.
    /// </summary>
    public float cameraDistanceScale = 1f;

    /// <summary>
    /// float.MinValue means no override; code elsewhere treats any value above -10 as an active
    /// override of the main menu camera's z offset.
    /// </summary>
    float overridenMainMenuCameraZOffset = float.MinValue;

    public enum Leaderboard
    {
        Scores = 0,
        DistanceReached,
    };

    public Vector3 pauseMenuHeadCameraLookatOffset;
    public Vector3 pauseMenuHeadCameraPositionOffset;

    [NonSerialized]
    public bool playerHasDiedThisRound = false;

    /// <summary>
    /// Starts at -100 so timeSincePlayerLastDied is already large before the first death of the
    /// session.
    /// </summary>
    [NonSerialized]
    public float playerLastDiedAtTime = -100f;

    /// <summary>
    /// Guards GameEnded so leaderboard submission and analytics happen once per run; GameStarted
    /// and ReloadScene clear it.
    /// </summary>
    [NonSerialized]
    bool m_hasEndedGame = false;

    /// <summary>
    /// Runs before any Start, so the instance, time scale and camera callbacks are in place before
    /// other objects query Game.
    /// </summary>
    void Awake()
    {
        if (countdownAnimation != null)
            countdownAnimation.gameObject.SetActive(false);

        characterSpawnOffsetInChunk = 0f;

        // Update later re-applies the rate chosen from the low-power and half-rate flags.
        Application.targetFrameRate = 60;

        // Set before the rest of Awake so any Game.Instance read during the remaining setup
        // returns this object.
        s_instance = this;
        Time.timeScale = desiredTimeScale;
     
        youDied.SetActive(false);

        // The camera mover calls back each update to ask for its target pose and notifies
        // CameraTransformUpdated after moving, which keeps the sky sphere and front-of-camera
        // components in step.
        cameraMover.callback = DesiredCameraPositioning;
        cameraMover.onTransformChanged = CameraTransformUpdated;

        if (logoMover != null)
        {
            logoMover.callback = DesiredLogoPositioning;
            logoMover.onTransformChanged = LogoTransformUpdated;
        }

        // Starting in the startup camera begins the transition-out amount at 0 so
        // IsDoingStartupOrTransitionOut stays true until Update has eased it up to 1.
        if (IsInStartupCamera)
        {
            startupCameraTransitionOutAmount = 0f;
        }
        else
        {
            startupCameraTransitionOutAmount = 1f;
        }

        Achievements.Instance.CheckAchievements();

        // Utils.Mod wraps the saved world index into the range of World.worlds before the world
        // type is read from it.
        currentWorldType = World.worlds[Utils.Mod(Inventory.Instance.SelectedWorldType.Value, World.worlds.Length)].worldType;
        WorldType checkTypeUnlocked = currentWorldType;

        // NewModeSwitch may replace the world type through the ref argument; if it does, the
        // choice is saved back as that world's index in World.worlds.
        if (Unlockable.NewModeSwitch(ref checkTypeUnlocked))
        {
            currentWorldType = checkTypeUnlocked;
            Inventory.Instance.SelectedWorldType.Value = Array.FindIndex(World.worlds, x => x.worldType == currentWorldType);
        }
        int lastCheckpointChunk = World.Instance.LastCheckpointChunk;
        // World distance at the scene origin; for example, checkpoint chunk 3 with chunks 100 long
        // puts the origin at distance 300, which GetDistanceForWorldPosition then adds to z.
        distanceReachedAtStartScene = (lastCheckpointChunk) * Game.LengthPerChunk;

        // Rebases the chunk placer on the checkpoint chunk; the false argument is the same flag
        // ReloadScene passes as worldTypeChanged.
        levelChunks.SetBaseChunkIndex(lastCheckpointChunk, false);

        // Builds a large invisible floor used while the launcher menu is in; Update moves it under
        // the launcher machine and enables it only past the halfway mark.
        GameObject launchModeGroundOb = new GameObject("LaunchModeGround");
        launchModeGroundOb.transform.SetParent(this.transform);
        var collider = Utils.GetOrCreateComponent<UnityEngine.BoxCollider>(launchModeGroundOb);
        // Unity creates a BoxCollider on an empty object with unit size, so the -0.5 centre offset
        // puts the box's top face at the object's own height; the 0.4 z offset shifts it forward
        // along the scaled length.
        collider.center = new Vector3(0f, -0.5f, 0.4f);
        launchModeGroundOb.layer = (int)Layers.Default;
        launchModeGround = launchModeGroundOb.transform;
        // After scaling, the box is 50 units wide and tall and 5000 long, with its top still level
        // with launchModeGround.position.
        launchModeGround.localScale = new Vector3(50f, 50f, 5000f);

        sparklePool = AssetPool.GetOrCreateAssetPoolForAsset(sparklePoolable);

        buildVersion.SetActualText(Application.version);

        if (bootupAnimation != null)
        {
            bootupAnimation.gameObject.SetActive(true);
        }

        inputBlocker.SetActive(false);

        // Makes useLowResShadows true, so Update picks quality level 1 unless shadows are
        // disallowed.
        m_useLowResShadows = true;

        // Restoring purchases is only offered where the store supports it (see Inventory.RestorePurchases).
        if(restorePurchasesButton != null && Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer)
        {
            restorePurchasesButton.gameObject.SetActive(false);
        }

        // FindGameObjectsWithTag returns only active objects; with IsDemo false, demo-only objects
        // are switched off and full-version objects stay on.
        var demoOnly = GameObject.FindGameObjectsWithTag("DemoBuildOnly");
        for(int i = 0; i < demoOnly.Length; ++i)
        {
            demoOnly[i].SetActive(IsDemo);
        }

        var notDemoOnly = GameObject.FindGameObjectsWithTag("FullVersionOnly");
        for(int i = 0; i < notDemoOnly.Length; ++i)
        {
            notDemoOnly[i].SetActive(!IsDemo);
        }

        if (bootupAnimation != null)
        {
            // The startup icon is enlarged tenfold before its animation plays.
            Transform iconTransform = bootupAnimation.transform.FindDirectChild("Icon");
            if (iconTransform != null)
            {
                iconTransform.localScale = Vector3.one * 10f;
            }
        }
    }

    /// <summary>
    /// Floors the z position and adds the scene's starting distance; with a start of 300, z 12.7
    /// gives 312 and z -0.5 gives 299.
    /// </summary>
    public int GetDistanceForWorldPosition(float zPos)
    {
        return distanceReachedAtStartScene + Mathf.FloorToInt(zPos);
    }

    /// <summary>
    /// Inverse of GetDistanceForWorldPosition without the floor: distance 312 with a start of 300
    /// maps to z 12.
    /// </summary>
    public float GetWorldFromDistance(int distance)
    {
        return distance - distanceReachedAtStartScene;
    }

    /// <summary>
    /// Worlds with growing checkpoints are not evenly spaced, so the matching crack on the player's
    /// ground (its index offset by 1024) gives the exact position; if no such crack exists yet, it
    /// falls back to the linear mapping.
    /// </summary>
    public float GetWorldPositionForDistanceReached(int distanceReached)
    {
        if (World.Instance.everIncreasingCheckpointSize)
        {
            Crack crack = mainPlayerGround.FindCrackWithIndex(distanceReached + 1024);
            if (crack != null)
            {
                return crack.maxPos;
            }
        }

        return GetWorldFromDistance(distanceReached);
    }

    /// <summary>
    /// Runs from ReloadScene and every Update, but only until a position is found; in
    /// growing-checkpoint worlds the checkpoint crack may not exist until its chunk is built, so
    /// the search is retried each frame.
    /// </summary>
    void UpdateSpawnOffset()
    {
        float zOffset = 0f;

        if (!hasFoundCorrectSpawnPos)
        {
            if (World.Instance.everIncreasingCheckpointSize)
            {
                Crack spawnCrack = mainPlayerGround.FindCrackWithIndex(World.Instance.LastCheckpointDistance + 1024);
                if (spawnCrack != null)
                {
                    // Spawns 0.2 units past the far edge of the checkpoint crack.
                    zOffset = spawnCrack.maxPos + 0.2f;
                    hasFoundCorrectSpawnPos = true;
                }
            }
            else
            {
                // In evenly spaced worlds the spawn is the checkpoint distance relative to the
                // scene start; for example, checkpoint 500 with a start of 300 gives z 200.
                zOffset = World.Instance.LastCheckpointDistance - distanceReachedAtStartScene;
                hasFoundCorrectSpawnPos = true;
            }

            characterSpawnOffsetInChunk = zOffset;
        }
    }

    /// <summary>
    /// Holds the previous run's IsChallengeLoaded, so ReloadScene can tell when play switches into
    /// or out of a challenge.
    /// </summary>
    public bool WasChallengeLoaded { get; private set; }
    public bool IsChallengeLoaded { get; private set; }
    /// <summary>
    /// Resets the run and rebases the world on the current checkpoint: objects are moved back by
    /// the distance travelled, the chunk placer and ground cracks are reset, and per-run counters,
    /// timers and stats are cleared. Play can then restart without loading a new scene.
    /// </summary>
    public void ReloadScene()
    {
        playerHasDiedThisRound = false;
        m_hasEndedGame = false;

        // Clears a challenge that has already been played, so currentChallengeInfo below only
        // holds one still to be played.
        SteppyChallenges.ClearChallengeIfHasBeenPerformedIn();
        var challengeInfo = SteppyChallenges.currentChallengeInfo;

        bool worldTypeChanged = false;

        WasChallengeLoaded = IsChallengeLoaded;
        IsChallengeLoaded = challengeInfo.IsValidChallenge;

        m_hasEndedGame = false;
        var prevWorld = World.GetWorldForType(currentWorldType);
        // A pending challenge forces its own world and starting distance and marks the world as
        // changed so the chunk placer rebuilds.
        if (challengeInfo.IsValidChallenge)
        {
            worldTypeChanged = true;
            currentWorldType = challengeInfo.world.worldType;
            challengeInfo.world.DistanceReached.Value = challengeInfo.startingDistance;
        }
        else
        {
            currentWorldType = World.worlds[Utils.Mod(Inventory.Instance.SelectedWorldType.Value, World.worlds.Length)].worldType;
        }

        // Leaving or entering a challenge also counts as a world change for the chunk placer.
        if (WasChallengeLoaded != IsChallengeLoaded)
        {
            worldTypeChanged = true;
        }

        var world = World.GetWorldForType(currentWorldType);

        ++numGamesSinceStartup;
        ++numGamesSinceLoadedMode;
        startedInputRecordingAtFixedFrame = 0;
        startedInputPlaybackAtFixedFrame = 0;

        currentSpeedupIndex = 0;

        // Restoring the sentinel makes Update re-stamp the reset time, and possibly show the
        // countdown, when gameplay next begins.
        unscaledTimeOfReset = float.MaxValue;
        unscaledTimeOfLevelLoad = unscaledTime;

        int lastCheckpointChunk = world.LastCheckpointChunk;
        // Example: checkpoint chunk 5 with chunks 100 long gives 500.
        int lastCheckpointDistance = lastCheckpointChunk * World.Instance.chunkLength;

        // Moves objects back by the distance travelled since the last rebase; with a start of 300
        // and a new checkpoint at 500 the offset is (0, 0, -200), which puts the new checkpoint
        // near z 0.
        Vector3 offsetWorldPositions = (-Vector3.forward) * (lastCheckpointDistance - distanceReachedAtStartScene);

        // A different world is laid out from scratch, so nothing is shifted and the per-mode game
        // counter restarts.
        if (prevWorld != world)
        {
            offsetWorldPositions = Vector3.zero;
            numGamesSinceLoadedMode = 0;
        }

        // The camera is only shifted when no selection menu is showing, because those menus place
        // the camera themselves.
        if (Game.Instance.characterSelectMenuAmount <= 0f &&
            Game.Instance.worldSelectMenuAmount <= 0f &&
            Game.Instance.challengePrepareMenuAmount <= 0f)
        {
            MainCamera.InstanceTransform.position += offsetWorldPositions;
        }
        // Must be updated after the offset above is computed, since the offset depends on the old
        // value.
        distanceReachedAtStartScene = lastCheckpointDistance;

        Time.timeScale = 1f;

        TaggedAssets.Instance.ClearAssets();

        RandomisedLevelComponent.ClearTopLevelSeed();

        levelChunks.SetBaseChunkIndex(lastCheckpointChunk, worldTypeChanged);

        // Cars live under carsRoot and are shifted by the same offset so they keep their place
        // relative to the rebased road.
        foreach (Transform child in For.EachChildTransform(carsRoot))
        {
            child.position += offsetWorldPositions;
        }

        mainPlayerGround.ResetCracks();
        opponentPlayerGround.ResetCracks();

        // Clearing the flag lets UpdateSpawnOffset search again for the new checkpoint.
        hasFoundCorrectSpawnPos = false;

        UpdateSpawnOffset();

        hasChosenCamera = false;

        characterTurnTable.Reload();
        // Keeps the world select menu level with the new spawn point.
        worldSelectMenu.transform.position = Vector3.forward * characterSpawnOffsetInChunk;
        
        if (MainButtons.Instance.gameplayRecorder != null)
        {
            MainButtons.Instance.gameplayRecorder.ResetRecorder();
        }

        if (otherPlayers != null)
        {
            otherPlayers.Offset(offsetWorldPositions);
        }

        // Each static helper receives the same offset so objects it manages stay aligned with the
        // shifted world.
        OnesieUpsell.ResetScene(offsetWorldPositions);
        MissionStand.ResetScene(offsetWorldPositions, true);
        CostumeUpsell.ResetScene(offsetWorldPositions, true);
        ObstacleObject.ResetScene(offsetWorldPositions);

        ++s_sceneReloads;

        // Drops any opponent-follow override so desiredMainMenuCameraZOffset goes back to
        // following the player.
        overridenMainMenuCameraZOffset = float.MinValue;

        // World select and challenge prepare snap the menu camera offset to its target; otherwise
        // the offset is shifted with the world so the camera does not appear to jump.
        if (IsInWorldSelect || IsInChallengePrepare)
        {
            mainMenuCameraZOffset = desiredMainMenuCameraZOffset;
        }
        else
        {
            mainMenuCameraZOffset += offsetWorldPositions.z;
        }

        LightingSettings.Instance.OffsetEffects(offsetWorldPositions);
        // Front-of-camera components are refreshed immediately so they do not lag a frame behind
        // the moved camera.
        UpdatePositionInFrontOfCameraComponents();

        thisGame.Reset();

        if (countdownAnimation != null)
            countdownAnimation.gameObject.SetActive(false);
    }

    /// <summary>
    /// Compared with the desired rate in Update to decide when to re-apply
    /// Application.targetFrameRate.
    /// </summary>
    int lastSetTargetFramerate;

    /// <summary>
    /// Counts reloads across the whole session, since it is static.
    /// </summary>
    static int s_sceneReloads = 0;

    bool hasFoundCorrectSpawnPos = false;

    bool m_forceHalfFrameRate = false;
    bool m_runAtHalfFrameRateInLowPowerMode = false;
    bool m_dontAllowShadows = false;
    bool m_useLowResShadows = false;
    bool m_useLessShadows = false;

    /// <summary>
    /// Finger IDs of touches that began outside the UI and have not ended; IsInputHeld treats any
    /// entry as a held input on touch devices.
    /// </summary>
    List<int> touchesInUse = new List<int>();

    /// <summary>
    /// Raised by InputDown and lowered by InputUp; both InputUp and Update reset it to 0 when no
    /// touch or left mouse button is down, so unmatched calls cannot leave it stuck.
    /// </summary>
    int inputsDown = 0;
    /// <summary>
    /// Starts at 1 and only increases, so a recording or playback start frame taken from it is
    /// never 0; 0 therefore means not recording or not playing back.
    /// </summary>
    int fixedFrameCount = 1;
    /// <summary>
    /// Frames since startup; the first frame (0) forces the physics layer setup, and IsInputHeld
    /// ignores real input until more than 3 frames have passed.
    /// </summary>
    int frames = 0;
    /// <summary>
    /// Set for one frame when Escape was pressed but none of dismiss, unpause, quit or pause
    /// applied, so other code can react to it.
    /// </summary>
    public bool escapePressed { get; private set; }

    /// <summary>
    /// Refreshed every paused frame and on entering or leaving pause; desiredTimeScale ramps time
    /// back in from this moment.
    /// </summary>
    public float lastPausedAtUnscaledTime { get; private set; }

    public void InputDown()
    {
        inputsDown++;
    }

    public void InputUp()
    {
        inputsDown--;
        if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            inputsDown = 0;
    }

    [NonSerialized]
    public bool shouldRenderWithCutout = false;
    [NonSerialized]
    public RenderTexture cuttoutMaskTexture;
    [NonSerialized]
    public RenderTexture cuttoutMaskTextureB;

    float headCutoutAlpha = 0f;

    /// <summary>
    /// True when gameplay input should count as held: recorded playback takes priority, then (after
    /// the first three frames and unless the debug panel is open) touches that began outside the
    /// UI, or the left mouse button off the UI, and finally Space without Left Shift. Always false
    /// while an in-game menu is showing or input is blocked.
    /// </summary>
    public bool IsInputHeld
    {
        get
        {
            if (this.inGameMenuState == InGameMenuState.None)
            {
                if (Game.BlockInput == false)
                {
                    // During playback, the recorded frame is chosen by fixed frames elapsed since
                    // playback began; past the end of the recording GetElementOrDefault supplies
                    // the default, so playback input is then only on if a live input is held.
                    if (startedInputPlaybackAtFixedFrame > 0 &&
                        !HasPlayerDied &&
                        recordedInputFrames.GetElementOrDefault(fixedFrameCount - startedInputPlaybackAtFixedFrame))
                        return true;

                    if (frames > 3)
                    {
                        // Input is ignored while the debug panel is visible, so taps on it do not
                        // move the character.
                        if (SRDebugger.Settings.Instance.IsEnabled && SRDebug.Instance.IsDebugPanelVisible)
                            return false;

                        // On touch devices the mouse button is not consulted; only tracked touches
                        // count, and otherwise the check falls through to the keyboard.
                        if (Input.touchSupported)
                        {
                            if (touchesInUse.Count > 0)
                            {
                                return true;
                            }
                        }
                        else if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
                        {
                            return true;
                        }

                        return !Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.Space);
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Runs after every Awake, so services such as the inventory and challenges are initialised
    /// once all scene objects exist.
    /// </summary>
    void Start()
    {
        UTNotifications.Manager.Instance.Initialize(true, 0, false);

        CoroutineUtil.InitInstance();

        GlobalReferences.Instance.RestoreCharactersRarities();
        characterTurnTable.Initialise();

        //Kick off the IAP so that the currency is set.
        Inventory.Instance.InitPurchasing();

        SteppyChallenges.Initialise();

        SteppyRewards.Initialise(); 

        // Treating the level as fully back on the first frame means the first change away from
        // fully back triggers the world-entry spawns in Update.
        wasLevelFullyBackLastFrame = true;
        checkEnterWorldSpawns = false;


        SteppyAds.Initialise();
    }

    /// <summary>
    /// Coroutine that loads the CharacterResource asset from Resources without blocking and
    /// instantiates it once the request completes.
    /// </summary>
    public IEnumerator LoadCharacterAsync()
    {
        ResourceRequest loader = Resources.LoadAsync("CharacterResource");

        yield return loader;


        var instance = Instantiate(loader.asset);
    }

    /// <summary>
    /// The eight corners of a unit cube centred on the origin; CouldSomethingBeInsideBox scales and
    /// rotates them into the box being tested.
    /// </summary>
    private static Vector3[] boxVerts = new Vector3[]
        { 
            new Vector3(-1,-1,-1), new Vector3(-1,1,-1), new Vector3(-1,-1,1), new Vector3(-1,1,1),
            new Vector3(1,-1,-1), new Vector3(1,1,-1), new Vector3(1,-1,1), new Vector3(1,1,1) };
    /// <summary>
    /// Shared result buffer for the overlap query, so the check allocates nothing; it holds at most
    /// 128 colliders.
    /// </summary>
    private static Collider[] nonAllocColliderResults = new Collider[128];

    /// <summary>
    /// A cheap broad-phase test: it builds the axis-aligned bounds of a rotated box, gathers
    /// colliders in a sphere that encloses those bounds, and returns true as soon as any collider's
    /// bounds overlap them. A true result means something might be inside, not that it certainly
    /// is.
    /// </summary>
    public static bool CouldSomethingBeInsideBox(Vector3 pos, Vector3 halfExtents, Quaternion rotation, int layerMask)
    {
        // pre collision check for physics callbacks (much faster)
        Bounds bounds = new Bounds(pos, Vector3.zero);

        // Each corner is scaled by the half extents, rotated and moved to pos, then grown into the
        // bounds; because the bounds start as a zero-size box at pos, the centre is always
        // included.
        foreach (Vector3 vert in Game.boxVerts)
        {
            Vector3 transformedVert = (rotation * Vector3.Scale(vert, halfExtents)) + pos;
            bounds.max = Vector3.Max(bounds.max, transformedVert);
            bounds.min = Vector3.Min(bounds.min, transformedVert);
        }

        Vector3 boundsCenter = bounds.center;
        // The distance from the centre to the max corner is half the diagonal, so the sphere fully
        // encloses the bounds; for example, bounds of size (2, 2, 2) give a radius of about 1.73.
        float boundsRange = (Vector3.Distance(boundsCenter, bounds.max));

        int numHits = Physics.OverlapSphereNonAlloc(boundsCenter, boundsRange, Game.nonAllocColliderResults, layerMask);
        for (int i = 0; i < numHits; ++i)
        {
            if (bounds.Intersects(Game.nonAllocColliderResults[i].bounds))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws a soft circular hole into the cutout mask over a world-space sphere, but only when
    /// something could lie between the camera and that sphere. It returns whether such a blocker
    /// was found.
    /// </summary>
    bool AddCuttoutHole (Vector3 position, float radius)
    {
        float intensity = 1f;
        if (intensity <= 0f || radius <= 0f)
            return false;

        var camPos = MainCamera.InstanceTransform.position;
        float aspect = MainCamera.Instance.aspect;

        var sphereCenter = position;

        // Do a pre pass just based on bounds for either the picking sphere
        var camToPos = camPos - sphereCenter;
        // Tests a box stretched from the camera to the sphere: half extents are the radius across
        // and half the camera distance along, centred at the midpoint and aimed along the
        // camera-to-sphere line. Only cuttable, car and wheel layers count as blockers.
        bool intersectsSomething = CouldSomethingBeInsideBox((camPos + sphereCenter) * 0.5f, 
            new Vector3(radius, radius, camToPos.magnitude * 0.5f), Quaternion.LookRotation(camToPos), 
            Layers.Cuttable.Mask | Layers.Car.Mask | Layers.Car_Wheel.Mask);
        if (intersectsSomething)
        {
            CutHoleIfInFrontOfCamera.lastIntersectionAtTime = Game.unscaledTime;
            var screenSpaceCenter = MainCamera.Instance.WorldToScreenPoint(position);
            var screenRight = MainCamera.Instance.WorldToScreenPoint(position + MainCamera.InstanceTransform.right * radius);
            var screenLeft = MainCamera.Instance.WorldToScreenPoint(position - MainCamera.InstanceTransform.right * radius);
            // Projects points one radius to the camera's left and right and takes the larger pixel
            // offset as the on-screen radius, so perspective sizes the hole correctly.
            float screenSpaceRadius = Mathf.Max(Utils.Abs(screenRight.x - screenSpaceCenter.x), Utils.Abs(screenLeft.x - screenSpaceCenter.x));

            Rect rect = Rect.MinMaxRect(
                screenSpaceCenter.x - screenSpaceRadius,
                screenSpaceCenter.y - screenSpaceRadius,
                screenSpaceCenter.x + screenSpaceRadius,
                screenSpaceCenter.y + screenSpaceRadius);

            intensity *= 1f;

            // The tint is set for this draw only and reset to white afterwards, so later users of
            // the shared material are unaffected.
            GlobalReferences.Instance.cuttoutCircleMaskMaterial.SetColor("_TintColor", new Color(intensity, intensity, intensity, 1f));
            Graphics.DrawTexture(rect, GlobalReferences.Instance.cuttoutCircleMask, GlobalReferences.Instance.cuttoutCircleMaskMaterial);
            GlobalReferences.Instance.cuttoutCircleMaskMaterial.SetColor("_TintColor", Color.white);

            shouldRenderWithCutout = true;
        }

        return intersectsSomething;
    }

    /// <summary>
    /// Renders the mask that lets the player be seen through blocking geometry. The
    /// quarter-resolution single-channel texture is recreated whenever the camera size changes,
    /// cleared to black, and given one hole that covers the whole biped; the result is then handed
    /// to GlobalReferences.
    /// </summary>
    void UpdateCuttout()
    {
        // Quarter resolution per side: a 1920x1080 camera gives a 480x270 mask.
        int desiredPixelWidth = (int)(MainCamera.Instance.pixelWidth * 0.25f);
        int desiredPixelHeight = (int)(MainCamera.Instance.pixelHeight * 0.25f);

        shouldRenderWithCutout = false;

        if (cuttoutMaskTexture != null)
        {
            if (cuttoutMaskTexture.width != desiredPixelWidth || cuttoutMaskTexture.height != desiredPixelHeight)
            {
                Destroy(cuttoutMaskTexture);
                cuttoutMaskTexture = null;
            }
        }

        if (cuttoutMaskTextureB != null)
        {
            if (cuttoutMaskTextureB.width != desiredPixelWidth || cuttoutMaskTextureB.height != desiredPixelHeight)
            {
                Destroy(cuttoutMaskTextureB);
                cuttoutMaskTextureB = null;
            }
        }

        if (cuttoutMaskTexture == null)
        {
            cuttoutMaskTexture = new RenderTexture(desiredPixelWidth, desiredPixelHeight, 0, RenderTextureFormat.R8);
            cuttoutMaskTexture.wrapMode = TextureWrapMode.Clamp;
            cuttoutMaskTexture.filterMode = FilterMode.Bilinear;
            cuttoutMaskTexture.anisoLevel = 0;
            cuttoutMaskTexture.Create();
        }

        GL.PushMatrix();
        GL.LoadIdentity();
        // The projection spans the full camera pixel size even though the target is a quarter as
        // big, so coordinates from WorldToScreenPoint map straight onto the smaller mask.
        GL.LoadPixelMatrix(0, MainCamera.Instance.pixelWidth, 0, MainCamera.Instance.pixelHeight);
        // The previous render target is kept so it can be restored after drawing.
        RenderTexture previous = RenderTexture.active;
        Graphics.SetRenderTarget(cuttoutMaskTexture);
        GL.Clear(false, true, Color.black);

        BiPed bipedInstance = BiPed.Instance;
        if(bipedInstance != null)
        {
            Vector3 cuttoutHead_TopLeftFront = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 cuttoutHead_BottomRightBack = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            int numCutouts = 0;

            // Grows one box around every body part, using a cube around each mesh's centre with
            // half its largest dimension as the half-size, so rotated parts stay covered.
            foreach (CharacterRigidbody body in bipedInstance.allBodies)
            {
                var bounds = body.sharedMesh.bounds;
                var boundsTransformedCenter = body.transform.TransformPoint(bounds.center);
                var maxExtent = Utils.MaxAbsElement(bounds.size) * 0.5f;

                ++numCutouts;
                cuttoutHead_TopLeftFront = Vector3.Min(cuttoutHead_TopLeftFront, boundsTransformedCenter - Vector3.one * maxExtent);
                cuttoutHead_BottomRightBack = Vector3.Max(cuttoutHead_BottomRightBack, boundsTransformedCenter + Vector3.one * maxExtent);
            }

            if(numCutouts > 0)
            {
                // The hole is centred on the combined box, and its radius is the box's largest
                // dimension rather than half of it, which leaves a generous margin around the
                // character.
                AddCuttoutHole((cuttoutHead_TopLeftFront + cuttoutHead_BottomRightBack) * 0.5f, Utils.MaxAbsElement(cuttoutHead_BottomRightBack - cuttoutHead_TopLeftFront));
            }
        }

        // Restores the render target and then pops the matrix, undoing the earlier setup in
        // reverse order.
        Graphics.SetRenderTarget(previous);

        GlobalReferences.Instance.SetCuttoutTexture(cuttoutMaskTexture);

        GL.PopMatrix();
    }

    public static bool CoinDoublerOwned
    {
        get
        {
            return Inventory.Instance.MoneybagsOwned.Bool;
        }
    }

    /// <summary>
    /// A countdown is shown for timed worlds and for any loaded challenge.
    /// </summary>
    public bool ShouldShowCountDownTimerThisGame
    {
        get { return World.Instance.scoreType == World.ScoreType.TIMED || Game.Instance.IsChallengeLoaded; }
    }

    /// <summary>
    /// Brings the player back for the same run; when a gameplay recorder exists it is reset and the
    /// speed level drops by two steps, never below 0 (index 3 becomes 1, index 1 becomes 0).
    /// </summary>
    public void Resurect()
    {
        playerHasDiedThisRound = false;

        if (MainButtons.Instance.gameplayRecorder != null)
        {
            MainButtons.Instance.gameplayRecorder.ResetRecorder();

            currentSpeedupIndex = Mathf.Max(0, currentSpeedupIndex - 2);
        }
    }

    /// <summary>
    /// Only the Normal world has a tutorial; it counts as passed once the saved distance reaches
    /// one chunk length.
    /// </summary>
    public bool hasPassedTutorial
    {
        get
        {
            if (currentWorldType != WorldType.Normal)
                return true;
            return (int)Inventory.Instance.DistanceReached >= LengthPerChunk;
        }
    }

    /// <summary>
    /// Per-frame driver. Order matters: the pending button press and input tracking come first,
    /// then services and debug keys, the time and quality settings, the menu easing and physics
    /// layers (which later steps read), culling, settings and launcher placement, and finally
    /// coins, presents, the countdown and Escape handling.
    /// </summary>
    void Update()
    {
        // A button queued on the previous frame is pressed now and cleared, so the press happens
        // exactly once.
        if(activateButtonNextUpdate != null)
        {
            activateButtonNextUpdate.OnPressed();
            activateButtonNextUpdate = null;
        }

        if (Input.touchSupported)
        {
            // Check whether a new touch has started on this frame outside of the UI and add it for tracking
            // Touches that start in the UI won't be tracked or block input.

            foreach (var touch in Input.touches)
            {
                // Touches that begin over UI are never tracked, so pressing a button does not also
                // count as gameplay input.
                if (touch.phase == TouchPhase.Began && !EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                {
                    // AddUnique keeps each finger ID in the list at most once.
                    touchesInUse.AddUnique(touch.fingerId);
                }
            }

            // Check whether any of the touches we were tracking have ended

            for (int i = touchesInUse.Count - 1; i >= 0; --i)
            {
                bool thisTouchWasStillTracked = false;

                foreach (var touch in Input.touches)
                {
                    // A finger counts as still tracked only while its touch is in the Began, Moved
                    // or Stationary phase; Ended, Canceled or a missing finger removes it this
                    // frame.
                    if (touch.fingerId == touchesInUse[i])
                    {
                        // "ended" signifies the touch will be removed for the next frame
                        // So when a touch has ended we remove in the same frame.
                        if (touch.phase == TouchPhase.Began ||
                            touch.phase == TouchPhase.Moved ||
                            touch.phase == TouchPhase.Stationary)
                        {
                            thisTouchWasStillTracked = true;
                            break;
                        } 
                    }
                }

                if(!thisTouchWasStillTracked)
                {
                    touchesInUse.RemoveAt(i);
                }
            }

            // Holding this joystick button drops all tracked touches.
            if (Input.GetKey(KeyCode.Joystick1Button14))
            {
                touchesInUse.Clear();
            }
        }

        // Re-syncs the InputDown and InputUp counter whenever nothing is pressed.
        if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            inputsDown = 0;

        using (ProfilerBlock.Start("Inventory.Update"))
            Inventory.Update();

        using(ProfilerBlock.Start("SteppyChallenges.Update"))
            SteppyChallenges.Update();

        bool runMusic = true;
        // Boot sequence: for the first 20 frames music is held back, then the icon-out clip plays,
        // and once it finishes or its object is hidden the boot animation object is destroyed.
        if (bootupAnimation != null)
        {
            if (bootAnimationsPlayed == 0)
            {
                if (Time.frameCount < 20)
                    runMusic = false;
                else
                { 
                    bootupAnimation.Play("IconOut");
                    bootAnimationsPlayed = 1;
                }
            }
            else if (!bootupAnimation.isPlaying || !bootupAnimation.gameObject.activeSelf)
            {
                Utils.DestroyObject(bootupAnimation.gameObject, true);
                bootupAnimation = null;
            }
        }

        // With the boot animation gone (or never assigned), the startup camera is left, which
        // starts the transition-out easing below.
        if (bootupAnimation == null)
        {
            IsInStartupCamera = false;
        }
        
        using (ProfilerBlock.Start("Game.UpdateMusic"))
            if (runMusic)
                music.UpdateMusic();

        // While debug slow motion is active the unbiased clock is given an override time; once an
        // override exists it advances by the scaled frame delta, so timers based on it slow down
        // as well.
        if (!Utils.IsAbout(debugTimeScale, 1f, 0.001f))
        {
            UnbiasedTime.overrideTime = UnbiasedTime.Now;
        }
        if (UnbiasedTime.overrideTime.Ticks > 0)
        {
            UnbiasedTime.overrideTime += TimeSpan.FromSeconds(unscaledDeltaTime);
        }

        // Development shortcut that flips the static stopTime flag.
        if (Input.GetKeyDown(KeyCode.Backslash))
        {
            stopTime = !stopTime;
        }

        // Development shortcut: knocks the player over, reloads at the checkpoint and starts
        // recording held input from this fixed frame; the camera snaps to its target for two
        // frames.
        if (Input.GetKeyDown(KeyCode.R))
        {
            if (BiPed.Instance != null)
            {
                BiPed.Instance.FallOver(BiPed.DeathType.Stretch, null);
            }

            ReloadScene();
            recordedInputFrames.Clear();
            // Remembers where the recording began so playback can reload to the same distance.
            recordedFromDistanceReached = distanceReachedAtStartScene;
            startedInputRecordingAtFixedFrame = fixedFrameCount;
            cameraMover.setToFinalForNextNFrames = 2;
        }

        // Development shortcut that replays the recorded input; it needs a recording (distance of
        // 0 or more) and reloads first if the player has started stepping or is in a different
        // chunk than where recording began.
        if (Input.GetKeyDown(KeyCode.P) && recordedFromDistanceReached >= 0)
        {
            // Chunks are compared by integer division; with chunks 100 long, a recording from 250
            // and a current distance of 380 give chunks 2 and 3, so the scene reloads.
            if (HasPlayerStartedStepping || (recordedFromDistanceReached / LengthPerChunk) != (Inventory.Instance.DistanceReached.Value / Game.LengthPerChunk))
            {
                if (BiPed.Instance != null)
                {
                    BiPed.Instance.FallOver(BiPed.DeathType.Stretch, null);
                }

                Inventory.Instance.DistanceReached.Value = recordedFromDistanceReached;
                ReloadScene();
                // The camera is treated as already chosen and snapped to its target for two frames
                // so playback starts from a settled view.
                hasChosenCamera = true;
                cameraMover.setToFinalForNextNFrames = 2;
            }

            startedInputPlaybackAtFixedFrame = fixedFrameCount;

            // Checkpoints are reset so they trigger again during the replay.
            var allCheckpoints = GameObject.FindObjectsOfType<Checkpoint>();
            foreach (var checkpoint in allCheckpoints)
            {
                checkpoint.ResetCheckpoint();
            }
        }

        // The Halloween run text is shown at most once per run, once stepping starts, and only
        // past the first checkpoint when no mission display is on screen; pausing hides it and not
        // stepping re-arms it.
        if(HasPlayerStartedStepping && !hasShownHalloweenRunText && World.Instance.worldType == WorldType.Halloween && !IsPaused)
        {
            hasShownHalloweenRunText = true;
            if ((int)World.Instance.DistanceReached > World.Instance.checkpointLength && !missionDisplay.IsOnScreen)
            {
                halloweenRunText.SetActive(true);
            }
        }
        else if (IsPaused)
        {
            halloweenRunText.SetActive(false);
        }
        else if (!HasPlayerStartedStepping)
        {
            hasShownHalloweenRunText = false;
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            Translations.Instance.CycleLanguage();
        }

        // The capture flag is raised for one frame only when O is pressed.
        SceneRender.CaptureFlag = false;

        if(Input.GetKeyDown(KeyCode.O))
        {
            SceneRender.CaptureFlag = true;
        }

        // Quality level 0 when shadows are not allowed, 1 with low-res shadows, 2 otherwise; low
        // power mode drops it by one level, but never below 0.
        int currentQualityLevel = 0;
        if(dontAllowShadows)
        {
            currentQualityLevel = 0;
        }
        else if(useLowResShadows)
        {
            currentQualityLevel = 1;
        }
        else
        {
            currentQualityLevel = 2;
        }

        if(isLowPowerEnabled && currentQualityLevel > 0)
        {
            currentQualityLevel--;
        }

        // Frame rate is 60, halved to 30 when forced or when half rate is allowed in low power
        // mode.
        int desiredFrameRate = 60;
        if (m_runAtHalfFrameRateInLowPowerMode && isLowPowerEnabled)
        {
            desiredFrameRate = 30;
        }
        else if (m_forceHalfFrameRate)
        {
            desiredFrameRate = 30;
        }

        // Re-applied when it differs from the last set rate and also every 120th frame.
        if (lastSetTargetFramerate != desiredFrameRate || Utils.Repeat(Time.frameCount, 120) == 0)
        {
            Application.targetFrameRate = desiredFrameRate;
        }

        // Switched only when the level actually differs, since SetQualityLevel with applying
        // expensive changes is costly.
        if (QualitySettings.GetQualityLevel() != currentQualityLevel)
        {
            QualitySettings.SetQualityLevel(currentQualityLevel, true);
        }

        s_prevUpdateTime = s_currentUpdateTime;
        s_currentUpdateTime = Time.unscaledTime;

        float prevUnscaledDeltaTime = unscaledDeltaTime;
        // Frame-to-frame real time scaled by the debug factor; this replaces the value FixedUpdate
        // wrote earlier in the same frame.
        unscaledDeltaTime = (s_currentUpdateTime - s_prevUpdateTime) * debugTimeScale;

        // After a screen change, the camera and logo jump straight to their targets instead of
        // easing.
        if (ScreenChangeReciever.Update())
        {
            cameraMover.InstantUpdate();
            logoMover.InstantUpdate();
        }

        using (ProfilerBlock.Start("Leaderboard.Update"))
            Leaderboards.Update();

        using (ProfilerBlock.Start("Achievements.CheckAchievements"))
            Achievements.Instance.CheckAchievements();

        RandomSoundCollectionHelper.PreloadNextClip(deathStingers);

        // Accumulates debug-scaled time between frames; unscaledTime adds the time elapsed since
        // this point, so the clock stays continuous when the debug scale changes.
        s_currentDebugUnscaledTime = s_currentDebugUnscaledTime + (Time.unscaledTime - s_realStoredUnscaledTime) * debugTimeScale;
        s_realStoredUnscaledTime = Time.unscaledTime;

        // During the tutorial the scene reloads automatically once the death camera would zoom
        // out, instead of going to the menus.
        if (!hasPassedTutorial)
        {
            if (HasPlayerDied && timeSincePlayerLastDied > deathCamera.zoomOutAtTime)
            {
                ReloadScene();
            }
        }
        else if (!IsDoingStartupOrTransitionOut)
        {
            // The leaderboard login view is allowed before stepping or more than two seconds after
            // a death, and not during startup.
            if ((HasPlayerDied && timeSincePlayerLastDied > 2f) ||
                !Game.Instance.HasPlayerStartedStepping)
            {
                Leaderboards.PermitLoginView();

            }
        }

        // Development shortcut that adds 100 coins.
        if (Input.GetKeyDown(KeyCode.C))
        {
            Inventory.Instance.Coins.Value += 100;
        }

        // Development shortcut that revives a dead player.
        if (Input.GetKeyDown(KeyCode.Home) && HasPlayerDied)
        {
            BiPed.Instance.StartRevive();
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            Cursor.visible = !Cursor.visible;
        }

        // The death message is hidden once a new run is under way and the player is standing.
        if (HasPlayerStartedStepping &&
            BiPed.Instance != null &&
            !BiPed.Instance.hasFallenOver)
            youDied.gameObject.SetActive(false);

        // UPDATE MIXER
        using (ProfilerBlock.Start("UpdateMixer"))
        {
            bool shouldPauseGameplayAudio = SteppyChallenges.gameShouldBePaused;

            // Gameplay audio is muted while an ad wants silence or a challenge pauses play; music
            // is muted by ShouldMuteMusic or the challenge pause.
            GlobalReferences.Instance.UpdateMixerVolumes(mainButtons.shouldMuteSoundForAd || shouldPauseGameplayAudio, Game.ShouldMuteMusic() || shouldPauseGameplayAudio);
        }

        // UPDATE PHYSICS
        using (ProfilerBlock.Start("UpdatePhysicsCollision"))
        {
            // The gravity field is a direction in units of Earth gravity, so the default
            // Vector3.down gives -9.81 on y.
            Physics.gravity = gravity * 9.81f;

            float previousAnyMenuAmount = this.anySelectionMenuInAmount;
            // Each menu amount eases toward its menu's active state at 2 per second, so a full
            // transition takes half a second; the combined total before and after is compared
            // below.
            characterSelectMenuAmount = Utils.MoveUnilateralTowards(characterSelectMenuAmount, IsInCharacterSelect, unscaledDeltaTime * 2f, -1f);
            worldSelectMenuAmount = Utils.MoveUnilateralTowards(worldSelectMenuAmount, IsInWorldSelect, unscaledDeltaTime * 2f, -1f);
            challengePrepareMenuAmount = Utils.MoveUnilateralTowards(challengePrepareMenuAmount, IsInChallengePrepare, unscaledDeltaTime * 2f, -1f);
            stickerEditorMenuAmount = Utils.MoveUnilateralTowards(stickerEditorMenuAmount, IsInStickerEditor, unscaledDeltaTime * 2f, -1f);
            badgeSelectMenuAmount = Utils.MoveUnilateralTowards(badgeSelectMenuAmount, IsInBadgeSelect, unscaledDeltaTime * 2f, -1f);
            launcherInAmount = Utils.MoveUnilateralTowards(launcherInAmount, IsInLauncherSelect, unscaledDeltaTime * 2f, -1f);

            float newAnyMenuAmount = this.anySelectionMenuInAmount;

            // Once every menu and the launcher are fully out, the world-already-in shortcut is
            // cleared so levelBackAmount follows the transitions again.
            if (transitionBackTotal == 0f)
                transitionWithWorldAlreadyIn = false;

            characterTurnTable.gravity = Vector3.zero;
            // While the combined menu amount is moving, the turntable gets a sideways push of 50
            // in the direction of travel, plus a push proportional to the world select menu's
            // velocity.
            if (!previousAnyMenuAmount.IsAbout(newAnyMenuAmount, 0.001f))
            {
                characterTurnTable.gravity = -Vector3.right * Mathf.Sign(newAnyMenuAmount - previousAnyMenuAmount) * 50f;
            }
            characterTurnTable.gravity += Vector3.right * worldSelectMenu.velocity * 1500f;

            // When the menus first appear or fully disappear, the dead biped's bodies become
            // kinematic while a menu is in and physical again afterwards.
            if ((previousAnyMenuAmount > 0f) != (newAnyMenuAmount > 0f))
            {
                foreach (var body in AllBodies.ForBiPed(BiPed.ActiveDeadInstance))
                {
                    body.isKinematic = newAnyMenuAmount > 0f;
                }
            }

            // The player only collides with the world while the level is fully in place
            // (levelBackAmount exactly 0).
            var playerShouldCollideWithOtherLayers = levelBackAmount == 0f;
            // The 32-layer loop only runs when the state changes or on the first frame, since it
            // rewrites the global collision matrix.
            if (playerShouldCollideWithOtherLayers != playerWasCollidingWithOtherLayers || frames == 0)
            {
                int playerLayerMask = (int)Layers.Player;

                for (int i = 0; i < 32; i++)
                {
                    // The player never collides with its own corpse layer.
                    if (i == (int)Layers.PlayerCorpse)
                    {
                        Physics.IgnoreLayerCollision(i, playerLayerMask, true);
                    }
                    else if (i != playerLayerMask)
                    {
                        // With the level in place the player collides with ground, cars and the
                        // chaser; every other layer is ignored.
                        bool collideWithThing = (i == (int)Layers.Ground ||
                            i == (int)Layers.Car ||
                            i == (int)Layers.PlayerChaser) &&
                            playerShouldCollideWithOtherLayers;

                        Physics.IgnoreLayerCollision(i, playerLayerMask, !collideWithThing);
                    }
                }

                playerWasCollidingWithOtherLayers = playerShouldCollideWithOtherLayers;
                // The pre-game platform stands in for the ground while the level is away.
                preGamePlatform.SetActive(!playerShouldCollideWithOtherLayers);
            }

            if (preGamePlatform.activeSelf)
            {
                if (HasPlayerDied)
                {
                    // After death the platform moves two units ahead of the main menu camera's
                    // look-at point; otherwise it sits at the origin.
                    preGamePlatform.transform.SetLocalZPosition(mainMenuCameraLookat.z + 2f);
                }
                else
                {
                    preGamePlatform.transform.SetLocalZPosition(0f);
                }
            }

            // Corpses interact with the world while the launcher is less than halfway in; past
            // that they only touch other corpses and the Default layer. Player, wheel and opponent
            // layers are left untouched.
            var showCorpsesInWorldBehaviour = launcherInAmount < 0.5f;
            for (int i = 0; i < 32; i++)
            {
                if (i != (int)Layers.Player && i != (int)Layers.Car_Wheel && i != (int)Layers.PlayerOpponent)
                    Physics.IgnoreLayerCollision(i, (int)Layers.PlayerCorpse, !showCorpsesInWorldBehaviour && i != (int)Layers.PlayerCorpse && i != (int)Layers.Default);
            }

            // Set once on the first frame: players collide with each other and with the chaser.
            if (frames == 0)
            {
                Physics.IgnoreLayerCollision((int)Layers.Player, (int)Layers.Player, false);
                Physics.IgnoreLayerCollision((int)Layers.PlayerChaser, (int)Layers.Player, false);
            }
        }

        bool levelIsFullyBackNow = levelBackAmount == 1f;
        // When the level starts coming back from fully away, the world-entry spawns are armed so
        // they run once the chunks are loaded.
        if (levelIsFullyBackNow != wasLevelFullyBackLastFrame)
        {
            if (levelIsFullyBackNow == false)
            {
                checkEnterWorldSpawns = true;
            }
            wasLevelFullyBackLastFrame = levelIsFullyBackNow;
        }

        // The first gameplay frame after a reload stamps the reset time, which starts
        // unscaledTimeSinceReset and the countdown.
        if(unscaledTimeOfReset == float.MaxValue && IsInGameplay)
        {
            if(ShouldShowCountDownTimerThisGame)
            {
                countdownAnimation.gameObject.SetActive(true);
            }
            unscaledTimeOfReset = Game.unscaledTime;
        }

        UpdateSpawnOffset();

        // Entry spawns wait for every chunk to load and for a live player; the per-game stats are
        // also reset so they start as the player enters the world.
        if (checkEnterWorldSpawns && levelChunks.allChunksAreLoaded && !Game.Instance.HasPlayerDied)
        {
            OnesieUpsell.ShowOnesieUpsell();
            MissionStand.ResetScene(Vector3.zero, false);
            CostumeUpsell.ResetScene(Vector3.zero, false);

            checkEnterWorldSpawns = false;
            thisGame.Reset();
        }

        // The settings amount runs 0 to 1 on entry and, on exit, continues from 1 to 2 and then
        // snaps to 0, so values above 1 mean leaving and the panel can slide out the other way.
        if(IsInSettings)
        {
            settingsMenuAmount = Mathf.MoveTowards(settingsMenuAmount, 1f, unscaledDeltaTime * 2f);
        }
        else if (settingsMenuAmount != 0f)
        {
            settingsMenuAmount = Mathf.MoveTowards(settingsMenuAmount, 2f, unscaledDeltaTime * 2f);
            if (settingsMenuAmount == 2f)
            {
                settingsMenuAmount = 0f;
            }
        }

        languageSettingsMenuAmount = Utils.MoveUnilateralTowards(languageSettingsMenuAmount, IsSelectingLanguage, unscaledDeltaTime * 2f, -1f);
        creditsSettingsMenuAmount = Utils.MoveUnilateralTowards(creditsSettingsMenuAmount, IsViewingCredits, unscaledDeltaTime * 2f, -1f);

        // Unlike the menu amounts, this one eases with a limit of 1.
        startupCameraTransitionOutAmount = Utils.MoveUnilateralTowards(startupCameraTransitionOutAmount, IsInStartupCamera == false, unscaledDeltaTime * 2f, 1f);

        // The player fades while any in-game menu is open.
        playerFadeAmount = Utils.MoveUnilateralTowards(playerFadeAmount, inGameMenuState != InGameMenuState.None, unscaledDeltaTime * 2f, -1f);

        // CULLING
        using (ProfilerBlock.Start("UpdateCulling"))
        {
            int skyboxLayer = Layers.SkySphere.Mask | Layers.Default.Mask;
            int gameplayOnlyLayers = Layers.UI_World3D.Mask | Layers.PlayerChaser.Mask | Layers.PlayerOpponent.Mask | Layers.PlayerBystander.Mask | Layers.World.Mask | Layers.Cuttable.Mask | Layers.Car_Wheel.Mask | Layers.Ground.Mask | Layers.Car.Mask;

            // Gameplay and skybox layers are removed first and then added back only when wanted,
            // so other culling bits are preserved.
            int newCullingMask = MainCamera.Instance.cullingMask & ~gameplayOnlyLayers & ~skyboxLayer;

            // Gameplay layers draw until the level is almost fully back (below 0.999) and while
            // the background is allowed.
            if (levelBackAmount < 0.999f && DontDrawBackground == false)
            {
                newCullingMask |= gameplayOnlyLayers;
            }

            if (!DontDrawBackground)
            {
                newCullingMask |= skyboxLayer;
            }

            MainCamera.Instance.cullingMask = newCullingMask;
        }
       
        Vector3 sideness = Vector3.left;
        // Entering, the panel slides in from 10 units on +x (amount 0) to its place (amount 1);
        // leaving, it slides 20 units toward -x as the amount goes from 1 to 2. On TV it does not
        // slide out.
        if(settingsMenuAmount > 1f)
        {
            if(isTV)
                settingsStuff.localPosition = Vector3.forward * mainMenuCameraZOffset + settingsTruckOffset;
            else
                settingsStuff.localPosition = sideness * 20f * GetDistanceForTime(settingsMenuAmount - 1f) + Vector3.forward * mainMenuCameraZOffset + settingsTruckOffset;
        }
        else
        {
            settingsStuff.localPosition = sideness * -10f * GetDistanceForTime(1f - settingsMenuAmount) + Vector3.forward * mainMenuCameraZOffset + settingsTruckOffset;
        }
        // The settings objects are hidden only when the amount is exactly 0.
        settingsStuff.gameObject.SetActive(settingsMenuAmount > 0f);

        launcherMachine.gameObject.SetActive(launcherInAmount > 0f);

        if (settingsMenuAmount > 0f)
        {
            // The main settings canvas is full size while both sub-screens are at 0 and shrinks to
            // nothing as either reaches 0.5.
            var settingsUIVisible = Mathf.Min(
                Mathf.InverseLerp(0.5f, 0f, languageSettingsMenuAmount),
                Mathf.InverseLerp(0.5f, 0f, creditsSettingsMenuAmount));

            // Language and credits backgrounds grow over the second half of their amounts, while
            // the credit names grow over the first half.
            settingsLanguageCanvas.transform.localScale = UnityEngine.Vector3.one * GetDistanceForTimeHalfInverted(Mathf.InverseLerp(0.5f, 1f, languageSettingsMenuAmount));
            settingsMenuCanvas.transform.localScale = UnityEngine.Vector3.one * GetDistanceForTimeHalfInverted(settingsUIVisible);

            settingsCreditsBack.transform.localScale = UnityEngine.Vector3.one * GetDistanceForTimeHalfInverted(Mathf.InverseLerp(0.5f, 1f, creditsSettingsMenuAmount));
            settingsCreditsNames.transform.localScale = UnityEngine.Vector3.one * GetDistanceForTimeHalfInverted(Mathf.InverseLerp(0f, 0.5f, creditsSettingsMenuAmount));

            // Each canvas is deactivated whenever its scale is zero, so hidden canvases cost
            // nothing.
            settingsLanguageCanvas.SetActive(settingsLanguageCanvas.transform.localScale.x > 0f);
            settingsMenuCanvas.SetActive(settingsMenuCanvas.transform.localScale.x > 0f);
            settingsCreditsBack.SetActive(settingsCreditsBack.transform.localScale.x > 0f);
            settingsCreditsNames.SetActive(settingsCreditsNames.transform.localScale.x > 0f);

            settingsCreditsStuff.SetActive(creditsSettingsMenuAmount > 0f);
        }

        // The restore button follows whether the store UI is currently usable, checked only while
        // settings are visible.
        if (settingsMenuAmount > 0f && restorePurchasesButton != null)
        { 
            restorePurchasesButton.interactable = Inventory.Instance.canInteractWithPurchaseUI;
        }

        frames++;

        // Recovers toward 1 at 2 per second.
        slowdownFromLegStretch = Mathf.Min(1f, slowdownFromLegStretch + unscaledDeltaTime * 2f);
        Time.timeScale = desiredTimeScale;

        // Following the opponent overrides the main menu camera target with the opponent's average
        // foot z.
        if (shouldMainMenuFollowOpponentPlayer)
        {
            overridenMainMenuCameraZOffset = SteppyChallenges.challenerBiped.legs.averageFootPos.z;
        }

        // With an override active and while in gameplay, the menu camera offset and the camera
        // itself move together by the same step toward the target.
        if (overridenMainMenuCameraZOffset > -10f)
        {
            float desired = desiredMainMenuCameraZOffset - mainMenuCameraZOffset;

            if (Utils.Abs(desired) > 0.0001f && IsInGameplay)
            {
                // Frame-rate independent easing: at 60 fps each frame covers 10% of the remaining
                // gap (1 - 0.9^1).
                float deltaMainMenuCamera = desired * (1f - Mathf.Pow(0.9f, unscaledDeltaTime * 60f));

                mainMenuCameraZOffset += deltaMainMenuCamera;
                MainCamera.InstancePos += Vector3.forward * deltaMainMenuCamera;
            }
        }

        using (ProfilerBlock.Start("UpdateTurntable"))
            characterTurnTable.UpdateTurntable();

        using (ProfilerBlock.Start("UpdateMainButtons"))
            mainButtons.UpdateUnscaled();

        using (ProfilerBlock.Start("UpdateWorldSelect"))
            worldSelectMenu.UpdateMenu();

        launchModeGround.gameObject.SetActive(launcherInAmount > 0.5f);
        // Sits at road height while the level is in, at (1 - 0) * -0.16 + 0.0625 = -0.0975 above
        // the launcher, and rises to 0.0625 when fully back.
        launchModeGround.position = (Vector3.up * ((1f - levelBackAmount) * roadHeight + (1f / 16f)) + launcherMachine.transform.position);

        float useFlyback = levelBackAmount;
        // Fully back jumps the value from -50 to -5000.
        if (useFlyback >= 1f) { useFlyback = 100f; }
        Shader.SetGlobalVector("_FlybackAmount", new Vector4(-50f * useFlyback, 0, 0, 0));

        // The longer screen side is expressed relative to the shorter: landscape 16:9 gives x
        // about 1.78, portrait 9:16 gives y about 1.78.
        float aspect = Game.aspectRatio;
        var screenRatio = Vector4.one;
        if(aspect > 1f)
        {
            screenRatio.x *= aspect;
        }
        else
        {
            screenRatio.y *= 1f / aspect;
        }
        Shader.SetGlobalVector("_ScreenRatio", screenRatio);

        using (ProfilerBlock.Start("UpdateFont"))
            PCFFont.Instance.Update();

        using (ProfilerBlock.Start("UpdateCoins"))
            UpdateCoins();

        using (ProfilerBlock.Start("UpdatePresents"))
            UpdatePresents();

        using (ProfilerBlock.Start("UpdateCountDownTimer"))
            // handle the countdown timer
            if (countdownAnimation != null && countdownAnimation.gameObject.activeSelf)
        {
            // The clip is posed by hand at the time since reset with speed 0, so it follows
            // unscaled time; it is hidden after 5 seconds, on death, on pause or once past the
            // clip's length.
            AnimationState state = countdownAnimation["CountDownTimer"];
            var previousTime = state.time;
            var currentTime = unscaledTimeSinceReset;

            if (unscaledTimeSinceReset > 5f || HasPlayerDied || IsPaused || currentTime >= state.length)
            {
                countdownAnimation.gameObject.SetActive(false);
            }
            else
            {
                state.enabled = true;
                state.weight = 1f;
                state.speed = 0f;
                state.time = unscaledTimeSinceReset;
                countdownAnimation.Sample();

                if(previousTime != currentTime)
                {
                    // Sampling does not fire animation events, so events between the previous and
                    // current times are triggered by hand.
                    Utils.TriggerAnimationEvents(previousTime, currentTime, countdownAnimation.gameObject, state);
                }
            }
        }

        // Escape is handled in priority order: close the debug panel, unpause, quit, pause, and
        // otherwise leave the escapePressed flag for other code.
        escapePressed = false;
        if (BlockInput == false && Input.GetKeyDown(KeyCode.Escape))
        {
            // Handle dismissing the SROptions menu first, before
            // the player really tries to leave the game.
            if (SRDebugger.Settings.Instance.IsEnabled && SRDebug.Instance.IsDebugPanelVisible)
            {
                SRDebug.Instance.HideDebugPanel();
            }
            else if (IsPaused)
            {
                IsPaused = false;
            }
            else if (CanQuit)
            {
                Quit();
            }
            else if (CanPause)
            {
                IsPaused = true;
            }
            else
            {
                escapePressed = true;
            }
        }

        // Pause cannot persist past a death.
        if (HasPlayerDied)
        {
            IsPaused = false;
        }

        // Refreshing every paused frame means the time-scale ramp in desiredTimeScale begins only
        // after unpausing.
        if (IsPaused)
            lastPausedAtUnscaledTime = Game.unscaledTime;
    }

    /// <summary>
    /// On TV the settings scene is pushed 7 units along x and back 7 along z; elsewhere there is no
    /// shift.
    /// </summary>
    public Vector3 settingsTruckOffset
    {
        get
        {
            if (isTV)
                return new Vector3(7f, 0f, -7f);
            else
                return Vector3.zero;
        }
    }

    /// <summary>
    /// One entry per fixed frame of held input, starting at the first frame it was held.
    /// </summary>
    List<bool> recordedInputFrames = new List<bool>();
    /// <summary>
    /// -1 means nothing has been recorded yet, which disables the playback shortcut.
    /// </summary>
    int recordedFromDistanceReached = -1;

    /// <summary>
    /// Counts fixed frames for input recording and playback and, for fixed steps, sets
    /// unscaledDeltaTime to the real time one physics step represents.
    /// </summary>
    void FixedUpdate()
    {
        ++fixedFrameCount;

        if(startedInputRecordingAtFixedFrame > 0)
        {
            bool isInputHeld = IsInputHeld;

            // Frames are appended only once input has been held at least once, so idle time before
            // the first press is not recorded and playback starts with that press.
            if(recordedInputFrames.Count > 0 || isInputHeld)
            {
                recordedInputFrames.Add(isInputHeld);
            }
        }

        s_prevFixedUpdateTime = s_currentFixedUpdateTime;
        s_currentFixedUpdateTime = Time.unscaledTime;

        if (Time.timeScale > 0f && Game.debugTimeScale > 0f)
        {
            // Converts the fixed step back to real time: a 0.02 step at time scale 0.5 covers 0.04
            // real seconds, times the debug scale. A zero time scale gives 0.
            unscaledDeltaTime = ((Time.fixedDeltaTime / Time.timeScale) * Game.debugTimeScale);
        }
        else
        {
            unscaledDeltaTime = 0f;
        }
    }

    void LateUpdate()
    {
        SceneRender.LateUpdate();
    }

    /// <summary>
    /// Cleared by UpdateCoins whenever any coin is still listed, so it is true only when every
    /// collection is empty.
    /// </summary>
    public bool areCoinsFinished = true;

    /// <summary>
    /// Animates and draws every flying coin. Each one waits until its collectedAtTime, plays a
    /// pickup sound once, drifts and tumbles, then accelerates into its counter destination, and is
    /// removed with a sound after about one second.
    /// </summary>
    void UpdateCoins()
    {
        Vector3 coinMainMenuPos = Vector3.zero;
        if(coinMesh_MainMenu != null)
        {
            coinMainMenuPos = coinMesh_MainMenu.transform.position;
            //Stretch the coin fly destination slightly to deal with LagToTransform setToFinalForNextNFrames issues
            coinMainMenuPos += coinMainMenuPos - MainCamera.InstancePos;
        }

        GlobalReferences resources = GlobalReferences.Instance;
        Material coinMaterial = resources.CoinMaterial;

        float deltaTime = Time.deltaTime;
        areCoinsFinished = true;
        for (int i = 0; i < coinCollections.Count; ++i)
        {
            List<Coin> lotOfCoins = coinCollections[i].coins;
            Mesh coinMesh = coinCollections[i].coinMesh;
            if (coinMesh == null)
                coinMesh = resources.CoinMesh;

            for (int j = 0; j < lotOfCoins.Count; ++j)
            {
                areCoinsFinished = false;

                Coin theCoin = lotOfCoins[j];
                float collectedTimeFromNow = Time.time - theCoin.collectedAtTime;

                Vector3 scale = Vector3.one;

                // Coins with a future collectedAtTime are staggered ones that have not started
                // yet; they are neither moved nor drawn.
                if (collectedTimeFromNow > 0)
                {
                    if (!theCoin.hasBeenCollected)
                    {
                        theCoin.hasBeenCollected = true;
                        RandomSoundCollectionHelper.PlayNextSound(coinsGetSound, AudioMixerType.UI, 1f);
                    }

                    Vector3 destination = coinMainMenuPos;

                    if (theCoin.destination == Coin.Destination.CoinCounter_PostLaunch && coinMesh_PostLaunch != null)
                    {
                        destination = coinMesh_PostLaunch.transform.position;
                        //Stretch the coin fly destination slightly to deal with LagToTransform setToFinalForNextNFrames issues
                        destination += destination - MainCamera.InstancePos;
                    }

                    Vector3 delta = destination - theCoin.position;
                    float distance = delta.magnitude;

                    // Progress stays 0 for the first 0.6 seconds and then grows exponentially to 1
                    // at 1 second: at 0.8 seconds it is (100^0.5 - 1) / 99, about 0.09, so most of
                    // the travel happens at the very end.
                    float complete = 0f;
                    complete = Mathf.Lerp(complete, 1f, Mathf.InverseLerp(0.6f, 1f, collectedTimeFromNow));
                    complete = Mathf.InverseLerp(1f, 100f, Mathf.Pow(100f, complete));

                    if (complete >= 1f)
                    {
                        // Swap-remove: the last coin fills this slot and j is stepped back so that
                        // coin is processed too; coin order is not kept.
                        lotOfCoins[j] = lotOfCoins[lotOfCoins.Count - 1];
                        lotOfCoins.RemoveAt(lotOfCoins.Count - 1);
                        j--;
                        RandomSoundCollectionHelper.PlayNextSound(coinsReachedDestinationSound, AudioMixerType.UI, 1f);
                    }
                    else
                    {
                        // drag down any initial velocity
                        theCoin.velocity *= Mathf.Pow(0.9f, 60f * deltaTime);

                        Vector3 localPosition = Vector3.Lerp(theCoin.position + theCoin.velocity * 0.5f * deltaTime * 60, destination, Utils.LinearInverse(Mathf.Pow(Utils.LinearInverse(complete), deltaTime * 60)));
                        // Coins bounce off a floor at y 0.1, keeping 95% of their vertical speed.
                        if (localPosition.y < 0.1f)
                        {
                            localPosition.y = 0.1f;
                            theCoin.velocity.y *= -0.95f;
                        }

                        Vector3 referenceOffset = localPosition - theCoin.position;
                        if (referenceOffset.magnitude > 0.001f)
                        {
                            // Turning the coin's up axis toward its direction of motion gives a
                            // tumble that follows the flight path.
                            theCoin.angularVelocity += Vector3.Cross(theCoin.rotation * Vector3.up, referenceOffset.normalized) * 5.5f;
                        }

                        theCoin.spin += Mathf.Min(0.05f, Mathf.Max(referenceOffset.magnitude, deltaTime));
                        theCoin.angularVelocity *= Mathf.Pow(0.8f, 60f * deltaTime);

                        theCoin.position = localPosition;

                        // Sparkles accumulate at 15 per second after collection, so a coin half a
                        // second in has spawned 7.
                        int desiredSparkles = Mathf.FloorToInt(collectedTimeFromNow * 15f);

                        while (theCoin.sparklesSpawned < desiredSparkles)
                        {
                            theCoin.sparklesSpawned++;
                            var asset = sparklePool.InstantiateNewPoolableAsset();
                            asset.transform.position = localPosition + Random.insideUnitSphere * 0.2f;
                            asset.transform.localScale *= Utils.RandomScalar(presentTimeToFly);
                            asset.gameObject.SetActive(true);
                        }

                        float angle = theCoin.angularVelocity.magnitude;
                        if (angle > 0.001f)
                        {
                            Vector3 axis = theCoin.angularVelocity / angle;
                            theCoin.rotation = (Quaternion.AngleAxis(deltaTime * 60 * angle, axis) * theCoin.rotation).Normalized();
                        }
                        
                        // The coin keeps full size until progress reaches 0.5 and shrinks to
                        // nothing at 0.95, squared for a quicker fade.
                        scale *= Utils.Squared(Mathf.InverseLerp(0.95f, 0.5f, complete));

                        Quaternion newRotation = theCoin.rotation;
                        newRotation *= Quaternion.AngleAxis(theCoin.spin * 360f, Vector3.right);

                        Debug.DrawRay(theCoin.position, newRotation * Vector3.right);
                        // Coins heading to the main menu counter draw on the world UI layer, while
                        // all others draw on Default.
                        Graphics.DrawMesh(coinMesh, Matrix4x4.TRS(
                                theCoin.position,
                                newRotation,
                                scale),
                            coinMaterial,
                            theCoin.destination == Coin.Destination.CoinCounter_MainMenu ? Layers.UI_World3D.Index : Layers.Default.Index,
                            null, 0, null, false, false);

                        // Coin is written back into the list because it may be a value type.
                        lotOfCoins[j] = theCoin;
                    }
                }
            }
        }
    }

    public float speedupSoundVolume = 0.25f;

    /// <summary>
    /// Adds count coins worth 1 each; see AddCollectedCoins.
    /// </summary>
    public void AddCollectedCoin(Vector3 position, Quaternion rotation, Coin.Destination destination, int count = 1, float timeDelayBetweenEachCoin = 0.05f, bool upOnly = false, bool forwardsOnly = false)
    {
        AddCollectedCoins(1, position, rotation, destination, count, timeDelayBetweenEachCoin, upOnly, forwardsOnly);
    }

    /// <summary>
    /// Credits the inventory and this run's stats straight away, then adds count coins to the
    /// collection for this value so UpdateCoins can fly them to their counter. Coins are staggered
    /// by timeDelayBetweenEachCoin.
    /// </summary>
    public void AddCollectedCoins(int valuePerCoin, Vector3 position, Quaternion rotation, Coin.Destination destination, int count = 1, float timeDelayBetweenEachCoin = 0.05f, bool upOnly = false, bool forwardsOnly = false)
    {
        Game.CoinCollection coinCollectionForSpecificValue = null;

        for (int i = 0; i < coinCollections.Count; ++i)
        {
            if(coinCollections[i].valuePerCoin == valuePerCoin)
            {
                coinCollectionForSpecificValue = coinCollections[i];
                break;
            }
        }

        if (coinCollectionForSpecificValue == null)
        {
            coinCollectionForSpecificValue = new Game.CoinCollection();
            coinCollectionForSpecificValue.valuePerCoin = valuePerCoin;
            coinCollections.Add(coinCollectionForSpecificValue);
        }

        Inventory.Instance.Coins.Value += count * valuePerCoin;
        Game.Instance.thisGame.coinsCollected += count * valuePerCoin;
        for (int i = 0; i < count; ++i)
        {
            // A random direction; upOnly and forwardsOnly force at least 0.3 in y or z before
            // normalising, so the burst keeps upward or forward.
            Vector3 velocity = Random.onUnitSphere;
            if (upOnly)
            {
                velocity.y = Mathf.Max(Utils.Abs(velocity.y), 0.3f);
            }
            if (forwardsOnly)
            {
                velocity.z = Mathf.Max(Utils.Abs(velocity.z), 0.3f);
            }

            velocity = velocity.normalized;
            // Speeds vary from 0.25 * 0.8 = 0.2 to 0.25 / 0.8 = 0.3125.
            velocity *= 0.25f * Mathf.Pow(0.8f, Random.Range(-1f, 1f));

            Coin theCoin = new Coin
            {
                destination = destination,
                position = position,
                rotation = rotation,
                collectedAtTime = Time.time + i * timeDelayBetweenEachCoin,
                velocity = velocity
            };

            coinCollectionForSpecificValue.coins.Add(theCoin);
        }
    }

    /// <summary>
    /// Splits a total value across no more than count coins, with any remainder in one extra coin.
    /// For example, a total of 10 over 3 coins gives three coins worth 3 plus one worth 1, while a
    /// total of 2 over 5 gives two coins worth 1. Totals of zero or less add nothing.
    /// </summary>
    public void AddCollectedCoinsMixed(int totalValue, Vector3 position, Quaternion rotation, Coin.Destination destination, int count = 1, float timeDelayBetweenEachCoin = 0.05f, bool upOnly = false, bool forwardsOnly = false)
    {
        //Make sure there are at least as many coins as it was trying to add, otherwise we should instead drop what we add.
        int desiredCoins = Mathf.Min(totalValue, count);
        if (desiredCoins <= 0)
            return;

        //Divide by the desired children to allow an equel amount of the required value to be split evenly between them
        //And convert to an int, ignoring the remainder, which we will add coins for if it's higher than 0.
        int desiredValuePerCoin = totalValue/desiredCoins;

        //This gets any remainder caused by dividing the other way around.
        int remainder = totalValue - (desiredValuePerCoin * desiredCoins);
        
        AddCollectedCoins(desiredValuePerCoin, position, rotation, destination, desiredCoins, timeDelayBetweenEachCoin, upOnly, forwardsOnly);

        if(remainder > 0)
        {
            AddCollectedCoins(remainder, position, rotation, destination, 1, timeDelayBetweenEachCoin, upOnly, forwardsOnly);
        }
    }

    /// <summary>
    /// A present flying between the player and a point; time is negative while waiting to launch
    /// and counts up to timeToFly, at which point it is finished.
    /// </summary>
    public class Present
    {
        public bool gotoPlayer = false;
        public Vector3 origin;
        public Vector3 destination;
        public Vector3 offset;

        public float timeToFly;
        public float time = float.MaxValue;
        /// <summary>
        /// Straight-line travel plus an arc that peaks at t = 0.5 with the full offset and is close
        /// to zero at both ends.
        /// </summary>
        public Vector3 PosAtTime(float t)
        {
            Vector3 arcOffset = offset * Mathf.Sin(t * 3.14f);
            return Vector3.Lerp(origin, destination, t) + arcOffset;
        }
    }

    /// <summary>
    /// Advances, draws and retires presents. The list is ordered with active presents first, so the
    /// loop stops at the first finished one; a present that finishes is moved to the end, and on
    /// delivery away from the player it scores a step and plays a sound.
    /// </summary>
    public void UpdatePresents()
    {
        int i = 0;
        while (i < presentCollection.Count)
        {
            Present present = presentCollection[i];

            //DO NOT TOUCH or Move the presents. They are sorted and finished ones are kept at the end.
            if (present.time > present.timeToFly)
                break;

            // Presents flying to the player track the pelvis each frame, while those leaving the
            // player keep their origin on the pelvis until they launch.
            if (present.gotoPlayer)
            {
                present.destination = BiPed.Instance.pelvisCenter;
            }
            else if (present.time < 0f)
            {
                present.origin = BiPed.Instance.pelvisCenter + new Vector3(0.3f, 0.3f, 0.1f);
            }

            present.time += Time.unscaledDeltaTime;

            if(present.time >= 0f)
            {
                float t = present.time / present.timeToFly;

                // Presents flying to the player swell along the arc from 0.1 to 0.5 and back;
                // those leaving grow with t up to 0.5.
                float maxScale = present.gotoPlayer ? (Mathf.Sin(t * 3.14f) * 0.4f + 0.1f) : Mathf.Min(t, 0.5f);
                Vector3 pos = present.PosAtTime(t);
                Matrix4x4 matrix = Matrix4x4.TRS(pos, Quaternion.identity, new Vector3(maxScale, maxScale, maxScale));

                SceneRender.DrawMesh(GlobalReferences.Instance.PresentMesh, matrix, GlobalReferences.Instance.flybackCharacterMaterial, (int)Layers.Default, null, 0);
            }

            // When a present is moved to the end, i is not advanced, because the next present has
            // shifted into this slot.
            if (present.time > present.timeToFly)
            {
                presentCollection.Remove(present);
                presentCollection.Insert(presentCollection.Count, present);

                if (present.gotoPlayer == false)
                {
                    Score.Instance.AddStep(1);
                    Mission.Instance.OnAction(MissionInfo.ActionType.Score, 1, string.Empty);
                    RandomSoundCollectionHelper.PlayNextSound(GlobalReferences.Instance.presentDepositSounds, AudioMixerType.Foley, 1f);
                }
            }
            else
            {
                ++i;
            }
        }
    }

    /// <summary>
    /// Adds count presents that launch at even intervals across timeForSpawn, each inserted at the
    /// front so active presents stay ahead of finished ones. It returns the midpoint of the first
    /// present's arc.
    /// </summary>
    public Vector3 AddHolidayPresents(int count, Vector3 pos, bool gotoPlayer, float timeToFly, float timeForSpawn)
    {
        bool returnFirstPos = true;
        Vector3 returnPos = Vector3.zero;

        float timeOffset = timeForSpawn / count;
        for (int i = 0; i < count; ++i)
        {
            Present present = null;
            // Recycles a finished present from the end of the list instead of allocating a new
            // one.
            if (presentCollection.Count > 0 && presentCollection[presentCollection.Count - 1].time > presentTimeToFly)
            {
                present = presentCollection[presentCollection.Count - 1];
                presentCollection.Remove(present);
            }
            else
            {
                present = new Present();
            }

            present.gotoPlayer = gotoPlayer;

            present.timeToFly = timeToFly;
            // Presents flying to the player start at pos with a sideways arc of 0.5 whose x is
            // made positive; those leaving the player go from the pelvis to pos with an upward arc
            // of 0.5 to 1.
            if (gotoPlayer)
            {
                present.origin = Random.onUnitSphere * 0.2f;
                present.origin.y = 0f;
                present.origin = pos;
                present.destination = BiPed.Instance.pelvisCenter;
                present.offset = Random.onUnitSphere;
                present.offset.y = 0f;
                present.offset.x = Mathf.Abs(present.offset.x);
                present.offset = present.offset.normalized * 0.5f;
            }
            else
            {
                present.origin = BiPed.Instance.pelvisCenter + new Vector3(0.3f, 0.3f, 0.1f);
                present.destination = pos;

                present.offset = new Vector3(0f, 0.5f + Random.value * 0.5f, Random.insideUnitCircle.y * 0.3f);
            }

            // Staggered start: 4 presents over 1 second start at times 0, -0.25, -0.5 and -0.75.
            present.time = -timeOffset * i;
            presentCollection.Insert(0, present);

            if(returnFirstPos)
            {
                returnPos = present.PosAtTime(0.5f);
                returnFirstPos = false;
            }
        }

        return returnPos;
    }

    /// <summary>
    /// Moves one step up the world's speed list, stopping at its last entry; the sound and text
    /// appear in every world except Holiday.
    /// </summary>
    public void DoSpeedup()
    {
        int nextSpeedupIndex = currentSpeedupIndex + 1;

        nextSpeedupIndex = Mathf.Min(nextSpeedupIndex, World.Instance.incrementalSpeeds.Length - 1);

        currentSpeedupIndex = nextSpeedupIndex;
        if (World.Instance.worldType != WorldType.Holiday)
        {
            World.Instance.PlaySpeedupSound(currentSpeedupIndex, speedupSoundVolume);
            speedUpTextAnimator.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// True from a death until the slowdown curve has run its length, except in auto-revive worlds.
    /// </summary>
    public bool isDoingDeathSlowdown
    {
        get
        {
            if (World.Instance.AutoRevive)
                return false;
            if (HasPlayerDied && BiPed.Instance != null)
            {
                return timeSincePlayerLastDied < timeSlowdownCurve.GetAnimationCurveLength();
            }

            return false;
        }
    }

    /// <summary>
    /// Super slow motion (0.1) takes priority over slow motion (0.5).
    /// </summary>
    public static float debugTimeScale
    {
        get
        {
            float timeScale = 1f;
            if (DebugOptions.SuperSlomo)
            {
                timeScale *= 0.1f;
            }
            else if (DebugOptions.Slomo)
            {
                timeScale *= 0.5f;
            }

            return timeScale;
        }
    }

    public static float unscaledDeltaTime { get; private set; }
    static float s_currentDebugUnscaledTime = 0f;
    static float s_realStoredUnscaledTime = 0f;
    static float s_prevUpdateTime = 0f;
    static float s_currentUpdateTime = 0f;
    static float s_prevFixedUpdateTime = 0f;
    static float s_currentFixedUpdateTime = 0f;
    /// <summary>
    /// Debug-scaled unscaled time: the value accumulated at the last Update plus real time since
    /// then times the current debug scale. With slow motion at 0.5, one real second adds 0.5.
    /// </summary>
    public static float unscaledTime
    {
        get
        {
            return s_currentDebugUnscaledTime + (Time.unscaledTime - s_realStoredUnscaledTime) * debugTimeScale;
        }
    }

    public static bool stopTime;
    /// <summary>
    /// -1 means no slowdown has started; negative values make slowdownEffectTimeScale skip the
    /// curve.
    /// </summary>
    float timeSlowdownStartingAtTime = -1f;

    public AnimationCurve timeSlowdownCurve;

    /// <summary>
    /// Evaluates timeSlowdownCurve against time since the slowdown began. Reading it also pulls the
    /// start time forward to the moment of death for any death other than Stretch, and auto-revive
    /// worlds get 1.
    /// </summary>
    public float slowdownEffectTimeScale
    {
        get
        {
            float slowdownScale = 1f;
            if(!World.Instance.AutoRevive)
            {
                if (BiPed.Instance != null && HasPlayerDied && BiPed.Instance.deathType != BiPed.DeathType.Stretch)
                {
                    timeSlowdownStartingAtTime = Mathf.Max(timeSlowdownStartingAtTime, BiPed.Instance.unscaledTimeOfDeath);
                }

                if (timeSlowdownStartingAtTime >= 0f)
                {
                    float timeAfterDeath = unscaledTime - timeSlowdownStartingAtTime;
                    slowdownScale *= timeSlowdownCurve.Evaluate(timeAfterDeath);
                }
            }
            return slowdownScale;
        }
    }

    /// <summary>
    /// The current speed entry applies only while the player is stepping and alive.
    /// </summary>
    public float gameplayTimeScale
    {
        get
        {
            if (HasPlayerStartedStepping && !HasPlayerDied)
                return World.Instance.incrementalSpeeds.GetClampedElementOrDefault(currentSpeedupIndex);
            else
                return 1f;
        }
    }

    /// <summary>
    /// Combines everything that scales game time: 0 when paused; a ramp after unpausing that stays
    /// at 0 for 0.1 seconds and reaches 1 at 0.5 (0.5 at 0.3 seconds); 0 during StopTime. It is
    /// then scaled down while a death is being reversed, and by the speed level, the death slowdown
    /// curve and the debug scale.
    /// </summary>
    public float desiredTimeScale
    {
        get
        {
            if (menuState == MenuState.Paused)
                return 0f;

            float returnTimeScale = 1f;

            if (lastPausedAtUnscaledTime > 0f)
            {
                returnTimeScale *= Mathf.InverseLerp(lastPausedAtUnscaledTime + 0.1f, lastPausedAtUnscaledTime + 0.5f, unscaledTime);
            }

            if (unscaledTime < stopTimeUntil)
            {
                returnTimeScale = 0f;
            }
            else
            {           
                if (HasPlayerDied)
                {
                    if (BiPed.Instance != null && BiPed.Instance.isReversingDeath)
                    {
                        timeSlowdownStartingAtTime = unscaledTime;
                        // Resurrection runs slow at both ends: progress 0 gives 0.25, 0.5 gives
                        // full speed and 0.875 gives 0.625. Resetting the slowdown start each
                        // frame restarts the death curve from this moment.
                        float reverseDeathSlowdown = Mathf.InverseLerp(0.75f, 1f, BiPed.Instance.amountThroughResurection) + Mathf.InverseLerp(0.25f, 0f, BiPed.Instance.amountThroughResurection);

                        returnTimeScale *= Mathf.Lerp(1f, 0.25f, reverseDeathSlowdown);
                    }
                }
                else if(isDoingDeathSlowdown == false)
                {       
                    returnTimeScale *= CheckSlowdownFromStretchedFeet();
                }

                returnTimeScale *= gameplayTimeScale;
                returnTimeScale *= slowdownEffectTimeScale;
            }

            returnTimeScale *= debugTimeScale;

            return returnTimeScale;
        }
    }

    float stopTimeUntil = -1f;
    /// <summary>
    /// Freezes game time for forSeconds on the unscaled clock, never shortening an earlier freeze,
    /// and applies the time scale immediately.
    /// </summary>
    public void StopTime(float forSeconds)
    {
        stopTimeUntil = Mathf.Max(stopTimeUntil, Game.unscaledTime + forSeconds);
        Time.timeScale = desiredTimeScale;
    }

    public float CheckSlowdownFromStretchedFeet()
    {
        return 1f;
    }

    public int currentCostumeIndex
    {
        get
        {
            return Inventory.Instance.SelectedCharacter.Value;
        }
    }

    /// <summary>
    /// Clamps to 0..1 and raises to the fourth power: 0.5 gives 0.0625.
    /// </summary>
    public static float GetDistanceForTimeHalf(float time)
    {
        time = Mathf.Clamp01(time);
        return time * time * time * time;
    }

    /// <summary>
    /// Mirrors GetDistanceForTimeHalf through Utils.LinearInverse on both input and output.
    /// </summary>
    public static float GetDistanceForTimeHalfInverted(float time)
    {
        return Utils.LinearInverse(GetDistanceForTimeHalf(Utils.LinearInverse(time)));
    }

    /// <summary>
    /// S-shaped ease through (0.5, 0.5): 0.25 gives 0.03125 and 0.75 gives 0.96875, with a slow
    /// start, a fast middle and a slow end.
    /// </summary>
    public static float GetDistanceForTime(float time)
    {
        if (time < 0.5f)
        {
            return Mathf.Lerp(0f, 0.5f, GetDistanceForTimeHalf(Mathf.InverseLerp(0f, 0.5f, time)));
        }
        else
        {
            return Mathf.Lerp(1f, 0.5f, GetDistanceForTimeHalf(Mathf.InverseLerp(1f, 0.5f, time)));
        }
    }

    /// <summary>
    /// Re-arms GameEnded for the new run.
    /// </summary>
    public void GameStarted()
    {
        m_hasEndedGame = false;

        SteppyChallenges.GameStarted();
    }

    /// <summary>
    /// Records the end of a run once. Uncanceled runs past the tutorial count a game and submit
    /// scores (timed worlds submit hundredths of a second, so 12.345 seconds gives 1234), and the
    /// distance board is skipped for challenges and growing-checkpoint worlds. Every uncanceled run
    /// sends analytics.
    /// </summary>
    public void GameEnded(bool canceledGames)
    {
        if(m_hasEndedGame == false)
        {
            m_hasEndedGame = true;

            if(!canceledGames)
            {
                int distanceReachedSorted = World.Instance.DistanceReachedBaseValue.Value;

                if(hasPassedTutorial)
                {
                    //total games played
                    Inventory.Instance.Games.Value++;

                    int scoreToSubmit = (int)Score.Instance.score;
                    if (World.Instance.scoreType == World.ScoreType.TIMED)
                    {
                        scoreToSubmit = Utils.FloorToInt(Score.Instance.totalGameTime * 100f);
                    }
                    Leaderboards.SubmitScore(Leaderboards.Scores, scoreToSubmit);

                    //We dont want people posting scores from many other worlds in the global distance leaderboard.
                    if(IsChallengeLoaded == false && World.Instance.everIncreasingCheckpointSize == false)
                    {
                        Leaderboards.SubmitScore(Leaderboards.DistanceReached, distanceReachedSorted);
                    }
                }

                Analytics.CustomEvent("gameOver", new Dictionary<string, object>
                {
                    { @"points", Score.effectiveScore },
                    { @"distance", distanceReachedSorted },
                    { @"world", World.Instance.name },
                });               
            }

            // Update "Best Score" text while you dance in the menu
            Score.Instance.UpdateBestScoreText();

            SteppyChallenges.GameEnded(canceledGames);
        }
    }

    /// <summary>
    /// Holding D or the sticker editor's request keeps recording going.
    /// </summary>
    public bool forceRecord
    {
        get
        {
            return Input.GetKey(KeyCode.D) || stickerEditorMenu.shouldBeRecording;
        }
    }

    /// <summary>
    /// Recording stops before stepping starts or once the player has been dead for
    /// stopRecordingAtTime seconds, unless recording is forced.
    /// </summary>
    public bool ShouldStopRecording
    {
        get
        {
            bool autoShouldStopRecording = !HasPlayerStartedStepping;
            bool autoShouldStopRecordingAfterTime = HasPlayerDied && timeSincePlayerLastDied >= stopRecordingAtTime;

            return !forceRecord && (autoShouldStopRecording || autoShouldStopRecordingAfterTime);
        }
    }

    /// <summary>
    /// Side of the screen each menu sits on, used to pick the camera woosh direction: Gameplay to
    /// CharacterSelect is +1 (right) and Gameplay to Settings is -1 (left).
    /// </summary>
    public static int GetMenuPositionSideness(MenuState mState)
    {
        switch(mState)
        {
            case MenuState.Gameplay:
                return 0;
            case MenuState.CharacterSelect:
                return 1;
            case MenuState.Settings:
                return -1;
            case MenuState.LauncherSelect:
                return 1;
        }

        return 0;
    }

    public float stopRecordingAtTime = 2f;

    public MenuState previousMenuState { get; private set; }

    /// <summary>
    /// Deep links are accepted only before a launch starts, when the delivery truck does not block
    /// them, and with no in-game menu open.
    /// </summary>
    public bool CanDeepLink
    {
        get
        {
            return !launcherMachine.hasStartedLaunch && 
                !mainButtons.deliveryTruck.StopDeepLink && 
                this.inGameMenuState == InGameMenuState.None;
        }
    }

    MenuState __menuState;
    /// <summary>
    /// Switching state plays the side woosh, realigns objects when leaving the launcher, and runs
    /// each new state's setup, such as knocking over a live player when entering a menu or stamping
    /// the pause time. Requests to pause are dropped when CanPause is false, and setting the
    /// current state again does nothing.
    /// </summary>
    public MenuState menuState
    {
        get
        {
            return __menuState;
        }
        set
        {
            if(value == MenuState.Paused && !CanPause)
            {
                return;
            }

            MenuState previousState = menuState;

            if (value != menuState)
            {
                previousMenuState = previousState;

                int sidenessDelta = Game.GetMenuPositionSideness(value) - Game.GetMenuPositionSideness(previousState);

                if (sidenessDelta < 0)
                {
                    Utils.PlayUI(GlobalReferences.Instance.uiCameraWooshLeft, 0.3f);
                }
                else if (sidenessDelta > 0)
                {
                    Utils.PlayUI(GlobalReferences.Instance.uiCameraWooshRight, 0.3f);
                }

                if(previousState == MenuState.LauncherSelect)
                {
                    // On leaving the launcher, the launcher, dead body and camera move back by the
                    // gap between the current and desired menu offsets.
                    Vector3 menuTranslationBack = Vector3.forward * (mainMenuCameraZOffset - desiredMainMenuCameraZOffset);
                    Vector3 bipedPosDelta = menuTranslationBack;
                    // From a high launcher camera going straight to gameplay, the camera moves to
                    // the menu camera's z and the body to the menu offset, and the world is
                    // treated as already in so levelBackAmount stays 0.
                    if (MainCamera.InstancePos.y > 6f && value == MenuState.Gameplay)
                    {
                        menuTranslationBack = Vector3.forward * (mainMenuCameraPosition.z - MainCamera.InstancePos.z);
                        bipedPosDelta = Vector3.forward * (mainMenuCameraZOffset - BiPed.Instance.bellyCenter.z);
                        transitionWithWorldAlreadyIn = true;
                    }
                    launcherMachine.transform.position += menuTranslationBack;
                    var activeDeadBI = BiPed.ActiveDeadInstance;
                    if (activeDeadBI != null)
                    {
                        activeDeadBI.MoveWholeBody(bipedPosDelta);
                    }

                    
                    MainCamera.InstancePos += menuTranslationBack;
                    //Reset the state so the camera updates and moves okay, otherwise it just holds position here, in a slightly wrong place.
                    MainCamera.overrideCameraState = new CameraState();
                }

                this.__menuState = value;
                // The entered-from-world-select flag only survives among the character, sticker
                // and badge screens.
                if (value != MenuState.CharacterSelect &&
                    value != MenuState.StickerEditor &&
                    value != MenuState.BadgeSelector)
                    characterTurnTable.enteredFromWorldSelect = false;

                if(value != MenuState.Gameplay)
                {
                    Analytics.CustomEvent("enteredMode" + value.ToString());
                }

                // Respond to the changed state
                if (value == MenuState.ChallengePrepare)
                {
                    var info = SteppyChallenges.currentChallengeInfo;

                    if (info.world != null)
                    {
                        // Points the world picker at the challenge's world, and selects that world
                        // only if it is unlocked.
                        worldSelectMenu.currentSelectedWorld = Array.IndexOf(World.worlds, info.world);

                        if (info.world.IsUnlocked())
                        {
                            Inventory.Instance.SelectedWorldType.Value = Array.IndexOf(World.worlds, info.world);
                        }
                    }

                }

                if (value == MenuState.WorldSelect
                    || value == MenuState.StickerEditor 
                    || value == MenuState.ChallengePrepare)
                {
                    if (HasPlayerStartedStepping && HasPlayerDied == false)
                    {
                        // we actually set it back in the biped, as when we do the door skip it starts doing cool death stuff whilst the door is closed
                        characterTurnTable.enteredFromWorldSelect = true;

                        // The live player is dropped with the MenuSwap death type, which
                        // PlayerDied treats as a canceled game.
                        BiPed.Instance.FallOver(BiPed.DeathType.MenuSwap, null);
                    }
                }
                else if (value == MenuState.LauncherSelect)
                {
                    if (HasPlayerDied == false)
                    {
                        BiPed.Instance.FallOver(BiPed.DeathType.MenuSwap, null);
                    }
                    
                    // The launcher is placed at the menu camera's z offset.
                    launcherMachine.transform.position = Vector3.forward * mainMenuCameraZOffset;
                }
                else if (value == MenuState.CharacterSelect)
                {
                    if (previousState == MenuState.WorldSelect)
                        characterTurnTable.enteredFromWorldSelect = true;

                    if (HasPlayerStartedStepping && HasPlayerDied == false)
                        BiPed.Instance.FallOver(BiPed.DeathType.MenuSwap, null);

                    //We don't want to resort the card results from the badge screen.
                    if(previousState != MenuState.BadgeSelector)
                        characterTurnTable.SortCharacterOrder();
                }
                else if (value == MenuState.Settings)
                {
                    languageSettingsMenuAmount = 0f;
                    creditsSettingsMenuAmount = 0f;
                    settingsSubState = SettingsSubState.Main;

                    var cars = Game.Instance.carsRoot;

                    // Walks backwards because cars may be destroyed during the loop; cars on
                    // screen but more than one unit behind the menu look-at point are removed.
                    for (int i = cars.childCount - 1; i >= 0; --i)
                    {
                        var carBehaviour = cars.GetChild(i).GetComponent<Car>();

                        if(carBehaviour != null)
                        {
                            bool shouldBeOnScreen = carBehaviour.hasDecidedToCrossCrossing || carBehaviour.isOnMainRoad;
                            if(shouldBeOnScreen)
                            {
                                if(carBehaviour.transform.position.z < mainMenuCameraLookat.z - 1f)
                                {
                                    carBehaviour.transform.DestroyObject(true);
                                }
                            }
                        }
                    }
                }
                else if (value == MenuState.Paused) 
                {
                    if (speedUpTextAnimator != null && speedUpTextAnimator.gameObject.activeSelf)
                    {
                        speedUpTextAnimator.gameObject.SetActive(false);
                    }
                }
                else if (value == MenuState.BadgeSelector)
                {
                    //This toggles the badge sort to being equipped only
                    badgeSelectMenu.SortBadgeOrder();
                }

                // Both entering and leaving pause stamp the time, and an active play session is
                // paused or resumed to match.
                if (previousState == MenuState.Paused || value == MenuState.Paused)
                {
                    lastPausedAtUnscaledTime = Game.unscaledTime;

                    if (UnitySocial.PlaySession.isActive)
                    {
                        if (value == MenuState.Paused)
                        {
                            UnitySocial.PlaySession.Pause();
                        }
                        else
                        {
                            UnitySocial.PlaySession.Resume();
                        }
                    }
                }
            }
        }
    }

    public WorldType currentWorldType { get; set; }

    /// <summary>
    /// Launcher progress blends the total toward 1: launcher 0.5 with no other menu gives 0.5.
    /// </summary>
    public float transitionBackTotal
    {
        get
        {
            return Mathf.Lerp(anySelectionMenuInAmount, 1f, Mathf.InverseLerp(0f, 1f, launcherInAmount));
        }
    }

    /// <summary>
    /// Sums the selection menu amounts plus a term derived from settingsMenuAmount through
    /// Utils.LinearInverse and Mathf.Abs, then clamps to 0..1.
    /// </summary>
    public float anySelectionMenuInAmount
    {
        get
        {
            float inAmount = characterSelectMenuAmount +
                worldSelectMenuAmount +
                stickerEditorMenuAmount +
                badgeSelectMenuAmount +
                challengePrepareMenuAmount;

            inAmount += Utils.LinearInverse(Mathf.Abs(Utils.LinearInverse(settingsMenuAmount)));

            return Mathf.Clamp01(inAmount);
        }
    }

    public float worldPreviewAmonut
    {
        get
        {
            return Mathf.Clamp01(worldSelectMenuAmount + challengePrepareMenuAmount);
        }
    }

    /// <summary>
    /// Same as anySelectionMenuInAmount, but on TV the settings term is left out.
    /// </summary>
    public float anySelectionMenuWithCharacterInAmount
    {
        get
        {
            float inAmount = characterSelectMenuAmount +
                worldSelectMenuAmount +
                stickerEditorMenuAmount +
                badgeSelectMenuAmount +
                challengePrepareMenuAmount;

            if (isTV == false)
            {
                inAmount += Utils.LinearInverse(Mathf.Abs(Utils.LinearInverse(settingsMenuAmount)));
            }

            return Mathf.Clamp01(inAmount);
        }
    }

    /// <summary>
    /// Requires the Gameplay state and every transition amount to be exactly 0 with startup
    /// finished, so it stays false until menus have fully eased out.
    /// </summary>
    public bool IsInGameplay
    {
        get
        {
            return menuState == MenuState.Gameplay &&
                characterSelectMenuAmount == 0f &&
                worldSelectMenuAmount == 0f &&
                settingsMenuAmount == 0f &&
                launcherInAmount == 0f &&
                IsDoingStartupOrTransitionOut == false &&
                challengePrepareMenuAmount == 0f;
        }
    }

    /// <summary>
    /// Setting true enters the state; setting false only acts when currently in it and returns to
    /// the screen it was reached from. Sticker and badge screens go back to character select, a
    /// previous world select or a character select entered from it goes to world select, and
    /// everything else goes to gameplay.
    /// </summary>
    public void SetIsInState(MenuState mState, bool value)
    {
        if ((this.menuState == mState) != value)
        {
            if (value)
            {
                this.menuState = mState;
            }
            else
            {
                // Go to one of the menus we might have transitioned from

                if (mState == MenuState.StickerEditor ||
                    mState == MenuState.BadgeSelector)
                    this.menuState = MenuState.CharacterSelect;
                else if (previousMenuState == MenuState.WorldSelect ||
                    (mState == MenuState.CharacterSelect && characterTurnTable.enteredFromWorldSelect))
                    this.menuState = MenuState.WorldSelect;
                else
                    this.menuState = MenuState.Gameplay;
            }
        }
    }

    public bool IsPaused
    {
        get
        {
            return menuState == MenuState.Paused;
        }
        set
        {
            SetIsInState(MenuState.Paused, value);
        }
    }

    /// <summary>
    /// Pause is allowed only in settled gameplay with a live, not-resurrecting player and no
    /// in-game menu.
    /// </summary>
    public bool CanPause
    {
        get
        {
            return IsPaused == false
                && IsInGameplay  == true
                && BiPed.Instance != null
                && HasPlayerDied == false
                && BiPed.Instance.isReversingDeath == false
                && inGameMenuState == InGameMenuState.None;
        }
    }
    /// <summary>
    /// Quitting is allowed in settled gameplay before the first step, or after death once the death
    /// menus are gone, the buttons are in, 0.4 seconds have passed and the camera is over 90% of
    /// the way to the menu view.
    /// </summary>
    public bool CanQuit
    {
        get
        {
            if (IsPaused == false && IsInGameplay == true)
            {
                if (HasPlayerStartedStepping == false
                    && inGameMenuState == InGameMenuState.None)
                {
                    return true;
                }

                if(HasPlayerDied && 
                    mainButtons.shouldShowUploadCanvas == false &&
                    mainButtons.shouldShowReviveMenu == false &&
                    mainButtons.shouldShowDoubleCoinsMenu == false &&
                    mainButtons.specialButtonsInAmount > 0.5f &&
                    mainButtons.bottomButtonsInAmount >= 1f &&
                    timeSincePlayerLastDied > 0.4f &&
                    currentCameraLerpBetweenInGameAndMenu > 0.9f)
                { 
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Calls the Android activity's moveTaskToBack, which sends the app to the background rather
    /// than ending the process.
    /// </summary>
    public void Quit()
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call<bool>("moveTaskToBack", new object[] { true });
        }
    }

    public bool IsInLauncherSelect
    {
        get
        {
            return menuState == MenuState.LauncherSelect;
        }
        set
        {
            SetIsInState(MenuState.LauncherSelect, value);
        }
    }
    public bool IsInCharacterSelect
    {
        get
        {
            return menuState == MenuState.CharacterSelect;
        }
        set
        {
            SetIsInState(MenuState.CharacterSelect, value);
        }
    }
    public bool IsInWorldSelect
    {
        get
        {
            return menuState == MenuState.WorldSelect;
        }
        set
        {
            SetIsInState(MenuState.WorldSelect, value);
        }
    }
    public void SnapOutOfWorldSelect()
    {
        IsInWorldSelect = false;
        worldSelectMenuAmount = 0f;
    }

    public bool IsInChallengePrepare
    {
        get
        {
            return menuState == MenuState.ChallengePrepare;
        }
        set
        {
            SetIsInState(MenuState.ChallengePrepare, value);
        }
    }
    public bool IsInStickerEditor
    {
        get
        {
            return menuState == MenuState.StickerEditor;
        }
        set
        {
            SetIsInState(MenuState.StickerEditor, value);
        }
    }
    public bool IsInBadgeSelect
    {
        get
        {
            return menuState == MenuState.BadgeSelector;
        }
        set
        {
            SetIsInState(MenuState.BadgeSelector, value);
        }
    }

    public bool IsInSettings
    {
        get
        {
            return menuState == MenuState.Settings;
        }
        set
        {
            SetIsInState(MenuState.Settings, value);
        }
    }

    public SettingsSubState settingsSubState { get; set; }

    public InGameMenuState inGameMenuState { get; private set; }

    /// <summary>
    /// Setting false only returns to the main settings screen if the language screen is the one
    /// showing.
    /// </summary>
    public bool IsSelectingLanguage {
        get 
        {
            return settingsSubState == SettingsSubState.Language;
        }
        set 
        {
            if (value != IsSelectingLanguage)
            {
                if (value)
                {
                    settingsSubState = SettingsSubState.Language;
                }
                else 
                {
                    settingsSubState = SettingsSubState.Main;
                }
            }
        }
    }

    /// <summary>
    /// Setting false only returns to the main settings screen if the credits are the ones showing.
    /// </summary>
    public bool IsViewingCredits {
        get
        {
            return settingsSubState == SettingsSubState.Credits;
        }
        set
        {
            if (value != IsViewingCredits)
            {
                if (value)
                {
                    settingsSubState = SettingsSubState.Credits;
                }
                else 
                {
                    settingsSubState = SettingsSubState.Main;
                }
            }
        }
    }

    /// <summary>
    /// Opens an in-game menu only during gameplay with a live player; every menu except the mission
    /// stand is logged to analytics.
    /// </summary>
    public void ShowInGameMenu(InGameMenuState stateToShow)
    {
        var hasPlayerDied = HasPlayerDied;
        if (IsInGameplay && !hasPlayerDied && stateToShow != InGameMenuState.None)
        {
            if (stateToShow != InGameMenuState.MissionStand)
                Analytics.CustomEvent("inGameUpsell", new Dictionary<string, object> { { @"upsell", stateToShow.ToString() } });
            inGameMenuState = stateToShow;
        }
    }

    public void ExitInGameMenu()
    {
        inGameMenuState = InGameMenuState.None;
    }

    /// <summary>
    /// Backs out one level: a sub-screen first, then settings itself, but only once settings has
    /// fully eased in.
    /// </summary>
    public void ExitSettings()
    {
        if (settingsSubState != SettingsSubState.Main)
        {
            settingsSubState = SettingsSubState.Main;
        }
        else if (settingsMenuAmount >= 1f)
        {
            IsInSettings = false;
        }
    }

    /// <summary>
    /// Shadows are disallowed by the internal flag, the poor-device debug option or the player's
    /// setting.
    /// </summary>
    public bool dontAllowShadows { get { return m_dontAllowShadows || DebugOptions.PoorDevice || Inventory.Instance.DisableShadows.Bool; } }
    public bool useLowResShadows { get { return m_useLowResShadows; } }
    public bool useLessShadows { get { return m_useLessShadows; } }
    public bool noWindowReflection { get { return useLessShadows || dontAllowShadows || isLowPowerEnabled || Inventory.Instance.DisableShadows.Bool;} }

    /// <summary>
    /// True only for the first three frames, when loading can happen without transitions.
    /// </summary>
    public static bool loadThingsInstantly
    {
        get { return Time.frameCount < 3; }
    }

    public static bool isTablet = false;
    public static bool isTV = false;

    public int LastPausedApplicationOnFrame { get; set; }

    /// <summary>
    /// On going to the background, schedules a reminder for the next free gift if one is pending
    /// and reminders are on. Scheduling errors are caught so the pause callback never throws.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        LastPausedApplicationOnFrame = Time.frameCount;

        if (pause)
        {
            SavedDate savedTime = Inventory.Instance.TimeOfNextFreeGift;
            if (savedTime.HasBeenSet && !savedTime.HasBeenPassed)
            {   
                if (Inventory.Instance.RemindersEnabled.Bool)
                {
                    try
                    {
                        UTNotifications.Manager.Instance.ScheduleNotification(savedTime.Value, Strings.SpecialDelivery.Translation, Strings.DeliveryReadyNotification.Translation, 0);
                    }
                    catch (Exception)
                    {
                      
                    }
                }
            }
        }
    }

    public bool isLowPowerEnabled
    {
        get
        {
            return IsLowPowerModeEnabled();
        }
    }

    static bool IsLowPowerModeEnabled()
    {
        return false;
    }

    static bool ShouldMuteMusic()
    {
        return false;
    }

    /// <summary>
    /// The fixed start offset (0, 0.0625, -0.5) moved along z by the current spawn offset.
    /// </summary>
    public Vector3 characterSpawnOffset
    {
        get
        {
            Vector3 characterSpawnOffset = Game.startCharacterOffset;
            characterSpawnOffset.z += characterSpawnOffsetInChunk;
            return characterSpawnOffset;
        }
    }
    public float characterSpawnOffsetInChunk;

    public static Vector3 startCharacterOffset
    {
        get
        {
            return -Vector3.forward * 0.5f + Vector3.up * 0.0625f;
        }
    }

    public int numGamesSinceStartup { get; private set; }
    public int numGamesSinceLoadedMode { get; private set; }

    /// <summary>
    /// While true, levelBackAmount reports 0 so the world stays in during a launcher-to-gameplay
    /// transition; Update clears it once transitionBackTotal reaches 0.
    /// </summary>
    [NonSerialized]
    public bool transitionWithWorldAlreadyIn = false;

    public float mainMenuCameraZOffset { get; private set; }

    /// <summary>
    /// Target z for the menu camera: the player's belly, the spawn point when there is no player,
    /// or an active override, minus the pre-game look-at z and never below -0.5. A belly at 12 with
    /// a look-at z of 3 gives 9.
    /// </summary>
    public float desiredMainMenuCameraZOffset
    {
        get
        {
            float currentDesiredPosition = characterSpawnOffsetInChunk;
            if (BiPed.Instance != null)
            {
                // This fixes situations where you get a foot cracked / stretched before the gameplay camera has moved to the desired location
                currentDesiredPosition = BiPed.Instance.bellyCenter.z;
            }

            if (overridenMainMenuCameraZOffset > -10f)
            {
                currentDesiredPosition = overridenMainMenuCameraZOffset;
            }

            return Mathf.Max(startCharacterOffset.z, currentDesiredPosition - preGameCameraLookat.z);
        }
    }

    public Vector3 mainMenuCameraLookat { get { return preGameCameraLookat + Vector3.forward * mainMenuCameraZOffset; } }
    public Vector3 mainMenuCameraPosition { get { return preGameCameraPosition + Vector3.forward * mainMenuCameraZOffset; } }

    /// <summary>
    /// Pause camera aimed at the head: the look-at offset's z grows with landscape aspect ratio,
    /// and the camera's z offset is flipped to whichever side the gameplay camera views from.
    /// </summary>
    public CameraState pauseMenuCameraState
    {
        get
        {
            CameraState returnState = default(CameraState);
            Vector3 gameplayLookat = GetCurrentGameplayCameraLookat(BiPed.InstancePos);
            Vector3 gameplayPosition = GetCurrentGameplayCameraPosition(BiPed.InstancePos);

            Vector3 headLookat = new Vector3(0, 1.5f, BiPed.InstancePos.z);
            if(BiPed.Instance != null)
            {
                if(BiPed.Instance.head != null)
                {
                    var lookatOffset = pauseMenuHeadCameraLookatOffset;
                    lookatOffset.z *= Mathf.Max(aspectRatio, 1f);
                    headLookat = BiPed.Instance.headCenter + lookatOffset;
                }
            }    

            returnState.fov = defaultFieldOfView;
            returnState.pos = headLookat + 
                new Vector3(pauseMenuHeadCameraPositionOffset.x, pauseMenuHeadCameraPositionOffset.y, pauseMenuHeadCameraPositionOffset.z * Mathf.Sign(gameplayPosition.z - gameplayLookat.z));

            returnState.rot = Quaternion.LookRotation(headLookat - returnState.pos, Vector3.up);

            return returnState;
        }
    }

    bool hasZoomedInOnFootYet = false;

    public float defaultFieldOfView = 50f;

    float slowdownFromLegStretch = 1f;

    /// <summary>
    /// Where the camera is along x between the gameplay view (0) and the pre-game view (1),
    /// unclamped; CanQuit waits for more than 0.9.
    /// </summary>
    public float currentCameraLerpBetweenInGameAndMenu
    {
        get
        {
            return Utils.InverseLerpUnclamped(GetCurrentGameplayCameraPosition(BiPed.InstancePos).x, preGameCameraPosition.x, MainCamera.InstancePos.x);
        }
    }

    /// <summary>
    /// The camera at the world's starting point, with camera index 0 at the spawn shifted back by
    /// the scene's start distance.
    /// </summary>
    public Vector3 tutorialCameraPosition
    {
        get
        {
            return GetGameplayCameraPosition(characterSpawnOffset - Vector3.forward * distanceReachedAtStartScene, 0);
        }
    }

    public Quaternion tutorialCameraRotation
    {
        get
        {
            return Quaternion.LookRotation(GetGameplayCameraLookat(Vector3.zero, 0) - GetGameplayCameraPosition(Vector3.zero, 0), Vector3.up) * gameplayRotationOffset;
        }
    }

    public Vector3 checkpointStartCameraPosition
    {
        get
        {
            return GetCurrentGameplayCameraPosition(characterSpawnOffset);
        }
    }

    public Quaternion checkpointStartCameraRotation
    {
        get
        {
            return Quaternion.LookRotation(GetCurrentGameplayCameraLookat(characterSpawnOffset) - GetCurrentGameplayCameraPosition(characterSpawnOffset), Vector3.up) * gameplayRotationOffset;
        }
    }

    /// <summary>
    /// With checkpoint cameras, blends this chunk's camera into the next one's across 20% to 95% of
    /// the chunk (z 57.5 in a 100-long chunk gives 0.5); otherwise blends camera 0 into 1 over
    /// playerCameraTransitionDist, clamped by Vector3.Lerp.
    /// </summary>
    public Vector3 GetCurrentGameplayCameraPosition(Vector3 characterPos)
    {
        if(World.Instance.useCheckpointCameras)
        {
            int distanceReached = GetDistanceForWorldPosition(characterPos.z);
            
            int levelQueueIndex = distanceReached / Game.LengthPerChunk;
            int cameraIndex = levelChunks.GetGameplayCameraIndexForChunk(levelQueueIndex);
            int nextCameraIndex = levelChunks.GetGameplayCameraIndexForChunk(levelQueueIndex + 1);
            
            return Vector3.Lerp(
                GetGameplayCameraPosition(characterPos, cameraIndex),
                GetGameplayCameraPosition(characterPos, nextCameraIndex),
                Mathf.InverseLerp(0.2f, 0.95f, (Utils.Mod(characterPos.z, Game.LengthPerChunk) / Game.LengthPerChunk)));
        }
        else
        {
            return Vector3.Lerp(GetGameplayCameraPosition(characterPos, 0), GetGameplayCameraPosition(characterPos, 1), (characterPos.z / World.Instance.playerCameraTransitionDist));
        }    
    }

    /// <summary>
    /// Same blending as GetCurrentGameplayCameraPosition, applied to look-at points.
    /// </summary>
    public Vector3 GetCurrentGameplayCameraLookat(Vector3 characterPos)
    {
        if(World.Instance.useCheckpointCameras)
        {
            int distanceReached = GetDistanceForWorldPosition(characterPos.z);
            int levelQueueIndex = distanceReached / Game.LengthPerChunk;
            int cameraIndex = levelChunks.GetGameplayCameraIndexForChunk(levelQueueIndex);
            int nextCameraIndex = levelChunks.GetGameplayCameraIndexForChunk(levelQueueIndex + 1);

            return Vector3.Lerp(
                GetGameplayCameraLookat(characterPos, cameraIndex),
                GetGameplayCameraLookat(characterPos, nextCameraIndex),
                Mathf.InverseLerp(0.2f, 0.95f, (Utils.Mod(characterPos.z, Game.LengthPerChunk) / Game.LengthPerChunk)));
        }
        else
        {
            return Vector3.Lerp(GetGameplayCameraLookat(characterPos, 0), GetGameplayCameraLookat(characterPos, 1), (characterPos.z / World.Instance.playerCameraTransitionDist));
        }
    }

    public Vector3 GetGameplayCameraPosition(Vector3 characterPos, int index)
    {
        return characterPos + World.Instance.CamPos(index);
    }

    /// <summary>
    /// Looks one unit above the character plus the world's offset, and 0.25 further forward on
    /// landscape screens.
    /// </summary>
    public Vector3 GetGameplayCameraLookat(Vector3 characterPos, int index)
    {
        Vector3 result = Vector3.up;

        if (Game.aspectRatio > 1f)
        {
            result.z += 0.25f;
        }

        result += (characterPos + World.Instance.CamOffset(index));

        return result;
    }

    /// <summary>
    /// Callback for the camera's LagToTransform: chooses the target pose, field of view and lag for
    /// the current mode. Startup and pause return early; menus use their own targets; death frames
    /// the dying foot or impact and later zooms out to the menu; gameplay leans toward the head. An
    /// override camera state or a jump over 100 units can make the move instant.
    /// </summary>
    public void DesiredCameraPositioning(LagToTransform lagger, out Vector3 position, out Quaternion rotation, out float fieldOfView, out bool instantThisFrame)
    {
        BiPed bipedInstance = BiPed.Instance;

        Vector3 useForCamera = characterSpawnOffset;
        if (bipedInstance != null)
        {
            useForCamera = bipedInstance.averageFootPos;
        }

        // Make sure the camera doesn't go behind your starting position when you get to the very end of the world and someone else is further along
        useForCamera.z = Mathf.Max(useForCamera.z, characterSpawnOffsetInChunk + Game.startCharacterOffset.z);

        position = GetCurrentGameplayCameraPosition(useForCamera);

        Vector3 desiredPositionOfLookingPoint = GetCurrentGameplayCameraLookat(useForCamera);

        Quaternion desiredTruckRotation = Quaternion.identity;

        // Once the death zoom-out time has passed, the default target becomes the pre-game view.
        if (bipedInstance != null &&
            HasPlayerDied &&
            !BiPed.Instance.isReversingDeath &&
            bipedInstance.unscaledTimeSinceDeath > deathCamera.zoomOutAtTime)
        {
            desiredPositionOfLookingPoint = preGameCameraLookat;
            position = preGameCameraPosition;
        }

        fieldOfView = defaultFieldOfView;
        instantThisFrame = false;

        Vector3 desiredHeadStareLookat = bipedInstance != null ? bipedInstance.headCenter : Vector3.zero;

        // Lag starts at the normal camera values; the branches below may replace them.
        lagger.m_drag = cameraDrag;
        lagger.m_acceleration = cameraAcceleration;

        float headLookBiasMult = 0f;
        // Far-negative x marks no cut-off point; later checks compare against -10000.
        Vector3 standLookatCutOff = Vector3.one * -10000f;
        if (IsInStartupCamera)
        {
            // The startup camera places itself instantly and ignores every later adjustment.
            instantThisFrame = true;
            position = startupCameraPosition;
            rotation = startupCameraRotation;
            return;
        }
        else if (IsPaused)
        {
            CameraState pausedCameraState = this.pauseMenuCameraState;
            position = pausedCameraState.pos;
            rotation = pausedCameraState.rot;
            fieldOfView = pausedCameraState.fov;
            return;
        }
        else if (IsInLauncherSelect)
        {
            position = launcherMachine.currentCameraPosition;
            desiredPositionOfLookingPoint = launcherMachine.currentCameraLookat;
            lagger.m_drag = launcherMachine.currentCameraDrag;
            lagger.m_acceleration = launcherMachine.currentCameraAcceleration;
        }
        else if (IsInSettings)
        {
            desiredTruckRotation = settingsCameraRotationOffset;
            position = settingsCameraPositionOffset * cameraDistanceScale + Vector3.forward * mainMenuCameraZOffset;
            // Settings look at the first child of the settings objects, shifted with the menu
            // camera.
            desiredPositionOfLookingPoint = settingsStuff.GetChild(0).localPosition + Vector3.forward * mainMenuCameraZOffset;

            if (IsViewingCredits)
            {
                position = creditsCameraPositionOffset * cameraDistanceScale + Vector3.forward * mainMenuCameraZOffset;
                desiredPositionOfLookingPoint += creditsCameraLookatOffset;
            }

            position = position + settingsTruckOffset;
            desiredPositionOfLookingPoint = desiredPositionOfLookingPoint + settingsTruckOffset;
        }
        else if (IsInCharacterSelect)
        {
            position = characterTurnTable.desiredCameraPosition;
            desiredPositionOfLookingPoint = characterTurnTable.desiredCameraLookat;
        }
        else if (IsInStickerEditor)
        {
            position = stickerEditorMenu.desiredCameraPosition;
            desiredPositionOfLookingPoint = stickerEditorMenu.desiredCameraLookat;
        }
        else if (IsInBadgeSelect)
        {
            position = badgeSelectMenu.desiredCameraPosition;
            desiredPositionOfLookingPoint = badgeSelectMenu.desiredCameraLookat;
        }
        else if (IsInWorldSelect || IsInChallengePrepare)
        {
            position = worldSelectMenu.desiredCameraPosition;
            desiredPositionOfLookingPoint = worldSelectMenu.desiredCameraLookat;
        }
        else
        {
            if (HasPlayerDied && (bipedInstance == null || !bipedInstance.isReversingDeath))
            {
                if (!hasZoomedInOnFootYet)
                {
                    hasZoomedInOnFootYet = true;
                }

                // Before zoom-out, crack, stretch and ice deaths narrow the view onto the foot
                // that caused death at height 1, and car hits frame the impact point.
                if (bipedInstance != null && bipedInstance.unscaledTimeSinceDeath < deathCamera.zoomOutAtTime)
                {
                    desiredTruckRotation = gameplayRotationOffset;

                    if (bipedInstance.deathType == BiPed.DeathType.Crack
                        || bipedInstance.deathType == BiPed.DeathType.Stretch
                        || bipedInstance.deathType == BiPed.DeathType.Ice)
                    {   
                        fieldOfView = deathCamera.fieldOfView;

                        standLookatCutOff = bipedInstance.footThatCausedDeath.transform.position;
                        standLookatCutOff.y = 1f;

                        lagger.m_drag = deathCamera.dragWhenZoomedIn;
                        lagger.m_acceleration = deathCamera.accelerationWhenZoomedOut;
                    }
                    else if (bipedInstance.deathType == BiPed.DeathType.HitByCar)
                    {
                        standLookatCutOff = bipedInstance.wasHitByCarAtPoint;

                        lagger.m_drag = deathCamera.dragWhenZoomedIn;
                        lagger.m_acceleration = deathCamera.accelerationWhenZoomedOut;
                    }

                    if (standLookatCutOff.x > -10000f &&
                        bipedInstance.deathType != BiPed.DeathType.Stretch)
                    {
                        // Adds a shake scaled by shakeSize that fades linearly to zero at
                        // shakeDoneAtTime; stretch deaths do not shake.
                        standLookatCutOff += Vector3.Scale(Random.onUnitSphere, deathCamera.shakeSize) * Mathf.InverseLerp(deathCamera.shakeDoneAtTime, 0f, bipedInstance.unscaledTimeSinceDeath);
                    }

                    headLookBiasMult = 0.5f;
                }
                else
                {
                    lagger.m_drag = deathCamera.dragWhenZoomingOut;
                    lagger.m_acceleration = deathCamera.accelerationWhenZoomingOut;

                    desiredPositionOfLookingPoint = this.mainMenuCameraLookat;
                    position = this.mainMenuCameraPosition;
                }
            }
            else
            {
                if (bipedInstance != null)
                {
                    // this makes the player look slightly towards the speedup effects when moving faster
                    float lerpTowardsStare = Mathf.Lerp(0.5f, 0.9f, (float)currentSpeedupIndex / (World.Instance.incrementalSpeeds.Length - 1));

                    if (HasPlayerStartedStepping == false)
                    {
                        lerpTowardsStare = 0.1f;
                    }

                    desiredTruckRotation = gameplayRotationOffset;

                    CharacterRigidbody head = bipedInstance.head;

                    if (head != null)
                    {
                        // Only 2% of the stare is applied to the head's rotation change, while the
                        // look-at moves by up to half of the head's clamped drift times the stare.
                        desiredTruckRotation *= Quaternion.Slerp(Quaternion.identity, Utils.RotationBetween(head.initialRotation, head.transform.rotation), lerpTowardsStare * 0.02f);
                        desiredPositionOfLookingPoint += Utils.ClampMagnitude(head.transform.position - (head.initialPosition + bipedInstance.averageFootPos), 0.5f) * lerpTowardsStare * 0.5f;
                    }

                    float endangeredModifier = 0f;
                    if (bipedInstance != null && bipedInstance.hasStretchedToFar(true))
                    {
                        endangeredModifier = 0.5f;
                    }

                    // An over-stretched leg pulls the view 37.5% toward the endangered foot,
                    // removes part of the lean, and narrows the field of view 25% toward the death
                    // value.
                    if (endangeredModifier > 0f)
                    {
                        desiredTruckRotation = Quaternion.Slerp(desiredTruckRotation, Quaternion.identity, endangeredModifier * 0.75f);
                        desiredPositionOfLookingPoint = Vector3.Lerp(desiredPositionOfLookingPoint, bipedInstance.endangeredFoot.center, endangeredModifier * 0.75f);

                        fieldOfView = Mathf.Lerp(fieldOfView, deathCamera.fieldOfView, endangeredModifier * 0.5f);
                    }

                    // Stronger stare tightens following: a stare of 0.5 turns a drag of 0.8 into
                    // about 0.86 and scales acceleration by about 0.81.
                    lagger.m_drag = Mathf.Pow(lagger.m_drag, 1f - (lerpTowardsStare) * 0.66f);
                    lagger.m_acceleration *= Mathf.Pow(0.65f, (lerpTowardsStare));
                }
            }
        }

        rotation = Quaternion.LookRotation((desiredPositionOfLookingPoint - position), Vector3.up) * desiredTruckRotation;

        if (standLookatCutOff.x > -10000f && headLookBiasMult > 0f)
        {
            // The view ray is intersected with a plane through the cut-off point facing -x, and
            // the camera slides half the distance from that hit to the point, keeping it better
            // framed.
            Plane plane = new Plane(Vector3.left, standLookatCutOff);
            Ray forwardRay = new Ray(position, rotation * Vector3.forward);
            float distance = 0f;
            if (plane.Raycast(forwardRay, out distance))
            {
                position = position + (standLookatCutOff - forwardRay.GetPoint(distance)) * headLookBiasMult;
            }
        }

        var overridenCameraState = MainCamera.overrideCameraState;
        // A valid override with non-negative drag wins: drag 0 means jump there instantly, while
        // positive drag or acceleration values replace the lag.
        if(overridenCameraState.IsValid && overridenCameraState.drag >= 0f)
        {
            position = overridenCameraState.pos;
            rotation = overridenCameraState.rot;
            fieldOfView = overridenCameraState.fov;

            if (overridenCameraState.drag > 0f)
            {
                lagger.m_drag = overridenCameraState.drag;
            }
            else
            {
                instantThisFrame = true;
            }

            if (overridenCameraState.acceleration > 0f)
            {
                lagger.m_acceleration = overridenCameraState.acceleration;
            }
        }
        else if((position - lagger.currPosition).magnitude > 100f)
        {
            // Targets over 100 units away are jumped to instead of lagged.
            instantThisFrame = true;
        }
    }

    /// <summary>
    /// Runs after each camera move: refreshes front-of-camera objects and keeps the sky sphere on
    /// the camera in x and z, at road height adjusted by the level transition and the lighting
    /// state's offset.
    /// </summary>
    private void CameraTransformUpdated()
    {
        UpdatePositionInFrontOfCameraComponents();

        var camTransform = MainCamera.InstanceTransform;
        Vector3 camPos = camTransform.position;

        camPos.y = (1f - levelBackAmount) * roadHeight + (1f / 16f) + (LightingSettings.Instance.m_currentState.roadHeightOffset);

        skySphere.position = camPos;
    }
    
    /// <summary>
    /// Callback for the logo's LagToTransform, following the camera's lag. It stays in front of the
    /// startup camera; afterwards it sits in front of the checkpoint camera and is lifted 10 units
    /// out of view unless it should wait for the first run of a mode.
    /// </summary>
    public void DesiredLogoPositioning(LagToTransform lagger, out Vector3 position, out Quaternion rotation, out float fieldOfView, out bool instantThisFrame)
    {
        rotation = Quaternion.Euler(0f, 90f, 0f);
        instantThisFrame = IsInStartupCamera;

        lagger.m_acceleration = cameraMover.m_acceleration;
        lagger.m_drag = cameraMover.m_drag;

        if (IsInStartupCamera)
        {
            position = PositionInFrontOfCamera.GetPositionInFrontOfCamera(PositionInFrontOfCamera.GetCameraStateForType(PositionInFrontOfCamera.CameraType.StartupCamera), new Vector3(-1f, 0f, 0f), true, false, false);
        }
        else
        {
            position = PositionInFrontOfCamera.GetPositionInFrontOfCamera(PositionInFrontOfCamera.GetCameraStateForType(PositionInFrontOfCamera.CameraType.CheckpointStart), new Vector3(-1f, 0.55f, 0f), true, false, true);

            float yDown = 10f;
            bool waitForCharacter = !HasPlayerStartedStepping && numGamesSinceLoadedMode == 0 && Game.Instance.inGameMenuState == InGameMenuState.None;

            // On a mode's first game with the level fully back, the logo snaps for at least two
            // frames.
            if(numGamesSinceLoadedMode == 0 && levelBackAmount > 0.99f)
            {
                lagger.setToFinalForNextNFrames = Utils.Max(lagger.setToFinalForNextNFrames, 2);
            }

            if (hasPassedTutorial)
            {
                if (!waitForCharacter)
                {
                    position.y += yDown;
                    lagger.m_drag = 0.8f;
                    lagger.m_acceleration = 1f;
                }
                else if (
                    (lagger.transform.localScale.x.IsAbout(0f, 0.001f) && !lagger.transform.position.z.IsAbout(position.z, 0.001f)) ||
                    (Game.Instance.menuState != MenuState.Gameplay && Game.Instance.IsPaused == false && Game.Instance.IsDoingStartupOrTransitionOut == false))
                {
                    // We need the logo to instantly be off for weird reasons:
                    // The title is much further back than 10 per second can move so transforms get confused about where they should be
                    // This is due to the target zDistance changing whilst moving forwards or backwards in the menu.
                    instantThisFrame = true;
                    position.y += yDown;
                }
            }
        }

        fieldOfView = 0f;
    }

    public Vector3 startupLogoScale = Vector3.one * 0.55f;

    /// <summary>
    /// Restores the base scale and, after startup, shrinks the logo as it is lifted: full size up
    /// to 5 units above its rest height, half at 7 and zero at 9.
    /// </summary>
    void LogoTransformUpdated()
    {
        logoMover.transform.localScale = startupLogoScale;

        if (!IsDoingStartupOrTransitionOut)
        {
            Vector3 wordPosition = PositionInFrontOfCamera.GetPositionInFrontOfCamera(PositionInFrontOfCamera.GetCameraStateForType(PositionInFrontOfCamera.CameraType.CheckpointStart), new Vector3(-1f, 0.55f, 0f), true, false, true);
            logoMover.transform.localScale *= Mathf.InverseLerp(wordPosition.y + 9f, wordPosition.y + 5f, logoMover.transform.position.y);
        }
    }

    /// <summary>
    /// Updates each registered front-of-camera component so it follows the latest camera pose.
    /// </summary>
    void UpdatePositionInFrontOfCameraComponents()
    {
        using (ProfilerBlock.Start("UpdatePositionInFrontOfCameraComponents"))
        {
            for (int i = 0; i < positionInFrontOfCameras.Count; ++i)
            {
                positionInFrontOfCameras[i].UpdateTransform();
            }
        }
    }

    public Vector3 gravity = Vector3.down;

    [NonSerialized]
    public List<PositionInFrontOfCamera> positionInFrontOfCameras = new List<PositionInFrontOfCamera>();

    public bool IsInStartupCamera
    {
        get
        {
            return m_IsInStartupCamera;
        }
        set
        {
            m_IsInStartupCamera = value;
        }
    }

    public Quaternion startupCameraRotation
    {
        get
        {
            return Quaternion.LookRotation(startupCameraLookDir) * startupCameraRotationOffset;
        }
    }

    /// <summary>
    /// True while the boot animation exists, the startup camera is active, or the transition out of
    /// it is not yet complete.
    /// </summary>
    public bool IsDoingStartupOrTransitionOut
    {
        get
        {
            return bootupAnimation != null || IsInStartupCamera || startupCameraTransitionOutAmount < 1f;
        }
    }

    public float startupCameraTransitionOutAmount { get; private set; }

    public float characterSelectMenuAmount { get; private set; }
    public float worldSelectMenuAmount { get; private set; }
    public float challengePrepareMenuAmount { get; private set; }

    //StickerEditor
    public float stickerEditorMenuAmount { get; private set; }
    public float badgeSelectMenuAmount { get; private set; }
    public float settingsMenuAmount { get; private set; }
    public float languageSettingsMenuAmount { get; private set; }
    public float creditsSettingsMenuAmount { get; private set; }

    /// <summary>
    /// During a challenge, the menu camera follows the opponent once the game has ended, the player
    /// has been dead over a second, and the opponent is still standing.
    /// </summary>
    public bool shouldMainMenuFollowOpponentPlayer
    {
        get
        {
            if(IsChallengeLoaded && SteppyChallenges.challenerBiped != null)
            {
                BiPed playerBiped = BiPed.Instance;
                BiPed opponentBiped = SteppyChallenges.challenerBiped.legs;
                if (HasEndedGame && playerBiped != null && opponentBiped != null && playerBiped.unscaledTimeSinceDeath > 1f && !opponentBiped.hasFallenOver)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public float launcherInAmount { get; private set; }

    /// <summary>
    /// Reports 0 while the world-already-in shortcut is active; otherwise applies a fourth-power
    /// ease to the first half of transitionBackTotal, so 0.25 gives 0.0625 and 0.5 or more gives 1.
    /// </summary>
    public float levelBackAmount
    {
        get
        {
            if (transitionWithWorldAlreadyIn)
            {
                return 0f;
            }
            return GetDistanceForTimeHalf(Mathf.InverseLerp(0f, 0.5f, transitionBackTotal));
        }
    }

    bool wasLevelFullyBackLastFrame;
    bool checkEnterWorldSpawns = false;

    /// <summary>
    /// Measured on the debug-scaled unscaled clock.
    /// </summary>
    public float timeSincePlayerLastDied
    {
        get
        {
            return unscaledTime - playerLastDiedAtTime;
        }
    }

    public bool HasPlayerStartedStepping
    {
        get
        {
            if (BiPed.Instance != null)
                return BiPed.Instance.HasStartedStepping;
            return false;
        }
    }

    public bool HasPlayerDied
    {
        get 
        {
            return playerHasDiedThisRound;
        }
    }

    public bool HasEndedGame
    {
        get
        {
            return m_hasEndedGame;
        }
    }

    /// <summary>
    /// Records the player's death. In timed worlds, a lower score is better: the first score, or
    /// any lower one, is saved as best, and for example 2500 beats 3000. A MenuSwap death also ends
    /// the run as canceled; the menu camera offset then snaps to its target and the buttons and
    /// missions are told.
    /// </summary>
    public void PlayerDied()
    {
        if(World.Instance.scoreType == World.ScoreType.TIMED)
        {
            if (BiPed.Instance.deathType != BiPed.DeathType.MenuSwap)
            {
                int generatedScore = score.score;

                var inv = Inventory.Instance;
                var oldHighscore = inv.BestScore.Value;
                // A best score of zero or less means there is no previous best, so the new-best
                // flag is not raised.
                bool firstTimePlayer = oldHighscore <= 0;
                var newHighscore = score.score;
                if (firstTimePlayer || newHighscore < oldHighscore)
                {
                    if (!firstTimePlayer)
                        score.isNewBest = true;
                    inv.BestScore.Value = score.score;
                }
            }
        }

        // Update "Best Score" text during the game
        Score.Instance.UpdateBestScoreText();

        playerHasDiedThisRound = true;
        playerLastDiedAtTime = unscaledTime;

        if (speedUpTextAnimator != null && speedUpTextAnimator.gameObject.activeSelf)
        {
            speedUpTextAnimator.gameObject.SetActive(false);
        }
        
        if(BiPed.Instance.deathType == BiPed.DeathType.MenuSwap)
        {
            GameEnded(true);
        }

        overridenMainMenuCameraZOffset = float.MinValue;
        mainMenuCameraZOffset = desiredMainMenuCameraZOffset;

        RealtimeScoreSharing.UpdateShareData();          

        mainButtons.ResetMenuButtons();

        Mission.Instance.OnFall();
    }

    /// <summary>
    /// World distance at z 0 in the current scene; Awake and ReloadScene set it from the checkpoint
    /// chunk.
    /// </summary>
    [NonSerialized]
    public int distanceReachedAtStartScene;

    public bool enableChunkTest = false;
    public int runTestStartIndex = 0;
    public int runTestEndIndex;

    public Color GetColorForCombo(int combo)
    {
        return comboColorCycle.GetClampedElementOrDefault(combo - 1);
    }

    static Game s_instance = null;

    public bool IsFirstPerson;

    int startedInputRecordingAtFixedFrame = 0;
    int startedInputPlaybackAtFixedFrame = 0;

    /// <summary>
    /// Seconds a present takes to fly; also used as the lerp factor for popup outlines, the sparkle
    /// scale input and the finished test when recycling presents.
    /// </summary>
    const float presentTimeToFly = 0.75f;
    const float presentExtraTime = 0.5f;
    public GameObject halloweenRunText;
    bool hasShownHalloweenRunText = false;

    [NonSerialized]
    public int currentSpeedupIndex = 0;
    public Animator speedUpTextAnimator;

    [Serializable]
    public class ADPrefs
    {
        public AnimationCurve chance;
        public int minDist;
        public int maxDist;
        public float secTimeAfterGameStart;
        public float minTimeAfterInterstitial;
        public float minTimeAfterRewardAd;
        public float minTimeAfterPurchase;

        /// <summary>
        /// Checks, in order, time since launch, the Moneybags purchase, total distance, and minutes
        /// since the last rewarded ad, interstitial and purchase, logging the first failure. It
        /// then rolls against the chance curve keyed by distance between minDist and maxDist; for
        /// example 1000 between 500 and 1500 reads the curve at 0.5.
        /// </summary>
        public bool CanShowInterstitial()
        {
            if (Time.realtimeSinceStartup < secTimeAfterGameStart)
            {
                Debug.Log("Ad Prefs Failed : Too soon to game start.");
                return false;
            }

            if (Inventory.Instance.MoneybagsOwned.Bool)
            {
                Debug.Log("Ad Prefs Failed : Moneybags owned");
                return false;
            }

            if ((int)Inventory.Instance.TotalDistanceReached < minDist)
            {
                Debug.LogFormat("Ad Prefs Failed : Hasn't walked far enough. {0} to go.", minDist - (int)Inventory.Instance.TotalDistanceReached);
                return false;
            }

            if (Inventory.Instance.TimeOfLastAdWatch.TimeSince.TotalMinutes < minTimeAfterRewardAd)
            {
                Debug.LogFormat("Ad Prefs Failed : Too soon to last rewarded ad. {0} to go.", minTimeAfterRewardAd - Inventory.Instance.TimeOfLastAdWatch.TimeSince.TotalMinutes);
                return false;
            }

            if (Inventory.Instance.TimeOfLastInterstitial.TimeSince.TotalMinutes < minTimeAfterInterstitial)
            {
                Debug.LogFormat("Ad Prefs Failed : Too soon to last ad. {0} to go.", minTimeAfterInterstitial - Inventory.Instance.TimeOfLastInterstitial.TimeSince.TotalMinutes);
                return false;
            }

            if (Inventory.Instance.TimeOfLastPurchase.TimeSince.TotalMinutes < minTimeAfterPurchase)
            {
                Debug.LogFormat("Ad Prefs Failed : Too soon to last purchase. {0} to go.", minTimeAfterPurchase - Inventory.Instance.TimeOfLastPurchase.TimeSince.TotalMinutes);
                return false;
            }

            float chanceKey = Mathf.InverseLerp((float)minDist, (float)maxDist, (float)(int)Inventory.Instance.TotalDistanceReached);
            if (UnityEngine.Random.value < chance.Evaluate(chanceKey))
            {
                return true;
            }
            else
            {
                Debug.LogFormat("Ad Prefs Failed : Random failed at {0} chance", chance.Evaluate(chanceKey));
                return false;
            }            
        }
    }

    public ADPrefs adPrefs = new ADPrefs();

    bool hasChosenCamera = false;

    public RandomSoundCollection coinsGetSound;
    public RandomSoundCollection coinsReachedDestinationSound;
    public RandomSoundCollection deathStingers;

    /// <summary>
    /// 0 until the boot icon-out clip has been started, then 1.
    /// </summary>
    int bootAnimationsPlayed = 0;
    public AnimationCurve switchWordsCurve;
}
