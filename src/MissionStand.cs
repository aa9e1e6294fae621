/*
 * Places and runs the single in-world stand that offers a new mission. ResetScene keeps, moves or
 * destroys the static ActiveInstance on a scene reset, and ShowMissionStand runs a series of
 * checks before spawning the prefab at a checkpoint distance with a mission from
 * Mission.FindNewMission. Update stamps the time the stand is first seen near the player, which
 * ShowMissionStand uses to space stands out, animates the world button and zoomed menu, and
 * destroys the stand past a checkpoint offset or after a world change. AcceptButton hands the
 * mission to Mission for activation.
 */
using UnityEngine;
using System;

public class MissionStand : MonoBehaviour
{
    /// <summary>
    /// Only one stand exists at a time, and OnDestroy clears this only when it belongs to the stand
    /// being destroyed.
    /// </summary>
    public static MissionStand ActiveInstance = null;

    public Transform zoomedInMenu;

    public MeshButton worldButton;
    public CanvasGroup gradients;
    public MeshButton acceptButton;
    public GameObject cameraOverride;
    public Transform spawnCharacterStandUnder;

    public AudioSource questAcceptAudio;
    
    public FontRendererExtended titleText;
    public FontRenderer rewardText;

    public float transitionSpeed = 1.8f;
    /// <summary>
    /// Length checked against the ground for pavers that would block a midground element at the
    /// stand's position.
    /// </summary>
    private const float standWorldLength = 1.5f;
    private const float minTimeToWait = 3f;

    private float worldButtonInAmount = 0f;
    private float menuTransitionAmount = 0f;

    /// <summary>
    /// Compared with the selected world type, and the stand is removed once the two differ.
    /// </summary>
    private int worldSpawnedIn;

    private MissionController mission;

    public static float InAmount
    {
        // Menu open amount from 0 to 1, or 0 when no stand exists.
        get { return (ActiveInstance != null) ? ActiveInstance.menuTransitionAmount : 0f; }
    }

    public static void ResetScene(Vector3 offset, bool spawnAtNextCP)
    {
        if(ActiveInstance != null)
        {
            // A stand from another world or during a challenge is destroyed, and otherwise it is
            // shifted by the same offset as the scene.
            if (ActiveInstance.worldSpawnedIn != Inventory.Instance.SelectedWorldType.Value || Game.Instance.IsChallengeLoaded)
            {
                Utils.DestroyObject(ActiveInstance.gameObject);
                ActiveInstance = null;
            }
            else
            {
                ActiveInstance.transform.position += offset;
            }
        }

        // Past 0.9 of levelBackAmount the stand goes at the last checkpoint instead of the next.
        if(Game.Instance.levelBackAmount > 0.9f)
        {
            spawnAtNextCP = false;
        }

        if(ActiveInstance == null)
        {
            ShowMissionStand(spawnAtNextCP);
        }
    }

    protected static void ShowMissionStand(bool spawnAtNextCP)
    {
        if(Game.IsDemo)
        {
            return;
        }

        World world = World.Instance;
        int standDistance = spawnAtNextCP ? world.NextCheckpointDistance : world.LastCheckpointDistance;
        if(OnesieUpsell.ActiveInstance != null || CostumeUpsell.ActiveInstance != null || Game.Instance.IsChallengeLoaded || world.worldType == WorldType.RaceTrack)
        {
            if (MissionStand.ActiveInstance != null) Utils.DestroyObject(MissionStand.ActiveInstance.gameObject);
            Debug.Log("Mission Stand Fail : Something else is in the world.");
            return;
        }

        if(Mission.Instance.HasActiveMission)
        {
            Debug.Log("Mission Stand Fail : Already have a mission.");
            return;
        }

        // A new stand waits until missionMinTimeToWait minutes have passed since a stand was last
        // seen.
        if(Inventory.Instance.GetDate("missionStandLastViewed").TimeSince < TimeSpan.FromMinutes(world.missionMinTimeToWait))
        {
            Debug.LogFormat("Mission Stand Fail : Not enough time has passed. Want to wait {0} minutes, but it's only been {1}:{2}",world.missionMinTimeToWait, (int)Inventory.Instance.GetDate("missionStandLastViewed").TimeSince.TotalMinutes, Inventory.Instance.GetDate("missionStandLastViewed").TimeSince.Seconds);
            return;
        }
        
        // SnowLand needs at least 200 and other worlds at least 120, so a distance of 150 fails
        // only in SnowLand.
        if( (world.worldType == WorldType.SnowLand && standDistance < 200f) || standDistance < 120f)
        {
            Debug.Log("Mission Stand Fail : Haven't travelled far enough in the world.");
            return;
        }

        if(Unlockable.HasLiveUnlockAtDistance(standDistance))
        {
            Debug.Log("Mission Stand Fail : An unlockable is in the next chunk");
            return;
        }

        if (standDistance < world.minUpsellDistance)
        {
            Debug.Log("Mission Stand Fail : Haven't reached min distance for this world.");
            return;
        }

        float worldZPos = Game.Instance.GetWorldPositionForDistanceReached(standDistance);
        // Converts the checkpoint distance to a z position and adds the world's character depth
        // and the prefab's own offset.
        Vector3 worldPos = Vector3.forward * worldZPos + world.characterDepthOffset + GlobalReferences.Instance.missionStandPrefab.transform.localPosition;

        if (!Ground.MainPlayerInstance.CanSpawnMidgroundElementAtPos(worldPos.z, standWorldLength))
        {
            Debug.Log("Mission Stand Fail : Pavers are blocking midground characters.");
            return;
        }

        // A mission is requested only once every placement check has passed.
        MissionController mission = Mission.Instance.FindNewMission();
        if(mission == null)
        {
            Debug.Log("Mission Stand Fail : Can't find new mission.");
            return;
        }

        ActiveInstance = Instantiate<GameObject>(GlobalReferences.Instance.missionStandPrefab).GetComponent<MissionStand>();
        if(ActiveInstance != null)
        {
            ActiveInstance.gameObject.SetActive(true);
            ActiveInstance.gameObject.transform.position = worldPos;
            ActiveInstance.worldSpawnedIn = Inventory.Instance.SelectedWorldType.Value;
            // Stored for Update, which removes the stand a set offset past this checkpoint.
            ActiveInstance.nextCheckPointDistance = World.Instance.GetNextCheckpointAtDistance(standDistance);

            // Starts hidden, and Update shows it only while the menu transition is past halfway.
            ActiveInstance.zoomedInMenu.gameObject.SetActive(false);
            if(world.characterStandLarge != null)
            {
                GameObject characterObject = Instantiate<GameObject>(world.characterStandLarge);
                characterObject.transform.parent = ActiveInstance.spawnCharacterStandUnder;
                characterObject.transform.localPosition = Vector3.zero;
            }

            ActiveInstance.mission = mission;
            ActiveInstance.SetupTitle();
        }
    }

    private bool hasComeIntoView = false;
    private int nextCheckPointDistance = 0;

    private void SetupTitle()
    {
        if (titleText != null)
        {
            titleText.formatProvider = Mission.FormatProvider;
            titleText.translationKey = mission.mission.startStr;
            titleText.objectToInsert = mission;
            // Marked dirty so the title is drawn again with this stand's mission.
            titleText.SetDirty = true;
        }

        if(rewardText != null)
        {
            rewardText.numberToInsert = mission.Reward;
        }
    }

    private void OnDestroy()
    {
        if(MissionStand.ActiveInstance == this)
        {
            mission = null;
            MissionStand.ActiveInstance = null;
        }
    }

    private bool hasActivated = false;

    public void Update()
    {
        bool inExtendedMenu = Game.Instance.inGameMenuState == InGameMenuState.MissionStand;
        bool canSeeInMenu = Game.Instance.IsInGameplay && !Game.Instance.HasPlayerDied;

        // Counts as seen only within 4 units of the player along z.
        if(BiPed.Instance == null || Mathf.Abs(transform.position.z - BiPed.InstancePos.z) > 4f)
        {
            canSeeInMenu = false;
        }

        // Stamped once per stand, and this time drives the wait check in ShowMissionStand.
        if(canSeeInMenu && !hasComeIntoView)
        {
            hasComeIntoView = true;
            Inventory.Instance.GetDate("missionStandLastViewed").SetToNow();
        }

        // Uses unscaled time so the transitions keep moving while the game is paused.
        menuTransitionAmount = Utils.MoveUnilateralTowards(menuTransitionAmount, inExtendedMenu, Game.unscaledDeltaTime * transitionSpeed);
        worldButtonInAmount = Utils.MoveUnilateralTowards(worldButtonInAmount, canSeeInMenu, Game.unscaledDeltaTime * transitionSpeed * 2f);

        // The gradients fade in only once the menu is fully open, and fade out three times faster
        // than they fade in.
        gradients.alpha = Utils.MoveUnilateralTowards(gradients.alpha, menuTransitionAmount >= 1f, Game.unscaledDeltaTime * transitionSpeed * 2f, Game.unscaledDeltaTime * transitionSpeed * 6f);
        if(cameraOverride != null) cameraOverride.SetActive(inExtendedMenu);

        if(zoomedInMenu != null)
        {
            // The zoomed menu grows over the second half of the transition while the button
            // shrinks over the first: at 0.25 the button is at 0.5 and the menu is hidden.
            float zoomedAmount = Mathf.InverseLerp(0.5f, 1f, menuTransitionAmount);
            zoomedInMenu.gameObject.SetActive(zoomedAmount > 0f);
            zoomedInMenu.localScale = Game.Instance.mainButtons.GetScaleForInAmount(zoomedAmount);
        }

        if(worldButton != null)
        {
            float buttonInAmount = Mathf.InverseLerp(0.5f, 0f, menuTransitionAmount);
            buttonInAmount = Mathf.Min(buttonInAmount, worldButtonInAmount);

            // Hidden for good once this stand's mission is accepted or while any mission is
            // active.
            if (Mission.Instance.HasActiveMission || hasActivated)
            {
                buttonInAmount = 0;
            }

            worldButton.gameObject.SetActive(buttonInAmount > 0f);
            worldButton.transform.localScale = Game.Instance.mainButtons.GetScaleForInAmount(buttonInAmount);
        }

        // Leaves the menu as soon as a mission becomes active, such as right after accepting, or
        // the player dies.
        if(inExtendedMenu && (Mission.Instance.HasActiveMission || Game.Instance.HasPlayerDied))
        {
            Game.Instance.ExitInGameMenu();
        }

        //Check to see if we need to remove the character stand
        bool remove = Inventory.Instance.DistanceReached >= nextCheckPointDistance + World.Instance.charaterRemoveCPOffset;
        remove |= !(Inventory.Instance.SelectedWorldType.Value == worldSpawnedIn);

        // Removed once the distance reached is at least the next checkpoint plus the world's
        // offset, or the selected world no longer matches.
        if (remove)
        {
            Utils.DestroyObject(this.gameObject);
        }

    }

    public void WorldButton()
    {
        // Opens only when fully closed, and BackButton closes only when fully open, so neither
        // acts mid-transition.
        if(menuTransitionAmount == 0f)
        {
            Game.Instance.ShowInGameMenu(InGameMenuState.MissionStand);
        }
    }

    public void BackButton()
    {
        if (menuTransitionAmount == 1f)
        {
            Game.Instance.ExitInGameMenu();
        }
    }

    public void AcceptButton()
    {
        Mission.Instance.ActivateMission(mission);
        if(questAcceptAudio != null)
        {
            questAcceptAudio.Play();
        }
        // Hides the world button, and Update closes the menu now that a mission is active.
        hasActivated = true;
    }
}
