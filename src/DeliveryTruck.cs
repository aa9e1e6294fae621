/*
 * Runs the main-menu gift truck. Enabling it places the truck, freezes and resets its crate parts,
 * shows the coin amount, clears cars, moves a nearby corpse away and picks the truck or sleigh
 * model. ExplodeCrate throws the parts apart. AwardCoins pays out either an override amount or the
 * next free gift, then schedules the following gift. After coins are awarded, Update marks the
 * zoom-out finished once gameplay starts or the camera is nearly back. From then on zoomedInAmount
 * returns 0 and StopDeepLink returns false.
 */
using System;
using UnityEngine;

public class DeliveryTruck : MonoBehaviour{
    public float explosionForce = 3.0f;
    public float explosionForceTop = 10.0f;
    public float explosionRadius = 2.0f;
    public float explosionTopBackPush = 0.5f;
    public Transform explosionPos;
    public Transform coinSpawnPos;

    /// <summary>
    /// Stays negative until AwardCoins runs, and Update only checks for the zoom-out after that.
    /// </summary>
    float awardedCoinsAtTime = -1;

    public FontRenderer coinsEarnedText;

    public int overrideCoinAmount;


    bool hasAttemptedRegisterForNotifications;
    public Transform noPlayerBounds;


    public float shadowDistanceWhenZoomedIn;

    public float zoomedInAmount
    {
        get
        {
            if (isActiveAndEnabled && !hasZoomedOutCompletely)
            {
                // Returns 0 with the camera at the pre-game x and 1 at x = 4, clamped in between.
                return Mathf.InverseLerp(Game.Instance.preGameCameraPosition.x, 4.0f, MainCamera.InstancePos.x);
            }
            else
            {
                return 0;
            }
        }
    }

    public bool StopDeepLink
    {
        get
        {
            if (isActiveAndEnabled && !hasZoomedOutCompletely)
            {
                return true;
            }

            return false;
        }
    }

    public GameObject Truck;
    public GameObject Sleigh;

    public RandomSoundCollection crateCollisionSounds;

    private bool hasZoomedOutCompletely = false;
    void Update()
    {
        RandomSoundCollectionHelper.PreloadNextClip(crateCollisionSounds);
        if (!hasZoomedOutCompletely && awardedCoinsAtTime >= 0)
        {
            if (Game.Instance.menuState == MenuState.Gameplay || zoomedInAmount < 0.001f)
            {
                hasZoomedOutCompletely = true;
            }
        }
    }

    void OnDisable()
    {
        hasZoomedOutCompletely = false;
    }

    void OnEnable()
    {
        transform.position = Vector3.forward * Game.Instance.mainMenuCameraLookat.z + Vector3.up * World.Instance.deliveryTruckHeight;
        hasZoomedOutCompletely = false;
        awardedCoinsAtTime = -1.0f;

        // Every child body is snapped back to its parent's origin and frozen, which undoes any
        // earlier explosion.
        foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>())
        {
            r.isKinematic = true;
            r.transform.localPosition = Vector3.zero;
            r.transform.localRotation = Quaternion.identity;
        }


        if (coinsEarnedText != null)
        {
            // Uses the override if it is positive, else the stored next-gift amount, and doubles
            // it with the coin doubler, so 90 shows as 180.
            int baseCoinsEarned = overrideCoinAmount > 0 ? overrideCoinAmount : Inventory.Instance.CoinsToAwardNextGift.Value;
            coinsEarnedText.numberToInsert = baseCoinsEarned * (Game.CoinDoublerOwned ? 2 : 1);
        }

        Car.RemoveAllCars();

        if(BiPed.ActiveDeadInstance != null){
            BiPed.ActiveDeadInstance.DontPlayImpactSoundsForUnscaledTime(2.0f);

            // A corpse overlapping the bounds box, whose scale gives its full size, is moved 15
            // units further along z and half a unit up.
            if(Physics.CheckBox(noPlayerBounds.position, noPlayerBounds.localScale * 0.5f, Quaternion.identity, Layers.PlayerCorpse.Mask)){
                BiPed.ActiveDeadInstance.RebaseWholeBody(Vector3.forward * (Game.Instance.mainMenuCameraLookat.z + 15.0f) + Vector3.up * 0.5f, Quaternion.Euler(-90,90,-90));
            }
        }

        Sleigh.SetActive(World.Instance.worldType == WorldType.Holiday);
        Truck.SetActive(World.Instance.worldType != WorldType.Holiday);
    }

    public void ExplodeCrate(){
		foreach(Rigidbody r in GetComponentsInChildren<Rigidbody>()){
			r.isKinematic = false;
            // Parts whose name contains "Top" get the stronger force plus an extra leftward
            // impulse.
            bool isTop = r.name.Contains("Top");
            r.AddExplosionForce(isTop ? explosionForceTop : explosionForce, explosionPos.position, explosionRadius);
            if(isTop){
                r.AddForce( Vector3.left * explosionTopBackPush, ForceMode.Impulse);
            }
		}
	}

    public void AwardCoins()
    {
        if (overrideCoinAmount > 0)
        {
            // The last argument is 1.5 divided by the amount, so its product with the coin count
            // stays 1.5; for example, 100 coins give 0.015.
            Game.Instance.AddCollectedCoins(Game.CoinDoublerOwned ? 2 : 1, coinSpawnPos.position, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu, overrideCoinAmount, 1.5f / overrideCoinAmount);
            Inventory.Instance.GiftsOpened.Value++;
            awardedCoinsAtTime = Time.time;

            // Cleared so the override pays out only once; the next call takes the free-gift path.
            overrideCoinAmount = 0;
        }
        else if (Inventory.CanOpenNextFreeGift)
        {
            Inventory inv = Inventory.Instance;
            // Read before the increment below, so the first gift (0 opened) schedules the 2-minute
            // wait.
            int giftsOpened = inv.GiftsOpened;
            int coinsToAward = inv.CoinsToAwardNextGift;

            TimeSpan[] times = new TimeSpan[]{
                TimeSpan.FromMinutes( 2),
                TimeSpan.FromMinutes( 20),
                TimeSpan.FromHours( 1),
                TimeSpan.FromHours( 3),
                TimeSpan.FromHours( 6),
			};
            // The next gift size is drawn from this list, so repeated values are likelier; 60 has
            // 3 chances in 11.
            int[] minCoins = { 100, 120, 90, 90, 80, 80, 60, 60, 60, 50, 50 };

            Game.Instance.AddCollectedCoins(Game.CoinDoublerOwned ? 2 : 1, coinSpawnPos.position, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu, coinsToAward, 1.5f / coinsToAward);
            inv.GiftsOpened.Value++;
            awardedCoinsAtTime = Time.time;

            // The index caps at the last entry: 0 gifts opened gives 2 minutes, 3 gives 3 hours,
            // and 4 or more gives 6 hours.
            inv.TimeOfNextFreeGift.TimeUntil = times[Mathf.Min(times.Length - 1, giftsOpened)];

            inv.CoinsToAwardNextGift.Value = Utils.RandomElement(minCoins);

            inv.FreeGiftSeenCountSinceAvaiable.Value = 0;

            if (!inv.HasRegisteredForNotifications.Bool)
            {
                // The reminder prompt is offered once, and only when the wait is over 3 minutes,
                // so the 2-minute first wait never triggers it.
                if (inv.TimeOfNextFreeGift.TimeUntil.TotalMinutes > 3)
                {
                    Game.Instance.mainButtons.shouldShowSetReminderMenu = true;
                    inv.HasRegisteredForNotifications.Bool = true;
                }
            }
        }
    }
}
