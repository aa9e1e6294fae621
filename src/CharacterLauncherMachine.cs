/*
 * Runs a prize machine: the player pays 100 coins (or skips the spin through LaunchWithoutSpin),
 * StartLaunch picks a landing tile by weighted random over every character slice and aims a wheel
 * of rarity wedges so its slowing spin stops on that tile's launch type, and LateUpdate advances
 * and draws the wheel, tiles and capsules. HitPlayer arms a flight that FixedUpdate turns into
 * forces dragging every still-connected body part along an arc to the chosen tile, where the slice
 * is unlocked or coins are awarded. Tiles are laid out per launch type as three tiles per
 * character, one per slice type, plus one empty tile, with ranges computed by
 * CalculateTilePositions before lookups. The camera properties layer default, animated, grounded
 * and final framings by blend weights and feed MainCamera.overrideCameraState while the player is
 * flying or landed. Timers use -1 for "unset" and are reset in OnEnable and OnDisable.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CharacterLauncherMachine : MonoBehaviour
{
    // Public stuff
    public int overrideSelection = -1;
    /// <summary>
    /// Multiplies the weight of never-unlocked slices in the next StartLaunch, which sets it back
    /// to 1 afterwards; overrideSelection above is likewise read once and reset to -1.
    /// </summary>
    public int newModifier = 1;

    /// <summary>
    /// Used when animatedAmountToAnimatableCamera is above 0; the default pair is the base framing
    /// and the final pair is blended in last, on top of everything else.
    /// </summary>
    public Transform cameraPosition;
    public Transform cameraLookat;
    public Transform defaultCameraPosition;
    public Transform defaultCameraLookat;
    public Transform finalCameraPosition;
    public Transform finalCameraLookat;
    /// <summary>
    /// Anchor on the machine where the claw holds the head; found by name in Awake and used as the
    /// target for pulling the head and for rebasing the body.
    /// </summary>
    Transform headPos;

    Transform collectedCapsuleZPos; // Only moves on the Z axis to settle the return
    Transform collectedCapsulePos;

    public float collectedItemRotationSpeed = 0.5f;
    /// <summary>
    /// Accumulated spin of the displayed prize; one unit turns it 180 degrees about Y, and it goes
    /// back to 0 when the prize object is destroyed.
    /// </summary>
    float collectedItemRotation;
    public GameObject initialUICanvas;
    public Transform collectedCapsuleTop;
    public Transform collectedCapsuleBottom;
    public Transform collectedItemPosition;
    public float groundedCameraLookatHeight = 1f;
    public float followPlayerCameraDrag = 0.5f;
    public float followPlayerCameraAcceleration = 10f;
    public float lookAtCharacterInTheAirForLength = 1f;
    public float finalCapsulePositionFromCamera;
    public GameObject sparklesTransform;
    public FontRenderer newPieceText;
    public FontRenderer oldPieceText;
    public FontRenderer unlockedCharacterText;
    public FontRenderer unlockedCharacterRarityText;
    public FontRenderer unlockedCharacterAmountText;
    public FontRenderer coinsAwardedText;
    public MeshButton[] purchaseButtons;

    public bool shouldSelectedBeInverted;
    public bool spawnUnlockedSlice; // IE is everything done with animations?
    public bool spawnCoinRewards;
    public bool suppressInitialUI; // IE if the user wants to go straight to the wedge without the UI appearing

    /// <summary>
    /// Added to the focus point on Z to place the camera in the grounded framing; the look-at uses
    /// the same Z with groundedCameraLookatHeight instead.
    /// </summary>
    public Vector3 groundedCameraFollowOffset;
    public Vector3 capsuleOffset;
    /// <summary>
    /// Blend weights from 0 to 1 for the camera layers; at 0 a layer is skipped, and OnDisable sets
    /// all three back to 0.
    /// </summary>
    public float animatedAmountToAnimatableCamera;
    public float animatedAmountToFinalCamera;
    public float animatedAmountToGroundedCamera;
    public AudioSource wheelSpinAudioSource;
    public AudioSource clawMovementAudioSource;
    public AudioClip clawStopMovingSound;
    public bool hasClawStoppedMoving;
    // Params
	public LaunchType[] launchTypes;
	/// <summary>
	/// Spin speed in wheel indices per 1/60 s frame, before StartLaunch rescales it to stop on the
	/// target wedge.
	/// </summary>
	public float launchVelocity = 5f;
	/// <summary>
	/// Tile spacing on Z; tile n sits at the machine's Z plus firstTileOffset plus n times this
	/// value.
	/// </summary>
	public float distancePerTile = 3f;
	public float firstTileOffset = 12f;
	public float tileWidth = 2f;
	/// <summary>
	/// Both arrays are indexed by the unlocked slice's type, giving the height above
	/// collectedItemPosition and the scale at which the prize is spawned.
	/// </summary>
	public float[] typeHeightOffsets;
	public float[] typeSpawnScales;
    public Color greyTileColor = Color.gray;

	// Real deal
	private float rotatedToIndex = 0f;
	/// <summary>
	/// Wheel velocity in indices per 1/60 s frame; 0 means the wheel is not being driven.
	/// </summary>
	private float velocity = 0f;
	private float lastPlayedSpinnerTickAtTime = -1f;
	private float startLaunchAtTime = -1f;
    /// <summary>
    /// -1 means the player has not been launched, -100 is a request that FixedUpdate replaces with
    /// Time.time, and any value at or above 0 is the flight start time.
    /// </summary>
    private float hitPlayerAtTime = -1f;
    private float landedOnSelectedAtTime = -1f;
    /// <summary>
    /// Tile the player came down on, or -1 while not yet landed; many branches test this with
    /// hitPlayerAtTime to tell waiting, flying and landed apart.
    /// </summary>
    int playerLandedOnTile = -1;
    float playerLandedAtTime = -1f;
    /// <summary>
    /// Z the grounded camera follows: the belly's Z (0 with no belly or a non-finite Z), eased
    /// toward the landing tile's center over blendTime seconds once landed.
    /// </summary>
    public float currentZFocus
    {
        get
        {
            float tempZFocus = 0f;

            if (BiPed.Instance != null && BiPed.Instance.belly != null)
            {
                tempZFocus = BiPed.Instance.belly.transform.position.z;
                if (!Utils.IsFinite(tempZFocus))
                {
                    tempZFocus = 0f;
                }
            }

            if (hitPlayerAtTime >= 0f && playerLandedOnTile >= 0)
            {
                // Example: landed at t=10 with belly Z 20 and tile at 18; at t=10.375 amount is
                // 0.5 and the focus sits between 20 and 18 by the eased fraction
                // GetDistanceForTime(0.5).
                float blendTime = 0.75f;

                float tilePos = GetPositionForTile(playerLandedOnTile);
                float amount = Mathf.InverseLerp(playerLandedAtTime, playerLandedAtTime + blendTime, Time.time);
                tempZFocus = Mathf.Lerp(tempZFocus, tilePos, Game.GetDistanceForTime(amount));
            }

            return tempZFocus;
        }
    }
    /// <summary>
    /// Each step starts from the previous result, so later layers win: an active launcherObjects
    /// camera replaces the default and animatable blend outright, and the grounded and final blends
    /// are applied on top of it.
    /// </summary>
    public Vector3 currentCameraPosition
    {
        get
        {
            Vector3 vec = defaultCameraPosition.position;

            if (animatedAmountToAnimatableCamera > 0f)
            {
                vec = Vector3.Lerp(vec, cameraPosition.position, animatedAmountToAnimatableCamera);
            }

            if (launcherObjects != null && launcherObjects.cameraPosition != null && launcherObjects.cameraPosition.gameObject.activeInHierarchy == true)
            {
                vec = launcherObjects.cameraPosition.position;
            }

            if (animatedAmountToGroundedCamera > 0f)
            {
                Vector3 groundedPosition = (Vector3.forward * currentZFocus) + groundedCameraFollowOffset;
                vec = Vector3.Lerp(vec, groundedPosition, animatedAmountToGroundedCamera);
            }

            if (animatedAmountToFinalCamera > 0f)
            {
                vec = Vector3.Lerp(vec, finalCameraPosition.position, animatedAmountToFinalCamera);
            }

            return vec;
        }
    }
    /// <summary>
    /// While the player is flying, hit but not landed, the camera uses the follow drag and
    /// acceleration; otherwise the game-wide values.
    /// </summary>
    public float currentCameraDrag
    {
        get
        {
            if (hitPlayerAtTime >= 0f && playerLandedOnTile < 0)
            {
                return followPlayerCameraDrag;
            }

            return Game.Instance.cameraDrag;
        }
    }
    public float currentCameraAcceleration
    {
        get
        {
            if (hitPlayerAtTime >= 0f && playerLandedOnTile < 0)
            {
                return followPlayerCameraAcceleration;
            }

            return Game.Instance.cameraAcceleration;
        }
    }
    public Vector3 currentCameraLookat
    {
        get
        {
            Vector3 vec = defaultCameraLookat.position;

            if (animatedAmountToAnimatableCamera > 0f)
            {
                vec = Vector3.Lerp(vec, cameraLookat.position, animatedAmountToAnimatableCamera);
            }

            if (launcherObjects != null && launcherObjects.cameraLookat != null && launcherObjects.cameraLookat.gameObject.activeInHierarchy == true)
            {
                vec = launcherObjects.cameraLookat.position;
            }

            if (animatedAmountToGroundedCamera > 0f)
            {
                Vector3 groundedPosition = (Vector3.forward * currentZFocus) + (Vector3.up * groundedCameraLookatHeight);
                vec = Vector3.Lerp(vec, groundedPosition, animatedAmountToGroundedCamera);
            }

            if (animatedAmountToFinalCamera > 0f)
            {
                vec = Vector3.Lerp(vec, finalCameraLookat.position, animatedAmountToFinalCamera);
            }

            return vec;
        }
    }

    /// <summary>
    /// Returns the launch to the waiting state each time the machine is enabled and picks a new
    /// random unit axis for the in-flight spin torque.
    /// </summary>
    private void OnEnable()
    {
        suppressInitialUI = false;
        hasClawStoppedMoving = false;
        lastPlayedSpinnerTickAtTime = -1f;
        playerLandedOnTile = -1;
        playerLandedAtTime = -1f;
        startLaunchAtTime = -1f;
        velocity = 0f;
        landedOnSelectedAtTime = -1f;
        hitPlayerAtTime = -1f;
        hasSpawnedCoinReward = false;
        hasStartedLaunch = false;
        launcherObjects.gameObject.SetActive(false);
        clawMovementAudioSource.enabled = false;
        randomRotation = UnityEngine.Random.onUnitSphere;
        // Colliders start off; FixedUpdate switches them on only after the machine is in place and
        // the body has stayed out of them for four physics steps.
        foreach (var collider in colliders)
        {
            collider.enabled = false;
        }
    }

    /// <summary>
    /// Drops the result of the last landing; the coin flag is cleared here only when a prize slice
    /// existed.
    /// </summary>
    void ClearLaunch()
    {
        gotNewPiece = false;
        playerLandedOnTile = -1;
        playerLandedAtTime = -1f;
        if (unlockedSlice != null)
        {
            unlockedSlice.Destroy();
            unlockedSlice = null;
            hasSpawnedCoinReward = false;
        }
    }

    /// <summary>
    /// Runs ClearLaunch and then returns every timer, blend and flag to its unset value so
    /// re-enabling starts from scratch.
    /// </summary>
    private void OnDisable()
    {
        ClearLaunch();

        hasStartedLaunch = false;
        animatedAmountToAnimatableCamera = 0f;
        animatedAmountToFinalCamera = 0f;
        animatedAmountToGroundedCamera = 0f;
        playerLandedOnTile = -1;
        playerLandedAtTime = -1f;
        startLaunchAtTime = -1f;
        velocity = 0f;
        landedOnSelectedAtTime = -1f;
        hitPlayerAtTime = -1f;
        hasSpawnedCoinReward = false;
        hasStartedLaunch = false;
        launcherObjects.gameObject.SetActive(false);
        claw.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tile ranges are computed here so tile lookups work before the first LateUpdate recomputes
    /// them.
    /// </summary>
    private void Awake()
    {
        animator = GetComponent<Animator>();
        headPos = transform.Find("HeadPos");
        collectedCapsuleZPos = Utils.FindDirectChild(transform, "CollectedCapsuleZPos");
        collectedCapsulePos = Utils.FindDirectChild(collectedCapsuleZPos, "CollectedCapsulePos");

        CalculateTilePositions();
    }

    /// <summary>
    /// The 100-coin threshold matches the amount PurchaseLaunch deducts.
    /// </summary>
    public bool CanAfford // IE has enough money
    {
        get
        {
            return Inventory.Instance.
                        Coins.Value >= 100;
        }
    }

    public bool hasStartedLaunch
    {
        get;
        private set;
    }
    /// <summary>
    /// True only while this machine is active and a launch is in progress.
    /// </summary>
    public bool StopDeepLink => isActiveAndEnabled && hasStartedLaunch;

    /// <summary>
    /// Acts only when no launch is running, the player can pay and the game is in launcher select;
    /// it charges the coins, records analytics and fires the StartLaunch animator trigger rather
    /// than calling StartLaunch directly.
    /// </summary>
    public void PurchaseLaunch()
    {
        if (!hasStartedLaunch && CanAfford && Game.Instance.IsInLauncherSelect)
        {
            if (playerLandedOnTile >= 0)
            {
                // After an earlier landing the capsule holder sits at that tile's Z; shifting it
                // and the camera by the same amount brings the holder back to the default camera's
                // Z without changing the camera's view of it.
                Vector3 shift = Vector3.forward * (defaultCameraPosition.position.z - collectedCapsuleZPos.position.z);
                MainCamera.InstancePos += shift;
                collectedCapsuleZPos.position += shift;

                if (BiPed.ActiveDeadInstance != null)
                {
                    // The base passed to RebaseWholeBody is HeadPos minus the head's initial
                    // center of mass, moving the corpse back to the machine's head anchor.
                    Vector3 corpseBasePos = headPos.position - BiPed.ActiveDeadInstance.head.initialCenterOfMass;
                    BiPed.ActiveDeadInstance.RebaseWholeBody(corpseBasePos, Quaternion.identity);
                }
            }
            hitPlayerAtTime = -1f;
            hasStartedLaunch = true;
            Inventory.Instance.Coins.Value -= 100;
            Inventory.Instance.WinAPrizePurchaseCount.Value += 1;
            UnityEngine.Analytics.Analytics.CustomEvent
                (
                    "prizeMachineOpened", new Dictionary<string, object>
                    {
                        {"coinsAfterPurchase",Inventory.Instance.Coins.Value},
                        {"prizesPurchased",Inventory.Instance.WinAPrizePurchaseCount.Value},
                    }
                );
            animator.SetTrigger("StartLaunch");
            hasSpawnedCoinReward = false;
            Inventory.Instance.WinAPrizeSeenCountSinceAvaiable.Value = 0;
        }
    }

    /// <summary>
    /// Same preconditions and rebasing as PurchaseLaunch but charges nothing; it runs StartLaunch
    /// for the tile choice, then stops the wheel at once and marks it as already landed so the spin
    /// is skipped.
    /// </summary>
    public void LaunchWithoutSpin()
    {
        if (!hasStartedLaunch && Game.Instance.IsInLauncherSelect)
        {
            if (playerLandedOnTile >= 0)
            {
                Vector3 shift = Vector3.forward * (defaultCameraPosition.position.z - collectedCapsuleZPos.position.z);
                MainCamera.InstancePos += shift;
                collectedCapsuleZPos.position += shift;

                if (BiPed.ActiveDeadInstance != null)
                {
                    Vector3 corpseBasePos = headPos.position - BiPed.ActiveDeadInstance.head.initialCenterOfMass;
                    BiPed.ActiveDeadInstance.RebaseWholeBody(corpseBasePos, Quaternion.identity);
                }
            }

            // Hides the initial UI for this launch; OnEnable clears it again.
            suppressInitialUI = true;

            hitPlayerAtTime = -1f;
            hasStartedLaunch = true;
            Inventory.Instance.WinAPrizePurchaseCount.Value += 1;
            hasSpawnedCoinReward = false;
            Inventory.Instance.WinAPrizeSeenCountSinceAvaiable.Value = 0;

            StartLaunch();
            // StartLaunch set a spin velocity; zeroing it and setting landedOnSelectedAtTime keeps
            // LateUpdate from spinning or firing the selection triggers a second time.
            velocity = 0f;
            landedOnSelectedAtTime = Game.unscaledTime;

            int type = WedgeTypeIndexForRotation(willLandOnSelection);
            // The last launch type is the best, so only landing on it fires the good animation;
            // selectedType is stored 1-based, matching the minus one in chosenLaunchType.
            bool isGoodOne = type >= launchTypes.Length - 1;

            launcherObjects.selectedType = 1 + type;
            animator.Play("MachineSpinning");
            animator.SetTrigger( isGoodOne ? "GoodLauncherSelected" : "LauncherSelected");
        }
    }

    /// <summary>
    /// Per-frame velocity multiplier at 60 frames per second, expected between 0 and 1; its natural
    /// log drives both the stop prediction and the per-frame decay.
    /// </summary>
    public float friction;
	/// <summary>
	/// Absolute, unwrapped wheel index at which the spin must stop; its value modulo the type count
	/// picks the wedge.
	/// </summary>
	private int willLandOnSelection = 0;
	/// <summary>
	/// Chooses the landing tile and sets the wheel speed so the decaying spin stops on the wedge of
	/// that tile's launch type.
	/// </summary>
	public void StartLaunch()
	{
		// FIGURE OUT THE SELECTION
		CalculateTilePositions();

		startLaunchAtTime = Game.unscaledTime;
		velocity = launchVelocity;

        float logFriction = Mathf.Log(friction);
		// With velocity multiplied by friction each frame, total travel is -velocity /
		// ln(friction); friction 0.95 and velocity 5 give about 97.5 indices. Travel is
		// proportional to velocity, so the velocity is later scaled by (target - start) /
		// (willStopAt - start) to stop exactly on willLandOnSelection, e.g. by 96 / 97.5 for a
		// target of 96.
		float willStopAt = rotatedToIndex - velocity * (1f / logFriction);

		// The random offset adds up to one extra cycle; only the whole-cycle count of this value
		// survives, as the wedge within the cycle is replaced once the tile is chosen.
		willLandOnSelection = Mathf.RoundToInt(willStopAt) + UnityEngine.Random.Range(0, launchTypes.Length);
        
        // Total tile count is the end of the last launch type's range.
        int tilesCount = Utils.GetLastElementOrDefault<LaunchType>(launchTypes).onePastLastTile;

        Inventory inventory = Inventory.Instance;
        int numUnlocked = Inventory.Instance.CharacterUnlockCount.Value;

        // Get the max unlocked character
        CharacterSliceProperties maxUnlockedChar = null;
        // Finds the slice with the highest unlockedValue; the weighting below treats that value as
        // the unlock count at which the slice was unlocked, so this is the most recently unlocked
        // slice.
        for (int tile = 0; tile < tilesCount; tile++)
        {
            CharacterSliceProperties charProps = GetPropsForTile(tile);

            if (charProps != null)
            {
                if (charProps.unlockedValue.Value > 0)
                {
                    if (maxUnlockedChar == null || charProps.unlockedValue.Value > maxUnlockedChar.unlockedValue.Value)
                    {
                        maxUnlockedChar = charProps;
                    }
                }
            }
        }
	    
        // Running totals: a number below a tile's total and not below the previous one selects it,
        // so a tile with weight 0 is never chosen except through the last-tile fallback.
        int[] rarityWeightSums = new int[tilesCount];
		int rarityWeightSum = 0;

        int overrideRarity = -1;
        int overrideType = -1;

        // Unlocks since the last repeat; set to -1 below when no repeat was recorded, which
        // disables the doubling and the new-slice boosts that test it.
        int lastGotComponentForRarity = numUnlocked - inventory.LastGotRepeatAtUnlockCount.Value;
		// With nothing unlocked yet, only slices of the first launch type with slice type 0 keep
		// any weight.
		if (numUnlocked == 0)
		{
			overrideRarity = 0; // Force the first rarity for the first entry
            overrideType = 0; // And a head
		}
		if (inventory.LastGotRepeatAtUnlockCount.Value == 0)
		{
            lastGotComponentForRarity = -1;
		}

        if (overrideSelection >= 0)
        {
            overrideRarity = overrideSelection;
        }
        // overrideSelection is a one-shot forced launch type index and is cleared whether or not
        // it was set.
        overrideSelection = -1;
        
        for (int tile = 0; tile < tilesCount; tile++)
        {
            CharacterSliceProperties charProps = GetPropsForTile(tile);
            LaunchType typeProps = GetLaunchTypeForTile(tile);

            int rarityWeight = 0;

            if (charProps != null && typeProps != null)
            {
                // Base weight comes from the tile's launch type and is scaled by the rules below
                // in order, with the later zeroing rules winning.
                rarityWeight = typeProps.chanceOfLandingOnTile;
                int numUnlockedAtTime = charProps.unlockedValue.Value;

                if(maxUnlockedChar == charProps) //If this slice is the character the player just unlocked
                {
                    rarityWeight = 0;
                }
                else if (charProps.wasPurchased) // A gold slice won't likely be landed on
                {
                    rarityWeight = 0;
                }
                else if (numUnlockedAtTime > 0) // Don't return to pieces you've already unlocked much LESS IN THE FUTURE
                {
                    // Already-unlocked slices return more as time passes: unlocked two or fewer
                    // unlocks ago gives x0, three ago x1, seven or more ago x5.
                    rarityWeight *= Mathf.Clamp(numUnlocked - numUnlockedAtTime - 2, 0, 5);

                    if (lastGotComponentForRarity > 5)
                    {
                        rarityWeight *= 2;
                    }
                }
                else // IE it's a slice the user has never gotten before
                {
                    // Example before the slice-type rule: base 100 with newModifier 1 gives 600,
                    // then 6000 if the last repeat was at the current count, or 1800 if it was one
                    // unlock ago.
                    rarityWeight *= 6 * newModifier;

                    if (lastGotComponentForRarity == 0)
                    {
                        rarityWeight *= 10;
                    }
                    else if (lastGotComponentForRarity == 1)
                    {
                        rarityWeight *= 3;
                    }
                }

                // A forced rarity and a forced slice type each zero every tile that does not match
                // them.
                if (overrideRarity >= 0 && typeProps != Utils.GetElementOrDefault(launchTypes, overrideRarity))
                {
                    rarityWeight = 0;
                }
                if (overrideType >= 0 && charProps.TypeIndex != overrideType)
                {
                    rarityWeight = 0;
                }

                // IE if they have already gotten the maxUnlockedChar, they should try again.
                if (maxUnlockedChar == null || maxUnlockedChar.TypeIndex != charProps.TypeIndex)
                {
                    // Tiles whose slice type differs from the most recently unlocked slice get
                    // triple weight; with nothing unlocked, every tile does.
                    rarityWeight *= 3;
                }
            }
            
            rarityWeightSum += rarityWeight;
            rarityWeightSums[tile] = rarityWeightSum;
        }

        // Fall back in case something has gone wrong yo
        if (rarityWeightSum == 0)
        {
            // If every weight came out 0, each tile with a slice gets weight 1 so the pick still
            // lands on a real slice; empty tiles keep a total of 0 and are never chosen.
            for (int tile = 0; tile < tilesCount; tile++)
            {
                CharacterSliceProperties charProps = GetPropsForTile(tile);

                if (charProps != null)
                {
                    ++rarityWeightSum;
                    rarityWeightSums[tile] = rarityWeightSum;
                }
            }
        }

        // Pick the actual landing tile with a weighted RNG
        int theRNG = inventory.RandomValueForNextCharacterUnlock.Value % rarityWeightSum;
        // The number comes from a stored inventory value rather than a fresh draw, so the same
        // stored value and weights always give the same tile.
        desiredLandingTile = -1;
        for (int tile = 0; tile < tilesCount; tile++)
        {
            // The last tile is taken if no running total exceeds the number.
            if (theRNG < rarityWeightSums[tile] || tile == tilesCount-1)
            {
                desiredLandingTile = tile;

                // Reset what we're going to select on
                int desiredTypeIndex = Utils.IndexOf(launchTypes, GetLaunchTypeForTile(tile));
                // Keeps the whole-cycle count of the provisional stop index and swaps the wedge
                // within it for the chosen tile's launch type index; with 4 types, provisional 98
                // and desired index 1 give 24 * 4 + 1 = 97.
                int wholeCycles = willLandOnSelection / launchTypes.Length;
                willLandOnSelection = wholeCycles * launchTypes.Length + desiredTypeIndex;

                break;
            }
        }
		
		// Adjust velocity to fit
		velocity *= (willLandOnSelection - rotatedToIndex) / (willStopAt - rotatedToIndex);
		// KAPOW
		landedOnSelectedAtTime = -1f;
		newModifier = 1;
	}

	/// <summary>
	/// Returns the launch to idle so PurchaseLaunch and BackPressed accept input again; the landed
	/// tile and slice are left in place.
	/// </summary>
	public void LaunchFinished()
	{
		hasStartedLaunch = false;
		startLaunchAtTime = -1f;
		velocity = 0f;
		landedOnSelectedAtTime = -1f;
	}

	/// <summary>
	/// Leaving launcher select is blocked while a launch is running.
	/// </summary>
	public void BackPressed()
	{
		if (!hasStartedLaunch)
		{
            Game.Instance.IsInLauncherSelect = false;
		}
	}

    /// <summary>
    /// Acts only once a result exists, a new slice or a coin reward, and only while
    /// spawnCoinRewards is set; a won slice is first made the selected character for its slice
    /// type, then the game restarts.
    /// </summary>
    public void ContinuePressed()
    {
        if (spawnCoinRewards && (gotNewPiece || hasSpawnedCoinReward))
        {
            if (unlockedSlice != null)
            {
                var selection = Inventory.GetSelectionValueForSliceType((int)unlockedSlice.type);

                //set the value
                selection.Value = unlockedSlice.characterIndex;
            }

            Game.Instance.mainButtons.RestartGameOrUnloadChallenge();
        }
    }

	/// <summary>
	/// Clears the previous result and requests the flight start; the time itself is filled in by
	/// FixedUpdate.
	/// </summary>
	public void HitPlayer()
	{
        ClearLaunch();
        hitPlayerAtTime = -100f; // Flags it to be set to Time.time on the FixedUpdate - Right after BiPed is definitely configured
    }

    /// <summary>
    /// Inverse of GetPositionForTile, rounded to the nearest tile; with the machine at Z 0, offset
    /// 12 and spacing 3, Z 19 gives round(7 / 3) = 2.
    /// </summary>
    int GetTileForPosition(float zPos)
    {
        zPos -= firstTileOffset;
        return Mathf.RoundToInt((zPos - transform.position.z) / distancePerTile);
    }

    float GetPositionForTile(int tile)
    {
        return transform.position.z + tile * distancePerTile + firstTileOffset;
    }

    /// <summary>
    /// Wraps a rounded wheel index onto a launch type index; with 3 types, 97.4 rounds to 97 and
    /// maps to type 1.
    /// </summary>
    int WedgeTypeIndexForRotation(float rotationIndex)
    {
        // IE each of its currentWedge.launchTypes.Length is a type
        return Utils.Mod(Mathf.RoundToInt(rotationIndex), launchTypes.Length);
    }

    /// <summary>
    /// Picks the new or repeat prize sound from gotNewPiece, which is set on landing.
    /// </summary>
    public void PlayOpenCapsuleSound()
    {
        if (gotNewPiece)
        {
            Utils.PlayUI(openNewPrizeSound);
        }
        else
        {
            Utils.PlayUI(openOldPrizeSound);
        }
    }

    /// <summary>
    /// Lays the launch types end to end on the tile axis and numbers their rarity from 1; a type
    /// with 2 characters followed by one with 3 gives tiles 0–6 and 7–16, the last tile of each
    /// being empty.
    /// </summary>
    private void CalculateTilePositions()
    {
        int pos = 0;
        for (int i = 0; i < launchTypes.Length; i++)
        {
            LaunchType type = launchTypes[i];
            type.rarity = i + 1;
            type.firstTile = pos;
            pos += type.numCharacters * 3 + 1; // 3 components, + 1 void tile
            type.onePastLastTile = pos;
        }
    }

	// Visual Stuffs
	public Transform baseThing;
	/// <summary>
	/// Material for the wheel wedges, the capsules and locked tiles.
	/// </summary>
	public Material wedgeMaterial;
	public Transform coinPosition;

	public Transform launcherTransform;

	public Mesh[] bottomCapsuleMeshes;
	public Mesh[] topCapsuleMeshes;
    public Mesh bottomCoinCapsuleMesh;
    public Mesh topCoinCapsuleMesh;
	public RandomSoundCollection spinnerTickSound;
    public AudioClip spinnerFinalTickSound;
    public AudioClip openNewPrizeSound;
    public AudioClip openOldPrizeSound;
    public Mesh tileMesh;

    /// <summary>
    /// Belly center at the moment the flight started; the flight arc interpolates from here.
    /// </summary>
    private Vector3 startingBellyPos;
    /// <summary>
    /// True when the landed slice was still locked before landing; it selects sounds, texts, the
    /// capsule mesh and whether coins are given.
    /// </summary>
    private bool gotNewPiece;
    private bool hasSpawnedCoinReward;
    public CharacterSlice unlockedSlice;
    /// <summary>
    /// Unit axis for the torque spinning belly, head and pelvis in flight; chosen anew in OnEnable.
    /// </summary>
    public Vector3 randomRotation;
    public Transform claw;
    public Transform clawArmLeft;
    public Transform clawArmRight;
    /// <summary>
    /// Last head center of mass the claw was placed above; updated only while waiting in launcher
    /// select, so the claw keeps that spot as it lifts during transitions.
    /// </summary>
    private Vector3 clawBasePos;
    public LauncherObjects launcherObjects;

    /// <summary>
    /// While the player is flying or landed and the launcher is fully in, builds a fresh camera
    /// override with zero drag and the default field of view from the layered camera properties.
    /// </summary>
    void Update()
    {
        if (hitPlayerAtTime >= 0f && Game.Instance.launcherInAmount > 0.99f)
        {
            CameraState state;
            state = new CameraState();
            state.drag = 0f;
            state.pos = currentCameraPosition;
            state.rot = Quaternion.LookRotation(currentCameraLookat - state.pos, Vector3.up);
            state.fov = Game.Instance.defaultFieldOfView;

            MainCamera.overrideCameraState = state;
        }
    }

    /// <summary>
    /// Eased 0 to 1 as launcherInAmount goes from 1 down to 0.5, and forced to 1 when the
    /// transition happens with the world already in; 0 means the machine is fully in place.
    /// </summary>
    float machineAmountOut
    {
        get
        {
            float amount = Game.GetDistanceForTimeHalf(Mathf.InverseLerp(1f, 0.5f, Game.Instance.launcherInAmount));
            if (Game.Instance.transitionWithWorldAlreadyIn)
            {
                amount = 1f;
            }
            return amount;
        }
    }

    /// <summary>
    /// launcherObjects.selectedType is 1-based, so 0 gives no type.
    /// </summary>
    LaunchType chosenLaunchType => Utils.GetElementOrDefault(launchTypes, launcherObjects.selectedType - 1);
    
    /// <summary>
    /// Runs after animation, so camera blends, transforms and the wheel use this frame's animated
    /// values.
    /// </summary>
    void LateUpdate()
    {
        // Refreshes only position and rotation of the override built in Update, which keeps its
        // drag and field of view.
        if (hitPlayerAtTime >= 0f && Game.Instance.launcherInAmount > 0.99f && Game.Instance.IsInLauncherSelect)
        {
            CameraState state = MainCamera.overrideCameraState;
            
            state.pos = currentCameraPosition;
            state.rot = Quaternion.LookRotation(currentCameraLookat - state.pos, Vector3.up);
            MainCamera.overrideCameraState = state;
        }

        foreach(MeshButton button in purchaseButtons)
        {
            button.interactable = CanAfford;
        }

        // Recomputed each frame because each type's character count is read from the global rarity
        // collections.
        CalculateTilePositions();
        float machineAmountOut = this.machineAmountOut;

        // IE about to give the user control
        bool displayUI =
            animatedAmountToAnimatableCamera < 1f && !suppressInitialUI;

        // The initial UI needs the launcher further in when leaving launcher select than when
        // entering it.
        if (Game.Instance.IsInLauncherSelect)
        {
            displayUI &= Game.Instance.launcherInAmount > 0.25f; //To avoid it popping in
        }
        else
        {
            displayUI &= Game.Instance.launcherInAmount > 0.75f;
        }

        initialUICanvas.SetActive(displayUI);

        // Do claw anim
        if (BiPed.Instance != null)
        {
            // amountIn is 0 with the claw down at the head and 1 with it lifted 5 units above; it
            // rises as launcherInAmount drops from 0.5 to 0 in launcher select, and as it drops
            // from 1 to 0.5 otherwise.
            CharacterRigidbody head = BiPed.Instance.head;

            float amountIn = 0f;
            if (Game.Instance.IsInLauncherSelect)
            {
                amountIn = Mathf.InverseLerp(0.5f, 0f, Game.Instance.launcherInAmount);
            }
            else
            {
                amountIn = Mathf.InverseLerp(1f, 0.5f, Game.Instance.launcherInAmount);
            }
            if (Game.Instance.transitionWithWorldAlreadyIn)
            {
                amountIn = 1f;
            }

            // The claw shows only while not fully lifted and a head exists; otherwise it is
            // hidden.
            if (head != null && amountIn < 1f)
            {
                HeadSliceProperties headProperties = head.parentSlice.properties as HeadSliceProperties;

                // Only turn the claw head to look at you when you're in the first "moving" bit of the new Spinner
                // stuff or whatever, never when you're waiting at the machine or transitioning into the MachineLaunch
                if (Game.Instance.IsInLauncherSelect && hitPlayerAtTime < 0f)
                {
                    clawBasePos = head.transform.TransformPoint(head.body.centerOfMass);
                    Vector3 up = head.transform.up;
                    Vector3 forward = head.transform.forward;
                    Vector3 backward = -forward;

                    // How far the head's up axis points straight up or straight down, each 0 to 1,
                    // used below to turn the claw toward the head's back or front instead.
                    float forwardness = Vector3.Dot(up, Vector3.up);
                    float backwardness = Vector3.Dot(up, Vector3.down);

                    // Always look at the head horizontally
                    up.y = 0f;
                    // Flattening gives a yaw-only rotation; if the head's up axis is vertical
                    // nothing is left, and the claw keeps its previous rotation.
                    forward.y = 0f;
                    backward.y = 0f;

                    if (up.sqrMagnitude > 0f)
                    {
                        Quaternion rot = Quaternion.LookRotation(up, Vector3.up);
                        if (forwardness > 0f)
                        {
                            rot = Quaternion.Slerp(rot, Quaternion.LookRotation(backward, Vector3.up), forwardness);
                        }
                        if (backwardness > 0f)
                        {
                            rot = Quaternion.Slerp(rot, Quaternion.LookRotation(forward, Vector3.up), backwardness);
                        }

                        // Fixed correction from the look rotation to the claw model's axes.
                        claw.rotation = rot * Quaternion.Euler(-90f, 90f, 0f);
                    }
                }

                claw.position = clawBasePos + Vector3.up * 5f * Game.GetDistanceForTimeHalf(amountIn);

                // Set them to be more parallel when the claw is not really in
                float armDiff = (amountIn * 15f) + headProperties.clawArmAngleOffset;
                // Each arm turns 15 degrees beyond the head's clawArmAngleOffset when fully lifted
                // and settles at that offset at the head.
                clawArmLeft.localRotation = Quaternion.Euler(-armDiff, 0f, 0f);
                clawArmRight.localRotation = Quaternion.Euler(armDiff, 0f, 0f);

                if (!claw.gameObject.activeSelf)
                {
                    claw.gameObject.SetActive(true);
                    clawMovementAudioSource.enabled = true;
                }
                // Once the claw is nearly down and the point 0.4 units ahead of the head lies
                // within 0.2 of HeadPos (vertical gap counted at a third), the movement sound
                // stops and the stop sound plays once per enable; this also lets FixedUpdate start
                // turning the head forward.
                if (amountIn <= 0.1f && !hasClawStoppedMoving)
                {
                    Vector3 headFrontPos = head.transform.TransformPoint(new Vector3(0f, 0f, 0.4f));
                    Vector3 diff = headPos.position - headFrontPos;
                    diff.y *= 0.33f; // y diff is okay

                    if (diff.magnitude < 0.2f)
                    {
                        hasClawStoppedMoving = true;
                        clawMovementAudioSource.enabled = false;
                        Utils.PlayUI(clawStopMovingSound, 0.7f);
                    }
                }
            }
            else
            {
                claw.gameObject.SetActive(false);
            }
        }

        // Entry animation
        launcherTransform.localPosition = Vector3.up * 20f * machineAmountOut;

        // You can always spin, make it look authentic
        float lastRotatedToIndex = rotatedToIndex;
        // Unless it's about to land, in which case it is more meaningful to stop
        if (Mathf.RoundToInt(rotatedToIndex) == willLandOnSelection && startLaunchAtTime >= 0f)
        {
            // When the rounded index reaches the target during a launch, driving stops and the
            // index eases the rest of the way, closing 20 percent of the gap per 1/60 s regardless
            // of frame rate.
            velocity = 0.0f;
			rotatedToIndex = Mathf.Lerp(willLandOnSelection, rotatedToIndex, Mathf.Pow(0.8f, Time.deltaTime * 60f));
			// The selection triggers fire only once per launch, guarded by landedOnSelectedAtTime.
			if (landedOnSelectedAtTime < 0f)
			{
				landedOnSelectedAtTime = Game.unscaledTime;
                int type = WedgeTypeIndexForRotation(willLandOnSelection);
                bool isGoodOne = type >= launchTypes.Length - 1;

                launcherObjects.selectedType = 1 + type;
                animator.SetTrigger(isGoodOne ? "GoodLauncherSelected" : "LauncherSelected");
			}
		}

        if (velocity != 0f)
        {
            float dt = Time.deltaTime * 60f;
            float logFriction = Mathf.Log(friction);
            // Exact travel of an exponentially decaying velocity over dt frames is v(f^dt - 1) /
            // ln f; for f 0.95, v 5 and dt 1 that is about 4.87 indices, and summed to the end it
            // matches the prediction in StartLaunch.
            rotatedToIndex += velocity * (Mathf.Pow((float)Math.E, logFriction * dt) / logFriction - 1.0f / logFriction);
            velocity *= Mathf.Pow((float)Math.E, logFriction * dt);
        }

        // We still need to play these remote indicators even if we're not going to be designators, so that
        // we will always land on the correct one
        float rotationAngularSpeed = 0f;
        // Speed in indices per second; skipped when time is paused so there is no division by
        // zero.
        if (Time.deltaTime > 0f)
		{
			rotationAngularSpeed = Utils.Abs((rotatedToIndex - lastRotatedToIndex) / Time.deltaTime);
		}
        RandomSoundCollectionHelper.PreloadNextClip(spinnerTickSound);
        // A tick plays each time the rounded index changes: the normal tick while spinning, the
        // final tick during the ease-in after velocity was set to 0.
        if (Mathf.RoundToInt(rotatedToIndex) != Mathf.RoundToInt(lastRotatedToIndex))
        {
            if (velocity > 0f)
            {
                RandomSoundCollectionHelper.PlayNextSound(spinnerTickSound, AudioMixerType.UI);
            }
            else
            {
                Utils.PlayUI(spinnerFinalTickSound);
            }
		}

		// Above 2 indices per second the loop fades toward volume 0.3 with pitch rising toward
		// 1.75 at 30 indices per second; below it the loop fades out at pitch 1 and stops once
		// silent.
		if (rotationAngularSpeed > 2f)
		{
			if (!wheelSpinAudioSource.isPlaying)
			{
				wheelSpinAudioSource.Play();
			}
			wheelSpinAudioSource.volume = Mathf.MoveTowards(wheelSpinAudioSource.volume, 0.3f, Time.deltaTime * 4f) * Mathf.InverseLerp(0.001f, 0.5f, rotationAngularSpeed);
			wheelSpinAudioSource.pitch = Mathf.Pow(1.75f, Mathf.InverseLerp(0.01f, 30f, rotationAngularSpeed));
		}
		else
		{
			if (wheelSpinAudioSource.isPlaying)
			{
				wheelSpinAudioSource.volume = Mathf.MoveTowards(wheelSpinAudioSource.volume, 0f, Time.deltaTime * 5f);
				wheelSpinAudioSource.pitch = 1f;
				if (wheelSpinAudioSource.volume == 0f)
				{
					wheelSpinAudioSource.Stop();
				}
			}
		}

		// Draw the wheel of fortune
		int middleIndex = Mathf.RoundToInt(rotatedToIndex);
		// Fractional part, from -0.5 to 0.5, that rotates the three visible wedges between whole
		// indices.
		float offset = (rotatedToIndex - middleIndex);
		for (int i = -1; i <= 1; i++)
		{
			LaunchType type = launchTypes[WedgeTypeIndexForRotation(middleIndex + i)];

			// Adjacent wedges are 60 degrees apart; the middle one turns by the fraction, so at
			// offset 0.5 it sits 30 degrees from rest.
			float angle = (offset - i) * 360f / 6f;
			Matrix4x4 matrix = baseThing.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(angle, 0f, 0f), Vector3.one);
            bool inverted = (i == 0) && shouldSelectedBeInverted; // IE on the logo screens
            SceneRender.DrawMesh(
				inverted
				? type.wedgeMeshInverted
				: type.wedgeMesh,
				matrix,
				wedgeMaterial, Layers.Default.Index, null, 0
			);
		}

        // Render animation stuff blurrili
        int playerZTile = GetTileForPosition(MainCamera.InstancePos.z);
        // Tiles are drawn around the tile under the camera, and the whole row slides 50 units to
        // the right as the machine goes out.
        GlobalReferences refs = GlobalReferences.Instance;

        // Here's the X offset i promise
        Vector3 rXOffset = Vector3.right * 50f * machineAmountOut;
        
        // Landed state: the capsule holder moves to the landing tile, and as the final camera
        // blends in the capsule slides toward a point finalCapsulePositionFromCamera to the left
        // of that camera.
        if (hitPlayerAtTime >= 0f && playerLandedOnTile >= 0 && Game.Instance.launcherInAmount > 0.99f)
        {
            collectedCapsuleZPos.position = Vector3.forward * GetPositionForTile(playerLandedOnTile) + rXOffset;
            collectedCapsulePos.localPosition = capsuleOffset;

            if (animatedAmountToFinalCamera > 0f)
            {
                Vector3 cameraPos = finalCameraPosition.position;
                Vector3 cameraOffset = Vector3.left * finalCapsulePositionFromCamera;
                Vector3 capsulePos = cameraPos + cameraOffset;
                collectedCapsulePos.position = Vector3.Lerp(collectedCapsulePos.position, capsulePos, animatedAmountToFinalCamera);
            }

            if (unlockedSlice != null)
            {
                // While spawnUnlockedSlice is set the prize is created if needed, turned and
                // updated each frame at its type's height and scale; when cleared, the prize
                // object is destroyed but unlockedSlice is kept for ContinuePressed.
                if (spawnUnlockedSlice)
                {
                    collectedItemRotation += collectedItemRotationSpeed * Time.deltaTime;

                    // I'd love to have this inside the CharacterSlice class itself but I cannot find a reliable way
                    // to do so, since all of my poorly planned spawning code was built into BiPed
                    unlockedSlice.AttemptCreation(
                        collectedItemPosition.position + Vector3.up * typeHeightOffsets[(int)unlockedSlice.type],
                        Quaternion.Euler(0f, collectedItemRotation * 180f, 0f),
                        Vector3.one * typeSpawnScales[(int)unlockedSlice.type]);
                    unlockedSlice.Update();
                    unlockedSlice.UpdateBodyProperties();
                }
                else
                {
                    if (unlockedSlice.gameObject != null)
                    {
                        collectedItemRotation = 0f;
                        unlockedSlice.Destroy();
                    }
                }
            }

            // A repeat slice awards its launch type's coins once; hasSpawnedCoinReward blocks
            // further awards until the next launch.
            if (spawnCoinRewards && !gotNewPiece && !hasSpawnedCoinReward)
            {
                LaunchType launchType = GetLaunchTypeForTile(playerLandedOnTile);
                if (launchType != null)
                {
                    coinsAwardedText.numberToInsert = launchType.coinsToAward;
                    Game.Instance.AddCollectedCoin(collectedItemPosition.position + (Vector3.right * 0.5f), Quaternion.identity, Coin.Destination.CoinCounter_PostLaunch, launchType.coinsToAward);
                    hasSpawnedCoinReward = true;
                }
            }
        }
        
        // Tiles and capsules are drawn only once the launcher is more than half in and not during
        // a transition with the world already in; the property blocks are created on first use.
        if (Game.Instance.launcherInAmount > 0.5f && !Game.Instance.transitionWithWorldAlreadyIn)
        {
            // Stop it from!!
            if (capsuleUVoffset == null)
            {
                capsuleUVoffset = new MaterialPropertyBlock();
            }
            if (greyPropertyBlock == null)
            {
                greyPropertyBlock = new MaterialPropertyBlock();
            }
            greyPropertyBlock.SetColor("_Color", greyTileColor);

            // Nine tiles, from five behind to three ahead of the camera's tile; negative indices
            // have no slice and draw as plain grey tiles.
            for (int tile = playerZTile - 5; tile < playerZTile + 4; tile++)
            {
                CharacterSliceProperties charProps = GetPropsForTile(tile);

                MaterialPropertyBlock block = greyPropertyBlock;
                // Empty tiles count as unlocked for the capsule choice but keep the grey block;
                // unlocked slices draw with no block and the default material, locked ones with
                // the wedge material.
                bool isUnlocked = (charProps == null || charProps.isUnlocked);

                Vector3 basePos = (Vector3.forward * GetPositionForTile(tile)) + rXOffset;

                // Tiles within 8 units in front of the machine are not drawn.
                if (basePos.z - transform.position.z > 8f)
                {
                    Matrix4x4 tileMatrix = Matrix4x4.TRS(basePos + Vector3.up * 0.0625f * 2f, Quaternion.identity, new Vector3(tileWidth, 0.125f, distancePerTile - 0.0625f));
                    Material tileMaterial = refs.defaultMaterial;

                    // Never lock up the special tiles
                    if (charProps != null)
                    {
                        Material usedMat = wedgeMaterial;
                        Matrix4x4 topMat;
                        Matrix4x4 bottomMat;
                        // The landed tile's capsule halves follow the animated top and bottom
                        // transforms; other capsules use one shared matrix above the tile.
                        if (playerLandedOnTile == tile)
                        {
                            bottomMat = collectedCapsuleBottom.localToWorldMatrix;
                            topMat = collectedCapsuleTop.localToWorldMatrix;
                        }
                        else
                        {
                            bottomMat = Matrix4x4.TRS(basePos + capsuleOffset, Quaternion.identity, Vector3.one);
                            topMat = bottomMat;
                        }
                        Mesh top = topCoinCapsuleMesh;
                        Mesh bottom = bottomCoinCapsuleMesh;
                        float typeOffset = 0f;
                        
                        if (!isUnlocked)
                        {
                            block = capsuleUVoffset;
                            tileMaterial = usedMat;
                        }
                        else
                        {
                            block = null;
                        }

                        if (charProps.characterProperties.rarity == 0)
                        {
                            Debug.Log("What the fuck is " + charProps.characterProperties.name + " Doing here?");
                        }

                        // Locked slices, and the slice just won, show the capsule for their slice
                        // type, tinted by rarity through a U offset of (rarity - 1) / 32, e.g.
                        // 0.0625 for rarity 3; the others show the coin capsule.
                        if (!isUnlocked || ((playerLandedOnTile == tile) && gotNewPiece))
                        {
                            top = topCapsuleMeshes[charProps.TypeIndex];
                            bottom = bottomCapsuleMeshes[charProps.TypeIndex];
                            if (charProps.characterProperties.rarity > 0)
                            {
                                typeOffset = (charProps.characterProperties.rarity- 1) / 32f;
                            }

                        }

                        // Unity's _ST vector holds texture scale in xy and offset in zw, so only
                        // the U offset changes here.
                        capsuleUVoffset.SetVector("_MainTex_ST", new Vector4(1f, 1f, typeOffset, 0f));

                        if (top != null)
                        {
                            SceneRender.DrawMesh(top, topMat, usedMat, Layers.Default.Index, null, 0, capsuleUVoffset);
                        }
                        if (bottom != null)
                        {
                            SceneRender.DrawMesh(bottom, bottomMat, usedMat, Layers.Default.Index, null, 0, capsuleUVoffset);
                        }
                    }

                    SceneRender.DrawMesh(tileMesh, tileMatrix, tileMaterial, Layers.Default.Index, null, 0, block);
                }
            }
        }
    }

	/// <summary>
	/// Flight progress from 0 at hitPlayerAtTime to 1 after the chosen launch type's airFlyLength,
	/// or 3 seconds with no type; 0 before the flight.
	/// </summary>
	private float amountThroughJump
    {
		get
        {
            if (hitPlayerAtTime < 0f)
            {
                return 0f;
            }

            float jumpLength = 3f;
            if (chosenLaunchType != null)
            {
                jumpLength = chosenLaunchType.airFlyLength;
            }

            return Mathf.InverseLerp(hitPlayerAtTime, hitPlayerAtTime + jumpLength, Time.time);
        }
	}

    /// <summary>
    /// Tile chosen by StartLaunch that the flight aims at and that becomes playerLandedOnTile on
    /// landing.
    /// </summary>
    int desiredLandingTile = -1;
    Animator animator;
    /// <summary>
    /// Machine colliders, kept off until the body has cleared them.
    /// </summary>
    public BoxCollider[] colliders;
    MaterialPropertyBlock capsuleUVoffset;
    MaterialPropertyBlock greyPropertyBlock;

    /// <summary>
    /// Manages the machine colliders, then moves the body: the head is pulled toward the claw while
    /// waiting, the body is dragged along the flight arc after HitPlayer, and it is damped after
    /// landing.
    /// </summary>
    private void FixedUpdate()
    {
        // machineAmountOut is 0 only when the machine is fully in place.
        if (machineAmountOut <= 0f)
        {
            if (notCollidingWithPlayerFrameCount < 4)
            {
                bool failed = false;
                foreach (var collider in colliders)
                {
                    // One box check per collider against the corpse layer; any overlap restarts
                    // the count, and four clear steps in a row enable every collider.
                    if (Physics.CheckBox(collider.transform.TransformPoint(collider.center), collider.size * 0.5f, transform.rotation, Layers.PlayerCorpse.Mask))
                    {
                        failed = true;
                        break;
                    }
                }
                if (!failed)
                {
                    ++notCollidingWithPlayerFrameCount;
                    if (notCollidingWithPlayerFrameCount >= 4)
                    {
                        foreach (var collider in colliders)
                        {
                            collider.enabled = true;
                        }
                    }
                }
                else
                {
                    notCollidingWithPlayerFrameCount = 0;
                }
            }
        }
        else
        {
            // As soon as the machine starts moving out, colliders go off and the count restarts.
            if (notCollidingWithPlayerFrameCount > 0)
            {
                foreach (var collider in colliders)
                {
                    collider.enabled = false;
                }
                notCollidingWithPlayerFrameCount = 0;
            }
        }
        BiPed bp = BiPed.Instance;

		if (bp != null)
		{
			// Set the hitPlayerAtTime here if it's -100, so it ensures that BiPed is fully set up first
			if (hitPlayerAtTime == -100f)
			{
				// The -100 request from HitPlayer becomes the flight start here, when the body is
				// known to exist, together with the belly start point.
				hitPlayerAtTime = Time.time;
                startingBellyPos = BiPed.Instance.bellyCenter;
            }

            if (hitPlayerAtTime >= 0f)
			{
				if (playerLandedOnTile < 0)
				{
                    float arcHeight = 5f;
                    // Aim point is a quarter tile past the tile center and 0.1875 up.
                    Vector3 destination = (Vector3.forward * (GetPositionForTile(desiredLandingTile) + distancePerTile * 0.25f)) + Vector3.up * (0.0625f * 3f);

                    // Ground travel follows jumpDistanceCurve from start to aim, with
                    // jumpHeightCurve times arcHeight added upward.
                    Vector3 pos =
                        (Vector3.Lerp
                            (
                                startingBellyPos,
                                destination,
                                jumpDistanceCurve.Evaluate(amountThroughJump)
                            ))
                        + (Vector3.up * jumpHeightCurve.Evaluate(amountThroughJump) * arcHeight);

					CharacterRigidbody belly = bp.belly;
					Vector3 bellyPos = belly.centerOfMassPos;

					float latterFrictionMult = 1f;
					// Non-belly parts start at half speed and reach full speed once
					// amountThroughJump is 0.05.
					float latterSpeedMult = Mathf.Lerp(0.5f, 1f, amountThroughJump * 20f);

					// One offset, measured from the belly, is used for every part, so the body
					// moves as a whole toward the arc point.
					Vector3 diff = pos - bellyPos;
					foreach (CharacterRigidbody body in AllBodies.ForBiPed(bp))
					{
                        // Since we don't calculate start and end making sure that all of them are alive, and things that
                        // break off in mid air don't really deserve to be moved
						if (body.IsStillConnectedToRootByJoint)
						{
							Vector3 myPos = body.centerOfMassPos;

							float frictionMult = dragBellyFriction;
							float speedMult = dragBellySpeed;

                            if (body != belly)
                            {
                                frictionMult *= latterFrictionMult;
                                speedMult *= latterSpeedMult;
                            }

                            // Each step damps existing velocity, turns off gravity and adds a
                            // velocity change proportional to the gap to the arc point.
                            body.body.velocity *= frictionMult;
							body.body.useGravity = false;

							Vector3 diffToUse = diff * speedMult;
                            // Close limbs rapidly
                            if (body.IsHead || body.name.StartsWith("Forearm") || body.foot != null)
							{
								// Head, forearms and feet are also pulled toward the belly at 50
								// times their distance from it, keeping the limbs tucked in.
								diffToUse += (bellyPos - myPos) * 50f;
							}

							body.body.AddForceAtPosition(diffToUse, myPos, ForceMode.VelocityChange);

							if (body.IsBelly || body.IsHead || body.IsPelvis)
							{
								// Spin a bit too I guess!
								body.body.AddTorque(randomRotation * 50000f);
							}
						}
					}
                    
                    // Trigger the "opening the pod" thing
					if (amountThroughJump >= 1f)
					{
						// Landing is decided by flight time alone, whatever the body's actual
						// position.
						playerLandedOnTile = desiredLandingTile;
						playerLandedAtTime = Time.time;

						CharacterSliceProperties charProps = GetPropsForTile(playerLandedOnTile);
						
						// Gravity returns and the prize, texts and sparkles are set up only when
						// the landing tile holds a slice.
						if (charProps != null)
						{
							// Enable gravity nice
							foreach (CharacterRigidbody body in AllBodies.ForBiPed(bp))
							{
								body.body.useGravity = true;
							}

							// Taken before Unlock so it records whether the slice was new.
							gotNewPiece = !charProps.isUnlocked;
							charProps.Unlock();

							animator.SetTrigger("OpenCapsule");
							unlockedSlice = CharacterSlice.CreateSlice(charProps, Inventory.Instance.BeFemale.Bool);

							unlockedCharacterText.translationKey = charProps.characterProperties.translatedNameKey;
                            unlockedCharacterAmountText.numberToInsert = charProps.characterProperties.numSlicesUnlocked;
                            unlockedCharacterAmountText.translationKey = Strings.CharacterAmountUnlockedFormating;
                            unlockedCharacterRarityText.color = chosenLaunchType.color;
                            unlockedCharacterRarityText.translationKey = chosenLaunchType.rarityTranslation;

                            unlockedCharacterText.gameObject.SetActive(true);
                            // Amount and rarity texts show only for a new slice; the coin text
                            // only for a repeat.
                            unlockedCharacterAmountText.gameObject.SetActive(gotNewPiece);
                            unlockedCharacterRarityText.gameObject.SetActive(gotNewPiece);
                            

							LaunchType launchType = GetLaunchTypeForTile(playerLandedOnTile);
							if (!gotNewPiece && launchType != null)
							{
								coinsAwardedText.numberToInsert = launchType.coinsToAward;
							}

							sparklesTransform.SetActive(gotNewPiece);
							newPieceText.gameObject.SetActive(gotNewPiece);
							oldPieceText.gameObject.SetActive(!gotNewPiece);
							coinsAwardedText.gameObject.SetActive(!gotNewPiece);
						}
					}
				}
                else
                {
                    // After landing, every part loses 1.5 percent of its linear and angular
                    // velocity each physics step.
                    foreach (CharacterRigidbody body in AllBodies.ForBiPed(bp))
                    {
                        body.body.velocity *= 0.985f;
                        body.body.angularVelocity *= 0.985f;
                    }
                }
			}
			else
			{
                // Interpolated in smth
                float amountOut = Mathf.InverseLerp(0.5f, 1f, Game.Instance.launcherInAmount);
                // Waiting at the machine: amountOut goes 0 to 1 as launcherInAmount goes 0.5 to 1,
                // scaling how hard the head is pulled toward HeadPos.
                if (amountOut > 0)
                {
                    CharacterRigidbody head = bp.head;

                    if (head != null)
                    {
                        Vector3 target = headPos.position;

                        Vector3 source = head.transform.TransformPoint(new Vector3(0f, 0f, 0.4f));
                        Vector3 diff = target - source;

                        // Vertical error counts double before the offset is capped at 1.5 units.
                        diff.y *= 2f;
                        diff = Utils.ClampMagnitude(diff, 1.5f);

                        // A head more than 7.5 units away is moved 3 units above HeadPos instead
                        // of being pulled.
                        if ((target - source).sqrMagnitude > Utils.Squared(7.5f))
                        {
                            // This happens when you fall through the map and continue (or NaN vectors)
                            BiPed.ActiveDeadInstance.RebaseWholeBody(target + Vector3.up * 3f, Quaternion.identity);
                        }
						else
                        {
                            head.body.AddForceAtPosition(diff * pickUpHeadSpeed * amountOut, source, ForceMode.VelocityChange);
                            // Damping is friction raised to amountOut, so it has no effect at
                            // amountOut 0 and full effect at 1.
                            head.body.velocity *= Mathf.Pow(pickUpHeadFriction, amountOut);
                            head.body.angularVelocity *= Mathf.Pow(pickUpHeadFriction, amountOut);

                            //stop doing the thingy until the claw moves properly and not until they're hit
                            if(hasClawStoppedMoving)
                            {
                                // Turning strength falls to zero as the capped offset nears 1.5;
                                // at 0.75 it is three quarters of full.
                                BiPed.FaceForward(head, pickUpHeadSpeed * amountOut * 0.3f * (1f - Utils.Squared(diff.magnitude / 1.5f)));

                                // To prevent the shoulders rotating awkwardly, force rotate the shoulders
                                if (bp.desiredBodySlice != null)
                                {
                                    BiPed.FaceForward(bp.desiredBodySlice.Shoulders, pickUpHeadSpeed * amountOut * 0.3f * (1f - Utils.Squared(diff.magnitude / 1.5f)));
                                }
                            }
                        }
                    }
                }
			}
		}
	}

	/// <summary>
	/// Head pull strength and per-step damping while waiting at the machine.
	/// </summary>
	public float pickUpHeadSpeed = 120f;
	public float pickUpHeadFriction = 0.8f;

	/// <summary>
	/// Flight pull strength and per-step velocity multiplier.
	/// </summary>
	public float dragBellySpeed = 200f;
	public float dragBellyFriction = 0.65f;

    public Vector3 force;
    /// <summary>
    /// Both curves are read at amountThroughJump; the distance curve gives the start-to-aim
    /// fraction and the height curve is multiplied by 5 units.
    /// </summary>
    public AnimationCurve jumpDistanceCurve;
    public AnimationCurve jumpHeightCurve;
    public float applyForceForTime = 0.25f;

	/// <summary>
	/// Consecutive physics steps with no overlap; reaching 4 enables the colliders.
	/// </summary>
	private int notCollidingWithPlayerFrameCount = 0;

    // This is 0-indexed, so Shit is 0
    public LaunchType GetLaunchTypeForTile(int tileIndex)
    {
        // Negative indices give null. The reverse scan returns the first type whose firstTile is
        // at or below the index, which relies on CalculateTilePositions having set ascending
        // values; indices past the end still map to the last type.
        if (tileIndex >= 0)
        {
            for (int i = launchTypes.Length - 1; i >= 0; --i) // Iterate in reverse for performance as rare ones come last
            {
                LaunchType type = launchTypes[i];

                if (tileIndex >= type.firstTile)
                {
                    return type;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Within a type's range every three tiles are one character and the remainder is the slice
    /// type; with firstTile 7, tile 12 gives character 1, slice type 2. The empty tile after each
    /// type's characters returns null.
    /// </summary>
    public CharacterSliceProperties GetPropsForTile(int tileIndex)
    {
        if (tileIndex >= 0)
        {
            LaunchType type = GetLaunchTypeForTile(tileIndex);
            if (type != null)
            {
                int tileInRarity = tileIndex - type.firstTile;
                int characterIndex = tileInRarity / 3;

                if (characterIndex < type.numCharacters)
                {
                    int sliceType = tileInRarity % 3;

                    CharacterProperties charProp = Utils.GetElementOrDefault(type.characters, characterIndex);
                    if (charProp != null)
                    {
                        return charProp.GetPropertiesForSliceType((CharacterSlice.Type)sliceType);
                    }
                }
            }
        }

        return null;
    }

    private bool IsValidGroundHittinBody(Collider collider)
    {
        return true;
    }

    

	private void OnCollisionEnter(Collision col)
    {

    }

    /// <summary>
    /// Serializable settings for one rarity; rarity, firstTile and onePastLastTile are computed by
    /// CalculateTilePositions.
    /// </summary>
    [System.Serializable]
	public class LaunchType // Used to associate a specific rarity property with a set of characters
	{
		public Mesh wedgeMesh;
		public Mesh wedgeMeshInverted;
        public Color color;
        public TranslationReference rarityTranslation;


        public int coinsToAward = 20;
        public float airFlyLength = 3f; // Primarily for higher quality prizes to be dragged on for longer in the air

        public int rarity { get; set; }
        public int firstTile { get; set; }
        public int onePastLastTile { get; set; }

        /// <summary>
        /// Base weight of each tile of this type before the rules in StartLaunch.
        /// </summary>
        public int chanceOfLandingOnTile = 100;
        
		/// <summary>
		/// Read from the global collection for this rarity on each access, so it depends on rarity
		/// having been set.
		/// </summary>
		public List<CharacterProperties> characters
        {
            get => GlobalReferences.Instance.GetCharacterRarityCollection(rarity).list;
        }

        public int numCharacters
        {
            get => characters.Count;
        }
	}
}
