/*
 * Shows a checkpoint marker that lies flat until the player's reached distance passes the distance
 * it stands for, then stands up and plays the checkpoint reward. OnEnable works out
 * DistanceRequired from the ground cracks, hides the marker if it is not the world's last
 * checkpoint for that distance, and prepares the level, goal, checkpoint and collected texts.
 * Update then runs a small state machine on upRightAmount: negative while waiting, rising from 0
 * to 1 after triggering, and 1 once standing. Each enabled marker is kept in the static
 * checkpoints list, sorted by z position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Checkpoint : MonoBehaviour 
{
	public FontRenderer levelFont;
	public FontRenderer checkPointFont;
	public FontRenderer goalFont;
	public FontRenderer collectedFont;
	public Transform rotateTransform;
	
    public GameObject flag;
    public GameObject flagGold;

    public GameObject effects;
    public GameObject effectsGold;
    public AudioClip triggerSound;
    public AudioClip triggerSoundGold;
    
    [NonSerialized]
    public bool isGold;

    /// <summary>
    /// Set in OnEnable and cleared at the end of each Update, so it is true only on the first
    /// Update after enabling. A checkpoint already passed at that moment stands up at once without
    /// paying its rewards again.
    /// </summary>
    bool isFirstUpdate = true;
    /// <summary>
    /// -1 means not yet triggered, values from 0 to 1 drive the tilt animation, and 1 means fully
    /// upright.
    /// </summary>
    float upRightAmount = -1f;

    bool isThereAnUnlockAheadOfMe = false;
    
    public bool IsUpsellSpaceOccupied = false;
    
    [NonSerialized] public int DistanceRequired;
    
    /// <summary>
    /// Running OnDisable before OnEnable resets the animation state and takes this marker out of
    /// the static list. It is then recomputed and added back, so the list never holds it twice.
    /// </summary>
    public void ResetCheckpoint()
    {
    	OnDisable();
    	OnEnable();
    }
    
	void OnEnable()
	{
		IsUpsellSpaceOccupied = false;
		
		isFirstUpdate = true;
		
		// DistanceRequired comes from the reached distance of the crack before the closest crack,
		// when both exist. Otherwise it falls back to converting this object's z position.
		Crack crackBeforeMe = Game.Instance.mainPlayerGround.ClosestCrackBeforePosition(transform.position.z + 0.05f);
		DistanceRequired = 0;
		
		if (crackBeforeMe != null && crackBeforeMe.prevCrack != null)
		{
			DistanceRequired = crackBeforeMe.prevCrack.DistanceReachedForCrack;
		}
		else
		{
			DistanceRequired = Game.Instance.GetDistanceForWorldPosition(transform.position.z + 0.01f);
		}
		
		// Integer division floors to a chunk index. With an illustrative LengthPerChunk of 50, a
		// distance of 1575 gives chunk 31, whose start is 1550.
		int chunk = DistanceRequired / Game.LengthPerChunk;
		
		// checkpoint was saved after this one was spawned for some reason, destroy this one
		if (DistanceRequired != World.Instance.GetLastCheckpointAtDistance(DistanceRequired))
		{
			Debug.Log("Nooo");
			gameObject.SetActive(false);
			return;
		}
		
		if (checkPointFont != null)
		{
			checkPointFont.gameObject.SetActive(false);
			if (World.Instance.everIncreasingCheckpointSize)
			{
				checkPointFont.translationKey = Strings.CheckpointChallengeCheckpointText;
			}
			else
			{
				checkPointFont.translationKey = Strings.Checkpoint;
			}
		}
		
		if (collectedFont != null)
		{
			collectedFont.SetActualText("+{0}");
			collectedFont.gameObject.SetActive(false);
		}
		
		if (goalFont != null)
		{
			int unlockableGain = 0;
			isThereAnUnlockAheadOfMe = false;
			// The gain is written into the goal text whenever an unlock lies ahead. The text is
			// only shown later, and only when the gain is positive.
			if (Unlockable.IsThereAnUnlockAhead(DistanceRequired, out unlockableGain))
			{
				goalFont.numberToInsert = unlockableGain;
				
				if (unlockableGain == 0)
				{
					isThereAnUnlockAheadOfMe = false;
				}
				else if (unlockableGain > 0 )
				{
					isThereAnUnlockAheadOfMe = true;
				}
			}
			
			goalFont.gameObject.SetActive(false);
		}
		
		if (levelFont != null)
		{
			levelFont.gameObject.SetActive(false);
			
			if (Game.Instance.IsChallengeLoaded)
			{
				SteppyChallenges.ChallengeInfo challengeInfo = SteppyChallenges.currentChallengeInfo;
				
				// In a challenge, markers at or before the challenge's starting distance carry the
				// opponent's name. Later markers get empty level text.
				if (DistanceRequired <= challengeInfo.startingDistance)
				{
					// replace the "0" with the opponents name
					if (Utils.IsNotNullOrEmpty(challengeInfo.opponentPlayer.username))
					{
						levelFont.stringToInsert = challengeInfo.opponentPlayer.username;
					}
					else
					{
						levelFont.stringToInsert = Strings.DefaultOpponentPlayerName.Translation;
					}
					
					if (challengeInfo.hasOpponentSetScore)
					{
						levelFont.translationKey = Strings.ChallengeCheckpointReplacement;
					}
					else
					{
						// No set score for some reason
						levelFont.translationKey = Strings.ChallengeCheckpointReplacementSetScore;
					}
				}
				else
				{
					levelFont.SetActualText(string.Empty);
				}
			}
			else if (World.Instance.everIncreasingCheckpointSize)
			{
				// raw sand will overlap us, move it so that it's not possible...
				Utils.SetLocalYPosition(transform, .0625f);
				
				int number = Utils.GetNumberThatIsForSumOfAllNumbersUpToNumber(DistanceRequired);
				levelFont.SetActualText(number.ToString());
			}
			else if (chunk == World.Instance.scoreStartDistance / Game.LengthPerChunk)
			{
				levelFont.translationKey = Strings.Start;
			}
			else
			{
				// Clearing translationKey lets the literal distance text below stand. That
				// distance is rounded down to the start of this marker's chunk.
				levelFont.translationKey = null;
				int length = chunk * Game.LengthPerChunk;
				// Distances from 1000 up are written in kilometres with trailing zeros trimmed.
				// 1550 gives whole 1 and fraction 550, trimmed to 55, so "1.55km". 7010 gives
				// fraction 10 with one leading zero, trimmed to 1, so "7.01km". 2000 has fraction
				// 0 and becomes "2km".
				if (length >= 1000)
				{
					// 1.55km
					// 7.25km
					// 0.331km
						
					int wholePart = length / 1000;
					int fraction = length % 1000;
					// Counted before trimming, so the digits keep their place after the decimal
					// point: a fraction of 10 needs one zero, and 5 needs two.
					int numLeadingZeros = (fraction < 10 ? 2 : (fraction < 100 ? 1 : 0));
						
					// remove 0s from the end, we don't write "wholePart.010km", instead we write "wholePart.01km"
					for (; fraction > 0 && fraction % 10 == 0; fraction /= 10);
						
					string distanceString = wholePart.ToString();
					if (fraction > 0)
					{
						distanceString += ".";
						while (numLeadingZeros-- > 0)
						{
							distanceString += "0";
						}
						distanceString += fraction.ToString();
					}
					distanceString += "km";
					levelFont.SetActualText(distanceString);
				}
				else
				{
					levelFont.SetActualText(length.ToString() + "m");
				}
			}
		}
		
		// Before triggering, the gold flag shows only in ever-increasing worlds. Update later sets
		// the flag from isGold.
		bool isWorldEverIncrease = World.Instance.everIncreasingCheckpointSize;
        flag.SetActive(isWorldEverIncrease == false);
        flagGold.SetActive(isWorldEverIncrease == true);
		
		if (effects != null)
		{
			effects.SetActive(false);
		}
		
		if (effectsGold != null)
		{
			effectsGold.SetActive(false);
		}

        // AddUnique keeps duplicates out of the list. Sorting by z after every insertion keeps it
        // ordered along the track.
        Utils.AddUnique<Checkpoint>(checkpoints, this);
        checkpoints.Sort(delegate (Checkpoint cmp1, Checkpoint cmp2)
        {
            return cmp1.transform.position.z.CompareTo(cmp2.transform.position.z);
        });
	}
	
	void OnDisable()
	{
		upRightAmount = -1f;
    	isFirstUpdate = true;
    	isGold = false;
    	
    	checkpoints.Remove(this);
	}
	
	public void Update()
	{            
        // In the waiting state nothing happens until the inventory's reached distance is at least
        // DistanceRequired. isGold then comes from whether the last level rank is above zero.
        if (upRightAmount < 0f)
        {
        	if(Inventory.Instance.DistanceReached.Value >= DistanceRequired)
        	{
        		isGold = Inventory.Instance.LastLevelRank.Value > 0;
        		
				if(isFirstUpdate)
				{
					// If the checkpoint was already passed when enabled, the marker jumps straight
					// to upright and shows the level and goal text. Coins, sounds and mission
					// counts are skipped.
					upRightAmount = 1f;
				
					if (levelFont != null)
					{
						levelFont.gameObject.SetActive(true);
						// A start time far in the past makes the texts appear already animated in.
						levelFont.animateInStartingAtUnscaledTime = -100f; // fly up like collect score
					}
					
					if (goalFont != null && World.Instance.showCheckpointGoalText && isThereAnUnlockAheadOfMe)
					{
						goalFont.gameObject.SetActive(true);
						goalFont.animateInStartingAtUnscaledTime = -100f; // fly up like collect score
					}
				}
				else
				{
					Inventory.Instance.GamesTotalWhenReachedLastCheckpoint.Value = Inventory.Instance.Games.Value;
					
					// Setting this to 0 moves the state into the tilt animation on the following
					// frames.
					upRightAmount = 0f;
					
					int coinGain = isGold ? World.Instance.checkpointGoldCoinsAmount : World.Instance.checkpointNormalCoinsAmount;
					
					if(World.Instance.everIncreasingCheckpointSize)
					{
						int number = Utils.GetNumberThatIsForSumOfAllNumbersUpToNumber(DistanceRequired);
						// In ever-increasing worlds this amount replaces the normal setting. A
						// number of 7 gives 7 / 3 + 1 = 3 coins, while 30 gives 11, clamped to 10.
						// The coin doubler is applied after the clamp, so the most is 20.
						coinGain = Mathf.Clamp(number / 3 + 1, 1, 10);
					}
					
					if(Game.CoinDoublerOwned)
					{
						coinGain *= 2;
					}

                    Game.Instance.AddCollectedCoin(GetCoinPos(), Quaternion.identity,
                        Coin.Destination.CoinCounter_MainMenu, coinGain, 0.05f, true, true);

					Mission.Instance.OnAction(MissionInfo.ActionType.Coins, coinGain);
					
					float timeToDelayAllCheckpointAnimations = 0;
					
					// Any collected score plus combo score is paid out here, and collectedScore is
					// reset so it counts only once. The +score text is placed at the position
					// returned for the presents, and it pushes the later texts back by 1.3
					// seconds.
					if (World.Instance.scoreType == World.ScoreType.COLLECTED && Score.Instance.collectedScore > 0)
					{ // collected score
						
						int score = Score.Instance.collectedScore + Score.Instance.CollectedComboScore;
						Vector3 newDest = Game.Instance.AddHolidayPresents(score, transform.position + Vector3.down * 0.1f,
						                                                   false, 0.75f, 0.5f);
						Score.Instance.collectedScore = 0;
						
						if (collectedFont != null)
						{
							collectedFont.gameObject.SetActive(true);
							collectedFont.numberToInsert = score;
							collectedFont.transform.position = new Vector3(-1.0f, newDest.y, newDest.z);
							collectedFont.animateInStartingAtUnscaledTime = Game.unscaledTime + 0.15f;
							collectedFont.animateOutStartingAtUnscaledTime = Game.unscaledTime + 0.15f + 1.1f;
							timeToDelayAllCheckpointAnimations += 0.15f + 1.1f + 0.05f;
						}
					}
					
					// With no collected score and a checkpoint text life of 0.4 seconds, the
					// checkpoint text animates in now and out after 2 seconds. The level and goal
					// texts then animate in after 1.8 + 0.4 = 2.2 seconds.
					float checkpointFontLife = 0f;
					
					if (checkPointFont != null)
					{
						checkPointFont.gameObject.SetActive(true);
						checkPointFont.animateInStartingAtUnscaledTime = Game.unscaledTime + timeToDelayAllCheckpointAnimations;
						checkPointFont.animateOutStartingAtUnscaledTime = Game.unscaledTime + 2.0f + timeToDelayAllCheckpointAnimations;
						checkpointFontLife = Mathf.Max(0.4f, checkPointFont.EstimateAnimateTime());
					}
					
					if (levelFont != null)
					{
						levelFont.gameObject.SetActive(true);
						levelFont.animateInStartingAtUnscaledTime = Game.unscaledTime + 1.8f + timeToDelayAllCheckpointAnimations + checkpointFontLife;
					}
					
					if (goalFont != null && World.Instance.showCheckpointGoalText && isThereAnUnlockAheadOfMe)
					{
						goalFont.gameObject.SetActive(true);
						goalFont.animateInStartingAtUnscaledTime = Game.unscaledTime + 1.8f + timeToDelayAllCheckpointAnimations + checkpointFontLife;
					}

					// A world-wide override sound takes priority over the gold and normal clips.
					AudioClip soundToPlay = null;
					if(World.Instance.checkpointCompleteOverrideSound != null)
					{
						soundToPlay = World.Instance.checkpointCompleteOverrideSound;
					}
					else if(isGold)
					{
						soundToPlay = triggerSoundGold;
					}
					else
					{
						soundToPlay = triggerSound;
					}
					
					Utils.PlayUI(soundToPlay);
					
					if (World.Instance.allowSpeedCheckpoints)
					{
						Game.Instance.DoSpeedup();
					}
					
					Mission.Instance.OnAction(MissionInfo.ActionType.Checkpoint);
					Inventory.Instance.CheckpointsInCurrentWorld.Value++;
				}

	        	flag.SetActive(isGold == false);
	        	flagGold.SetActive(isGold == true);
	      	}
        }
        else if (upRightAmount < 1f)
        {
        	// upRightAmount rises 4 per second of unscaled time, so the tilt takes a quarter
        	// second. On reaching 1, the effect object matching isGold is switched on once.
        	upRightAmount += Game.unscaledDeltaTime * 4f;
            if(upRightAmount >= 1f)
            {
                upRightAmount = 1f;
                
                GameObject effectObject = isGold ? effectsGold : effects ;
                if(effectObject != null)
                {
                    effectObject.SetActive(true);
                }
            }
        }
        else if (goalFont != null && World.Instance.showCheckpointGoalText && isThereAnUnlockAheadOfMe && 
		         World.Instance.worldType == WorldType.Halloween)
        { // Halloween checkpoint fonts don't look good on buttons. Move it out of the way...

            // Once upright in Halloween worlds, the goal text slides 0.05 units per frame toward
            // -0.3 while the in-game menu state is not zero, and back to 0 otherwise.
            Utils.SetLocalYPosition(goalFont.transform,
			                      Mathf.MoveTowards(goalFont.transform.localPosition.y,
				                                      (Game.Instance.inGameMenuState == 0 ? 0.0f : -0.3f), 
				                                      0.05f));
        }
		
		// The clamp maps the waiting value -1 to 0. The X angle is -(1 - mapped value) * 90
		// degrees, so the marker is unrotated when Game.GetDistanceForTime returns 1.
		float smoothedUpRightAmount = Mathf.Clamp01(upRightAmount);
		rotateTransform.localRotation = Quaternion.Euler(-(1f - Game.GetDistanceForTime(smoothedUpRightAmount)) * 90f, 0f, 0f);
		   	
	   	isFirstUpdate = false;
	}

    /// <summary>
    /// Coins fly from the active effect object when there is one, and otherwise from the matching
    /// flag.
    /// </summary>
    public Vector3 GetCoinPos()
	{
		if(isGold)
		{
			return (effectsGold != null ? effectsGold.transform.position : flagGold.transform.position );
		}
		else
		{
			return (effects != null ? effects.transform.position : flag.transform.position );
		}
	}	
		
	// static

    public static List<Checkpoint> checkpoints = new List<Checkpoint>();
}
