/*
 * Drives the menu and end-of-game interface: it animates named UI elements, chooses which upsell,
 * prize and reminder buttons follow each run, runs the revive and double-coins countdowns, and
 * schedules ad fetching and playback. Start binds each NamedUIElement to this class's methods and
 * static predicates by name and builds the ButtonState list. UpdateUnscaled then calls
 * UpdateButtonStates every frame, and that method finishes with UpdateEndGameButtons.
 * ResetMenuButtons makes the per-run choices by setting button active states and the flags that
 * UpdateEndGameButtons reads. The SteppyAds listeners change the shared watching and muting flags,
 * which hide the buttons and hold the game-over step back while an ad is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using System.Linq;
using System.Text;

using System.Reflection;

public class MainButtons : MonoBehaviour {

	/// <summary>
	/// Resolves through Game.Instance, so it is only usable once Game holds its mainButtons
	/// reference. The static visibility predicates further down depend on it.
	/// </summary>
	public static MainButtons Instance { get { return Game.Instance.mainButtons; } }
	static Game game { get { return Game.Instance; } }

	/// <summary>
	/// Returns how many units of visibility (0 to 1) an element moves per second, given the
	/// direction it is heading.
	/// </summary>
	public delegate float AnimationSpeed(bool shouldBeVisible);
	public delegate void ButtonPressed();
	/// <summary>
	/// Seconds an element must stay visible once it starts appearing from fully hidden; 0 or less
	/// disables the hold.
	/// </summary>
	public delegate float MinimalVisibilityTime();
	public delegate bool ShouldBeVisible();

	/// <summary>
	/// Evaluated at a visibility or in-amount of 0 to 1 to give scale multipliers. They are shared
	/// by named elements, the special buttons and the upload canvas.
	/// </summary>
	public AnimationCurve scaleCurveX;
	public AnimationCurve scaleCurveY;
	public AnimationCurve lookAtCameraCurve;
	/// <summary>
	/// Evaluated at 1 - visibility, so its value at 0 applies to a fully shown element and its
	/// value at 1 to a fully hidden one.
	/// </summary>
	public AnimationCurve positionOffsetCurve;

	/// <summary>
	/// Maps uploadCanvasInAmount to the parameter of the arc the upload canvas travels along in
	/// UpdateEndGameButtons.
	/// </summary>
	public AnimationCurve uploadCanvasArcAmountCurve;

	/// <summary>
	/// Its world x position is the 0 end of cameraAmount in UpdateEndGameButtons, and its active
	/// state follows camVisible.
	/// </summary>
	public Transform mainMenuCanvas;
	
	/// <summary>
	/// Counts resets during a running limited offer; the offer is shown when this value mod 10 is 0
	/// or 1, and the count returns to 0 once no offer runs.
	/// </summary>
	private int limitedOfferGamesRunningTotal;

	private bool shouldShowSetReminderMenuVar = false;

	/// <summary>
	/// Per-element animation record created in Start for each named element that has a
	/// ShouldBeVisible predicate.
	/// </summary>
	public class ButtonState {
		public MainButtons.ShouldBeVisible visibilityCheck;
		public MainButtons.MinimalVisibilityTime minimalVisibilityTimeCheck;
		public MainButtons.AnimationSpeed animationSpeedCheck;
		/// <summary>
		/// Current in-amount in the range 0 to 1, moved towards 0 or 1 by Mathf.MoveTowards each
		/// frame.
		/// </summary>
		public float visibility;
		/// <summary>
		/// A Game.unscaledTime value. Until it passes, the element is forced visible whenever it
		/// has a minimal visibility time.
		/// </summary>
		public float ensureVisibleUntilTime;
		/// <summary>
		/// Rest position the disappearing offset is measured from. It is captured the first time
		/// the element becomes visible and again on each frame it stays fully visible.
		/// </summary>
		public Vector3 initialPosition;
		public bool hasSetInitialPosition;
		public Transform transform;
		public Vector3 defaultScale;
		public NamedUIElement namedUIElement;

		/// <summary>
		/// Returns zero when no NamedUIElement is attached. That value turns off the position
		/// animation in UpdateButtonStates.
		/// </summary>
		public Vector3 positionalOffsetWhenDissaperaing {
			get {
				if (namedUIElement != null) {
					return namedUIElement.positionalOffsetWhenDissaperaing;
				}
				return Vector3.zero;
			}
		}
	}
    /// <summary>
    /// Unity does not serialize this list, so it starts empty each session; Start reads it once, so
    /// entries must be present before Start runs.
    /// </summary>
    [System.NonSerialized]
    public List<NamedUIElement> namedUIElements = new List<NamedUIElement>();

	/// <summary>
	/// Holds only the elements that have a ShouldBeVisible predicate; elements with just a
	/// ButtonPressed method get a click listener but no entry here.
	/// </summary>
	public List<ButtonState> buttonTransforms = new List<ButtonState>();

	/// <summary>
	/// Filled by reflection in Start when some element's uiName plus "State" equals the field name.
	/// A field stays null if no element matches, which is why ContinueButtonPressed checks for
	/// null.
	/// </summary>
	public ButtonState SetReminderMenuState;
	public ButtonState ReviveMenuState;
	public ButtonState DoubleCoinsMenuState;
	public ButtonState ProcessingState;
	public ButtonState BadgeUnlockMenuState;
	public ButtonState UnpauseState;

	/// <summary>
	/// Starts far in the past so the 5-second window in isWatchingAd is false at startup.
	/// </summary>
	private float showedAdAtTime = -100f;

	/// <summary>
	/// A DateTime with zero ticks means no fetch is scheduled, because UpdateEndGameButtons only
	/// fetches when Ticks &gt; 0. Start schedules the first fetch 5 seconds out.
	/// </summary>
	private DateTime callFetchIncentivisedAtTime = new DateTime(0L);
	private DateTime callFetchInterstitialAtTime = new DateTime(0L);

	/// <summary>
	/// Countdown lengths in seconds. ResetMenuButtons sets the revive length to 8 or 5, and the
	/// radial fill divides the remaining timer by these totals.
	/// </summary>
	private float totalReviveCountDownTime = 5f;
	private float totalDoubleCoinsCountDownTime = 5f;
	/// <summary>
	/// Remaining countdown seconds. A value above 0 means the menu is requested, and it only runs
	/// down while the camera is near the menu.
	/// </summary>
	private float reviveMenuTimer;
	private float doubleCoinsMenuTimer;

	public NumericCounter reviveMenuCounter;
	public Image reviveMenuRadialCounter;
	public FontRenderer reviveCost;

	public FontRenderer doubleCoinsNumber;
	public Image doubleCoinsRadialCounter;
	public NumericCounter doubleCoinsCounter;

	public BadgeSelectMenu badgeSelectMenu;
	public BadgeUnlockUI badgeUnlockPreview;

	/// <summary>
	/// Gives 1 / 0.5 = 2 units per second when appearing (half a second to full) and 1 / 0.2 = 5
	/// when disappearing (0.2 s).
	/// </summary>
	public static float DefaultAnimationSpeed(bool shouldBeVisible) {
		return 1 / (shouldBeVisible ? timeToScale : timeItTakesToScaleOut);
	}

	public const float timeToScale = 0.5f;
	public const float timeItTakesToScaleOut = 0.2f;	

	/// <summary>
	/// The checks run in priority order. The debug case comes first; an active recording then
	/// returns false before any modal, ad or upload-canvas case is looked at.
	/// </summary>
	public bool shouldDarkenWorld {
		get {
			if (DebugOptions.NoEndGameButtons && Game.Instance.currentCameraLerpBetweenInGameAndMenu > 0.5f) {
				return true;
			}
			if (gameplayRecorder != null && gameplayRecorder.IsRecording) {
				return false;
			}
			if (Utils.IsVisible(SetReminderMenuState)) {
				return true;
			}
			if (Utils.IsVisible(ReviveMenuState) || Utils.IsVisible(DoubleCoinsMenuState) || Utils.IsVisible(BadgeUnlockMenuState)) {
				return true;
			}
			if (hideButtonsAndWatchInterstitialAd || isWatchingInterstitialAd) {
				return true;
			}
			return uploadCanvasInAmount > 0 && Game.Instance.menuState == MenuState.Gameplay && mainMenuCanvas.gameObject.activeInHierarchy;
		}
	}

	/// <summary>
	/// True only once the canvas has fully arrived and is still requested.
	/// </summary>
	public bool isUploadCanvasFullyUp { get { return uploadCanvasInAmount >= 1 && shouldShowUploadCanvas; } }
	
	private void Start() {
		// Setting through the property resets the cached text whenever the translation differs
		// from what the struct holds.
		timeTillFreeGiftText_cachedTimeSpanString.translation = Strings.SpecialDeliveryReadyIn;
		// Bottom buttons begin fully shown; ResetMenuButtons may set this to 0 so they slide in
		// later.
		bottomButtonsInAmount = 1;
		if (uploadButton != null) {
			uploadButton.icon = GlobalReferences.Instance.UIButtonAchievementIcon;
		}
		
		// setup our delegates
		if (!Game.IsDemo) {
			// In a demo no listeners are registered, so the ad watching and muting flags never
			// change there.
			SteppyAds.SetIncentivisedDisplayListener(IncentivisedAdListener);
			SteppyAds.SetInterstitialDisplayListener(InterstitialAdListener);
		}
		
		if (unitySocialEntryPointButton != null) {
			unitySocialEntryPointButton.SetActive(false);
		}
		
		// UnbiasedTime is used for the fetch schedule, and the first fetch of each ad type happens
		// about 5 seconds after start.
		callFetchIncentivisedAtTime = UnbiasedTime.Now.AddSeconds(5);
		callFetchInterstitialAtTime = UnbiasedTime.Now.AddSeconds(5);
		// All optional end-game buttons start hidden. ResetMenuButtons reads their activeSelf as
		// the starting point for its choices, and UpdateEndGameButtons may switch some on later.
		freeGiftButton.gameObject.SetActive(false);
		watchAdButton.gameObject.SetActive(false);
		winAPrizeButton.gameObject.SetActive(false);
		buyBadgeButton.gameObject.SetActive(false);
		worldReminderButton.gameObject.SetActive(false);
		costumeReminderButton.gameObject.SetActive(false);
		quickMatchReminderButton.gameObject.SetActive(false);
		limitedTimeOfferContainer.SetActive(false);		

		// On TV builds the world select button loses its keyboard shortcut.
		if (worldSelectButton != null && Game.isTV) {
			worldSelectButton.respondToKey = KeyCode.None;
		}
		
		// Buttons are wired by naming convention. For a uiName "X", the method XButtonPressed and
		// the static members XShouldBeVisible, XMinimalVisibilityTime and XAnimationSpeed are
		// looked up. Only elements that have an XShouldBeVisible get animated.
		foreach (NamedUIElement namedElement in namedUIElements) {
			Transform trans = namedElement.transform;
			string name = namedElement.uiName;
			
			// With throwOnBindFailure false, CreateDelegate returns null when no instance method
			// uiName + "ButtonPressed" matches, so elements without a handler are skipped.
			// Matching is case-sensitive.
			ButtonPressed buttonPressed = (ButtonPressed)Delegate.CreateDelegate(typeof(ButtonPressed), this, name + "ButtonPressed", false, false);
			var meshButton = trans.GetComponent<MeshButton>();
			if (buttonPressed != null && meshButton != null) {
				// Each loop pass captures its own buttonPressed local, so every MeshButton calls
				// the handler that was bound for its own element.
				meshButton.onClick.AddListener(() => {
					buttonPressed();
				});	
			}
			
			ShouldBeVisible visibilityDelegate = GetDelegateWithName<ShouldBeVisible>(name);
			if (visibilityDelegate != null) {
				ButtonState buttonState = new ButtonState();
				buttonState.transform = trans;
				// The authored scale is kept so the curve scales multiply it instead of replacing
				// it.
				buttonState.defaultScale = buttonState.transform.localScale;
				buttonState.visibility = 0;
				buttonState.visibilityCheck = visibilityDelegate;
				buttonState.minimalVisibilityTimeCheck = GetDelegateWithName<MinimalVisibilityTime>(name);
				buttonState.animationSpeedCheck = GetDelegateWithName<AnimationSpeed>(name);
				buttonState.namedUIElement = namedElement;
				
				buttonTransforms.Add(buttonState);
				
				// Scans public fields for a ButtonState named uiName + "State", e.g. "ReviveMenu"
				// fills ReviveMenuState. Only a field that is still null gets set, so if uiNames
				// repeat, the first matching element keeps the field.
				foreach (var field in typeof(MainButtons).GetFields()) {
					if (field.FieldType.Equals(typeof(ButtonState)) && field.Name == name + "State") {
						if (field.GetValue(this) == null) {
							field.SetValue(this, buttonState);
						}
					}
				}
				
			}
		}
		
		// A dt of 100 moves every visibility straight to its target (for example 100 × 2 = 200
		// units at default speed). Elements therefore start in their correct state without
		// animating in.
		UpdateButtonStates(100);
	}

	/// <summary>
	/// For example, prefix "Score" with T = ShouldBeVisible looks up the static member
	/// "ScoreShouldBeVisible" on the runtime type; it returns null when the member is absent.
	/// </summary>
	private T GetDelegateWithName<T> (string prefixName) where T: class {
		return Utils.GetStaticDelegateWithName<T> (GetType (), prefixName + typeof (T).Name);
	}
	
	/// <summary>
	/// Uses unscaled delta time, so the menu keeps animating while game time is scaled or paused.
	/// </summary>
	public void UpdateUnscaled() {
		UpdateButtonStates(Game.unscaledDeltaTime);
	}
	
	public void UpdateButtonStates(float dt) {
		using (ProfilerBlock.Start("UpdatingButtons")) {
			for (int i = 0; i < buttonTransforms.Count; i++) {
				var button = buttonTransforms[i];
				
				bool shouldBeVisible = button.visibilityCheck();
				
				float minimalVisibilityTime = 0;
				if (button.minimalVisibilityTimeCheck != null) {
					minimalVisibilityTime = button.minimalVisibilityTimeCheck();
				}
				
				// Example: with a 3-second minimum, an element that starts appearing at time 10 is
				// stamped to stay until 13, so a predicate that turns false at 11 is overridden.
				// The stamp is taken only when visibility is exactly 0.
				if (minimalVisibilityTime > 0) {
					if (shouldBeVisible && button.visibility == 0) {
						button.ensureVisibleUntilTime = Game.unscaledTime + minimalVisibilityTime;
					}
					if (Game.unscaledTime < button.ensureVisibleUntilTime) {
						shouldBeVisible = true;
					}
				}
				float animationSpeed;
				if (button.animationSpeedCheck != null) {
					animationSpeed = button.animationSpeedCheck(shouldBeVisible);
				} else {
					animationSpeed = DefaultAnimationSpeed(shouldBeVisible);
				}
				
				float oldVisibility = button.visibility;
				// Example: visibility 0.4 heading to visible with dt 0.1 at speed 2 becomes 0.6;
				// MoveTowards never overshoots 0 or 1.
				button.visibility = Mathf.MoveTowards(button.visibility, shouldBeVisible ? 1f : 0f, dt * animationSpeed);
				// True only when visibility was 1 on the previous frame and is still 1. Then the
				// rest position is re-read and no offset is written, so the element can be moved
				// by other code while it is shown.
				bool hasReachedVisiblePos = oldVisibility == 1 && button.visibility == 1;
				if (button.visibility > 0) {	
					if (!button.hasSetInitialPosition || hasReachedVisiblePos) {
						button.hasSetInitialPosition = true;
						button.initialPosition = button.transform.localPosition;
					}
				}

				
				Vector3 scale = GetScaleForInAmount(button.visibility);

				button.transform.localScale = Vector3.Scale(button.defaultScale, scale);

				// Example: at visibility 0.5 the element sits at initialPosition + offset ×
				// positionOffsetCurve(0.5). Elements with a zero offset are never moved here.
				if (button.hasSetInitialPosition && button.positionalOffsetWhenDissaperaing != Vector3.zero && !hasReachedVisiblePos) {

					button.transform.localPosition = (button.initialPosition + button.positionalOffsetWhenDissaperaing * positionOffsetCurve.Evaluate(1 - button.visibility));

				}
				
				// Deactivated at exactly 0, so a fully hidden element's GameObject is inactive.
				button.transform.gameObject.SetActive(button.visibility > 0);

			}
			
		}
		// Runs after the named elements so it reads this frame's visibilities of ReviveMenuState
		// and the other modal states.
		using (ProfilerBlock.Start("UpdatingEndGame")) {
			UpdateEndGameButtons();
		}
		
	}

	/// <summary>
	/// X and Z both take their value from scaleCurveX and Y from scaleCurveY, for an in-amount from
	/// 0 to 1.
	/// </summary>
	public Vector3 GetScaleForInAmount(float inAmount) {
		Vector3 scale = Vector3.zero;
		scale.x = scaleCurveX.Evaluate(inAmount);
		scale.y = scaleCurveY.Evaluate(inAmount);
		scale.z = scaleCurveX.Evaluate(inAmount);
		return scale;
	}

	public float specialButtonsInAmount { get; private set; }
	
	/// <summary>
	/// Bound in Start to the element whose uiName is "Upload"; it opens the platform's achievements
	/// screen through Unity's Social API.
	/// </summary>
	public void UploadButtonPressed() {
		Social.ShowAchievementsUI ();
	}

	/// <summary>
	/// Records the coin balance to Analytics, then makes a non-forced attempt to open the gift.
	/// </summary>
	public void OpenFreeGift() {
		Analytics.CustomEvent("freeGift", new Dictionary<string, object>{ 
			{ "coinsBefore", Inventory.Instance.Coins.Value }
		});
		OpenFreeGift(false);
	}

	/// <summary>
	/// Opens only when a gift is ready and the camera is near the menu, unless forced. Deactivating
	/// and reactivating the truck makes Unity run its disable and enable callbacks again, which
	/// restarts it.
	/// </summary>
	public void OpenFreeGift(bool forceOpen) {
		if ((Inventory.CanOpenNextFreeGift && CanPressEndGameButton) || forceOpen) {
			if (endGameButtonsFocusser != null) {
				endGameButtonsFocusser.ClearHistoryBeforeNextEnable();
			}
			limitedTimeOfferContainer.SetActive(false);
			deliveryTruck.gameObject.SetActive(false);
			deliveryTruck.gameObject.SetActive(true);
			resetMenuButtonsInGames = 1;
		}
	}


	/// <summary>
	/// Pending ad requests. UpdateEndGameButtons plays the ad once both button groups have moved
	/// fully out and cameraAmount is above 0.99.
	/// </summary>
	bool hideButtonsAndWatchAd { get { return hideButtonsAndWatchIncentivisedAd || hideButtonsAndWatchInterstitialAd; } }
	
	bool hideButtonsAndWatchIncentivisedAd = false;
	bool hideButtonsAndWatchInterstitialAd = false;
	/// <summary>
	/// True once the camera is more than 90% of the way between gameplay and menu, which keeps
	/// buttons from being pressed while they still fly in.
	/// </summary>
	public bool CanPressEndGameButton { get { return Game.Instance.currentCameraLerpBetweenInGameAndMenu > 0.9f; } }
	
	/// <summary>
	/// Requests an incentivised ad with no special reward target; SuccessfullyWatchedAd then grants
	/// the standard coin reward.
	/// </summary>
	public void WatchAd() {
		if (SteppyAds.IsIncentivisedAvailable() && CanPressEndGameButton) {
			if (endGameButtonsFocusser != null) {
				endGameButtonsFocusser.ClearHistoryBeforeNextEnable();
			}
			hideButtonsAndWatchIncentivisedAd = true;
		}
	}
	
	/// <summary>
	/// Set by WatchAdForRevive and used up in ResetMenuButtons, which turns it into a revive ad
	/// request.
	/// </summary>
	bool watchAdAtEndOfGame = false;
	
	/// <summary>
	/// The &amp;&amp; order means StartRevive is tried only when coins suffice, and coins are taken
	/// only when it returns true.
	/// </summary>
	public void PayForRevive() {
		if (CanPressEndGameButton && Inventory.Instance.Coins.Value >= currentReviveScoreCost && BiPed.Instance.StartRevive()) {
			Inventory.Instance.Coins.Value -= currentReviveScoreCost;
		}
	}
	/// <summary>
	/// The revive starts now; the ad itself is requested in the next ResetMenuButtons through
	/// watchAdAtEndOfGame.
	/// </summary>
	public void WatchAdForRevive() {
		if (CanPressEndGameButton && Game.Instance.HasPlayerDied && BiPed.Instance.StartRevive()) {
			watchAdAtEndOfGame = true;
		}
	}

	/// <summary>
	/// Read and cleared by SuccessfullyWatchedAd to pick the reward. If both are set, the
	/// double-coins amount wins because it is applied second.
	/// </summary>
	bool adWatchIsForRevive = false;
	bool adIsForDoubleCoins = false;

	/// <summary>
	/// Marks the coming ad's reward as this game's collected coins.
	/// </summary>
	public void WatchAdForDoubleCoins() {
		if (CanPressEndGameButton && SteppyAds.IsIncentivisedAvailable()) {
			hideButtonsAndWatchIncentivisedAd = true;
			adIsForDoubleCoins = true;
		}
	}
	
	// disable buttons and input if we are playing an ad or we are close to the ad playing point
	public bool isWatchingAd { get { return __isWatchingInterstitialAd || __isWatchingIncentivisedAd || Game.unscaledTime - showedAdAtTime < 5f; } }
	
	/// <summary>
	/// Clearing the flag also clears the explicit mute request, although the 5-second window after
	/// showing an ad can still keep shouldMuteSoundForAd true.
	/// </summary>
	bool __isWatchingIncentivisedAd = false;
	public bool isWatchingIncentivisedAd {
		get {
			return __isWatchingIncentivisedAd;
		}
		private set {
			__isWatchingIncentivisedAd = value;
			if (!value) {
				shouldMuteSoundForAd = false;
			}
		}
	}
	
	bool __isWatchingInterstitialAd = false;
	public bool isWatchingInterstitialAd {
		get {
			return __isWatchingInterstitialAd;
		}
		private set {
			__isWatchingInterstitialAd = value;
			if (!value) {
				shouldMuteSoundForAd = false;
			}
		}
	}
	
	bool __shouldMuteSoundForAd = false;
	/// <summary>
	/// Reports true whenever isWatchingAd does, so sound also stays muted for 5 seconds after an ad
	/// is requested.
	/// </summary>
	public bool shouldMuteSoundForAd {
		get {
			return __shouldMuteSoundForAd || isWatchingAd;
		}
		private set {
			__shouldMuteSoundForAd = value;
		}
	}

	/// <summary>
	/// Static so the static CoinsEarnedFromAdShouldBeVisible can read it; -1 means no reward is
	/// being displayed.
	/// </summary>
	static float earnedCoinAdCoinsAtTime = -1;

	private int coinsAtMainMenuReset = 0;

	/// <summary>
	/// Prize price in coins and the base coin reward for a watched ad.
	/// </summary>
	public const int coinsNeededForNextPrize = 100;
	public const int coinsEarnedFromNextAd = 20;

	bool hasWatchedAdSinceReset = false;
	int resetMenuButtonsInGames = 0;
	bool delayBottomButtons = false;
	bool shouldshowUploadCanvasVar = false;
	float uploadCanvasInAmount = 0;

	/// <summary>
	/// Example of the reward: base 20, or 40 with the coin doubler; a revive ad sets it to 0; a
	/// double-coins ad replaces it with this game's coinsCollected, e.g. 57.
	/// </summary>
	private void SuccessfullyWatchedAd() {
		int coinsEarned = coinsEarnedFromNextAd;
		if (Game.CoinDoublerOwned) {
			coinsEarned *= 2;
		}
		if (adWatchIsForRevive) {
			coinsEarned = 0;
			adWatchIsForRevive = false;
		}
		if (adIsForDoubleCoins) {
			coinsEarned = Game.Instance.thisGame.coinsCollected;
			adIsForDoubleCoins = false;
		}
		Inventory.Instance.AdsWatched.Value++;
		Inventory.Instance.TimeOfLastAdWatch.SetToNow();
		Inventory.Instance.WatchAdSeenCountSinceAvailable.Value = 0;
		watchAdButton.interactable = false;
		coinsEarnedFromAdText.numberToInsert = coinsEarned;
		coinsEarnedFromAdText.translationKey = Strings.CoinsEarnedFromAd;

		// Reward coins and confetti spawn 4 units in front of the camera.
		Vector3 pos = MainCamera.InstanceTransform.TransformPoint(Vector3.forward * 4);

		if (confettiPrefab != null) {
			Instantiate(confettiPrefab, pos, Quaternion.identity);
		}
		earnedCoinAdCoinsAtTime = Game.unscaledTime;

		if (coinsEarned > 0) {
			Game.Instance.AddCollectedCoin(pos, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu, coinsEarned, 0.05f, false, false);
		} else {
			// When nothing is earned the timestamp is moved 3 seconds back, so the 2-second reward
			// display and the 2.25-second button hold run out early. The floor of 0.01 keeps it
			// from reading as the -1 "none" value.
			earnedCoinAdCoinsAtTime = Mathf.Max(0.01f, earnedCoinAdCoinsAtTime - 3);
		}
		
		// The special buttons disappear at once instead of animating out.
		specialButtonsInAmount = 0;
		specialButtons.gameObject.SetActive(false);
		coinsEarnedFromAdNumberText.numberToInsert = coinsEarned;

		resetMenuButtonsInGames = 1;
	}
	
		
	/// <summary>
	/// Each state string is checked on its own. "available" delays the next fetch to 60 seconds and
	/// "fetch_failed" retries after 10 seconds.
	/// </summary>
	void InterstitialAdListener(string adState, string adTag)	{
		if (adState.Equals("show")) {
			isWatchingInterstitialAd = true;
		}
		if (adState.Equals("failed")) {
			isWatchingInterstitialAd = false;
		}
		if (adState.Equals("hide")) {
			isWatchingInterstitialAd = false;
		}
		if (adState.Equals("available")) {
			callFetchInterstitialAtTime = UnbiasedTime.Now.AddSeconds(60);
		}
		if (adState.Equals("fetch_failed")) {
			callFetchInterstitialAtTime = UnbiasedTime.Now.AddSeconds(10);
		}
		if (adState.Equals("audio_starting")) {
			shouldMuteSoundForAd = true;
		}
		if (adState.Equals("audio_finished")) {
			shouldMuteSoundForAd = false;
		}
	}
	
	/// <summary>
	/// On "incentivized_result_complete" the analytics event reads adWatchIsForRevive before
	/// SuccessfullyWatchedAd clears it, so swapping these two calls would always report "coins".
	/// </summary>
	void IncentivisedAdListener(string adState, string adTag)
	{
		if (adState.Equals("incentivized_result_complete")) {
			Analytics.CustomEvent("watchedIncentivizedAd", new Dictionary<string, object> { 
				{ "rewardType", adWatchIsForRevive ? "revive" : "coins" } });
			SuccessfullyWatchedAd();
			isWatchingIncentivisedAd = false;
		}
		if (adState.Equals("incentivized_result_incomplete")) {
			isWatchingIncentivisedAd = false;
		}
		if (adState.Equals("show")) {
			isWatchingIncentivisedAd = true;
		}
		if (adState.Equals("failed")) {
			isWatchingIncentivisedAd = false;
		}
		if (adState.Equals("hide")) {
			isWatchingIncentivisedAd = false;
		}
		if (adState.Equals("available")) {
			callFetchIncentivisedAtTime = UnbiasedTime.Now.AddSeconds(60);
		}
		if (adState.Equals("fetch_failed")) {
			callFetchIncentivisedAtTime = UnbiasedTime.Now.AddSeconds(10);
		}
		if (adState.Equals("audio_starting")) {
			shouldMuteSoundForAd = true;
		}
		if (adState.Equals("audio_finished")) {
			shouldMuteSoundForAd = false;
		}
	}

	/// <summary>
	/// Stamping showedAdAtTime makes isWatchingAd true at once, before the "show" callback comes.
	/// The refetch is pushed 30 seconds out.
	/// </summary>
	private void PlayIncentivisedAd() {
		if (incentivisedAdIsReady) {
			callFetchIncentivisedAtTime = UnbiasedTime.Now.AddSeconds(30);
			showedAdAtTime = Game.unscaledTime;
			SteppyAds.ShowIncentivised();
		}
	}

	/// <summary>
	/// Same as the incentivised path, but the interstitial time is also stored and saved to the
	/// inventory, and the refetch waits 60 seconds.
	/// </summary>
	private void PlayInterstitialAd() {
		if (interstitialAdIsReady) {
			callFetchInterstitialAtTime = UnbiasedTime.Now.AddSeconds(60);
			showedAdAtTime = Game.unscaledTime;
			SteppyAds.ShowInterstitial();
			Inventory.Instance.TimeOfLastInterstitial.SetToNow();
			Inventory.Instance.TimeOfLastInterstitial.Save();
		}
	}

	/// <summary>
	/// Leaves out coins that are still counted as transient. Example: balance 130 with 50 transient
	/// shows 80, so coinsShort is 100 - 80 = 20.
	/// </summary>
	int displayedCoins { get { return Inventory.Instance.Coins.Value - Game.Instance.transientCollectedCoinValue; } }

	int coinsShort { get { return coinsNeededForNextPrize - displayedCoins; } }

	/// <summary>
	/// Always false in a demo, so no incentivised ad is offered or played there.
	/// </summary>
	bool incentivisedAdIsReady {
		get {
			if (Game.IsDemo) {
				return false;
			}
			return SteppyAds.IsIncentivisedAvailable();
		}
	}

	bool interstitialAdIsReady {
		get {
			if (Game.IsDemo) {
				return false;
			}
			return SteppyAds.IsInterstitialAvailable();
		}
	}
	
	/// <summary>
	/// Setting true starts the full countdown and false zeroes it; the getter turns false by itself
	/// when the countdown runs out.
	/// </summary>
	public bool shouldShowReviveMenu  { get { return reviveMenuTimer > 0; } set { reviveMenuTimer = value ? totalReviveCountDownTime : 0; } }
	public bool shouldShowDoubleCoinsMenu { 
		get {
			if (Game.IsDemo) {
				return false;
			}
			return doubleCoinsMenuTimer > 0;
		}
		set { doubleCoinsMenuTimer = value ? totalDoubleCoinsCountDownTime : 0; }
	}
	public bool shouldShowBadgeMenu { get; set; }

	/// <summary>
	/// True while any of the revive, double-coins, badge or upload prompts is pending.
	/// ResetMenuButtons uses it to keep later prompts from stacking on earlier ones.
	/// </summary>
	public bool shouldShowAnyUpsellsBeforeGameOver { get { return shouldShowUploadCanvas || shouldShowReviveMenu || shouldShowDoubleCoinsMenu || shouldShowBadgeMenu; } }

	public bool shouldShowUploadCanvas {
		get {
			if (Game.IsDemo) {
				return false;
			}
			return shouldshowUploadCanvasVar;
		}
		private set {
			shouldshowUploadCanvasVar = value;
		}
	}
	/// <summary>
	/// While set, bottom buttons stay hidden for up to 4 seconds after death, and the first
	/// Continue press only clears it.
	/// </summary>
	bool doFirstTimeShowOfQuickMatches = false;

	bool requestReviewWhenCameraIsOnMenu = false;
	/// <summary>
	/// On TV input is blocked frame by frame until the camera reaches the game-over position.
	/// </summary>
	bool disableInputUntilCameraReachesGameOverPos = false;

	/// <summary>
	/// Runs the per-run choices in order: clear flags, revive offer, badge unlock, double coins,
	/// upload canvas, interstitial request, then the end-game buttons. Each step checks whether an
	/// earlier one already chose something, and the results are applied to the button GameObjects
	/// at the end.
	/// </summary>
	public void ResetMenuButtons() {
		doFirstTimeShowOfQuickMatches = false;
		
		bool isChallengeLoaded = Game.Instance.IsChallengeLoaded;

		requestReviewWhenCameraIsOnMenu = false;
		if (Game.isTV) {
			disableInputUntilCameraReachesGameOverPos = true;
		}

		Inventory inv = Inventory.Instance;

		// The revive countdown is 8 seconds until the option has been shown more than once, and 5
		// seconds after that.
		totalReviveCountDownTime = 8;
		if (inv.ReviveOptionShowCount.Value > 1) {
			totalReviveCountDownTime = 5;
		}

		adWatchIsForRevive = false;
		adIsForDoubleCoins = false;
		delayBottomButtons = false;
		shouldShowUploadCanvas = false;
		shouldShowReviveMenu = false;
		shouldShowDoubleCoinsMenu = false;
		shouldShowBadgeMenu = false;
		
		// Incremented on every reset and zeroed only when the upload canvas is chosen.
		inv.GamesSinceShowedUploadCanvas.Value++;
		coinsAtMainMenuReset = inv.Coins.Value;
		earnedCoinAdCoinsAtTime = -1;
		
		bool canAffordBigPrize = coinsAtMainMenuReset >= coinsNeededForNextPrize;
		bool canAffordBadge = CharacterBadgeProperty.Instance.CanAffordBadge;
		
		// Counts as available only for the first two times it is seen after becoming ready.
		bool freeGiftAvailable = Inventory.CanOpenNextFreeGift && inv.FreeGiftSeenCountSinceAvaiable.Value < 2;
		freeGiftWasReadyAtReset = Inventory.CanOpenNextFreeGift;
		// Start from whatever was active after the previous reset; the no-upsell branch below
		// clears them before choosing again.
		bool willShowFreeGift = freeGiftButton.gameObject.activeSelf;
		bool willShowWatchAd = watchAdButton.gameObject.activeSelf;
		bool willShowWinAPrize = winAPrizeButton.gameObject.activeSelf;
		bool willShowBuyABadge = buyBadgeButton.gameObject.activeSelf;
		bool willShowworldReminder = worldReminderButton.gameObject.activeSelf;
		bool willShowCostumeReminder = costumeReminderButton.gameObject.activeSelf;
		bool willShowQuickMatchReminder = quickMatchReminderButton.gameObject.activeSelf;
		bool willShowLimitedTime = limitedTimeOfferContainer.activeSelf;


		// Needs a ready ad, more than 2.5 minutes since the last one, and at least one prize
		// purchase.
		bool watchAdAvailable = incentivisedAdIsReady && inv.TimeOfLastAdWatch.TimeSince > TimeSpan.FromMinutes(2.5) && inv.WinAPrizePurchaseCount > 0;

		bool shouldAttemptToShowRevive = false;
		
		// A revive is only considered for a run with no revives used; such a run's score also
		// counts toward the best score without revive.
		if (BiPed.Instance.numberOfRevives == 0) {
			inv.BestScoreWithoutRevive.SetMax(Score.effectiveScore);
			shouldAttemptToShowRevive = World.Instance.reviveRule.CanRevive;
		}
		
		if (DebugOptions.ForceAlwaysShowReviveOption) {
			shouldAttemptToShowRevive = true;
		}
		
		if (BiPed.Instance.deathType == BiPed.DeathType.ReachedCheckpoint) {
			shouldAttemptToShowRevive = false;
		}

		if (Game.Instance.IsChallengeLoaded) {
			shouldAttemptToShowRevive = false;
		}
		
		if (endGameButtonsFocusser != null) {
			endGameButtonsFocusser.ClearHistoryBeforeNextEnable();
		}
		
		// A revive paid by ad turns into an ad request here. Flagging it for revive makes the
		// reward zero coins.
		if (watchAdAtEndOfGame) {
			shouldAttemptToShowRevive = false;
			willShowWatchAd = watchAdAvailable = false;
			adWatchIsForRevive = true;
			hideButtonsAndWatchIncentivisedAd = true;
			watchAdAtEndOfGame = false;
		}

		// When both coins and an ad are possible, one is sometimes dropped. Below 0.166 only coins
		// are offered, from 0.166 to 0.33 only the ad, and otherwise both; for example 0.2 removes
		// the coin option.
		if (shouldAttemptToShowRevive && BiPed.Instance.numberOfRevives == 0) {
			bool haveCoins = Inventory.Instance.Coins.Value >= currentReviveScoreCost;
			bool canOfferAd = incentivisedAdIsReady && inv.TimeOfLastAdWatch.TimeSince > TimeSpan.FromMinutes(1.5);

			if (canOfferAd && haveCoins) {
				float randomValue = UnityEngine.Random.value;
				if (randomValue < 0.166f) {
					canOfferAd = false;
				} else if (randomValue < 0.33f) {
					haveCoins = false;
				}
			}
			shouldShowReviveMenu = haveCoins || canOfferAd;

			if (shouldShowReviveMenu) {
				inv.ReviveOptionShowCount.Value++;
				inv.LastShowedReviveOptionAtGameCount.Value = inv.Games.Value;

				// The counter starts at the full timer, e.g. 8, and UpdateEndGameButtons counts it
				// down from there.
				reviveMenuCounter.customDesiredValue = reviveMenuTimer;
				reviveMenuCounter.Reset();
				
				foreach (var o in reviveFromCoinsObjects) {
					o.SetActive(haveCoins);
				}
				foreach (var o in reviveFromVideoObjects) {
					o.SetActive(canOfferAd);
				}
				
				reviveCost.SetActualText(currentReviveScoreCost.ToString());
			}
		}
		
		// The badge unlock screen is used only when nothing earlier was chosen and no challenge is
		// loaded; a badge index of 0 or less means no badge was unlocked.
		if (!shouldShowAnyUpsellsBeforeGameOver && !isChallengeLoaded) {
			int badgeIndex = CharacterBadgeProperty.Instance.UnlockedBadgeThisGame;
			if (badgeIndex > 0) {
				
				badgeSelectMenu.overrideIndex = badgeIndex;
				badgeUnlockPreview.SetBadge(badgeIndex);
				shouldShowBadgeMenu = true;
			}
		}
		
		// The chance item starts at 3 and shows the menu when it exceeds Random.Range(0, 10), an
		// integer from 0 to 9. At 3 that is 30%. Each miss raises it by one, and a hit sets it to
		// 2 and then 3, so the odds rise after each run without it.
		if (!shouldShowAnyUpsellsBeforeGameOver && BiPed.Instance.numberOfRevives == 0 && incentivisedAdIsReady && !isChallengeLoaded && Game.Instance.thisGame.missionCompleted && !Game.Instance.thisGame.purchaseSuccessful) {
			InventoryItem doubleCoinsChance = Inventory.Instance.GetItem("doubleCoinsChance", 3);
			if (doubleCoinsChance.Value > UnityEngine.Random.Range(0, 10)) {
				shouldShowDoubleCoinsMenu = true;
				doubleCoinsNumber.numberToInsert = Game.Instance.thisGame.coinsCollected;
				doubleCoinsCounter.customDesiredValue = doubleCoinsMenuTimer;
				doubleCoinsCounter.Reset();
				doubleCoinsChance.Value = 2;
			}
			doubleCoinsChance.Value++;
		}
		
		if (!shouldShowAnyUpsellsBeforeGameOver && gameplayRecorder.IsRecording && !isChallengeLoaded) {
			// if its a new high score or its been a while since we last showed prompted, and there isn't a revive to prompt for, ask for an upload
			const int hasSeenCountBeforeUpsell = 40;
			if (Score.Instance.isNewBest && inv.GamesSinceShowedUploadCanvas.Value > 5) {
				shouldShowUploadCanvas = true;
			}
			// Example: best 200, 45 games since the last upload canvas, score 146. Then 146 + (45
			// - 40) = 151, and InverseLerp(0, 200, 151) = 0.755 > 0.75, so the canvas is chosen.
			// Max(50, ...) keeps the range at least 50 wide.
			if (inv.GamesSinceShowedUploadCanvas.Value > hasSeenCountBeforeUpsell && Mathf.InverseLerp(0, Mathf.Max(50, inv.BestScore.Value), Score.Instance.score + (inv.GamesSinceShowedUploadCanvas.Value - hasSeenCountBeforeUpsell)) > 0.75f) {
				shouldShowUploadCanvas = true;
			}
			
			if (DebugOptions.NoEndGameButtons || shouldShowReviveMenu) {
				shouldShowUploadCanvas = false;
			}
		}
		
		// In 40% of runs where the canvas was chosen, a store review is requested once the camera
		// reaches the menu.
		if (shouldShowUploadCanvas && Utils.RandomBool(0.4f)) {
			requestReviewWhenCameraIsOnMenu = true;
		}
		
		shouldShowUploadCanvas = false;
		
		if (!gameplayRecorder.HasValidRecording) {
			shouldShowUploadCanvas = false;
		}
		
		if (willShowWatchAd && !incentivisedAdIsReady) {
			// if we don't have an ads ready, we have gotta remove the watch an ad button
			willShowWatchAd = false;
			resetMenuButtonsInGames = 1;
		}

		// An interstitial is requested only when no upsell is pending, no other ad is requested,
		// and the ad preferences allow one.
		if (interstitialAdIsReady && !shouldShowAnyUpsellsBeforeGameOver && !hideButtonsAndWatchAd && Game.Instance.adPrefs.CanShowInterstitial()) {
			hideButtonsAndWatchInterstitialAd = true;
		}

		bool showAQuickMatchPopupForThisGame = false;

		const int unlockDistance = 22;

		// Unlocking quick matches depends on the distance reached in the first world.
		int currentWorldDistanceReached = World.worlds[0].DistanceReachedBaseValue.Value;
		int currentGameCount = inv.Games.Value;

		int gamesSinceQuickMatchLastShown = currentGameCount - inv.LastForcedQuickmatchPopupForGame.Value;

		bool forceQuickMatchPopup = false;

		// Unlocked when distance is over 22 with more than 5 games, or at 29 or more regardless of
		// games. For example, 25 with 3 games stays locked, while 30 unlocks.
		bool quickMatchUnlocked = currentWorldDistanceReached > unlockDistance && currentGameCount > 5 || !(currentWorldDistanceReached < 29);
		if (SteppyChallenges.IsSupported && quickMatchUnlocked) {
			showAQuickMatchPopupForThisGame = true;
		}

		// With no upsell, every button choice is cleared and made again from the rules below.
		if (!shouldShowAnyUpsellsBeforeGameOver) {
			willShowFreeGift = false;
			willShowWatchAd = false;
			willShowWinAPrize = false;
			willShowBuyABadge = false;
			willShowworldReminder = false;
			willShowCostumeReminder = false;
			willShowLimitedTime = false;
			willShowQuickMatchReminder = false;
			if (Inventory.Instance.IsLimitedOfferRunning && CharacterProperties.HasAnyLimitedOffers) {
				// Shown on resets where the running total mod 10 is 0 or 1, e.g. totals 0, 1, 10,
				// 11. At 0, 10 and so on the bottom buttons are also delayed.
				if (limitedOfferGamesRunningTotal % 10 < 2) {
					if (limitedOfferGamesRunningTotal % 10 == 0) {
						delayBottomButtons = true;
					}
					willShowLimitedTime = true;
					limitedTimeOfferTitleText.stringToInsert = CharacterProperties.GetCharacterProperties(1).GetLocalizedPriceForLockedCombination(7);
					limitedTimeOfferButtonText.translationKey = Inventory.Instance.IsChineseStore ? Strings.LimitedOffer_ChildrensDay : Strings.LimitedOffer;
				}
				limitedOfferGamesRunningTotal++;
			} else {
				limitedOfferGamesRunningTotal = 0;
			}

			if (!willShowLimitedTime) {

				if (quickMatchUnlocked && !inv.HasFiredMultiplayerUnlockedAnalyticEvent.Bool) {
					inv.HasFiredMultiplayerUnlockedAnalyticEvent.Bool = true;
					Analytics.CustomEvent ("multiplayer_unlocked", new Dictionary<string, object> { { "social_enabled", SteppyChallenges.IsSupported }, { "social_disabled", !SteppyChallenges.IsSupported }});
				}

				// A forced quick-match reminder fires the first time (counter at 0 or below) or
				// when more than 40 games have passed since the last one.
				bool quickmatchCountdownReset = inv.LastForcedQuickmatchPopupForGame.Value <= 0 || gamesSinceQuickMatchLastShown > 40;
				if (showAQuickMatchPopupForThisGame && quickmatchCountdownReset) {
					forceQuickMatchPopup = true;
				}
			}

			if (forceQuickMatchPopup) {
				willShowQuickMatchReminder = true;
				delayBottomButtons = true;

				if (inv.LastForcedQuickmatchPopupForGame.Value <= 0) {
					doFirstTimeShowOfQuickMatches = true;
				}

				inv.LastForcedQuickmatchPopupForGame.Value = currentGameCount;
			} else if (freeGiftAvailable || inv.GiftsOpened == 0) {
				willShowFreeGift = inv.Games.Value > 6;
			} else if (!willShowLimitedTime) {
				if (Inventory.CanOpenNextFreeGift) {
					willShowFreeGift = true;
					willShowWinAPrize = true;
				} else if (watchAdAvailable && inv.WatchAdSeenCountSinceAvailable.Value < 2) {
					willShowWatchAd = true;
					int shortBy = coinsNeededForNextPrize - coinsAtMainMenuReset;
					if (shortBy > 5 && shortBy <= 25) {
						willShowWinAPrize = true;
					}
				} else {
					// Random mix: an ad at 33% when available, otherwise a gift at 50%, and the
					// prize at 50% if affordable (33% if not). The prize is also forced while an
					// affordable prize has been seen fewer than 4 times, and a badge may replace
					// it.
					willShowWatchAd =	watchAdAvailable && UnityEngine.Random.value < 0.33f;
					willShowFreeGift = !willShowWatchAd && UnityEngine.Random.value < 0.5f;
					willShowWinAPrize = UnityEngine.Random.value < (canAffordBigPrize ? 0.5f : 0.33f);
					willShowWinAPrize = willShowWinAPrize || (canAffordBigPrize && inv.WinAPrizeSeenCountSinceAvaiable.Value < 4);
					willShowBuyABadge = !willShowWinAPrize && inv.CharacterUnlockCount > 2 && UnityEngine.Random.Range(0, 5) < CharacterBadgeProperty.Instance.HighestPricePoint;
					
					// Keeps at least one button. With an affordable prize it is the prize or a
					// badge; otherwise it is the free gift.
					if (!willShowWatchAd && !willShowFreeGift && !willShowWinAPrize && !willShowBuyABadge) {
						if (canAffordBigPrize) {
							// Without an affordable badge the threshold is 0, so the prize is
							// picked unless Random.value is exactly 0.
							willShowWinAPrize = UnityEngine.Random.value > (canAffordBadge ? 0.5f : 0f);
							willShowBuyABadge = !willShowWinAPrize;
						} else {
							willShowFreeGift = true;
						}
					}
				}
				// Needs more than one unlocked world, at least 400 / checkpointLength checkpoints
				// in integer division (e.g. 400 / 50 = 8), and over 500 distance. Showing the
				// reminder resets the checkpoint count.
				if (World.NumberOfUnlockedWorlds() > 1 && Inventory.Instance.CheckpointsInCurrentWorld >= 400 / World.Instance.checkpointLength && World.Instance.DistanceReached > 500) {
					Inventory.Instance.CheckpointsInCurrentWorld.Value = 0;
					willShowworldReminder = true;
				} else if(inv.Games % 25 == 0 && inv.CharacterUnlockCount > 3) {
					willShowCostumeReminder = true;
				}
			}
			
			if (DebugOptions.ForceAlwaysShowAdIfAvailable && incentivisedAdIsReady) {
				willShowWatchAd = true;
				willShowFreeGift = false;
			}

			if (DebugOptions.NoEndGameButtons) {
				// no prizes for you
				willShowWinAPrize = false;
				willShowWatchAd = false;
				willShowFreeGift = false;
				willShowBuyABadge = false;
				willShowworldReminder = false;
				willShowCostumeReminder = false;
				willShowQuickMatchReminder = false;
				willShowLimitedTime = false;

			}

			// PREVENT ADVERTISING
			if (Game.IsDemo) {
				willShowWatchAd = false;
			}

			// increment ad counters
			if (canAffordBigPrize && willShowWinAPrize) {
				inv.WinAPrizeSeenCountSinceAvaiable.Value++;
			}
			if (Inventory.CanOpenNextFreeGift && willShowFreeGift) {
				if (inv.FreeGiftSeenCountSinceAvaiable.Value == 0) {
					delayBottomButtons = true;
				}
				inv.FreeGiftSeenCountSinceAvaiable.Value++;
			}
			if (willShowWatchAd) {
				if (inv.WatchAdSeenCountSinceAvailable.Value == 0) {
					delayBottomButtons = true;
				}
				inv.WatchAdSeenCountSinceAvailable.Value++;
			}
		} else {
			willShowQuickMatchReminder = false;
		}
		
		// Adds the quick-match reminder as filler when quick matches are unlocked, no limited
		// offer is shown, and fewer than three other buttons are on.
		if (inv.LastForcedQuickmatchPopupForGame.Value >= 0 && showAQuickMatchPopupForThisGame && !willShowQuickMatchReminder && !willShowLimitedTime && Utils.CountTruths(willShowWatchAd, willShowFreeGift, willShowWinAPrize, willShowBuyABadge, willShowworldReminder, willShowCostumeReminder) < 3) {
			willShowQuickMatchReminder = true;
		}

		// Choosing the canvas restarts its game counter, asks the recorder to save when recording
		// stops, and holds the special and bottom buttons back.
		if (shouldShowUploadCanvas) {
			inv.GamesSinceShowedUploadCanvas.Value = 0;
			
			if (gameplayRecorder != null) {
				gameplayRecorder.m_saveWhenRecordingHasStopped = true;
			}
			uploadCanvasInAmount = 0;
			specialButtonsInAmount = 0;
			delayBottomButtons = true;
		} else {
			// start these off
			uploadCanvasInAmount = 0;
			specialButtonsInAmount = 11;
			
		}
		// Only here are the choices applied; until now the will* locals had no effect on the
		// scene.
		freeGiftButton.gameObject.SetActive(willShowFreeGift);
		watchAdButton.gameObject.SetActive(willShowWatchAd);
		winAPrizeButton.gameObject.SetActive(willShowWinAPrize);
		buyBadgeButton.gameObject.SetActive(willShowBuyABadge);
		worldReminderButton.gameObject.SetActive(willShowworldReminder);
		costumeReminderButton.gameObject.SetActive(willShowCostumeReminder);
		quickMatchReminderButton.gameObject.SetActive(willShowQuickMatchReminder);
		limitedTimeOfferContainer.SetActive(willShowLimitedTime);

		postGameChallengeUI.SetActive(isChallengeLoaded);
		
		if (isChallengeLoaded) {
			SteppyChallenges.ChallengeInfo challengeInfo = SteppyChallenges.currentChallengeInfo;

			localChallengePlayerUI.Update(challengeInfo.localPlayer, true);
			opponentChallengePlayerUI.Update(challengeInfo.opponentPlayer, false);
		}
		
		watchAdButton.interactable = true;
		// The truck is placed at the menu camera's look-at depth and at the current world's truck
		// height.
		deliveryTruck.transform.position = Vector3.forward * game.mainMenuCameraLookat.z + Vector3.up * World.Instance.deliveryTruckHeight;
		
		// At 0 the bottom buttons slide in under UpdateEndGameButtons' delay rules, while at 1
		// they appear fully at once.
		if (delayBottomButtons) {
			// reset the bottom menu if it needs to be delayed.
			bottomButtonsInAmount = 0;
		} else {
			bottomButtonsInAmount = 1;
		}
		
		watchAdAtEndOfGame = false;
	}
	
	public RecordGameplay gameplayRecorder;
	
	public MeshButton watchAdButton;
	public MeshButton freeGiftButton;
	bool freeGiftWasReadyAtReset = true;
	public MeshButton leaderboardButton;
	
	public MeshButton worldSelectButton;
	public float bottomButtonsInAmount { get; private set; }
	
	/// <summary>
	/// cameraAmount is 0 when the camera's x equals the menu canvas's x and 1 at the pre-game
	/// camera x. It is unclamped, so it can go past either end.
	/// </summary>
	private void UpdateEndGameButtons() {
		float cameraAmount = Utils.InverseLerpUnclamped(mainMenuCanvas.position.x, game.preGameCameraPosition.x, MainCamera.InstancePos.x);
		
		// While alive and more than half a second after a reset, the end-game interface is treated
		// as away.
		if (!game.HasPlayerDied && game.unscaledTimeSinceReset > 0.5f) {
			cameraAmount = 0;
		}

		// Renewed each frame, at 0.4 seconds while an upsell is pending and 0.1 seconds otherwise,
		// until the camera passes 0.95 or the player is no longer dead in gameplay.
		if (disableInputUntilCameraReachesGameOverPos) {

			if (cameraAmount > 0.95f || !Game.Instance.HasPlayerDied || !Game.Instance.IsInGameplay) {
				disableInputUntilCameraReachesGameOverPos = false;
			} else {
				float disableInputFor = 0.1f;
				if (shouldShowAnyUpsellsBeforeGameOver) {
					disableInputFor = 0.4f;
				}
				Game.Instance.DisableInputForTime(disableInputFor);
			}
		}

		bool currentInputIsHeld = Game.Instance.IsInputHeld;
		
		// A countdown only runs while cameraAmount is above 0.9; once exhausted it is clamped to
		// exactly 0.
		if (reviveMenuTimer > 0) {
			if (cameraAmount > 0.9f) {
				reviveMenuTimer -= Game.unscaledDeltaTime;
			}
		} else {
			reviveMenuTimer = 0;
		}
		
		if (reviveMenuCounter != null && reviveMenuTimer > 0) {
			// The digit is the ceiling with a floor of 1; e.g. 4.2 seconds left shows 5. A tick
			// sounds only when the shown number goes down, not when it is reset upward.
			int timeLeft = Mathf.Max(1, Utils.CeilToInt(reviveMenuTimer));
			
			int roundedCounter = Utils.RoundToInt(reviveMenuCounter.customDesiredValue);
			if (timeLeft != roundedCounter) {
				reviveMenuCounter.customDesiredValue = timeLeft;
				if (timeLeft < roundedCounter) {
					Utils.PlayUI(GlobalReferences.Instance.reviveCountDownSound, 0.3f);
				}
			}
		}
		
		if (reviveMenuRadialCounter != null && reviveMenuTimer > 0) {
			reviveMenuRadialCounter.fillAmount = Mathf.Clamp01(reviveMenuTimer / totalReviveCountDownTime);
		}

		// With no revive menu pending, the game-over step runs on each frame in which the camera
		// is close and no ad is requested or playing.
		if (game.HasPlayerDied && !shouldShowReviveMenu) {
			if (CanPressEndGameButton && !hideButtonsAndWatchAd && !isWatchingAd) {
				game.GameEnded(false);
			}
		}
		
		// do double coins
		if (doubleCoinsMenuTimer > 0) {
			if (cameraAmount > 0.9f) {
				doubleCoinsMenuTimer -= Game.unscaledDeltaTime;
			}
		} else {
			doubleCoinsMenuTimer = 0;
		}
		
		if (doubleCoinsCounter != null && doubleCoinsMenuTimer > 0) {
			int timeLeft = Mathf.Max(1, Utils.CeilToInt(doubleCoinsMenuTimer));
			
			int roundedCounter = Utils.RoundToInt(doubleCoinsCounter.customDesiredValue);
			if (timeLeft != roundedCounter) {
				doubleCoinsCounter.customDesiredValue = timeLeft;
				if (timeLeft < roundedCounter) {
					Utils.PlayUI(GlobalReferences.Instance.reviveCountDownSound, 0.3f);
				}
			}
		}
		
		if (doubleCoinsRadialCounter != null && doubleCoinsMenuTimer > 0) {
			doubleCoinsRadialCounter.fillAmount = Mathf.Clamp01(doubleCoinsMenuTimer / totalDoubleCoinsCountDownTime);
		}
		
		// When a fetch is due, another is scheduled 45 seconds later. The ad listeners may replace
		// that with 60 or 10 seconds.
		if (callFetchIncentivisedAtTime.Ticks > 0 && UnbiasedTime.Now > callFetchIncentivisedAtTime) {
			callFetchIncentivisedAtTime = UnbiasedTime.Now.AddSeconds(45d);
			
			if (!Game.IsDemo) {
				SteppyAds.FetchIncentivised();
			}
		}
		if (callFetchInterstitialAtTime.Ticks > 0 && UnbiasedTime.Now > callFetchInterstitialAtTime) {
			callFetchInterstitialAtTime = UnbiasedTime.Now.AddSeconds(45d);
			
			if (!Game.IsDemo) {
				SteppyAds.FetchInterstitial();
			}
		}
		bool isInstantRestartDead = false;
		
		// During a transition back, or before the player first steps, the death counts as an
		// instant restart: the delivery truck is hidden, and in the transition case cameraAmount
		// is also zeroed.
		if (game.transitionBackTotal > 0.99f) {
			isInstantRestartDead = true;
			cameraAmount = 0;
		}
		if (!game.HasPlayerStartedStepping) {
			isInstantRestartDead = true;
		}
		if (isInstantRestartDead) {
			if (deliveryTruck.gameObject.activeSelf) {
				deliveryTruck.gameObject.SetActive(false);
			}
		}
		if (MainCamera.overrideCameraState.IsValid) {
			cameraAmount = 0;
		}
		
		// The canvas is hidden when the camera is away, when the settings menu is fully open, or
		// when a selection menu is 70% or more in.
		bool camVisible = cameraAmount > 0 && !Utils.IsAbout(Game.Instance.settingsMenuAmount, 1, 0.001f) && Game.Instance.anySelectionMenuInAmount < 0.7f;
		bool specialButtonsVisible = cameraAmount > 0 && game.HasPlayerDied && game.IsInGameplay;
		bool bottomButtonsVisible = true;
		
		bool shouldNotShowEndGameButtons = game.missionDisplay.IsOnScreen || !game.areCoinsFinished;
		
		// Both button groups are held out while an ad is pending or playing, for 2.25 seconds
		// after a coin reward, while the mission display is up or coins are still arriving, and
		// while the challenge overlay is shown.
		if (hideButtonsAndWatchAd || isWatchingAd || (earnedCoinAdCoinsAtTime >= 0 && Game.unscaledTime - earnedCoinAdCoinsAtTime < 2.25f) || shouldNotShowEndGameButtons || SteppyChallenges.IsOverlayUp) {
			specialButtonsVisible = false;
			bottomButtonsVisible = false;
		}
		
		// Delayed bottom buttons wait at least 2 seconds after death and, when the upload canvas
		// is requested, until the recording is saved.
		if (delayBottomButtons) {
			if (shouldShowUploadCanvas && !gameplayRecorder.HasSaved) {
				bottomButtonsVisible = false;
			}
			
			if (BiPed.ActiveDeadInstance == null || BiPed.ActiveDeadInstance.unscaledTimeSinceDeath < 2) {
				bottomButtonsVisible = false;
			}
		}

		if (doFirstTimeShowOfQuickMatches) {
			if (Game.Instance.timeSincePlayerLastDied > 4f) {
				doFirstTimeShowOfQuickMatches = false;
			} else {
				bottomButtonsVisible = false;
			}
		}
		
		if (shouldShowUploadCanvas) {
			specialButtonsVisible = false;
		}
		
		if (shouldShowSetReminderMenu || Utils.IsVisible(SetReminderMenuState)) {
			specialButtonsVisible = false;
			bottomButtonsVisible = false;
		}
		
		// Modal menus snap both amounts to 0 so the buttons do not animate out beneath them.
		if (Utils.IsVisible(ReviveMenuState) || Utils.IsVisible(DoubleCoinsMenuState) || Utils.IsVisible(BadgeUnlockMenuState)) {
			specialButtonsVisible = false;
			bottomButtonsVisible = false;
			specialButtonsInAmount = 0;
			bottomButtonsInAmount = 0;
		}
		
		if (requestReviewWhenCameraIsOnMenu && cameraAmount > 0.9f) {
			NativeReviewRequest.RequestReview();
			requestReviewWhenCameraIsOnMenu = false;
		}

		// finally, pump values in and out
		float unscaledAnimSpeed = Game.unscaledDeltaTime * 2f;

		// The upload canvas moves in only after the special buttons are nearly gone (below 0.1)
		// and recording has stopped; while any part of it is in, the special buttons stay hidden.
		uploadCanvasInAmount = Utils.MoveUnilateralTowards(uploadCanvasInAmount, shouldShowUploadCanvas && specialButtonsInAmount < 0.1f && !gameplayRecorder.IsRecording, unscaledAnimSpeed * 2, unscaledAnimSpeed * 2);
		if (uploadCanvasInAmount > 0) {
			specialButtonsVisible = false;
		}
		
		float speed = unscaledAnimSpeed;
		
		// When the canvas is toggled, speed 100 makes the amounts jump to their targets on this
		// frame.
		if (mainMenuCanvas.gameObject.activeSelf != camVisible) {
			mainMenuCanvas.gameObject.SetActive(camVisible);
			speed = 100;
		}
		
		specialButtonsInAmount = Utils.MoveUnilateralTowards (specialButtonsInAmount, specialButtonsVisible, speed*2, speed*4);
		bottomButtonsInAmount = Utils.MoveUnilateralTowards (bottomButtonsInAmount, bottomButtonsVisible, speed*2, speed*4);
		
		uploadButton.flashInvertColours = shouldShowUploadCanvas;
		// The special buttons stay flat until their amount passes 0.15, and any y-scale under 0.1
		// is snapped to 0.
		float specialButtonSize = scaleCurveY.Evaluate(Mathf.InverseLerp(0.15f, 1, specialButtonsInAmount));
		if (specialButtonSize < 0.1f) {
			specialButtonSize = 0;
		}

		specialButtons.gameObject.SetActive (specialButtonsInAmount > 0);
		specialButtons.localScale = new Vector3(1, specialButtonSize, 1);
		
		if (uploadCanvas != null) {

			// The canvas is 10 by 10.75 units and is placed 3 units below the top edge, or 0.5 on
			// aspect ratios above 1.5.
			const float minOffset = 0.5f;
			Vector2 bottomRightSize = new Vector2(10, 10.75f);
			float offsetBy = 3;

			if (Game.aspectRatio > 1.5f) {
				offsetBy = minOffset;
			}

			Vector2 topCenterPoint = new Vector2(0.5f, 1);
			Vector2 topCenterOffset = new Vector2(0, -bottomRightSize.y * 0.5f - offsetBy);
			
			Vector2 bottomOutOfFrame = new Vector2(0.5f, 0);
			Vector2 bottomOnScreenOffset = new Vector2(-4, 1.5f);

			// The y of the arc is sin(t·π/2): t = 0 keeps the anchor at the bottom centre with
			// offset (-4, 1.5), and t = 1 reaches the top centre with offset y = -5.375 minus
			// offsetBy.
			float t = uploadCanvasArcAmountCurve.Evaluate(uploadCanvasInAmount);
			
			Vector2 viewportPoint = new Vector2(Utils.LinearInverse(Mathf.Cos(t * Mathf.PI * 0.5f)), Mathf.Sin(t * Mathf.PI * 0.5f));

			Vector2 anchorPoint = new Vector2(Mathf.LerpUnclamped(bottomOutOfFrame.x, topCenterPoint.x, viewportPoint.x), Mathf.LerpUnclamped(bottomOutOfFrame.y, topCenterPoint.y, viewportPoint.y));
			Vector2 offsetCentre = new Vector2(Mathf.LerpUnclamped(bottomOnScreenOffset.x, topCenterOffset.x, viewportPoint.x), Mathf.LerpUnclamped(bottomOnScreenOffset.y, topCenterOffset.y, viewportPoint.y));

			uploadCanvas.anchorMin = anchorPoint;
			uploadCanvas.anchorMax = anchorPoint;

			uploadCanvas.offsetMin = offsetCentre - bottomRightSize * 0.5f;
			uploadCanvas.offsetMax = offsetCentre + bottomRightSize * 0.5f;

			// The z scale equals the raw in-amount, and the canvas is deactivated at 0.
			uploadCanvas.localScale = new Vector3(scaleCurveX.Evaluate(uploadCanvasInAmount), scaleCurveY.Evaluate(uploadCanvasInAmount), uploadCanvasInAmount);
			uploadCanvas.gameObject.SetActive(uploadCanvasInAmount > 0);
		}
		
		// Staggers the bottom buttons from the centre out. Each starts at |x| / xMax × 0.25 of the
		// in-amount and needs 0.75 more to finish; e.g. a button halfway out starts at 0.125 and
		// is fully up at 0.875.
		for (int i = bottomButtons.childCount - 1; i >= 0; i--) {
			var buttonTrans = bottomButtons.GetChild(i);
			float thisButtonStartsAt = Mathf.InverseLerp(0, bottomButtons.rect.xMax, Utils.Abs(buttonTrans.localPosition.x)) * 0.25f;
			float thisButtonDisplayFactor = Mathf.InverseLerp(thisButtonStartsAt, thisButtonStartsAt + 0.75f, bottomButtonsInAmount);
			
			if (shouldShowUploadCanvas && buttonTrans == uploadButton.transform) {
				thisButtonDisplayFactor = 1;
			}
			
			if (DebugOptions.NoEndGameButtons) {
				thisButtonDisplayFactor = 0;
			}
			
			Utils.SetLocalYPosition(buttonTrans, -Game.GetDistanceForTime(1 - thisButtonDisplayFactor) * 5);
		}
		// The ad is started only with both groups fully out and the camera settled. An
		// interstitial also waits until the time since death passes the recording stop time plus
		// 0.5 seconds.
		if (hideButtonsAndWatchAd && specialButtonsInAmount == 0 && bottomButtonsInAmount == 0 && cameraAmount > 0.99f) {
			// show ad now
			if (hideButtonsAndWatchIncentivisedAd) {
				hideButtonsAndWatchIncentivisedAd = false;
				PlayIncentivisedAd();
			} else if (hideButtonsAndWatchInterstitialAd) {
				if (BiPed.Instance == null || BiPed.Instance.unscaledTimeSinceDeath > game.stopRecordingAtTime + 0.5f) {
					hideButtonsAndWatchInterstitialAd = false;
					PlayInterstitialAd();
				}
			}
		}
		
		// The checks below run only while the menu canvas is active and end-game buttons are not
		// turned off for debugging.
		if (mainMenuCanvas.gameObject.activeInHierarchy && !DebugOptions.NoEndGameButtons) {
			if (leaderboardButton != null) {
				leaderboardButton.interactable = Leaderboards.IsAuthenticated;
			}

			bool leaderboardsVisible = false;
				
			// When SteppyChallenges is supported, the social entry point button replaces the
			// leaderboard button; in a demo both are hidden.
			leaderboardsVisible = SteppyChallenges.IsSupported;
				
			if (leaderboardButton != null && unitySocialEntryPointButton != null) {
				bool show = !Game.IsDemo;
				leaderboardButton.gameObject.SetActive(!leaderboardsVisible && show);
				unitySocialEntryPointButton.SetActive(leaderboardsVisible && show);
			}
			
			if (uploadButton != null) {
				uploadButton.interactable = Leaderboards.IsAuthenticated;
			}
			if (Game.IsDemo) {
				uploadButton.gameObject.SetActive(false);
			}
			if (freeGiftButton != null) {
				Inventory inv = Inventory.Instance;
				// A gift that becomes ready while the menu is up is brought in; one ready at the reset
				// was shown or held back there. It stays hidden on the run when the quick-match
				// reminder was forced, so the two do not compete.
				bool hidingForQuickMatchReminder = inv.Games.Value > 0 && inv.Games.Value == inv.LastForcedQuickmatchPopupForGame.Value;
				if (Inventory.CanOpenNextFreeGift && !freeGiftWasReadyAtReset && !Game.Instance.IsChallengeLoaded && !hidingForQuickMatchReminder) {
					freeGiftButton.gameObject.SetActive(true);
					watchAdButton.gameObject.SetActive(false);
				}
				freeGiftButton.interactable = Inventory.CanOpenNextFreeGift;
				
				if (!freeGiftButton.interactable && timeTillFreeGiftText != null) {
					timeTillFreeGiftText.SetActualText(timeTillFreeGiftText_cachedTimeSpanString.GetString(Inventory.Instance.TimeOfNextFreeGift.TimeUntil));
				}
			}
			
			// flash mode select buton if not seen
			if (this.worldSelectButton != null) {
				// The button flashes while any world shows its new indicator, or until the player
				// has seen it after passing 100 distance in the City world.
				bool anyWorldIsNew = false;
				foreach (var world in World.worlds) {
					if (world.ShouldShowNewIndicator) {
						anyWorldIsNew = true;
					}
				}
				if ((!Inventory.Instance.HasSeenModeSelectButton.Bool && World.GetWorldForType(WorldType.City).DistanceReached > 100) || anyWorldIsNew) {
					this.worldSelectButton.flashInvertColours = true;
				} else {
					this.worldSelectButton.flashInvertColours = false;
				}
			}
			
			if (winAPrizeButton != null) {
				// The prize button is enabled at 100 coins or more. It appears once coins have
				// risen since the reset, unless it or the badge button is already shown.
				winAPrizeButton.interactable = Inventory.Instance.Coins >= coinsNeededForNextPrize;
				if (Inventory.Instance.Coins.Value > coinsAtMainMenuReset && !winAPrizeButton.gameObject.activeSelf && !buyBadgeButton.gameObject.activeSelf) {
					winAPrizeButton.gameObject.SetActive(true);
				}
				
				if (coinsToGoText != null) {
					coinsToGoText.numberToInsert = coinsShort;
				}
			}
			
			// The badge button can be hidden here once no badge is affordable, but it is never
			// shown here.
			if (buyBadgeButton != null && buyBadgeButton.gameObject.activeSelf) {
				buyBadgeButton.gameObject.SetActive(CharacterBadgeProperty.Instance.CanAffordBadge);
			}
		}
		
		// update free gift popover countdown
		if (timeTillFreeGiftReminderText != null && timeTillFreeGiftReminderText.gameObject.activeInHierarchy) {
			timeTillFreeGiftReminderText.SetActualText(timeTillFreeGiftText_cachedTimeSpanString.GetString(Inventory.Instance.TimeOfNextFreeGift.TimeUntil));
		}
		
		inputWasHeld = currentInputIsHeld;
	}
	
	public RectTransform specialButtons;

	public GameObject confettiPrefab;
	
	public DeliveryTruck deliveryTruck;

	public FontRenderer coinsToGoText;
	public FontRenderer coinsEarnedFromAdText;
	public FontRenderer coinsEarnedFromAdNumberText;
	
	public MeshButton winAPrizeButton;
	public MeshButton uploadButton;
	public MeshButton buyBadgeButton;

	public FontRenderer timeTillFreeGiftText;
	public FontRenderer timeTillFreeGiftReminderText;
	CachedTimeSpanString timeTillFreeGiftText_cachedTimeSpanString;
	/// <summary>
	/// Caches a formatted countdown string. It reformats only when the translation changes, the
	/// whole minute changes, or, under one hour, the whole second changes; e.g. 2:13:40 to 2:13:39
	/// reuses the old text, while 0:45:10 to 0:45:09 reformats.
	/// </summary>
	struct CachedTimeSpanString {
		string formattedString;
		string formatString;
		TranslationReference _translation;

		public TranslationReference translation {
			get {
				return _translation;
			}
			set {
				// Only a changed translation clears the cache, so assigning the same value each
				// frame costs nothing.
				if (_translation != value) {
					_translation = value;
					Reset();
				}
			}
		}
		TimeSpan timeSpan;
		
		public void Reset() {
			formatString = null;
			formattedString = null;
			timeSpan = default(TimeSpan);
		}

		TranslationReference translations;
		
		public string GetString(TimeSpan newTimeSpan) {
			string translation = this.translation.Translation;
			// An empty cached string also forces a reformat. The format string is filled by
			// string.Format with the formatted time span.
			if (this.formatString != translation || Utils.IsNullOrEmpty(formattedString) || (int)newTimeSpan.TotalMinutes != (int)timeSpan.TotalMinutes || (newTimeSpan.TotalHours < 1 && (int)newTimeSpan.TotalSeconds != (int)timeSpan.TotalSeconds)) {
				timeSpan = newTimeSpan;
				this.formatString = translation;
				this.formattedString = string.Format(translation, Utils.FormattedTimeString(timeSpan));
			}
			return formattedString;

		}
	}

	public GameObject unitySocialEntryPointButton;
	
	public MeshButton worldReminderButton;
	public MeshButton costumeReminderButton;
	public MeshButton quickMatchReminderButton;

	public GameObject limitedTimeOfferContainer;
	public FontRenderer limitedTimeOfferTitleText;
	public FontRenderer limitedTimeOfferButtonText;
	
	public RectTransform uploadCanvas;
	
	public GameObject[] reviveFromCoinsObjects;
	public GameObject[] reviveFromVideoObjects;

	bool inputWasHeld = false;

	/// <summary>
	/// The Processing element shows whenever purchase UI interaction is blocked.
	/// </summary>
	public static bool ProcessingShouldBeVisible() {
		return !Inventory.Instance.canInteractWithPurchaseUI;
	}

	public static bool CharacterSlicesUnlockedCounterShouldBeVisible() {
		return game.worldSelectMenuAmount <= 0.01f && !game.IsInWorldSelect;
	}
	
	/// <summary>
	/// A speed of 4 means a quarter of a second in either direction.
	/// </summary>
	public static float CharacterSlicesUnlockedCounterAnimationSpeed(bool shouldBeVisible) {
		return 4;
	}

	/// <summary>
	/// Hidden during in-game menus, the onesie upsell and after death. In gameplay without a
	/// countdown, it shows near the start when the world forces a tutorial, or when the player has
	/// not stepped 2.5 seconds after a reset.
	/// </summary>
	public static bool TutorialAnimationShouldBeVisible() {
		if (game.inGameMenuState != InGameMenuState.None) {
			return false;
		}

		if (OnesieUpsell.InAmount > 0) {
			return false;
		}
		
		if (Game.Instance.HasPlayerDied) {
			return false;
		}
		
		// verify that we're actually in gameplay
		if (Game.Instance.IsInGameplay && !Game.Instance.ShouldShowCountDownTimerThisGame) {
			
			if (Game.Instance.GetDistanceForWorldPosition(BiPed.InstancePos.z) < World.Instance.scoreStartDistance + 2 && World.Instance.forceTutorialAtStart) {
				return true;
			}
			if (!Game.Instance.HasPlayerStartedStepping && Game.Instance.unscaledTimeSinceReset > 2.5f) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same blocking checks as the tutorial, but appears after only half a second without
	/// a first step.
	/// </summary>
	public static bool WorldSwitchShouldBeVisible() {

		if (game.inGameMenuState != InGameMenuState.None) {
			return false;
		}

		if (OnesieUpsell.InAmount > 0) {
			return false;
		}
		
		if (Game.Instance.HasPlayerDied) {
			return false;
		}

		// verify that we're actually in gameplay
		if (Game.Instance.IsInGameplay) {

			if (!Game.Instance.HasPlayerStartedStepping && Game.Instance.unscaledTimeSinceReset > 0.5f) {
				return true;
			}


		}
		return false;
	}

	/// <summary>
	/// Waits until fewer than 15 transient coin entities remain and the menu canvas is active.
	/// </summary>
	public static bool SetReminderMenuShouldBeVisible() {
		return Instance.shouldShowSetReminderMenu && Instance.mainMenuCanvas.gameObject.activeSelf && Game.Instance.totalNumberOfTransientCollectedCoinEntities < 15;
	}
	
	/// <summary>
	/// The revive and double-coins menus can only be visible in the first 10 seconds after death,
	/// even if their countdown is still running.
	/// </summary>
	public static bool ReviveMenuShouldBeVisible() {
		return Instance.shouldShowReviveMenu && Game.Instance.HasPlayerDied && Game.Instance.timeSincePlayerLastDied < 10;
	}
	
	public static bool DoubleCoinsMenuShouldBeVisible() {
		return Instance.shouldShowDoubleCoinsMenu && Game.Instance.HasPlayerDied && Game.Instance.timeSincePlayerLastDied < 10;
	}

	public static bool BadgeUnlockMenuShouldBeVisible() {
		return Instance.shouldShowBadgeMenu && Game.Instance.HasPlayerDied;
	}

	public static bool ScoreShouldBeVisible() {
		// assume true unless told otherwise
		bool shouldBeVisible = true;
		
		if (Game.Instance.inGameMenuState != InGameMenuState.None) {
			shouldBeVisible = false;
		}
		
		return shouldBeVisible;
	}
	
	/// <summary>
	/// A speed of 10000 is in practice instant, both in and out.
	/// </summary>
	public static float TapOnCharacterAnimationSpeed(bool shouldBeVisible) {
		return 1e4f;
	}
	
	public static bool NewBestShouldBeVisible() {
		return Score.Instance.shouldShowNewBest;
	}

	/// <summary>
	/// Reads the same timestamp as the button hold in UpdateEndGameButtons, with a 2-second window
	/// instead of 2.25.
	/// </summary>
	public static bool CoinsEarnedFromAdShouldBeVisible() {
		return earnedCoinAdCoinsAtTime >= 0 && Game.unscaledTime - earnedCoinAdCoinsAtTime < 2;
	}
	
	public static bool UnpauseShouldBeVisible() {
		return Game.Instance.IsPaused;
	}
	
	public static bool PauseShouldBeVisible() {
		return Game.Instance.CanPause;
	}

	public void LeaderboardsPressed() {
		if (!Game.IsDemo) {
			Leaderboards.ShowUI();
		}
	}

	public void StartQuickMatch() {
		SteppyChallenges.StartQuickMatch(World.Instance);
	}
	
	public void RestorePurchases() {
		Inventory.Instance.RestorePurchases();
	}
	
	public void PrivacyPolicyPressed() {
		Application.OpenURL("https://www.iubenda.com/privacy-policy/7823579");
	}
	
	/// <summary>
	/// Two specific handles also set an unlock inventory item to 1 before the profile page opens.
	/// Nothing happens in a demo.
	/// </summary>
	public void FollowOnTwitter(string handle) {
		if (Game.IsDemo) {
			return;
		}
		if (handle == "dev_handle_one") {
			Inventory.Instance.GetItem("unlock.devone", 0).Value = 1;
		}
		if (handle == "dev_handle_two") {
			Inventory.Instance.GetItem("unlock.devtwo", 0).Value = 1;
		}
		Application.OpenURL("https://twitter.com/"+handle);
	}

	public int currentReviveScoreCost { get { return GetReviveCoinCostForScore(Score.effectiveScore); } }

	/// <summary>
	/// The cost is 40 coins plus 20 for each full 50 points above 100. Example: score 260 gives 160
	/// / 50 = 3, so 100 coins; any score up to 149 costs 40.
	/// </summary>
	public int GetReviveCoinCostForScore(int score) {
		return 40 + 20 * (Mathf.Max(0, score - 100) / 50);
	}
	
	/// <summary>
	/// Zeroing the timer closes the revive menu on the next visibility check and lets the game-over
	/// step proceed.
	/// </summary>
	public void SkipReviveMenuPressed() {
		if (CanPressEndGameButton) {
			reviveMenuTimer = 0;
		}
	}
	
	public void SkipDoubleCoinsMenuPressed() {
		if (CanPressEndGameButton) {
			doubleCoinsMenuTimer = 0;
		}
	}
	
	/// <summary>
	/// Clears the badge menu and resets the select menu's forced index to -1.
	/// </summary>
	public void SkipBadgeUnlockMenuPressed() {
		if (CanPressEndGameButton) {
			shouldShowBadgeMenu = false;
			badgeSelectMenu.overrideIndex = -1;
		}
	}
	
	/// <summary>
	/// Continue acts on the first pending item in this order: revive countdown, double-coins
	/// countdown, upload canvas, restart. Each press while a menu is fully shown takes one second
	/// off its countdown, e.g. 5 seconds becomes 4.
	/// </summary>
	public void ContinueButtonPressed() {
        if (isWatchingAd || hideButtonsAndWatchAd) {
			return;
		}
		
		if (reviveMenuTimer > 0) {
			if (ReviveMenuState != null && ReviveMenuState.visibility >= 1) {
				reviveMenuTimer--;
			}
		} else if (doubleCoinsMenuTimer > 0) {
			if (DoubleCoinsMenuState != null && DoubleCoinsMenuState.visibility >= 1) {
				doubleCoinsMenuTimer--;
			}
		} else if (shouldShowUploadCanvas) {
			if (uploadCanvasInAmount > 0.5f) {
				shouldShowUploadCanvas = false;
				if (gameplayRecorder != null) {
					gameplayRecorder.DontUpload();
				}
			}
		} else if (CanPressEndGameButton && game.HasPlayerDied && specialButtonsInAmount > 0.5f && game.timeSincePlayerLastDied > 0.4f && Game.Instance.IsInGameplay) {
			
			// The first press after a first-time quick-match show only clears that hold;
			// restarting also needs the bottom buttons fully in.
			if (doFirstTimeShowOfQuickMatches) {
				doFirstTimeShowOfQuickMatches = false;
			} else if (bottomButtonsInAmount >= 1) {
				RestartGameOrUnloadChallenge();
			}
		}
	}

	/// <summary>
	/// A loaded challenge is unloaded when it is invalid or already played; otherwise the scene
	/// reloads into gameplay.
	/// </summary>
	public void RestartGameOrUnloadChallenge() {
		SteppyChallenges.ChallengeInfo info = SteppyChallenges.currentChallengeInfo;

		if (game.IsChallengeLoaded && (!info.IsValidChallenge || info.hasPerformedInChallenge)) {
			SteppyChallenges.UnloadChallengeLevel();
		} else {
			game.menuState = MenuState.Gameplay;
			game.ReloadScene();
		}

	}

	public void ShowLimitedOfferPressed() {
		CharacterTurnTable.Instance.startOnFirstMostLockedCharacter = true;
		Game.Instance.IsInCharacterSelect = true;
	}
	
	/// <summary>
	/// Always false in a demo, whatever value was stored.
	/// </summary>
	public bool shouldShowSetReminderMenu {
		get {
			if (Game.IsDemo) {
				return false;
			}
			return shouldShowSetReminderMenuVar;
		}
		set {
			shouldShowSetReminderMenuVar = value;
		}
	}
	
	/// <summary>
	/// Both answers close the menu and store the choice in the inventory's RemindersEnabled.
	/// </summary>
	public void NoToSetReminder() {
		shouldShowSetReminderMenu = false;
		Inventory.Instance.RemindersEnabled.Bool = false;
	}
	
	public void YesToSetReminder() {
		shouldShowSetReminderMenu = false;
		Inventory.Instance.RemindersEnabled.Bool = true;
	}
	
	/// <summary>
	/// Bound in Start to the element named "WinAPrize". It logs the coin balance and opens the
	/// launcher selection.
	/// </summary>
	public void WinAPrizeButtonPressed() {

		if (endGameButtonsFocusser != null) {
			endGameButtonsFocusser.ClearHistoryBeforeNextEnable();
		}

		Dictionary<string, object> eventObjects = new Dictionary<string, object>();
				
		eventObjects.Add("coinsBefore", Inventory.Instance.Coins.Value);		
		Analytics.CustomEvent("prizeMachineOpened", eventObjects);
		
		Game.Instance.IsInLauncherSelect = true;
	}
	
	public GameObject postGameChallengeUI;
	public ChallengePrepareMenu.PlayerUI localChallengePlayerUI;
	public ChallengePrepareMenu.PlayerUI opponentChallengePlayerUI;

	public RectTransform bottomButtons;
	public FocusChildSelectableWhenEnabled endGameButtonsFocusser;
	
	/// <summary>
	/// Opens badge selection on the first badge the player can afford.
	/// </summary>
	public void BuyABadgeButtonPressed() {
		Game.Instance.IsInBadgeSelect = true;
		badgeSelectMenu.showFirstAffordable = true;
	}

	/// <summary>
	/// Marks the button as seen, which stops it flashing unless a world is new, and opens world
	/// selection.
	/// </summary>
	public void ModeSelectButtonPressed() {

		Analytics.CustomEvent("worldSelectButtonPressed", new Dictionary<string, object>{ 
			{ "coins", Inventory.Instance.Coins.Value }
		});

		Inventory.Instance.HasSeenModeSelectButton.Bool = true;
		
		Game.Instance.IsInWorldSelect = true;
	}
}
