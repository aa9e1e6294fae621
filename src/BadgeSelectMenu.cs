/*
 * Runs a horizontally scrolling badge picker. Badges are ordered as purchased, then buyable, then
 * locked. A fractional scroll position moves by drag, coasting and snapping, and three
 * instantiated previews are kept around the selected entry. Update does all per-frame work, driven
 * by Game.Instance.badgeSelectMenuAmount, and calls SortBadgeOrder lazily before anything reads
 * badgeResortOrder. AcceptPressed, BackPressed and ScrollToSelectionIndex only change state that
 * the next Update consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class BadgeSelectMenu : MonoBehaviour
{
	public RectTransform					canvas;
	public RectTransform					buttonCanvasOffset;
	public RectTransform					coinCanvasOffset;
	public RectTransform					countCanvasOffset;
	public Vector3							cameraOffset;
	public MeshButton						acceptButton;
	public AudioClip						purchaseSound;
	public float							purchaseSoundVol			= 1.0f;
	public AudioClip						equipSound;
	public float							equipSoundVol				= 0.5f;
	public AudioClip						unequipSound;
	public float							unequipSoundVol				= 0.5f;
	public Transform						leftArrowPos;
	public CharacterTurnTable.ArrowState	leftSetArrowState			= new CharacterTurnTable.ArrowState();
	public Transform						rightArrowPos;
	public CharacterTurnTable.ArrowState	rightSetArrowState			= new CharacterTurnTable.ArrowState();
	public FontRenderer						badgeTitle;
	public FontRenderer						badgeDesc;
	public FontRendererExtended				badgeToGo;
	public FontRenderer						badgeCounter;

	/// <summary>
	/// Maps a display position to an index into CharacterBadgeProperty.Instance.badges;
	/// currentSelectedBadge is a display position in this array.
	/// </summary>
	int[]									badgeResortOrder;
	[NonSerialized]	public bool				showFirstAffordable;
	/// <summary>
	/// Only values above zero take effect, and Update resets it to -1 after one use.
	/// </summary>
	[NonSerialized]	public int				overrideIndex				= -1;
	
	const int								MaxBadgePreviews			= 3;
	/// <summary>
	/// Slot i shows the badge at display position currentSelectedBadge + i - 1, so slot 1 is the
	/// selected badge; BackPressed may append one extra preview.
	/// </summary>
	List<PreviewInfo>						previewObjects				= new List<PreviewInfo>(MaxBadgePreviews);
	/// <summary>
	/// True while the menu is hidden, so the first visible frame re-derives the selection from the
	/// equipped badge.
	/// </summary>
	bool									selectIndexFromSlice		= true;
	int										firstAffordableIndex		= -1;
	public int								maxScrollIndex				=> CharacterBadgeProperty.Instance.badges.Length - 1;
	public int								currentSelectedBadge		{ get; private set; }
	
	public Transform						badgeView;
	public float							m_distanceBetweenBadges;			// With full orthographic size with current aspect ratio.
	/// <summary>
	/// Widens spacing only on aspect ratios above 1, e.g. 2 with aspect 1.5 gives 3, while aspect
	/// 0.75 keeps 2.
	/// </summary>
	public float							distanceBetweenBadges =>
		Mathf.Max(1.0f, Game.aspectRatio) * m_distanceBetweenBadges;
	bool									playEquipSFX;
	bool									playUnequipSFX				= true;
	
	public float							backingZ;
	
	/// <summary>
	/// Offset in badge widths from the selected entry; Update steps the selection whenever it
	/// rounds away from zero and subtracts the step.
	/// </summary>
	public float							listPosition				{ get; private set; }					// This is the real list position, used to make sure the ui updates smoothly
	float[]									velocities					= new float[4];							// Last 4 velocity used
	/// <summary>
	/// Decay rate per 1/120 s step, about -0.0513; a coasting velocity v travels -v/frictionLog in
	/// total, e.g. 0.1 covers about 1.95 positions.
	/// </summary>
	static float							frictionLog					= Mathf.Log(0.95f);
	const float								e							= (float)Math.E;
	public float							minVelocityThreshold		= 0.2f;
	bool									inputWasOn;
	bool									inputTaken;
	
	bool									lastMoveWasFromDrag;
	float									totalMouseMoveDistance;
	Vector3									previousMousePosition;
	Vector3									startTouchPos;
	float									listPositionWhenTouchingStarted;
	float									velocity;

	/// <summary>
	/// Frame-rate independent per-60 Hz factor, e.g. 0.9 at 30 fps gives 0.81.
	/// </summary>
	static float							GetFrictionForDt(float friction) => Mathf.Pow(friction, Time.deltaTime * 60.0f);

	public Vector3							desiredCameraPosition =>
		CharacterTurnTable.Instance.desiredCameraPosition + cameraOffset;
	
	public Vector3							desiredCameraLookat =>
		CharacterTurnTable.Instance.desiredCameraLookat + cameraOffset;

	float									flashBadgeTimer;
	float									delayForZoomOut				= 1.0f;
	
	/// <summary>
	/// True during the first half of each second of flashBadgeTimer.
	/// </summary>
	public bool								shouldFlashBadge			=> (flashBadgeTimer % 1f) <= (0.5f);

	/// <summary>
	/// Index of the equipped badge in the badges array, read from the body slice; reads 0 without a
	/// body slice or for negative values, and writes are dropped without one.
	/// </summary>
	public int								selectedSliceBadgeIndex {
		get {
			var body = CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Body);
			return body == null ? 0 : Utils.Max(body.properties.characterProperties.selectedBadgeItem.Value, 0);
		}
		set {
			var body = CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Body);
			if (body != null) {
				body.properties.characterProperties.selectedBadgeItem.Value = value;
			}
		}
	}

	/// <summary>
	/// IsLocked is tested first, so a locked badge sorts last even if purchased. For example,
	/// badges [purchased, locked, buyable, purchased] give order [0,3,2,1] and firstAffordableIndex
	/// 2.
	/// </summary>
	public void SortBadgeOrder() {
		var owned = new List<int>();
		var locked = new List<int>();
		var purchased = new List<int>();

		badgeResortOrder = new int[CharacterBadgeProperty.Instance.badges.Length];
		for (var i = 0; i < CharacterBadgeProperty.Instance.badges.Length; i++) {
			var info = CharacterBadgeProperty.Instance.badges[i];
			if (info.IsLocked()) {
				locked.Add(i);
			}
			else if (info.IsPurchased()) {
				purchased.Add(i);
			}
			else {
				owned.Add(i);
			}
		}
		
		purchased.CopyTo(badgeResortOrder, 0);
		firstAffordableIndex = purchased.Count;
		owned.CopyTo(badgeResortOrder, purchased.Count);
		locked.CopyTo(badgeResortOrder, purchased.Count + owned.Count);

		currentSelectedBadge = Array.FindIndex(badgeResortOrder, x => x == selectedSliceBadgeIndex);
		// A change of zero removes nothing and only builds missing slots; from empty it yields
		// previews for positions current-1, current and current+1.
		AdjustPreviewObjects(0);

		// With 10 badges of which 4 are purchased, the counter reads "3/9".
		Inventory.Instance.BadgeCount.Value = purchased.Count - 1;	// -1 because the first badge is free.
		badgeCounter.SetActualText(
			$"{Inventory.Instance.BadgeCount.Value}/{CharacterBadgeProperty.Instance.badges.Length - 1}");
	}

	public void Awake() {
		// Lets badgeToGo print distances through the "k" format.
		badgeToGo.formatProvider = new DistanceFormatProvider();

		Utils.GetOrCreateComponent<BadgeMenuSelectable>(acceptButton.transform);
	}

	/// <summary>
	/// Order matters: animation amounts, then input sampling, then scroll physics, then selection
	/// stepping, then placement of previews and text.
	/// </summary>
	public void Update() {
		if (badgeResortOrder == null) {
			SortBadgeOrder();
		}

		// After a purchase delayForZoomOut runs from -1 to 0, so its absolute value pulls the
		// buttons out before the menu itself leaves.
		var characterSelectToAmount = Mathf.InverseLerp(0.25f, 1f, Mathf.Min(
			Game.Instance.badgeSelectMenuAmount, Mathf.Abs(delayForZoomOut)));
		// Both anchors move together one unit apart, so the panel keeps its height and only shifts
		// vertically.
		buttonCanvasOffset.anchorMin = new Vector2(0, Game.GetDistanceForTimeHalfInverted(characterSelectToAmount) - 1f);
		buttonCanvasOffset.anchorMax = new Vector2(1, Game.GetDistanceForTimeHalfInverted(characterSelectToAmount));

		// Maps menu amount 0.25..1 onto 0..1, e.g. 0.625 gives 0.5, ignoring the purchase delay.
		var amount = characterSelectToAmount = Mathf.InverseLerp(0.25f, 1f, Game.Instance.badgeSelectMenuAmount);
		canvas.gameObject.SetActive(amount > 0);
		
		var normalizedTime = Game.GetDistanceForTimeHalfInverted(amount);
		var normalizedInvTime = 1f - normalizedTime;
		// Coin and count panels slide out to opposite sides, reaching x offsets of ±4.5 when fully
		// hidden.
		coinCanvasOffset.anchoredPosition = new Vector2(normalizedInvTime * 4.5f, -0.75f + normalizedInvTime * 2.25f);
		countCanvasOffset.anchoredPosition = new Vector2(normalizedInvTime * -4.5f, -0.75f + normalizedInvTime * 2.25f);
		
		if (amount == 0) {
			delayForZoomOut = 1f;
			// Equip sound requested by AcceptPressed plays only once the menu is fully gone.
			if (playEquipSFX) {
				Utils.PlayUI(equipSound, equipSoundVol);
				playEquipSFX = false;
			}
		} else if (delayForZoomOut < 0f) {
			// Counts up at 2 per second, so character select returns 0.5 s after a purchase.
			delayForZoomOut += Game.unscaledDeltaTime * 2f;
			if (delayForZoomOut >= 0f) {
				Game.Instance.IsInCharacterSelect = true;
				delayForZoomOut = 0f;
			}
		}

		if (playUnequipSFX) {
			// Armed while in character select; on the first visible badge-select frame it plays
			// once if a non-zero badge index is equipped.
			if (amount > 0 && Game.Instance.IsInBadgeSelect) {
				if (selectedSliceBadgeIndex != 0) {
					Utils.PlayUI(unequipSound, unequipSoundVol);
				}
				playUnequipSFX = false;
			}
		}
		else {
			playUnequipSFX = Game.Instance.IsInCharacterSelect;
		}
		
		var isFullyIn = amount == 1;
		
		// Input handling
		var screenPos = Input.mousePosition;
		// Pointer clamped to the screen and normalised to 0..1.
		screenPos.x = Mathf.Clamp(screenPos.x, 0, Screen.width - 1) / Screen.width;
		screenPos.y = Mathf.Clamp(screenPos.y, 0, Screen.height - 1) / Screen.height;

		// Find world pos
		var touchPosition = Vector3.zero;

		// Input counts only when held, in badge select and with the menu fully in.
		var inputOn = Game.Instance.IsInputHeld && Game.Instance.IsInBadgeSelect && isFullyIn;
		if (inputOn) {
			Plane plane = new Plane();
			plane.SetNormalAndPosition(Vector3.forward, badgeView.position);

			var clickRay = Camera.main.ViewportPointToRay(new Vector3(screenPos.x, screenPos.y, 0.0f));

			var dist = 0.0f;
			if (plane.Raycast(clickRay, out dist)) {
				touchPosition = clickRay.GetPoint(dist);
				// Converts world x to badge-width units so it can be added to listPosition; a
				// missed ray leaves zero.
				touchPosition.x = -touchPosition.x / distanceBetweenBadges;
			}
		}

		var inputJustTriggered = inputOn && !inputWasOn;
		var inputJustReleased = !inputOn && inputWasOn;

		inputWasOn = inputOn;

		// Input pressed
		if (inputJustTriggered) {
			startTouchPos = touchPosition;
			totalMouseMoveDistance = 0.0f;
			previousMousePosition = screenPos;
		}

		// Input held
		if (inputOn) {
			totalMouseMoveDistance += (screenPos - previousMousePosition).magnitude;
			previousMousePosition = screenPos;
			if (!inputTaken) {
				// A press becomes a drag after the pointer travels more than 1/32 of the screen.
				// It is also taken at once when pressed while a previous fling still has over
				// 0.0125 positions left to coast, which catches the moving list.
				if (totalMouseMoveDistance > 0.03125f || (inputJustTriggered && lastMoveWasFromDrag &&
				                                          Utils.Abs(velocity * (1f / frictionLog)) > 0.0125f)) {
					velocity = 0f;
					for (int i = 0; i < velocities.Length; ++i) {
						velocities[i] = 0f;
					}
					// Anchors the drag at the current position so the list does not jump when the
					// drag starts.
					listPositionWhenTouchingStarted = listPosition;
					inputTaken = true;
				}
			}
		}

		// Frame time in 1/120 s steps, e.g. 2 at 60 fps.
		var fDt = Time.deltaTime * 120f;
		// Update Position
		if (inputOn && inputTaken) {
			var initialListPosition = listPosition;
			// Keeps 0.6 of the old position per step, so at 60 fps the list moves 64% of the way
			// to the finger.
			listPosition = Mathf.Lerp(listPositionWhenTouchingStarted + (startTouchPos.x - touchPosition.x), listPosition,
				Mathf.Pow(0.6f, fDt));

			velocity = (listPosition - initialListPosition) / fDt;

			velocities[0] = velocity;
			// velocities[0] and [1] end up holding the new sample and [2], [3] the older ones, so
			// the sum over this loop divided by four averages the last four samples.
			for (var i = velocities.Length - 1; i >= 1; i--) {
				velocity += velocities[i];
				velocities[i] = velocities[i - 1];
			}

			velocity /= velocities.Length;
		}
		else {
			// Input release
			if (inputJustReleased) {
				// Find where the list will land
				var willLandAt = listPosition - velocity * (1f / frictionLog);

				var roundedWillLandAt = Mathf.RoundToInt(willLandAt);
				if (inputTaken && roundedWillLandAt == 0 &&
				    Mathf.Abs(velocity) > minVelocityThreshold / Mathf.Max(1f, Game.aspectRatio))
					roundedWillLandAt = (int)Mathf.Sign(velocity);

				lastMoveWasFromDrag = inputTaken;

				// A release that never became a drag is a tap: the right quarter steps forward,
				// the left quarter steps back.
				if (inputTaken)
					inputTaken = false;
				else if (previousMousePosition.x > 0.75f)
					roundedWillLandAt += 1;
				else if (previousMousePosition.x < 0.25f)
					roundedWillLandAt -= 1;

				// Chosen so the coasting distance -velocity/frictionLog equals roundedWillLandAt -
				// listPosition, landing exactly on the target.
				velocity = (listPosition - roundedWillLandAt) * frictionLog;
			}

			// Closed-form integral of velocity·e^(frictionLog·t) over this frame, so coasting
			// distance does not depend on frame rate.
			listPosition += velocity * (Mathf.Pow(e, frictionLog * fDt) / frictionLog - 1f / frictionLog);
			velocity *= Mathf.Pow(e, frictionLog * fDt);

			// Hit ground
			if (Utils.IsAbout(velocity, 0f, 0.001f))
				listPosition *= GetFrictionForDt(0.9f);
		}

		// Move the list if the position rounds away from 0
		var moveList = Utils.RoundToInt(listPosition);

		if (selectIndexFromSlice && amount > 0f) {
			moveList = 0;
			
			// Selection is re-derived from the first affordable badge, the override or the
			// equipped badge, and the scroll step is discarded.
			if (showFirstAffordable) {
				currentSelectedBadge = firstAffordableIndex;
				showFirstAffordable = false;
			}
			else {
				int idx = overrideIndex > 0 ? overrideIndex : selectedSliceBadgeIndex;
				currentSelectedBadge = Array.FindIndex(badgeResortOrder, b => b == idx);
			}

			overrideIndex = -1;
		
			// A change of ±3 discards up to three existing previews and builds fresh ones around
			// the new selection.
			AdjustPreviewObjects(currentSelectedBadge == 0 ? -MaxBadgePreviews : MaxBadgePreviews);
			selectIndexFromSlice = false;
		}
		else selectIndexFromSlice = amount <= 0f;

		if (moveList != 0) {
			var old = currentSelectedBadge;
			// Clamping can shrink the step to zero at either end of the list.
			currentSelectedBadge =
				Mathf.Clamp(currentSelectedBadge + moveList, 0, CharacterBadgeProperty.Instance.badges.Length - 1);
			moveList = currentSelectedBadge - old;
			// The actual step is subtracted from both the position and the drag anchor, so the
			// view stays continuous, e.g. 1.3 at entry 4 becomes 0.3 at entry 5.
			listPosition -= moveList;
			listPositionWhenTouchingStarted -= moveList;
			// At a list end the step is zero, so this keeps the list within half a badge of the
			// end and halves velocity.
			listPosition = Mathf.Clamp(listPosition, -0.5f, 0.5f);

			if (moveList == 0)
				velocity *= 0.5f;
			else {
				AdjustPreviewObjects(moveList);

				// Sfx tick
				Utils.PlayUI(Game.Instance.characterTurnTable.tickSound, 0.75f);
			}
		}

		if (Utils.IsAbout(listPosition, 0f, 0.001f) && isFullyIn) {
			flashBadgeTimer += Game.unscaledDeltaTime;
		}
		else {
			// 0.9 keeps shouldFlashBadge false, so the first flash starts 0.1 s after the list
			// settles.
			flashBadgeTimer = 0.9f;
		}
		
		// Animate things
		if (Game.Instance.badgeSelectMenuAmount > 0f) {
			// Update position of preview objects.
			for (var i = 0; i < previewObjects.Count; i++) {
				var info = previewObjects[i];
				if (info.badge == null) continue;

				if (CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Body) is BodySlice body) {
					var badgeTrans = body.FindBadge();
					if (badgeTrans != null) {
						Vector3 wantedPos = Vector3.zero;
						Quaternion wantedRot = badgeView.rotation;
						var wantedScale = Vector3.one;
						// Slot 1 is centred, slot 0 sits one spacing to one side and slot 2 one
						// spacing to the other.
						var offset = i - 1;
						var wantedLayer = Layers.UI;
						var pos = badgeView.position + Vector3.right * (listPosition - offset) * distanceBetweenBadges;

						// Previews added by BackPressed sit on the body badge and change scale as
						// the menu closes.
						if (info.scaleInOnBody) {
							wantedLayer = Layers.Player;
							wantedPos = badgeTrans.position;
							wantedRot = badgeTrans.rotation;
							wantedScale *= Game.GetDistanceForTimeHalfInverted(1f - amount);
						} else if (offset == 0 && info.info.badgeType != CharacterBadgeProperty.BadgeType.EMPTY &&
						           !info.slideOffWithMenu) {
							// The selected badge travels between the body badge and the list as
							// the menu opens, and switches to the Player layer once nearly closed.
							wantedPos = Vector3.Lerp(badgeTrans.position,  pos, normalizedTime);
							wantedRot = Quaternion.Slerp(badgeTrans.rotation, wantedRot, normalizedTime);

							if (normalizedTime < 0.01f) wantedLayer = Layers.Player;
						} else {
							wantedPos = pos;
							// Every other preview rises in from 3 units below.
							wantedPos.y -= 3f * (1f-normalizedTime);
						}

						wantedLayer.ApplyToObject(info.badge, true);
						info.badge.transform.position = wantedPos;
						info.badge.transform.rotation = wantedRot;
						info.badge.transform.localScale = wantedScale;
						// Only the centred preview flashes.
						info.SetColour(shouldFlashBadge && offset == 0);
					}
				}
			}

			var setupText = amount > 0f;

			// Text is left unchanged once badge select is left and the selection menus are under
			// 0.75 in.
			if (!Game.Instance.IsInBadgeSelect && Game.Instance.anySelectionMenuInAmount < 0.75f) setupText = false;

			if (setupText) {
				var badge = CharacterBadgeProperty.Instance.badges[badgeResortOrder[currentSelectedBadge]];
				badgeTitle.translationKey = badge.title;
				// Only show the description if it has text
				badgeDesc.gameObject.SetActive(Utils.IsNotNullOrEmpty(badge.description.Translation));
				badgeDesc.translationKey = badge.description;
				badgeToGo.gameObject.SetActive(false);
				
				bool canAcceptBadge;
				// Locked badges show lock text, plus progress text once their world is unlocked;
				// buyable badges enable the button only with enough coins, and it flashes with the
				// badge.
				if (badge.IsLocked()) {
					acceptButton.icon = GlobalReferences.Instance.UIButtonLockedIcon;
					badgeDesc.gameObject.SetActive(true);
					badgeDesc.translationKey = badge.locked;

					if (badge.WorldIsUnlocked) {
						badgeToGo.gameObject.SetActive(true);
						badgeToGo.translationKey = badge.remainDesc;
						badgeToGo.objectToInsert = badge.RemainingToUnlock;
					}

					canAcceptBadge = false;
					acceptButton.invertColours = false;
				} else if(badge.IsPurchased()) {
					acceptButton.icon = GlobalReferences.Instance.UIButtonTickIcon;
					canAcceptBadge = true;
					acceptButton.invertColours = false;
				} else {
					acceptButton.icon = badge.CostIcon;
					if (Inventory.Instance.Coins.Value >= badge.Cost) {
						canAcceptBadge = true;
						acceptButton.invertColours = shouldFlashBadge;
					}
					else {
						canAcceptBadge = false;
						acceptButton.invertColours = false;
					}
				}
				
				acceptButton.interactable = canAcceptBadge;
				
				// Draw arrow indicators
				leftSetArrowState.UpdateAndDrawArrow(leftArrowPos.position, 
					inputOn && !inputTaken && screenPos.x < 0.25f, true,
					true, CharacterTurnTable.Instance.setArrowScale, currentSelectedBadge == 0, false);
				rightSetArrowState.UpdateAndDrawArrow(rightArrowPos.position,
					inputOn && !inputTaken && screenPos.x > 0.75f, false,
					true, CharacterTurnTable.Instance.setArrowScale, currentSelectedBadge == CharacterBadgeProperty.Instance.badges.Length - 1, false);
			}
		}
		else {
			// The menu is fully gone, so every preview instance is destroyed.
			while (previewObjects.Count > 0) {
				previewObjects[0].Clear();
				previewObjects.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Display position the current coast would settle on, e.g. entry 3 at position 0.2 with
	/// velocity -0.05 gives 3 + round(-0.775) = 2.
	/// </summary>
	public int willLandAtIndex =>
		Mathf.Clamp(currentSelectedBadge + Mathf.RoundToInt(
						listPosition - velocity * (1f / frictionLog)), 0, maxScrollIndex);
	
	public void BackPressed() {
		Game.Instance.IsInCharacterSelect = true;
		// If the browsed badge differs from the equipped one, its previews slide off and a preview
		// of the equipped badge scales onto the body.
		var equippedIndex = Array.IndexOf(badgeResortOrder, selectedSliceBadgeIndex);
		if (equippedIndex != currentSelectedBadge) {
			for (var i = 0; i < previewObjects.Count; i++) {
				var info = previewObjects[i];
				info.slideOffWithMenu = true;
				// PreviewInfo is a struct, so the changed copy must be written back.
				previewObjects[i] = info;
			}

			var equippedBadge = CharacterBadgeProperty.Instance.badges.GetElementOrDefault(
				badgeResortOrder.GetClampedElementOrDefault(equippedIndex));
			// A RANDOM badge is replaced by the badge actually loaded on the body.
			if (equippedBadge.badgeType == CharacterBadgeProperty.BadgeType.RANDOM) {
				if (CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Body) is BodySlice body) {
					var badgeTrans = body.FindBadge();
					if (badgeTrans != null) {
						var badge = badgeTrans.GetComponentInChildren<CharacterBadge>();
						if (badge != null) {
							equippedBadge = badge.currentLoadedBadgeInfo;
						}
					}
				}
			}

			// Create preview for equipped badge only for the default badge type
			if (equippedBadge.badgeType != default(CharacterBadgeProperty.BadgeType)) return;
			var preview = CreateBadgePreview(equippedBadge);
			preview.scaleInOnBody = true;
			Layers.Player.ApplyToObject(preview.badge, true);
			previewObjects.Add(preview);
		}
	}
	
	public void AcceptPressed() {
		var idx = badgeResortOrder[currentSelectedBadge];
		var badge = CharacterBadgeProperty.Instance.badges[idx];
		// Purchase badge if not yet purchased
		if (!badge.IsPurchased()) {
			// After a purchase, character select is delayed by delayForZoomOut and the equip sound
			// waits until the menu hides.
			if (Inventory.Instance.Coins.Value >= badge.Cost) {
				badge.PurchaseBadge();
				Inventory.Instance.BadgeCount.Value++;
				delayForZoomOut = -1f;
				Utils.PlayUI(purchaseSound, purchaseSoundVol);
				playEquipSFX = true;
			}
		} else if (!badge.IsLocked()) {
			Game.Instance.IsInCharacterSelect = true;
			// No equip sound for the EMPTY badge.
			playEquipSFX = badge.badgeType != CharacterBadgeProperty.BadgeType.EMPTY;
		}
		
		// Wear it!
		selectedSliceBadgeIndex = idx;
	}

	public void ScrollToSelectionIndex(int selection) {
		var change = selection - currentSelectedBadge;
		lastMoveWasFromDrag = false;
		inputTaken = false;
		// Same coasting rule as a release, so the list lands exactly `change` entries away.
		velocity = (listPosition - change) * frictionLog;
	}

	/// <summary>
	/// Keeps previews aligned with currentSelectedBadge. Positive change drops that many from the
	/// front and appends at the back, e.g. moving 4→5 drops 3 and adds 6. Negative change drops
	/// from the back and inserts at the front.
	/// </summary>
	void AdjustPreviewObjects(int change) {
		// Positive change = forward
		if (change > 0) {
			while (change != 0 && previewObjects.Count > 0) {
				previewObjects[0].Clear();
				previewObjects.RemoveAt(0);
				change--;
			}

			for (var i = 0; i < MaxBadgePreviews; i++) {
				if (previewObjects.Count <= i) {
					previewObjects.Add(CreateBadgePreview(currentSelectedBadge + (i - 1)));
				}
			}
		}
		else {
			while (change != 0 && previewObjects.Count > 0) {
				previewObjects[previewObjects.Count - 1].Clear();
				previewObjects.RemoveAt(previewObjects.Count - 1);
				change++;
			}

			// Go backwards
			for (var i = MaxBadgePreviews - 1; i >= 0; i--) {
				if (previewObjects.Count <= MaxBadgePreviews - 1 - i) {
					previewObjects.Insert(0, CreateBadgePreview(currentSelectedBadge + (i - 1)));
				}
			}
		}
	}

	PreviewInfo CreateBadgePreview(int idx) {
		if (idx >= 0 && idx < CharacterBadgeProperty.Instance.badges.Length) {
			return CreateBadgePreview(CharacterBadgeProperty.Instance.badges.GetElementOrDefault(badgeResortOrder[idx]));
		}

		// Positions outside the list get an empty preview with no badge, which Update skips.
		return new PreviewInfo { badge = null, trackers = new List<BadgeMaterialTracker>() };
	}

	/// <summary>
	/// Records each mesh's materials; for unpurchased badges it also stores grey versions, and
	/// otherwise alternate stays all null because SetColour then uses the originals.
	/// </summary>
	PreviewInfo CreateBadgePreview(CharacterBadgeProperty.BadgeInfo info) {
		var preview = new PreviewInfo {badge = null, trackers = new List<BadgeMaterialTracker>()};
		preview.info = info;
		if (preview.info.prefab != null) {
			preview.badge = Instantiate(preview.info.prefab);
			preview.badge.transform.SetParent(Game.Instance.rootTransform);
			Layers.UI.ApplyToObject(preview.badge, true);

			var meshes = preview.badge.GetComponentsInChildren<MeshRenderer>();
			foreach (var mesh in meshes) {
				var tracker = new BadgeMaterialTracker {
					mesh = mesh,
					materials = mesh.materials,
					alternate = new Material[mesh.materials.Length]
				};
				if (!preview.info.IsPurchased()) {
					for (var i = 0; i < tracker.materials.Length; i++) {
						tracker.alternate[i] = CharacterSlice.GetGreyVersionOfMaterial(tracker.materials[i]);
					}
				}

				preview.trackers.Add(tracker);
			}
		}

		return preview;
	}
	
	private struct PreviewInfo {
		public CharacterBadgeProperty.BadgeInfo	info;

		public GameObject						badge;
		public List<BadgeMaterialTracker>		trackers;
		public bool								slideOffWithMenu;
		public bool								scaleInOnBody;

		/// <summary>
		/// Destroys the instance and empties the trackers list, which every copy of this struct
		/// shares.
		/// </summary>
		public void Clear() {
			if (badge != null) {
				Utils.DestroyObject(badge, true);
			}

			trackers.Clear();
		}

		public void SetColour(bool shouldFlash) {
			// Shows full colour when purchased, or for an unlocked affordable badge during a
			// flash; otherwise grey.
			if (info.IsPurchased() || (shouldFlash && !info.IsLocked() && info.CanAfford())) {
				for (int i = 0; i < trackers.Count; i++) {
					trackers[i].mesh.materials = trackers[i].materials;
				}
			} else {
				for (int i = 0; i < trackers.Count; i++) {
					trackers[i].mesh.materials = trackers[i].alternate;
				}
			}
		}
	}
}

public class DistanceFormatProvider : IFormatProvider, ICustomFormatter 
{
    public object GetFormat(Type formatType)
    {
        // Returns itself only for ICustomFormatter, so formatting calls reach Format.
        return formatType == typeof(ICustomFormatter) ? this : null;
    }

    public string Format(string format, object arg, IFormatProvider formatProvider) {
        // Any argument other than int is formatted normally with the current culture.
        if (arg.GetType() != typeof(int)) {
            return arg is IFormattable
                ? ((IFormattable)arg).ToString(format, System.Globalization.CultureInfo.CurrentCulture)
                : arg.ToString();
        }
		
        // Distance
        if (Utils.IsNotNullOrEmpty(format) && format.Equals("k")) {
            var distance = (int)arg;
            // Only int with format "k": 999 → "999m", 2345 → "2.3km" (decimal truncated), 12050 →
            // "12km".
            if (distance < 1000) {
                return $"{arg}m";
            } else {
                var km = distance / 1000;
                var dec = (distance - km * 1000) / 100;
                return dec == 0
                    ? String.Format("{0}km", km)
                    : String.Format("{0}.{1}km", km, dec);
            }
        }

        return arg.ToString();
    }
}
