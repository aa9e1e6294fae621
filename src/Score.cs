/*
 * Tracks the run score and drives the on-screen score counter, the coin counter and the combo
 * pop-up texts. The score property returns either the stored points or, in timed worlds, a value
 * derived from how long the player has been stepping. Raising the stored points also raises the
 * saved best score. GiveCombo and AddStep add points and push share data, and the Show methods
 * spawn short-lived combo texts. LateUpdate blends every counter each frame between its in-game
 * and menu layouts from the camera lerp. It decides when to force the menu layout and resets
 * leftover score before a new run begins stepping.
 */
using System.Collections.Generic;

using UnityEngine;

public class Score : MonoBehaviour
{
    /// <summary>
    /// Resolves through Game's reference rather than a static field of its own.
    /// </summary>
    public static Score Instance
    {
		get { return Game.Instance.score; }
	}

    public bool isNewBest { get; set; }

    /// <summary>
    /// Returns 0 when no BiPed exists.
    /// </summary>
    public float totalGameTime
    {
        get
        {
            BiPed biPed = BiPed.Instance;
            if (biPed != null)
            {
                return biPed.totalTimeAliveStepping;
            }
            return 0f;
        }
    }

    int m_score = 0;
    public int score
    {
        get
        {
			// In timed worlds the score is tenths of a second alive, so 12.34 s gives 123. The
			// setter still writes m_score, but this getter ignores it.
			if (World.Instance.scoreType == World.ScoreType.TIMED)
			{
				return (totalGameTime * 10f).FloorToInt ();
			}

            return m_score;
        }
        set
        {
            // Setting the same value does nothing. The saved best is only raised in non-timed
            // worlds. isNewBest stays false when the best was 0 at the last ResetScore.
            if (m_score != value)
            {
                m_score = value;
                if (World.Instance.scoreType != World.ScoreType.TIMED && m_score > Inventory.Instance.BestScore.Value)
                {
					Inventory.Instance.BestScore.SetMax(m_score);
					if(! bestWasZero)
					{
						isNewBest = true;
					}
                }
                UpdateText();
            }
        }
    }


    int m_collectedScore = 0;
    public int collectedScore
    {
        get
        {
            return m_collectedScore;
        }
        set
        {
            m_collectedScore = value;
        }
    }

    /// <summary>
    /// Stays 0 until the player has started stepping. The revive rule and this class's layout logic
    /// read this instead of score.
    /// </summary>
    public static int effectiveScore
    {
        get
        {
            if (Game.Instance.HasPlayerStartedStepping)
            {
                return Instance.score;
            }
            else
            {
                return 0;
            }
        }
    }

    NumericCounter counter;
    Vector3 defaultCounterScale;

    [System.NonSerialized]
    public List<FontRenderer> spawnedComboTexts = new List<FontRenderer>();

    public FontRenderer comboTextPrefab;
    public Transform comboTextSpawnPos;

    public float comboSoundVolume = 0.75f;

    public PositionInFrontOfCamera cameraPositioner;

    public float finalDistanceInFrontOfCamera = 2f;
    public float finalFontSize = 3f;
    public float normalFontSize = 3f;
    public float finalFontVariation = 1.2f;
    public float finalFontVariationSpeed = 1f;

    public Transform coinCounterTransform;
    public NumericCounter coinCounter;

    public bool bestWasZero = false;
    public FontRenderer bestScoreText;
    public AudioClip[] comboSounds;

    private void UpdateText()
    {

    }

    /// <summary>
    /// The text, the sound and the share update happen only for a positive value, but the value is
    /// still added to the score. The text starts animating out after 2 s and is destroyed after 3.5
    /// s. The sound index is value - 1, so a value of 1 picks the first clip.
    /// </summary>
    public void GiveCombo(int value, int comboNumber, float zPos)
    {
        if (value > 0)
        {
            var currentTime = Game.unscaledTime;
            FontRenderer comboText = Instantiate(comboTextPrefab);
            comboText.translationKey = Strings.Combo;
            comboText.numberToInsert = value;
            comboText.transform.SetLocalZPosition(zPos + comboText.transform.localPosition.z);
            Color c = Game.Instance.GetColorForCombo(comboNumber);
            comboText.color = Color.Lerp(c, Color.white, 0.5f);
            comboText.outlineColor = c * 0.75f;

            comboText.animateInStartingAtUnscaledTime = currentTime;
            comboText.animateOutStartingAtUnscaledTime = currentTime + 2f;

            spawnedComboTexts.Add(comboText);

            Destroy(comboText.gameObject, 3.5f);

            Utils.PlayUI(comboSounds.GetClampedElementOrDefault(value - 1), comboSoundVolume);
        }

        score += value;

        RealtimeScoreSharing.UpdateShareData();
    }

    public void AddStep(int value)
    {
        score += value;

        RealtimeScoreSharing.UpdateShareData();
    }

    /// <summary>
    /// Shows the "faster" text without changing the score. The sound index is comboNumber / 3 - 1
    /// with integer division, so a comboNumber of 9 picks index 2.
    /// </summary>
    public FontRenderer ShowSpeedupComboText(Ground ground, int comboNumber, Vector3 pos)
    {
		var currentTime = Game.unscaledTime;

		FontRenderer comboText = Instantiate(comboTextPrefab);
        comboText.translationKey = Strings.Faster;
        comboText.transform.localPosition += pos;

        // Forces a non-negative per-letter delay for the intro animation.
        comboText.animateInTimePerLetter = comboText.animateInTimePerLetter.Abs();
        Color c = Game.Instance.GetColorForCombo(comboNumber);
        comboText.color = Color.Lerp(c, Color.white, 0.5f);
        comboText.outlineColor = c * 0.75f;
        
        comboText.animateInStartingAtUnscaledTime = currentTime;
		comboText.animateOutStartingAtUnscaledTime = currentTime + 2f;
        
		spawnedComboTexts.Add(comboText);

		Destroy(comboText.gameObject, 3.5f);

        Utils.PlayUI(comboSounds.GetClampedElementOrDefault(comboNumber / 3 - 1), comboSoundVolume);
        return comboText;
    }

    /// <summary>
    /// Adds no points. The colour uses lastCollectedComboNumber * 3 and the sound uses
    /// lastCollectedComboNumber - 1, which matches the speedup text. A combo of 3 gives colour 9
    /// and sound index 2 in both.
    /// </summary>
    public void ShowComboText(Ground ground, int value, Vector3 pos)
    {
		var currentTime = Game.unscaledTime;

		FontRenderer comboText = Instantiate(comboTextPrefab);
        comboText.translationKey = Strings.Combo;
        comboText.numberToInsert = value;
        comboText.transform.position = pos;

		Color c = Game.Instance.GetColorForCombo (ground.lastCollectedComboNumber * 3);
		comboText.color = Color.Lerp (c, Color.white, 0.5f);
		comboText.outlineColor = c * 0.75f;
        
		comboText.animateInStartingAtUnscaledTime = currentTime;
		comboText.animateOutStartingAtUnscaledTime = currentTime + 2f;

		spawnedComboTexts.Add (comboText);

		Destroy(comboText.gameObject, 3.5f);

		Utils.PlayUI (comboSounds.GetClampedElementOrDefault (ground.lastCollectedComboNumber - 1), comboSoundVolume);
    }

    /// <summary>
    /// Twice the last collected combo number, capped at 10. A combo of 3 gives 6, and a combo of 7
    /// gives 10.
    /// </summary>
    public int CollectedComboScore
    {
        get
        {
            return Mathf.Min(Ground.MainPlayerInstance.lastCollectedComboNumber * 2, 10);
        }
    }

	/// <summary>
	/// Records the counter's starting font size and the coin counter's scale; LateUpdate scales
	/// that stored scale by its fade factor. On TV the in-game height is set to 0.43.
	/// </summary>
	void Awake()
    {
        counter = GetComponentInChildren<NumericCounter>();
        normalFontSize = counter.fontSize;
        
        if (cameraPositioner == null)
        {
            cameraPositioner = GetComponentInParent<PositionInFrontOfCamera>();
        }

        m_score = 0;
        UpdateText();

        if (Game.isTV)
        {
            screenPosWhenInGame.y = 0.43f;
        }

		defaultCounterScale = coinCounterTransform.localScale;
	}

	/// <summary>
	/// Clears the fields directly instead of using the score setter, so the saved best is not
	/// touched. It records whether the best was 0 for the new-best check.
	/// </summary>
	public void ResetScore()
	{
		counter.drawZero = false;
        m_score = 0;
        m_collectedScore = 0;
		isNewBest = false;
		bestWasZero = Inventory.Instance.BestScore.Value == 0;
		counter.Reset();
	}

	public float scaleWhenInGame;

	public Vector3 screenPosWhenInGame;
    public Vector3 screenPosWhenInGamePortrait;
    public Vector3 screenPosWhenInMenu;
    /// <summary>
    /// Shrinks to 75% of the in-game scale in challenges or timed worlds.
    /// </summary>
    public float scaleWhenInMenu
    {
        get
        {
            float scale = scaleWhenInGame;
			if (Game.Instance.IsChallengeLoaded || World.Instance.scoreType == World.ScoreType.TIMED)
			{
				scale *= 0.75f;
			}
			return scale;
        }
    }

    public Transform menuFinalPosition;
	public Transform challengeMenuFinalPosition;

	public Transform coinFinalPosition;

    public Transform menuTransform;

    public float coinCounterHeight;
    public float coinCounterOffscreenHeight;
    float coinCounterInAmount = 0f;
    float coinsLastWantedInAtTime = -1000f;

    /// <summary>
    /// Becomes true once more than one unscaled second has passed since death.
    /// </summary>
    public bool shouldPopIntoFinalForm
    {
        get
        {
            return Game.Instance.HasPlayerDied && BiPed.Instance.unscaledTimeSinceDeath > 1f;
        }
    }

    public bool shouldShowNewBest
    {
		get
		{
            return this.isNewBest && Game.Instance.HasPlayerDied && BiPed.Instance.unscaledTimeSinceDeath > 1f;
        }
    }
    public bool hasReachedFullMenuSincePlayerDied { get; private set; }
    /// <summary>
    /// Hidden in challenges. Timed bests are stored in tenths, so 123 is formatted with the values
    /// 12 and 3.
    /// </summary>
    public void UpdateBestScoreText()
    {
        bestScoreText.gameObject.SetActive(Game.Instance.IsChallengeLoaded == false);

        var bestScore = Inventory.Instance.BestScore.Value;
        if(World.Instance.scoreType == World.ScoreType.TIMED)
        {
            bestScoreText.SetActualText(Strings.BestScoreTimed.Formated(bestScore / 10, bestScore % 10));
        }
        else
        {
            bestScoreText.translationKey = Strings.BestScore;
            bestScoreText.numberToInsert = Inventory.Instance.BestScore.Value;
        }
    }

    public void LateUpdate()
	{
        // Destroyed texts read as null. Pruning only removes from the front and stops at the first
        // live entry.
        while (spawnedComboTexts.Count > 0 && spawnedComboTexts[0] == null)
        {
            spawnedComboTexts.RemoveAt(0);
        }


		bool hasPlayerDied = Game.Instance.HasPlayerDied;
		float menuAmount = Game.Instance.currentCameraLerpBetweenInGameAndMenu;
		float finalMenuAmount = menuAmount;
		// While the player is alive with a score, the layout stays fully in-game whatever the
		// camera lerp is.
		if (! hasPlayerDied && effectiveScore > 0)
		{
			finalMenuAmount = 0f;
		}

        // Latched true once the menu is fully reached after death or outside gameplay. It is
        // cleared only when gameplay resumes with the player alive.
        if(hasPlayerDied || Game.Instance.IsInGameplay == false)
        {
            if(finalMenuAmount > 0.999f)
            {
                hasReachedFullMenuSincePlayerDied = true;
            }
        }
        else
        {
            hasReachedFullMenuSincePlayerDied = false;
        }

        bool forceMenu =
            (
                Game.Instance.unscaledTimeSinceReset < 0.4f && Game.Instance.HasPlayerStartedStepping == false //if we're at the menu drawing, but no one has started stepping.
                             ||
                (hasPlayerDied && m_score == 0) //if we just died, but no one has stepped, i.e. we've activated "original mode" and are right at the start of the game.
                             ||
                hasReachedFullMenuSincePlayerDied //after we have reached the full menu, we never go back.
            );

        // When the menu is forced, this fades the counter by the camera lerp. A menuAmount of 0.55
        // gives 0.5, and anything at or below 0.1 gives 0.
        float alphaMul = 1f;
		if (forceMenu)
		{
            cameraPositioner.cameraType = PositionInFrontOfCamera.CameraType.Menu;
            counter.drawZero = true;
			finalMenuAmount = 1f;
            coinCounterInAmount = 0f;
            alphaMul = Mathf.InverseLerp(0.1f, 1f, menuAmount);
        }
        else
        {
            cameraPositioner.cameraType = PositionInFrontOfCamera.CameraType.Main;
            counter.drawZero = false;

			// A run that has not started stepping but still holds points from before is reset
			// here.
			if(Game.Instance.HasPlayerStartedStepping == false && m_score > 0)
			{
				ResetScore();
			}
        }

        // Coins show for 1.5 s after the last frame with transient coins, or while paused, and
        // never while an in-game menu is open.
        if (Game.Instance.totalNumberOfTransientCollectedCoinEntities > 0)
        {
            coinsLastWantedInAtTime = Game.unscaledTime;
        }

        bool shouldShowCoins = Game.unscaledTime - coinsLastWantedInAtTime < 1.5f || Game.Instance.IsPaused;
        if (Game.Instance.inGameMenuState != InGameMenuState.None)
        {
            shouldShowCoins = false;
        }

        // Moves at 2 units per second, so a full slide in or out takes 0.5 s.
        coinCounterInAmount = Mathf.MoveTowards(coinCounterInAmount, shouldShowCoins ? 1f : 0f, Game.unscaledDeltaTime * 2f);
        
		float menuAlignment = 0f;
		Vector3 counterFinalPosition = menuFinalPosition.position;
		bool isChallenge = Game.Instance.IsChallengeLoaded;
		// In challenges the menu target becomes the local player's challenge score position, with
		// the alignment going toward 0.5 instead of 0.
		if (isChallenge && finalMenuAmount > 0f)
		{
			menuAlignment = 0.5f;
			counterFinalPosition = MainButtons.Instance.localChallengePlayerUI.scorePosition.position;
		}

        // The score counter starts centred in-game at 0.5 and moves toward menuAlignment, while
        // the coin counter moves toward 1.
        counter.alignment = Mathf.Lerp(0.5f, menuAlignment, finalMenuAmount);
		coinCounter.alignment = Mathf.Lerp (0.5f, 1f, finalMenuAmount);

        counter.fontSize = Mathf.Lerp(scaleWhenInGame, scaleWhenInMenu, finalMenuAmount) * alphaMul;
		counter.insideColor = isChallenge ? GlobalReferences.Instance.localPlayerTextColor : Color.white;

        {
            // The extra draw is off with no score and 0.075 otherwise. After death it grows toward
            // 1.25 times over the first 0.125 s, eased through GetDistanceForTime.
            if (effectiveScore == 0)
            {
                counter.alsoDrawAtScale = 0f;
            }
            else
            {
                counter.alsoDrawAtScale = 0.075f;
                if (hasPlayerDied)
                {
                    counter.alsoDrawAtScale *= Mathf.Lerp(1f, 1.25f, Game.GetDistanceForTime(Mathf.InverseLerp(0, 0.125f, BiPed.Instance.unscaledTimeSinceDeath)));
                }
            }
        }
        

		Vector3 realInGamePosition = screenPosWhenInGame;
        // Aspect ratios below 0.6 use the portrait in-game position.
        if(Game.aspectRatio < 0.6f)
        {
            realInGamePosition = screenPosWhenInGamePortrait;
        }

        cameraPositioner.offsetFromCamera = Vector3.Lerp(realInGamePosition, screenPosWhenInMenu, finalMenuAmount);
        cameraPositioner.UpdateTransform();

        // Places the coin counter between its offscreen and on-screen heights from
        // coinCounterInAmount, passed through the easing helpers.
        float coinCounterLerp = Mathf.Lerp(coinCounterOffscreenHeight, coinCounterHeight, Utils.LinearInverse(Game.GetDistanceForTimeHalf(Utils.LinearInverse(coinCounterInAmount))));

        // Pushes both counters back by up to 5 times the eased value. The input saturates once
        // anySelectionMenuInAmount reaches 0.5.
        float pushBack = Game.GetDistanceForTimeHalf(Mathf.InverseLerp(0f, 0.5f, Game.Instance.anySelectionMenuInAmount)) * 5f;

        // The menu target is the final position converted into menuTransform's local space and
        // scaled by its localScale. It is blended from the in-game origin by finalMenuAmount.
        transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.Scale(menuTransform.InverseTransformPoint(counterFinalPosition), menuTransform.localScale), finalMenuAmount) - Vector3.forward * pushBack;
        coinCounterTransform.localPosition = Vector3.Lerp(Vector3.up * coinCounterLerp, Vector3.Scale(menuTransform.InverseTransformPoint(coinFinalPosition.position), menuTransform.localScale), finalMenuAmount) - Vector3.forward * pushBack;
        
		// The counter is hidden at the full menu when the menu object is inactive, or once a
		// selection menu is more than 0.7 in. The coin counter follows this below.
		if ((finalMenuAmount >= 1f && menuTransform.gameObject.activeSelf == false) || Game.Instance.anySelectionMenuInAmount > 0.7f)
		{
			counter.fontSize = 0f;
		}

		coinCounterTransform.gameObject.SetActive(counter.fontSize > 0f);
		coinCounterTransform.localScale = defaultCounterScale * alphaMul;

		if (bestScoreText != null)
		{
			// Places the best-score text just right of the counter's drawn width, plus a 0.25 gap,
			// and fades its scale in with menuAmount.
			bestScoreText.transform.SetLocalXPosition(counter.fontSize * counter.lastSetTotalWidth + 0.25f);
			bestScoreText.transform.localScale = Vector3.one * Mathf.InverseLerp(0.1f, 1f, menuAmount);
		}
    }
}
