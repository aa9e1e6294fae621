/*
 * Holds the game's persistent player state as named saved values plus the in-app store connection,
 * reached through a lazily created singleton. The constructor uses reflection to register every
 * public InventoryItem and SavedDate field under its field name in the name-keyed dictionaries,
 * then Reload fills first-run values, and Save writes every registered entry. InitPurchasing
 * registers store products from the character list and hands this object to the purchasing system,
 * which later calls OnInitialized, ProcessPurchase or OnPurchaseFailed. The purchase flags and
 * purchaseStartedAtTime, shared by PurchaseProduct, RestorePurchases and those callbacks, decide
 * whether the purchase UI accepts clicks.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class Inventory : UnityEngine.Purchasing.IStoreListener
{
	/// <summary>
	/// Set only in OnInitialized, so it stays null until the store finishes initializing;
	/// PurchaseProduct calls it without a null check, so purchases must not start before then.
	/// </summary>
	private UnityEngine.Purchasing.IStoreController storeController;
	private UnityEngine.Purchasing.IExtensionProvider storeExtensionsProvider;

	/// <summary>
	/// Registered under the key "Version" by the constructor's reflection pass; Reload writes 2
	/// into it on every call.
	/// </summary>
	public InventoryItem Version;
	/// <summary>
	/// Plain int, so the reflection pass neither registers nor saves it; the constructor copies
	/// Version's value into it before Reload overwrites Version.
	/// </summary>
	public int PreviousVersion;
	
	public InventoryItem TotalDistanceReached;
	public InventoryItem LastLevelRank;
	public InventoryItem GoldCheckpointsTotal;
	public InventoryItem CurrentGoldCheckpointsInARow;
	public InventoryItem BestGoldCheckpointsInARow;
	public InventoryItem GamesTotalWhenReachedLastCheckpoint;
	public InventoryItem CheckpointsInCurrentWorld;
	
	public InventoryItem Games;
	public InventoryItem Coins;

	public InventoryItem SelectedCharacter;
	
	public InventoryItem CharacterUnlockCount;
	public InventoryItem LastGotRepeatAtUnlockCount;
	/// <summary>
	/// Its default is -1, and Reload replaces any negative value with a random one, so after Reload
	/// it is non-negative.
	/// </summary>
	public InventoryItem RandomValueForNextCharacterUnlock;
	public InventoryItem DeathByCarCount;	
    
	public InventoryItem DisableShadows;
	public InventoryItem RemindersEnabled;

	public InventoryItem SelectedLegs;
	public InventoryItem SelectedBody;
	public InventoryItem SelectedHead;
	public InventoryItem SelectedBadge;
	public InventoryItem MusicVolume;
	public InventoryItem SFXVolume;
	public InventoryItem SelectedWorldType;
	public InventoryItem CurrentLanguage;
	public InventoryItem BeFemale;
    /// <summary>
    /// Its ticks seed UserID; Reload sets it to now the first time it finds it unset.
    /// </summary>
    public SavedDate StartedPlayingAtTime;
	
	public InventoryItem HasSeenModeSelectButton;

	public SavedDate TimeOfLastAdWatch;
	public SavedDate TimeOfLastRevive;

	public InventoryItem RevivesUsed;
	public InventoryItem ReviveOptionShowCount;
	public InventoryItem LastShowedReviveOptionAtGameCount;

	public InventoryItem AdsWatched;
	public InventoryItem WatchAdSeenCountSinceAvailable;
	public SavedDate TimeOfLastInterstitial;

	public SavedDate TimeOfLastPurchase;
	/// <summary>
	/// Read and clamped by CanOpenNextFreeGift; while it is unset a gift counts as openable.
	/// </summary>
	public SavedDate TimeOfNextFreeGift;
	public InventoryItem GiftsOpened;
	public InventoryItem FreeGiftSeenCountSinceAvaiable;

	public InventoryItem CoinsToAwardNextGift;

	public InventoryItem BadgeCount;
    public InventoryItem HasRegisteredForNotifications;

	public InventoryItem WinAPrizeSeenCountSinceAvaiable;
	public InventoryItem WinAPrizePurchaseCount;

	public InventoryItem GamesSinceShowedUploadCanvas;
	public InventoryItem LastForcedQuickmatchPopupForGame;

	public SavedDate CostumeUpsellLastViewedAtTime;
	/// <summary>
	/// Assigned before the reflection pass, which skips non-null fields, so this item lives under
	/// "character.moneybags" rather than under its field name.
	/// </summary>
	public InventoryItem MoneybagsOwned;

	public InventoryItem HasFiredMultiplayerUnlockedAnalyticEvent;
	
	//----   DERIVED PROPERTIES   -----

	public InventoryItem DistanceReached { get { return World.Instance.DistanceReached; } }
	/// <summary>
	/// These are properties, so GetFields in the constructor does not see them; they are not
	/// registered or saved here.
	/// </summary>
	public InventoryItem BestScore { get { return World.Instance.BestScore; } }
	public InventoryItem BestScoreWithoutRevive { get { return World.Instance.BestScoreWithoutRevive; } }
    public InventoryItem CostumeUpsellNextCheckpoint { get { return World.Instance.CostumeUpsellNextCheckpoint; } }

	//----   END DERIVED PROPERTIES   -----

	public Dictionary<string, InventoryItem> inventoryItems = new Dictionary<string, InventoryItem>();
	/// <summary>
	/// Maps premium product ids to their items; filled in InitPurchasing and looked up in
	/// ProcessPurchase to mark a premium purchase as owned.
	/// </summary>
	public Dictionary<string, InventoryItem> premiumItems = new Dictionary<string, InventoryItem>();

	private string[] __sortedKeys;
	public string[] sortedInventoryItems
	{
		get 
		{
			// Rebuilt only when the item count differs from the cached length; adding an item
			// through GetItem changes the count, and keys are sorted with the default string
			// comparer.
			if(__sortedKeys == null || __sortedKeys.Length != inventoryItems.Count)
			{
				__sortedKeys = new string[inventoryItems.Count];
				inventoryItems.Keys.CopyTo(__sortedKeys, 0);
				System.Array.Sort(__sortedKeys);
			}
			return __sortedKeys;
		}
	}

	/// <summary>
	/// Name-keyed registries filled by GetDate and GetString; Save walks both.
	/// </summary>
	public Dictionary<string, SavedDate> savedDates = new Dictionary<string, SavedDate>();
	public Dictionary<string, SavedString> savedStrings = new Dictionary<string, SavedString>();
	
	/// <summary>
	/// Incremented on every Reload, so code holding an older copy of this id can tell that saved
	/// values were reloaded.
	/// </summary>
	public static int currentGenerationId = 1;

	long idIsBasedOffDate;
	string m_userID;

	int numSaveValuesRemembered;
	int numSaveStringsRemembered;
	int numSaveDatesRemembered;

	/// <summary>
	/// Starts at -10 so the 0.5 second click window in canInteractWithPurchaseUI has already passed
	/// at time zero.
	/// </summary>
	public float purchaseStartedAtTime = -10f;

	static StringBuilder tempStringBuilder = new StringBuilder(1024*16);

	public string GenerateLetter(System.Random rand)
	{
		// 65 plus a value from 0 to 25 gives the characters 'A' through 'Z'.
		return System.Convert.ToChar(65 + rand.Next(26)).ToString();
	}

	public string GenerateNumber(System.Random rand)
	{
		// One digit, 0 through 9.
		return rand.Next(10).ToString();
	}

	public string UserID
	{
		get
		{
			//userId    should keep unique to the same device. Should only change when startedPlayingAtTime changes
			long startedPlayingAtTimeTicks = StartedPlayingAtTime.Value.Ticks;
			// Regenerates whenever StartedPlayingAtTime's ticks differ from the ticks the cached
			// ID was built from.
			if(m_userID == string.Empty || idIsBasedOffDate != startedPlayingAtTimeTicks)
			{
				idIsBasedOffDate = startedPlayingAtTimeTicks;
				m_userID = string.Empty;

				//generate a random id based on our unique start time
				System.Random random = new System.Random((int)startedPlayingAtTimeTicks);

	            // The generator is seeded with the ticks cast to int, so the same start time
	            // reproduces the same ID; the result is eight characters alternating letter and
	            // digit, in the pattern L D L D L D L D.
	            m_userID += GenerateLetter(random);
	            m_userID += GenerateNumber(random);
	            m_userID += GenerateLetter(random);
	            m_userID += GenerateNumber(random);
	            m_userID += GenerateLetter(random);
	            m_userID += GenerateNumber(random);
	            m_userID += GenerateLetter(random);
	            m_userID += GenerateNumber(random);
	        }

	        return m_userID;
		}
	}

	/// <summary>
	/// Private, so the object is reached only through Instance. Items must be registered before the
	/// defaults below are assigned, and Version must be read before Reload writes 2 into it.
	/// </summary>
	private Inventory()
	{
		//special hard coded items
		MoneybagsOwned = GetItem("character.moneybags", 0);

		// GetFields returns public fields only. Each InventoryItem field that is still null gets
		// an item registered under the field's name with default 0, and each SavedDate field is
		// replaced by the registered date of the same name.
		foreach(System.Reflection.FieldInfo fieldInfo in typeof(Inventory).GetFields())
		{
			if(fieldInfo.FieldType.Equals(typeof(InventoryItem)))
			{
				if(fieldInfo.GetValue(this) == null)
				{
					fieldInfo.SetValue(this, GetItem(fieldInfo.Name, 0));
				}
			}
			
			if(fieldInfo.FieldType.Equals(typeof(SavedDate)))
			{
				fieldInfo.SetValue(this, GetDate(fieldInfo.Name));
			}
		}

		// These defaults override the 0 that the reflection pass gave these items, and they are
		// set before Reload reads RandomValueForNextCharacterUnlock.
		CoinsToAwardNextGift.defaultValue = 100;
		MusicVolume.defaultValue = 100;
		SFXVolume.defaultValue = 100;
		RandomValueForNextCharacterUnlock.defaultValue = -1;
		CurrentLanguage.defaultValue = -1;
		DisableShadows.defaultValue = 1;

		PreviousVersion = Version.Value;

		// Demo builds wipe all PlayerPrefs at startup, before Reload fills in first-run values.
		if(Game.IsDemo)
		{
			PlayerPrefs.DeleteAll();
		}

		Reload();
	}

	/// <summary>
	/// Get-or-create. The default counts only when the name is first registered, so a later call
	/// with a different default returns the existing item unchanged; a null or empty name gives
	/// null.
	/// </summary>
	public InventoryItem GetItem(string name, int defaultValue = 0)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}

		if(!inventoryItems.ContainsKey(name))
		{
			inventoryItems.Add(name, new InventoryItem { name = name, defaultValue=defaultValue});
		}

		return inventoryItems[name];
	}

	/// <summary>
	/// Same get-or-create rule for dates; a null or empty name gives null.
	/// </summary>
	public SavedDate GetDate(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}

		if(!savedDates.ContainsKey(name))
		{
			savedDates.Add(name, new SavedDate { name = name});
		}
		
		return savedDates[name];
	}

	/// <summary>
	/// Same get-or-create rule as GetItem: defaultValue applies only on first registration.
	/// </summary>
	public SavedString GetString(string name, string defaultValue = "")
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}
		
		if(!savedStrings.ContainsKey(name))
		{
			savedStrings.Add(name, new SavedString { name = name, defaultValue=defaultValue});
		}
		
		return savedStrings[name];
	}

	/// <summary>
	/// Runs only in play mode. Each character not unlocked by default registers either its single
	/// premium product or its combination products, each non-consumable and using the same prefixed
	/// id for both stores; store initialization then starts with this object as listener.
	/// </summary>
	public void InitPurchasing()
	{
		if(UnityEngine.Application.isPlaying == true)
		{
			UnityEngine.Purchasing.ConfigurationBuilder builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());
			
			foreach (var character in GlobalReferences.Instance.characters)
			{
				if(character.unlockedByDefault == false)
				{
					string productName;
					if(Utils.IsNotNullOrEmpty(character.premiumProductName))
					{
						//premium products have just one name
						productName = character.premiumProductName;
						// Names starting with "unlock." are not registered, and a premium name
						// shared by several characters is added only once.
						if(productName.StartsWith("unlock.") == false	&& premiumItems.ContainsKey(character.premiumProductName) == false)
						{
							premiumItems[productName] = GetItem(character.premiumProductName);
							builder.AddProduct(productName, UnityEngine.Purchasing.ProductType.NonConsumable, new UnityEngine.Purchasing.IDs() { { "steppypants." + productName, "AppleAppStore" }, { "steppypants." + productName, "GooglePlay" }});
						}
					}
					else
					{
		                // Starts at index 1 because ProcessPurchase reads the index's bits as the
		                // slices to unlock, and index 0 has none set.
		                for(int i = 1; i < character.lockedCombinationProductNames.Length; i++)
		                {
		                	productName = character.lockedCombinationProductNames[i];
							builder.AddProduct(productName, UnityEngine.Purchasing.ProductType.NonConsumable, new UnityEngine.Purchasing.IDs() { { "steppypants." + productName, "AppleAppStore" }, { "steppypants." + productName, "GooglePlay" }});
		                }
		            }
		        }
			}
			
			UnityEngine.Purchasing.UnityPurchasing.Initialize (this, builder);
		}
	}

	static private Inventory _instance = null;
    /// <summary>
    /// Constructs on first access; construction runs the reflection pass and Reload.
    /// </summary>
    static public Inventory Instance
    {
        get
        {
            if (_instance == null)
                _instance = new Inventory();

            return _instance;
        }
    }
	
    /// <summary>
    /// Writes every registered item, date and string; a name never looked up through GetItem,
    /// GetDate or GetString is not written.
    /// </summary>
    public void Save()
    {
    	foreach(KeyValuePair<string, InventoryItem> pair in inventoryItems)
    	{
			pair.Value.Save();
		}

    	foreach(KeyValuePair<string, SavedDate> pair in savedDates)
    	{
			pair.Value.Save();
		}

    	foreach(KeyValuePair<string, SavedString> pair in savedStrings)
    	{
			pair.Value.Save();
		}
    }
    
    public void Reload()
    {
    	//invalidate arrays
    	currentGenerationId++;

    	// Written on every reload; PreviousVersion keeps the value read before the constructor's
    	// Reload.
    	Version.Value = 2;

		if(StartedPlayingAtTime.HasBeenSet == false)
		{
   			StartedPlayingAtTime.SetToNow();
		}
    	
    	// Negative means not yet chosen; Random.Range with int arguments excludes the upper bound,
    	// so the pick runs from 0 to int.MaxValue minus 1.
    	if(RandomValueForNextCharacterUnlock.Value < 0)
    	{
    		RandomValueForNextCharacterUnlock.Value = UnityEngine.Random.Range(0, int.MaxValue);
    	}
		
		// Seeds the checkpoint baseline from the games count when it is 0; for example, 12 games
		// played and a value of 0 gives 12.
		if(GamesTotalWhenReachedLastCheckpoint.Value == 0)
		{
			GamesTotalWhenReachedLastCheckpoint.Value = Games.Value;
		}
	}

	/// <summary>
	/// Wipes all saved prefs, re-runs Reload on an existing instance so first-run values are
	/// regenerated, and reloads the scene only in play mode.
	/// </summary>
	static public void DeleteAll()
	{
		if(!Game.Instance.HasPlayerDied && BiPed.Instance != null)
		{
			BiPed.Instance.FallOver(BiPed.DeathType.Stretch, null); //prevents a mega save for all previous coins
		}

		PlayerPrefs.DeleteAll();
		
		// Only an instance that already exists is reloaded; otherwise the next Instance access
		// builds one from the wiped prefs.
		if(_instance != null)
		{
			_instance.Reload();
		}

		if(UnityEngine.Application.isPlaying == true)
		{
	        Game.Instance.ReloadScene();
	    }
	}

	System.Action processPurchaseCallback;
	/// <summary>
	/// A null product does nothing. The callback replaces any earlier one, and the start time is
	/// what canInteractWithPurchaseUI measures from; ProcessPurchase or OnPurchaseFailed clears
	/// isPerformingPurchase.
	/// </summary>
	public void PurchaseProduct(UnityEngine.Purchasing.Product product, System.Action successCallback = null)
	{
		if(product != null)
		{
			isPerformingPurchase = true;
			processPurchaseCallback = successCallback;
			purchaseStartedAtTime = Game.unscaledTime;
			storeController.InitiatePurchase(product);
		}
	}

	public void OnInitializeFailed (UnityEngine.Purchasing.InitializationFailureReason reason)
	{
	}

	public bool isRestoringPurchases { get; private set; }
	public bool isPerformingPurchase { get; private set; }

	public bool canInteractWithPurchaseUI
	{
		get
		{
			//avoid weirdness with double-clicks
			float buttonDownTimeInterval = 0.5f;
			// Example: a purchase started at time 100 blocks clicks until 100.5; if the purchase
			// or restore is still pending, the block lasts until 140, after which clicks are
			// allowed even if no callback has arrived.
			if(Game.unscaledTime < purchaseStartedAtTime + buttonDownTimeInterval)
			{
				return false;
			}

			//Avoid double-clicks with restore purchases or normal purchase, until the process is over
			if(isRestoringPurchases || isPerformingPurchase)
			{
				float keepButtonDisabledForLongTimeout = 40; //restore or purchase clicks are disabled until this amount of time passes
				if(Game.unscaledTime < purchaseStartedAtTime + keepButtonDisabledForLongTimeout)
				{
					return false;
				}
			}

			return true;
		}
	}
    
    public void RestorePurchases()
    {
        // Needs the extensions from OnInitialized and no restore already running; only iPhone and
        // macOS players are handled, and the callback clears the restore flag whatever the result.
        if (storeExtensionsProvider != null && !isRestoringPurchases)
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer || 
                UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer)
            {
                UnityEngine.Debug.Log("RestorePurchases started ...");

                var apple = storeExtensionsProvider.GetExtension<UnityEngine.Purchasing.IAppleExtensions>();
                
				isRestoringPurchases = true;
				purchaseStartedAtTime = Game.unscaledTime;

                apple.RestoreTransactions((result) => {
                    UnityEngine.Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");

					isRestoringPurchases = false;
                });

            }
            else
            {
                UnityEngine.Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + UnityEngine.Application.platform);
            }
        }
    }

    /// <summary>
    /// Called by the purchasing system for each completed purchase. A premium id found in
    /// premiumItems is marked owned once, and other ids starting with "character." unlock slices of
    /// matching characters. Then the pending callback runs once, the current game is flagged, and
    /// TimeOfLastPurchase is set and saved at once.
    /// </summary>
    public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
	{
		isPerformingPurchase = false;

		string productId = args.purchasedProduct.definition.id;

		InventoryItem item;
		if(premiumItems.TryGetValue(productId, out item))
		{
			if(item.Bool == false)
			{
				item.Bool = true;

				if(productId == "character.moneybags")
				{
					Crack crack = Ground.MainPlayerInstance.ClosestCrackAfterPosition(0-0.01f);

					// Walks at most seven cracks from the first crack after position -0.01,
					// counting i down from 7. Non-speedup cracks at even i (6, 4, 2) get a coin
					// bag, so there are at most three, and speedup cracks still use up a count.
					for(int i=7; crack != null && i > 0; crack = crack.nextCrack, i--)
					{
						if(crack.isSpeedupCrack == false)
						{
							if(Utils.Mod(i, 2) == 0)
							{
								crack.isCoinBag = true;
								crack.hasCoin = true;
							}
						}
					}
				}

				if(productId == "packs.onesiestarter")
				{
					OnesieUpsell.PurchaseMade();
				}
			}
		}
		else if(productId.StartsWith("character."))
		{
			var characterList = GlobalReferences.Instance.characters;

			foreach(var character in characterList)
			{
				// Every character whose base name prefixes the id is checked; within one
				// character, the first matching combination index ends the search.
				if(productId.StartsWith(character.baseProductName))
				{
					for(int i = 1; i < character.lockedCombinationProductNames.Length; i++)
					{
						if(productId == character.lockedCombinationProductNames[i])
						{
							for(int j=0; j<3; j++)
							{
								// Bit j of the index unlocks slice type j; for example, index 5
								// (binary 101) sets unlockedValue to -1 on slice types 0 and 2.
								if((i & (1<<j)) != 0)
								{
									var sliceProperties = character.GetPropertiesForSliceType((CharacterSlice.Type)j);
									sliceProperties.unlockedValue.Value = -1;
								}
							}
							break;
						}
					}
				}
			}
		}

		// Cleared after one run, so a later purchase started without a callback does not fire this
		// one again.
		if(processPurchaseCallback != null)
		{
			processPurchaseCallback();
			processPurchaseCallback = null;
		}

		Game.Instance.thisGame.purchaseSuccessful = true;

		//begin cooldown before any offers are shown
		TimeOfLastPurchase.SetToNow();
		TimeOfLastPurchase.Save();
		
		// Complete tells the purchasing system that the purchase is fully handled.
		return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
	}
	
	public void OnPurchaseFailed (UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
	{
	  	// Clears only the in-progress flag; the stored callback stays until PurchaseProduct
	  	// replaces it or a purchase succeeds.
	  	isPerformingPurchase = false;
	}

	public string CurrencyCode { get; private set; }

	/// <summary>
	/// Stores the controller and extensions, then scans the characters. CurrencyCode comes from the
	/// first character that has a product for combination 7, and the loop stops at the first locked
	/// character without a premium name, whose combo pricing alone sets m_pricesForSetsAreLowered.
	/// </summary>
	public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider provider)
	{
		storeController = controller;
		storeExtensionsProvider = provider;

		m_pricesForSetsAreLowered = false;
		CurrencyCode = string.Empty;

		for(int i = 0; i < CharacterProperties.NumCharacters; i++)
		{
			var c = CharacterProperties.GetCharacterProperties(i);

			var product = c.GetPurchaseProductForLockedCombination(7);

			if(product != null && Utils.IsNullOrEmpty(CurrencyCode))
			{
				CurrencyCode = product.metadata.isoCurrencyCode;
			}

			if(Utils.IsNullOrEmpty(c.premiumProductName) && !c.unlockedByDefault)
			{
				if(c.ComboIsCheaperThanSinglePrice(7))
				{
					m_pricesForSetsAreLowered = true;
				}
				break;
			}
		}
	}
	bool m_pricesForSetsAreLowered = false;
	public bool IsLimitedOfferRunning
	{
		get
		{
			if(DebugOptions.Force_LimitedOfferIsRunning)
			{
				return true;
			}

			var limitedOfferStartsAt = new DateTime(2017, 5, 13, 0, 0, 0, DateTimeKind.Utc);
			var limitedOfferEndsAt = new DateTime(2017, 6, 2, 0, 0, 0, DateTimeKind.Utc);

			var now = DateTime.UtcNow;


			// The start is exclusive and the end inclusive; the result is true only inside the
			// fixed UTC window with set prices lowered, unless the debug option forces true.
			return (now > limitedOfferStartsAt) && (now <= limitedOfferEndsAt) && m_pricesForSetsAreLowered;
		}
	}


	public bool IsChineseStore
	{
		get
		{
			// Case-insensitive; false until OnInitialized has found a currency code.
			return String.Equals(CurrencyCode, "CNY", StringComparison.OrdinalIgnoreCase);
		}
	}
    	
    public static bool CanOpenNextFreeGift
    {
		get
		{
			//just post-proofing against parts of the code being called inappropriately when a timer is unset
			SavedDate date = Inventory.Instance.TimeOfNextFreeGift;

			// True while the timer is unset or has passed. A timer more than 7 hours away is
			// pulled back to 7; for example, 9 hours left becomes 7 and the getter returns false.
			if(date.HasBeenSet == true)
			{
				TimeSpan timeUntil = date.TimeUntil;
				//fix any times that are too far in the future back to the current time
				if(timeUntil.TotalHours > 7)
				{
					date.TimeUntil = TimeSpan.FromHours(7);
				}

	        	return timeUntil.TotalMilliseconds < 0;
			}

			return true;
		}
    }

    public static InventoryItem GetSelectionValueForSliceType(int type)
    {
    	switch((CharacterSlice.Type)type)
    	{
    		case CharacterSlice.Type.Legs: 	return Inventory.Instance.SelectedLegs;
    		case CharacterSlice.Type.Head: 	return Inventory.Instance.SelectedHead;
    		case CharacterSlice.Type.Body: 	return Inventory.Instance.SelectedBody;
    	}

    	// Only Legs, Head and Body map to selection items; any other type gives null.
    	return null;
    }
    
    // Returns null if not found
    public static UnityEngine.Purchasing.Product GetProduct(string productName)
    {
        // Null until OnInitialized has stored the controller.
        if (Inventory.Instance == null || Inventory.Instance.storeController == null)
            return null;
        
        return Inventory.Instance.storeController.products.WithID(productName);
    }

    public static void Update()
    {
	}
}
