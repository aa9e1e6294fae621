/**
 * OnesieUpsell.cs
 * Controls for onesie and holiday costume upsells.
 */

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Random = UnityEngine.Random;

/*
 * Class 	: OnesieUpsell
 * Params	: None
 * Func		: Manages the onesie style's upsell
 */
public class OnesieUpsell : MonoBehaviour
{
	/// <summary>
	/// Holds the one live, cloned upsell. CanSpawn sets it on the clone, and OnDestroy clears it
	/// only when the destroyed object is that same clone.
	/// </summary>
	public static OnesieUpsell ActiveInstance = null;
	const bool PreferHalloween = false;
	const bool PreferHoliday = false;

	/// <summary>
	/// Length along the track, passed to the ground check so the stand only spawns where pavers
	/// leave this much room for midground elements.
	/// </summary>
	const float onesieWorldLength = 1.5f;
	
	public float transitionSpeed = 1.8f;

	public Transform zoomedInMenu;
	public MeshButton worldButton;
	public CanvasGroup gradients;
	public MeshButton purchaseButton;
	public GameObject cameraOverride;
	public Transform spawnCoinsFrom;
	public Transform spawnCharacterStandUnder;

	/// <summary>
	/// Set at spawn to the checkpoint after the spawn distance. Update destroys the upsell once the
	/// player passes it plus the world's removal offset.
	/// </summary>
	public int nextCheckPointDistance;
	
	/// <summary>
	/// Blend amounts that Update moves toward their targets each frame using unscaled time, so the
	/// menu and button still animate while the game is paused.
	/// </summary>
	private float worldButtonInAmount;
	private float menuTransitionAmount;
	/// <summary>
	/// World type selected when the clone spawned. Any later mismatch, here or in Update, destroys
	/// the upsell.
	/// </summary>
	private int worldSpawnedIn;

	/// <summary>
	/// Inventory keys: the owned flag, view count, last view time and games count at last view are
	/// all stored under these IDs.
	/// </summary>
	public string purchasePackID;
	public string numViewsItemID;
	public string lastViewedTimeID;
	public string lastGameSeenID;
	public string analyticEventID;
	
	/*
	 * Function : OnesieUpsell::ShowOnesieUpsell()
	 * Params	: None
	 * Func		: Shows the appropriate upsell for the level, given unlock status and levels completed
	 */
	public static bool ShowOnesieUpsell()
	{
		// A leftover upsell from another world type, or one present while a challenge is loaded,
		// is destroyed and cleared so a fresh one can be chosen below.
		if (ActiveInstance != null)
		{
			if (ActiveInstance.worldSpawnedIn != Inventory.Instance.SelectedWorldType.Value
				|| Game.Instance.IsChallengeLoaded)
			{
				Utils.DestroyObject(ActiveInstance.gameObject, true);
				ActiveInstance = null;
			}
		}

		if (Game.IsDemo || Game.Instance.IsChallengeLoaded)
		{
			return false;
		}

		if (!World.Instance.allowOnesieUpsell || CostumeUpsell.ActiveInstance != null || MissionStand.ActiveInstance != null)
		{
			if (ActiveInstance != null)
			{
				Utils.DestroyObject(ActiveInstance.gameObject, true);
			}
			Debug.Log("Onesie Upsell Fail : Something else is in the world.");
			return false;
		}

		if (World.Instance.DistanceReached < World.Instance.minUpsellDistance)
		{
			if (ActiveInstance != null)
			{
				Utils.DestroyObject(ActiveInstance.gameObject, true);
			}
			Debug.Log("Onesie Upsell Fail : Haven't travelled far enough in this world.");
			return false;
		}
		
		// An unlockable at the last checkpoint distance would collide with the upsell, so none is
		// shown there.
		if (Unlockable.HasLiveUnlockAtDistance(World.Instance.LastCheckpointDistance))
		{
			if (ActiveInstance != null)
			{
				Utils.DestroyObject(ActiveInstance.gameObject, true);
			}
			Debug.Log("Mission Stand Fail : An unlockable is in the next chunk");
			return false;
		}

		// When an upsell already exists, this block is skipped and the method returns false while
		// the existing one stays.
		if (ActiveInstance == null)
		{
			var global = GlobalReferences.Instance;
			var attempts = new []
			{
				global.onesieUpsellPrefab,
				global.holidayUpsellPrefab,
				global.halloweenUpsellPrefab
			};
			// Order of prefabs to try, with the current world's own theme first. For example, a
			// Holiday world tries holiday, then onesie, then halloween.
			if (World.Instance.worldType == WorldType.Holiday)
			{
				attempts = new []
				{
					global.holidayUpsellPrefab,
					global.onesieUpsellPrefab,
					global.halloweenUpsellPrefab
				};
			}
			else if (World.Instance.worldType == WorldType.Halloween)
			{
				attempts = new []
				{
					global.halloweenUpsellPrefab,
					global.onesieUpsellPrefab,
					global.holidayUpsellPrefab
				};
			}

			// CanSpawn runs on the prefab and clones it on success, so the first prefab that
			// passes becomes ActiveInstance and the rest are never tried.
			foreach (var attempt in attempts)
			{
				if (attempt.CanSpawn())
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Shifts the live upsell by the same offset used when the scene is recentred, so it keeps its
	/// place on the track.
	/// </summary>
	public static void ResetScene(Vector3 offsetPos)
	{
		if (ActiveInstance != null)
		{
			ActiveInstance.transform.position += offsetPos;
		}
	}
	
	/// <summary>
	/// Menu blend of the live upsell, or 0 when none exists.
	/// </summary>
	public static float InAmount { get { return ActiveInstance != null ? ActiveInstance.menuTransitionAmount : 0f; } }

	private void OnDestroy()
	{
		if (ActiveInstance == this)
		{
			ActiveInstance = null;
		}
	}

	private Product packProduct { get { return Inventory.GetProduct(purchasePackID); } }
	/// <summary>
	/// Falls back to an empty string when the product lookup returns null. Update then shows the
	/// shop icon instead of a price.
	/// </summary>
	private string priceString { get { return packProduct?.metadata.localizedPriceString ?? string.Empty; } }

	/// <summary>
	/// Each of these reads an inventory item with a default of 0, so a pack never seen starts at
	/// zero views and zero games.
	/// </summary>
	protected InventoryItem PackViews { get { return Inventory.Instance.GetItem(numViewsItemID, 0); } }
	protected SavedDate LastViewed { get { return Inventory.Instance.GetDate(lastViewedTimeID); } }
	protected InventoryItem LastGame { get { return Inventory.Instance.GetItem(lastGameSeenID, 0); } }
	protected InventoryItem PackOwned { get { return Inventory.Instance.GetItem(purchasePackID, 0); } }

	private void Awake()
	{
		// Make sure they are hidden
		if (zoomedInMenu != null)
			zoomedInMenu.gameObject.SetActive(false);
		if (worldButton != null)
			worldButton.gameObject.SetActive(false);
	}

	private bool CanSpawn()
	{
		var inventory = Inventory.Instance;
	
		// Minimum gap since the last view: 0.5 minutes, then 3 after more than 5 views, then 20
		// after 8 or more views. For example, at 8 views the upsell also needs 20 games since it
		// was last seen, so 15 games fails.
		var timeThresholdMinutes = 0.5f;
		if (PackViews.Value > 5)
		{	// to give it more time
			timeThresholdMinutes = 3f;
		}

		// Check for the pack
		if (PackOwned.Bool)
		{
			Debug.Log(name + " Fail : Already have item.");
			return false;
		}
		
		// Check a reasonable amount of costumes are unlocked
		if (inventory.CharacterUnlockCount.Value < 2) 
		{
			Debug.Log(name + " Fail : Not enough costumes unlocked.");
			return false;
		}
	
		// Check to see if enough games since last viewed
		if (PackViews >= 8)
		{
			timeThresholdMinutes = 20f;
			if (inventory.Games - LastGame.Value < 20)
			{
				Debug.Log(name + " Fail : Not enough games since last seen.");
				return false;
			}
		}
	
		// Check to see if enough time has passed since last view
		if (LastViewed.TimeSince <= TimeSpan.FromMinutes(timeThresholdMinutes))
		{
			Debug.Log(name + " Fail : Not enough time has passed.");
			return false;
		}
		
		// Check distance travelled this game
		if (World.Instance.DistanceReached < World.Instance.checkpointLength)
		{
			Debug.Log(name + " Fail : Not enough distance travelled in this mode.");
			return false;
		}
	
		var spawnAt = World.Instance.LastCheckpointDistance;
		// Spawns at the last checkpoint: the prefab's local offset, plus the character depth
		// offset, plus the world z for that distance.
		var spawnPosition = transform.localPosition + World.Instance.characterDepthOffset + Vector3.forward * Game.Instance.GetWorldPositionForDistanceReached(spawnAt);
		
		if (!Ground.MainPlayerInstance.CanSpawnMidgroundElementAtPos(spawnPosition.z, onesieWorldLength))
		{
			Debug.Log(name + " Fail : Pavers are blocking midground characters.");
			return false;
		}
	
		// If we're going to spawn. I'm cloning this instead of instantiating prefab so the prefab can reference itself.
		ActiveInstance = Instantiate(this);
		// Places and activates the clone, then records its world type and removal checkpoint,
		// which Update relies on.
		if (ActiveInstance != null)
		{
			ActiveInstance.gameObject.SetActive(true);
			ActiveInstance.gameObject.transform.position = spawnPosition;
			ActiveInstance.worldSpawnedIn = Inventory.Instance.SelectedWorldType.Value;
			ActiveInstance.nextCheckPointDistance = World.Instance.GetNextCheckpointAtDistance(spawnAt);
	
			
			if (World.Instance.characterStandLarge != null)
			{
				var standObject = Instantiate(World.Instance.characterStandLarge);
				standObject.transform.parent = ActiveInstance.spawnCharacterStandUnder;
				standObject.transform.localPosition = Vector3.zero;
			}
	
			Analytics.CustomEvent("spawnedUpsell", new Dictionary<string, object>
			{
				{ "upsell", analyticEventID }
			});
			
			// Records this view so the next CanSpawn applies the view count, time and games
			// thresholds against it.
			++PackViews.Value;
			LastViewed.SetToNow();
			LastGame.Value = inventory.Games.Value;
			return true;
		}
		
		return false;
	}
	
	private void Update()
	{
		// if we are playing & haven't paused & have not died
		var inGameMenu = Game.Instance.inGameMenuState == InGameMenuState.OnesiePack;
		var playing = Game.Instance.IsInGameplay && !Game.Instance.HasPlayerDied;
		
		// Update the transitions towards their targets
		menuTransitionAmount = Utils.MoveUnilateralTowards(menuTransitionAmount, inGameMenu, Game.unscaledDeltaTime * transitionSpeed);
		// The world button eases in and out at twice the menu rate, and it only targets fully
		// shown while playing and alive.
		worldButtonInAmount = Utils.MoveUnilateralTowards(worldButtonInAmount, playing, Game.unscaledDeltaTime * transitionSpeed * 2f);
		// The gradients only aim for full once the menu is fully in. The two rates passed are 2
		// and 6 times transitionSpeed.
		gradients.alpha = Utils.MoveUnilateralTowards(gradients.alpha, menuTransitionAmount >= 1, Game.unscaledDeltaTime * transitionSpeed * 2f, Game.unscaledDeltaTime * transitionSpeed * 6f);
		
		if (cameraOverride != null)
		{
			cameraOverride.SetActive(inGameMenu);
		}

		// Update the menu
		if (zoomedInMenu != null)
		{
			// The zoomed menu grows over the second half of the blend: a blend of 0.75 gives a
			// scale amount of 0.5.
			var scaleAmount = Mathf.InverseLerp(0.5f, 1f, menuTransitionAmount);
			zoomedInMenu.gameObject.SetActive(scaleAmount > 0f);
			zoomedInMenu.localScale = Game.Instance.mainButtons.GetScaleForInAmount(scaleAmount);
			
			if (scaleAmount > 0f && purchaseButton != null)
			{
				var priceString = this.priceString;
			
				var text = Utils.GetElementOrDefault(purchaseButton.fontRenderers, 0);
				if (text != null)
				{
					text.SetActualText(priceString);
				}
			
				purchaseButton.icon = Utils.IsNullOrEmpty(priceString) ? GlobalReferences.Instance.UIButtonShopIcon : null;
			
				purchaseButton.interactable = Inventory.Instance.canInteractWithPurchaseUI;
			}
		}

		// Update the in world methods
		if (worldButton != null)
		{
			// The world button shrinks over the first half of the blend: a blend of 0.25 gives
			// 0.5, capped by its own in amount. It is hidden entirely once the pack is owned.
			var scaleAmount = Mathf.InverseLerp(0.5f, 0f, menuTransitionAmount);
			scaleAmount = Mathf.Min(scaleAmount, worldButtonInAmount);

			if (PackOwned.Bool)
			{
				scaleAmount = 0f;
			}

			worldButton.gameObject.SetActive(scaleAmount > 0f);
			worldButton.transform.localScale = Game.Instance.mainButtons.GetScaleForInAmount(scaleAmount);
		}

		// Leaves the open menu as soon as the pack is bought or the player dies.
		if (inGameMenu && (PackOwned.Bool || Game.Instance.HasPlayerDied))
		{
			Game.Instance.ExitInGameMenu();
		}
		
		// Removes itself after the removal checkpoint, when the world disallows the upsell, or
		// when the selected world type changes.
		if (Inventory.Instance.DistanceReached >= nextCheckPointDistance + World.Instance.charaterRemoveCPOffset
			|| !World.Instance.allowOnesieUpsell
			|| Inventory.Instance.SelectedWorldType.Value != worldSpawnedIn)
		{
			Utils.DestroyObject(gameObject, true);
		}
	}
	
	#region UI Callbacks
	public void WorldButtonPressed()
	{
		// Exact checks against 0 and 1 make the button and back presses ignored while the menu is
		// still in transition.
		if (menuTransitionAmount == 0f)
		{
			Game.Instance.ShowInGameMenu(InGameMenuState.OnesiePack);
		}
	}
	
	public void BackPressed()
	{
		if (menuTransitionAmount == 1f)
		{
			Game.Instance.ExitInGameMenu();
		}
	}
	
	#endregion
	#region Pack Purchasing
	public void StartPurchase()
	{
		Inventory.Instance.PurchaseProduct(packProduct);
	}
	
	public static void PurchaseMade()
	{
		if (ActiveInstance != null)
		{
			// With a live upsell, 10 coins fly from its spawn point to the counter. Without one,
			// 300 coins are added directly.
			Game.Instance.AddCollectedCoins(10, ActiveInstance.spawnCoinsFrom.position, ActiveInstance.spawnCoinsFrom.transform.rotation, Coin.Destination.CoinCounter_MainMenu, 30, 0.05f, false, false);
		}
		else
		{
			Inventory.Instance.Coins.Value += 300;
		}
	}
	#endregion
}
