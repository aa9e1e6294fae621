/*
 * Exposes debug options and actions as members of one shared object, Current. Most properties read
 * and write the DebugOptions statics directly, and the others reach into the inventory, game,
 * world, mission and translation singletons. Setting ForceDeathText raises PropertyChanged for
 * CurrentForcedDeathText so a listener can refresh that derived text. The nested attributes only
 * store a range, a step, a sort priority or a display name.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SROptions
{
	public SROptions(){
	}

	/// <summary>
	/// Created once when the class is first used; Current always returns this same instance.
	/// </summary>
	static readonly SROptions _current=new SROptions();
	
	public bool ForceAlwaysShowAdIfAvailable { get { return DebugOptions.ForceAlwaysShowAdIfAvailable; } set { DebugOptions.ForceAlwaysShowAdIfAvailable = value; } }
	
	public bool ForceDontDrawBackground { get { return DebugOptions.ForceDontDrawBackground; } set { DebugOptions.ForceDontDrawBackground = value; } }
	
	public int ForcedCameraAngle { get { return DebugOptions.ForcedCameraAngle; } set { DebugOptions.ForcedCameraAngle = value; } }
	
	public bool Force_9x16_AspectRatio { get { return DebugOptions.Force_9x16_AspectRatio; } set { DebugOptions.Force_9x16_AspectRatio = value; } }
	
	public bool AllowFirstPerson { get { return DebugOptions.AllowFirstPerson; } set { DebugOptions.AllowFirstPerson = value; } }
	
	public bool ForceAlwaysShowReviveOption { get { return DebugOptions.ForceAlwaysShowReviveOption; } set { DebugOptions.ForceAlwaysShowReviveOption = value; } }
	
	public bool PoorDevice { get { return DebugOptions.PoorDevice; } set { DebugOptions.PoorDevice = value; } }
	
	public bool PostProcessing { get { return DebugOptions.PostProcessing; } set { DebugOptions.PostProcessing = value; } }
	
	public bool AllowCameraChange { get { return DebugOptions.AllowCameraChange; } set { DebugOptions.AllowCameraChange = value; } }
	
	public bool AllowMusic { get { return DebugOptions.AllowMusic; } set { DebugOptions.AllowMusic = value; } }
	
	public bool Invincible { get { return DebugOptions.Invincible; } set { DebugOptions.Invincible = value; } }
	
	public bool Slomo { get { return DebugOptions.Slomo; } set { DebugOptions.Slomo = value; } }
	
	public bool SuperSlomo { get { return DebugOptions.SuperSlomo; } set { DebugOptions.SuperSlomo = value; } }
	
	public bool ShowMusicDebug { get { return DebugOptions.ShowMusicDebug; } set { DebugOptions.ShowMusicDebug = value; } }
	
	public bool NoEndGameButtons { get { return DebugOptions.NoEndGameButtons; } set { DebugOptions.NoEndGameButtons = value; } }

	public int ForceDeathText{
		get { return DebugOptions.ForceDeathText; }
		
        set { 
            DebugOptions.ForceDeathText = value;
            // Notifies under the derived property's name, because that text depends on this value.
            OnPropertyChanged("CurrentForcedDeathText");
        }
	}

    public int WorldTypeForChallengeTest
    {
        get { return DebugOptions.WorldTypeForChallengeTest; }

        set
        {
            // Clamped; with 3 worlds, for example, 7 is stored as 3 and -1 as 0.
            DebugOptions.WorldTypeForChallengeTest = Mathf.Clamp(value, 0, World.worlds.Length);
        }
    }

    public bool Force_LimitedOfferIsRunning { get { return DebugOptions.Force_LimitedOfferIsRunning; } set { DebugOptions.Force_LimitedOfferIsRunning = value; } }
	

	public string CurrentForcedDeathText{
		get {
            // Counts only DeathPhrase keys translated for the Unknown language. The option picks
            // the nth of these, so index 2 is the third such key even when untranslated keys sit
            // between them.
            int phraseIndex = 0;
            if ( DebugOptions.ForceDeathText >= 0 ){
                Translations trans = Translations.Instance;
                for( int i = 0; i < trans.NumTranslations; i++ ){
                    string key = trans.GetTranslationKey( i );

                    if( key.StartsWith( "DeathPhrase" )){
                        if( trans.IsTranslated( i, Translations.SupportedLanguage.Unknown )){
                            if( DebugOptions.ForceDeathText == phraseIndex ){
                                return Translations.Instance.GetTranslation( i, Translations.SupportedLanguage.Unknown );
                            }

                            phraseIndex++;
                        }
                    }
                }
            }

            // Returned when the option is negative or larger than the number of matching phrases.
            return " - ";
		}
	}
	
	public void ResetProgress(){
		Inventory.DeleteAll();
	}

    public void Give100Coins()
    {
        Inventory.Instance.Coins.Value += 100;
    }

	public int NumberOfGames{
		get { return Inventory.Instance.Games.Value; }
	}

    public void ResetGamesCount()
    {
        Inventory.Instance.Games.Value = 0;
    }

	/// <summary>
	/// Checks slice types 0, 1 and 2 on each non-null character and unlocks every slice that
	/// exists.
	/// </summary>
	public void UnlockAllCostumes(){
		foreach(CharacterProperties c in GlobalReferences.Instance.characters){
			if(c != null){
				for(int i = 0; c != null && i < 3; i++){
					CharacterSliceProperties slice = c.GetPropertiesForSliceType((CharacterSlice.Type)i);
					if(slice != null){
						slice.Unlock();
					}
				}
			}
		}
	}
	
	public void LockAllCostumes(){
		// Zeroes every premium item as well as each slice's unlocked value, whereas
		// UnlockAllCostumes touches only the slices.
		foreach(KeyValuePair<string, InventoryItem> pair in Inventory.Instance.premiumItems){
			pair.Value.Value = 0;
		}
		
		foreach(CharacterProperties c in GlobalReferences.Instance.characters){
			if(c != null){
				for(int i = 0; c != null && i < 3; i++){
					CharacterSliceProperties slice = c.GetPropertiesForSliceType((CharacterSlice.Type)i);
					if(slice != null){
						slice.unlockedValue.Value = 0;
					}
				}
			}
		}
	}

	public void AdsTestSuite(){
		SteppyAds.TestSuite();
	}
	
	public void MakeNextDeliveryAvailable(){
		SavedDate next = Inventory.Instance.TimeOfNextFreeGift;
		// Does nothing if no next-gift time has been stored yet.
		if(next.HasBeenSet){
			next.SetToNow();
		}
	}

	public void MakeNextDeliveryAvailableIn10Seconds(){
		SavedDate next = Inventory.Instance.TimeOfNextFreeGift;
		if(next.HasBeenSet){
			next.TimeUntil = TimeSpan.FromSeconds(10);
		}
	}
	
	public void MakeNextAdAvailable(){
		// Sets the last ad watch to one hour in the past.
		Inventory.Instance.TimeOfLastAdWatch.TimeSince = TimeSpan.FromHours(1);
	}

	public void SetWindowToCaptureSize()
	{
		DebugOptions.Force_9x16_AspectRatio = true;
		// Requests a 1440 by 1920 fullscreen window at a 60 Hz refresh rate.
		Screen.SetResolution(1440,1920, true, 60 );
	}
	public void CycleLanguage(){
		Translations.Instance.CycleLanguage();
	}

    public void ResurectPlayer()
    {
        // Only revives once the player has died.
        if(Game.Instance.HasPlayerDied){
            BiPed.Instance.StartRevive();
        }
    }
	public void DistancePlus100(){
		Inventory.Instance.DistanceReached.Value += 100;
		Game.Instance.ReloadScene();
	}
	
	public void DistanceMinus100(){
		// Floors at zero, so 60 becomes 0 rather than -40, and the scene then reloads as it does
		// for the plus case.
		Inventory.Instance.DistanceReached.Value = Mathf.Max(0,Inventory.Instance.DistanceReached.Value -100);
		Game.Instance.ReloadScene();
	}

	public void SpawnMissionStand(){
		// Skipped while a mission is active.
		if(!Mission.Instance.HasActiveMission){
			MissionStand.ResetScene(Vector3.zero, false);
		}
	}

	public void CompleteMission(){
		Mission.Instance.ForceComplete();
	}
	public void TestChallenge()
	{
		SteppyChallenges.DebugTestChallenge();
	}

	public void TestReward()
	{
		SteppyRewards.DEBUG_ClaimReward();
	}

	public static SROptions Current=>_current;


	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NumberRangeAttribute:System.Attribute
	{
		public readonly double Max;
		public readonly double Min;
		public NumberRangeAttribute(double min,double max)
		{
			Min=min;
			Max=max;
		}
    }
	
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IncrementAttribute:System.Attribute
	{
		public readonly double Increment;
		public IncrementAttribute(double increment)
		{
			Increment=increment;
		}
    }
	
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Method)]
	public sealed class SortAttribute:System.Attribute
	{
		public readonly int SortPriority;
		public SortAttribute(int priority)
		{
			SortPriority=priority;
		}
    }

	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Method)]
	public sealed class DisplayNameAttribute:System.Attribute
	{
		public readonly string Name;
		public DisplayNameAttribute(string name)
		{
			Name=name;
		}
    }

    public event SROptionsPropertyChanged PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with the name, but only if a handler is attached.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, propertyName);
    }
}
