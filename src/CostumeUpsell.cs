/*
 * Spawns and runs a stand offering one locked character for purchase. ShowCostumeUpsell checks a
 * chain of conditions, picks a random locked character, places the prefab at a crack near the
 * target checkpoint and records it in the static ActiveInstance. ResetScene either shifts that
 * stand along with the scene or destroys it and tries again. Each Update records the first
 * sighting for pacing, blends between the world button and the zoomed purchase menu, closes the
 * menu after a purchase or death, and destroys the stand once the player is well past it.
 * StartPurchase's callback spawns coins and swaps the displayed character.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

public class CostumeUpsell : MonoBehaviour 
{
	#region Static Members
	
	public static CostumeUpsell ActiveInstance = null;
	
	/// <summary>
	/// A stand from another world, or any stand during a challenge, is destroyed along with its
	/// character. Otherwise the stand and any spawned body move by the same offset so they stay
	/// together. A new stand is attempted only when none remains.
	/// </summary>
	public static void ResetScene(Vector3 offset, bool spawnAtNextCP)
	{
		if(ActiveInstance != null)
		{
			if(ActiveInstance.worldSpawnedIn != Inventory.Instance.SelectedWorldType.Value || Game.Instance.IsChallengeLoaded)
			{
				ActiveInstance.bipedSpawner.DestoryCharacter();
				Utils.DestroyObject(ActiveInstance.gameObject, true);
				ActiveInstance = null;
			}
			else
			{
				ActiveInstance.transform.position += offset;
				
				if(ActiveInstance.bipedSpawner.GetBiPed() != null)
				{
					ActiveInstance.bipedSpawner.GetBiPed().MoveWholeBody(offset);
				}
			}
		}

		if(ActiveInstance == null)
		{
			ShowCostumeUpsell(spawnAtNextCP);
		}
	}
	
	/// <summary>
	/// Each check returns early, most with a log message. The checks cover a demo or challenge,
	/// another stand present, too little distance in this world, fewer than 2 characters unlocked,
	/// the minimum wait since the last sighting, the checkpoint count, a live unlock at the target
	/// distance, or a crack that forbids midground characters.
	/// </summary>
	public static void ShowCostumeUpsell(bool spawnAtNextCP)
	{
		if(Game.IsDemo || Game.Instance.IsChallengeLoaded)
		{
			return;
		}
		
		if(OnesieUpsell.ActiveInstance != null || MissionStand.ActiveInstance != null)
		{
			Debug.Log("Costume Upsell Fail : Something else is in the world.");
			return;
		}
		
		if(World.Instance.DistanceReached.Value < World.Instance.minUpsellDistance)
		{
			Debug.Log("Costume Upsell Fail : Haven't travelled far enough in this world.");
			return;
		}		
		
		if(Inventory.Instance.CharacterUnlockCount.Value < 2)
		{
			Debug.Log("Costume Upsell Fail : Not enough costumes unlocked");
			return;
		}
		
		if(Inventory.Instance.CostumeUpsellLastViewedAtTime.TimeSince < TimeSpan.FromMinutes(World.Instance.costumeUpsellMinWaitTime))
		{
			Debug.Log("Costume Upsell Fail : Not enough time has passed");
			return;
		}
		
		// spawnAtNextCP chooses whether the stand targets the next checkpoint or the last one
		// passed.
		int distanceToCheck = spawnAtNextCP? World.Instance.NextCheckpointDistance : World.Instance.LastCheckpointDistance;
		
		// CostumeUpsellNextCheckpoint is a checkpoint index, and multiplying by checkpointLength
		// turns it into a distance. With an index of 6 and a length of 100, the target distance
		// must be at least 600.
		if(Inventory.Instance.CostumeUpsellNextCheckpoint.Value * World.Instance.checkpointLength > distanceToCheck)
		{
			Debug.Log("Costume Upsell Fail : Haven't passed enough checkpoints.");
			return;
		}
		
		if(Unlockable.HasLiveUnlockAtDistance(distanceToCheck))
		{
			Debug.Log("Costume Upsell Fail : An unlockable is in the next chunk.");
			return;
		}
		
		// resolve our prefab
		GameObject prefab = GlobalReferences.Instance.costumeUpsellPrefab;
		
		// Placement uses the first crack after the target distance's world position, shifted by
		// the prefab's own z and the world's character depth offset.
		Crack charSpawnLocation = Ground.MainPlayerInstance.ClosestCrackAfterPosition(Game.Instance.GetWorldPositionForDistanceReached(distanceToCheck) + prefab.transform.position.z + World.Instance.characterDepthOffset.z); 
		if(charSpawnLocation == null || !charSpawnLocation.allowMidgroundCharacters)
		{
			Debug.Log("Costume Upsell Fail : Pavers are blocking midground characters.");
			return; // character won't fit on crack...
		}
		
		// search for a character we can "purchase"
		List<CharacterProperties> lockedCharacters = new List<CharacterProperties>();
		for(int i = 0; i < CharacterProperties.NumCharacters; i++)
		{
			CharacterProperties props = CharacterProperties.GetCharacterProperties(i);
			// Only characters that have an unlocked combination index of 0, can be unlocked in the
			// launcher, and are not "character.naked" are offered.
			if(props.unlockedCombinationIndex == 0 
			   && props.canBeUnlockedInLauncher 
			   && props.baseProductName.Equals("character.naked") == false)
			{
				lockedCharacters.Add(props);
			}
		}
		
		if(lockedCharacters.Count == 0)
		{
			Debug.Log("Costume Upsell Fail : No more characters to unlock.");
			return; // no characters to get!
		}
		
		// The int overload of Random.Range excludes the upper bound, so any list index can be
		// drawn.
		int charIndex = UnityEngine.Random.Range(0, lockedCharacters.Count);
		
		// got one, now we can create it
		CostumeUpsell upsellInstance = UnityEngine.GameObject.Instantiate(prefab, Game.Instance.rootTransform).GetComponent<CostumeUpsell>();
		// This is assigned before the null check, so a prefab lacking the component leaves
		// ActiveInstance null.
		ActiveInstance = upsellInstance;
		
		if(upsellInstance != null)
		{
			upsellInstance.charToPurchase = lockedCharacters[charIndex];
			upsellInstance.bipedSpawner.characterToCreate = upsellInstance.charToPurchase;
			upsellInstance.bipedSpawner.beFemale = BiPed.Instance.beFemale;
			upsellInstance.gameObject.SetActive(true);
			
			upsellInstance.worldSpawnedIn = Inventory.Instance.SelectedWorldType.Value;
			
			// generic architype
			if(World.Instance.characterStandSmall != null)
			{
				GameObject newStand = UnityEngine.Object.Instantiate(World.Instance.characterStandSmall);
				newStand.transform.parent = upsellInstance.bipedSpawner.transform;
				newStand.transform.localPosition = Vector3.zero;
			}
			
			Vector3 newPos = upsellInstance.transform.position;
			newPos += World.Instance.characterDepthOffset;
			// Only z comes from the crack: its maxPos plus half its length. x and y keep the
			// prefab position plus the depth offset.
			newPos.z = charSpawnLocation.maxPos + charSpawnLocation.length / 2f;
			// The stand's pacing and removal are measured from the checkpoint after its crack.
			upsellInstance.nextCheckPointDistance = World.Instance.GetNextCheckpointAtDistance(charSpawnLocation.DistanceReachedForCrack);
			upsellInstance.transform.position = newPos;
			
			Analytics.CustomEvent("spawnedUpsell", new Dictionary<string, object>
			                      {
				                      { "upsell", "CostumeUpsell" }
			                      });

			Debug.Log("Spawning costume upsell : " + upsellInstance.charToPurchase.baseProductName);
		}
	}
	
	#endregion
	#region Public Members
	
	public Transform zoomedInMenu;
	public Transform feedbackText;
	
	public MeshButton worldButton;
	public FontRenderer worldText;
	
	public FontRenderer limitedOfferTag;
	
	public CanvasGroup gradients;
	public float transitionSpeed = 1.8f;
	
	public MeshButton purchaseButton;
	public GameObject cameraOverride;
    public Transform spawnCoinsFrom;
	
	public SpawnBystanderBiPed bipedSpawner;
	
	#endregion
	#region Private Members

	/// <summary>
	/// The distance of the checkpoint after the stand. Update uses it both to schedule the next
	/// upsell and to decide when to remove this one.
	/// </summary>
	private int nextCheckPointDistance;
	private CharacterProperties charToPurchase;
	
	private float worldButtonInAmount = 0;
	private float menuTransitionAmount = 0.0f;
	/// <summary>
	/// The world type the stand was spawned in. ResetScene destroys the stand once the selected
	/// world no longer matches.
	/// </summary>
	int worldSpawnedIn = -1;

	/// <summary>
	/// Guards the one-time pacing record made the first time the stand becomes visible.
	/// </summary>
	private bool hasBeenSeen = false;

	private Product PackProduct
	{
		get
		{
			return charToPurchase.GetPurchaseProductForLockedCombination(charToPurchase.lockedCombinationIndex);
		}
	}

	private string PriceString
	{
		get
		{
			Product realmoneyProduct = PackProduct;
			if(realmoneyProduct != null)
			{
				return realmoneyProduct.metadata.localizedPriceString;
			}
			
			// Fallback price text used when no store product is found.
			return "0.99";
		}
	}
	
	#endregion
	#region Unity Methods
	
	public void Awake()
	{
		if(zoomedInMenu != null)
		{
			zoomedInMenu.gameObject.SetActive(false);
		}

		if(worldButton != null)
		{
			worldButton.gameObject.SetActive(false);
		}
	}
	
	public void Update()
	{
		bool inMenu = Game.Instance.inGameMenuState == InGameMenuState.CostumeBuy;
		
		// The stand is visible only during live gameplay and while the player's body is within 5
		// units of it along z.
		bool upsellShouldBeVisible = Game.Instance.IsInGameplay && !Game.Instance.HasPlayerDied;
		if(BiPed.Instance == null || Mathf.Abs(transform.position.z - BiPed.InstancePos.z) > 5f)
		{
			upsellShouldBeVisible = false;
		}



		if (upsellShouldBeVisible && hasBeenSeen == false)
		{
			// The first sighting sets the pacing for the next stand. With nextCheckPointDistance
			// 300, checkpointLength 100 and a minimum of 2 more checkpoints, the index is 300 /
			// 100 + 1 = 4 and the stored value is 6. The view time also restarts the wait checked
			// in ShowCostumeUpsell.
			int newCheckPoint = nextCheckPointDistance / World.Instance.checkpointLength + 1;

			Inventory.Instance.CostumeUpsellNextCheckpoint.Value = newCheckPoint + World.Instance.costumeUpsellMinCheckpointsToReach;
			Inventory.Instance.CostumeUpsellLastViewedAtTime.SetToNow();
			hasBeenSeen = true;
		}
		
		// The menu amount follows whether the costume menu is open, and the button amount follows
		// visibility at twice that speed. The gradient alpha targets full only once the menu is
		// fully in, with separate rates passed for its two directions.
		menuTransitionAmount = Utils.MoveUnilateralTowards(menuTransitionAmount, inMenu, Game.unscaledDeltaTime * transitionSpeed);
		worldButtonInAmount = Utils.MoveUnilateralTowards(worldButtonInAmount, upsellShouldBeVisible, Game.unscaledDeltaTime * transitionSpeed * 2);

		gradients.alpha = Utils.MoveUnilateralTowards(gradients.alpha, (menuTransitionAmount >= 1.0f),
		                                              Game.unscaledDeltaTime * transitionSpeed * 2, Game.unscaledDeltaTime * transitionSpeed * 6);
		
		if(cameraOverride != null)
		{
			cameraOverride.SetActive(inMenu);
		}
		
		if(zoomedInMenu != null)
		{
			// The zoomed menu uses the second half of the transition and the world button the
			// first. At 0.75 the menu is at 0.5 and the button at 0; at 0.25 the button is at 0.5
			// and the menu is hidden.
			float inAmount = Mathf.InverseLerp(0.5f, 1.0f, menuTransitionAmount);
			zoomedInMenu.gameObject.SetActive(inAmount > 0.0f);
			zoomedInMenu.localScale = Game.Instance.mainButtons.GetScaleForInAmount(inAmount);
			
			if(inAmount > 0 && purchaseButton != null)
			{
				string priceString = PriceString;
				
				FontRenderer priceText = Utils.GetElementOrDefault<FontRenderer>(purchaseButton.fontRenderers, 0);
				if(priceText != null)
				{
					priceText.SetActualText(priceString);
				}
				
				if(limitedOfferTag != null)
				{
					limitedOfferTag.gameObject.SetActive(charToPurchase.IsLimitedOfferRunningForLockedCombination(charToPurchase.lockedCombinationIndex));
				}
				
				// The shop icon is shown only when there is no price text.
				purchaseButton.icon = Utils.IsNullOrEmpty(priceString) ? GlobalReferences.Instance.UIButtonShopIcon : null;
				purchaseButton.interactable = Inventory.Instance.canInteractWithPurchaseUI;
			}
		}

		if (worldButton != null && worldText != null)
		{
			float worldButtonActiveAmount = Mathf.InverseLerp(0.5f, 0.0f, menuTransitionAmount);
			worldButtonActiveAmount = Mathf.Min(worldButtonActiveAmount, worldButtonInAmount);

			// A fully unlocked character hides the world button.
			if (charToPurchase.isFullyUnlocked)
			{
				worldButtonActiveAmount = 0.0f;
			}

			worldButton.gameObject.SetActive(worldButtonActiveAmount > 0.0f);
			worldButton.transform.localScale = Game.Instance.mainButtons.GetScaleForInAmount(worldButtonActiveAmount);

			worldText.gameObject.SetActive(worldButtonActiveAmount > 0.0f);
			worldText.transform.localScale = Game.Instance.mainButtons.GetScaleForInAmount(worldButtonActiveAmount);
		}
		
		// Checked every frame, so the menu closes as soon as the character is bought or the player
		// dies; another stand's menu is left alone.
		if(inMenu && (charToPurchase.isFullyUnlocked || Game.Instance.HasPlayerDied))
		{
			Game.Instance.ExitInGameMenu();
		}

        // remove costume if we're really far away
        if (Inventory.Instance.DistanceReached >= nextCheckPointDistance + World.Instance.charaterRemoveCPOffset)
        {
            // Removal happens once the player's reached distance passes nextCheckPointDistance
            // plus the world's removal offset.
            bipedSpawner.DestoryCharacter();
            Utils.DestroyObject(gameObject, true);
            ActiveInstance = null;
        }
    }
    
	#endregion
	#region Callbacks
	
	public void WorldButtonPressed()
	{
		// Opening is allowed only when the menu is fully out, and BackPressed closes only when it
		// is fully in, so presses during a transition are ignored.
		if(menuTransitionAmount == 0.0f)
		{
			Game.Instance.ShowInGameMenu(InGameMenuState.CostumeBuy);
		}
	}
	
	public void BackPressed()
	{
		if(menuTransitionAmount == 1.0f)
		{
			Game.Instance.ExitInGameMenu();
		}
	}
	
	public void StartPurchase()
	{
		// The purchase goes through the inventory with the product for the character's locked
		// combination, and PurchaseCallback is passed as the callback.
		Inventory.Instance.PurchaseProduct(PackProduct, PurchaseCallback);
	}	
	
	public void PurchaseCallback()
	{
        // Spawns collected coins at spawnCoinsFrom, then switches the spawner's character to
        // "character.naked" and shows the feedback text.
        Game.Instance.AddCollectedCoins(10, spawnCoinsFrom.position, spawnCoinsFrom.transform.rotation,
            Coin.Destination.CoinCounter_MainMenu, 10, 0.05f);
        
        bipedSpawner.characterToCreate = CharacterProperties.GetCharacterProperties("character.naked");

		feedbackText.gameObject.SetActive(true);
	}

	#endregion
}
