// The main scene's coin and ad pieces: the free-gift truck with its crate, where flying coins go,
// coin cracks on the player's street, the speed-up text and the interstitial ad's settings.
using UnityEngine;

public static partial class MainScene
{
    // The truck (or the holiday sleigh) with a crate that bursts open, where the coins come out
    // and the text of how many; its arrival clip is played by DeliveryTruckAnimation.
    static void BuildDeliveryTruck(DeliveryTruck truck)
    {
        Transform t = truck.transform;
        truck.Truck = Obj("Truck", t);
        truck.Sleigh = Obj("Sleigh", t);
        foreach (string piece in new[] { "Crate", "CrateTop" })
            Obj(piece, t).AddComponent<Rigidbody>();
        truck.explosionPos = Obj("ExplosionPos", t).transform;
        truck.coinSpawnPos = Obj("CoinSpawnPos", t).transform;
        truck.coinSpawnPos.localPosition = Vector3.up;
        truck.noPlayerBounds = Obj("NoPlayerBounds", t).transform;
        truck.noPlayerBounds.localScale = new Vector3(4f, 4f, 8f);
        truck.coinsEarnedText = Text("CoinsEarned", t, Strings.YouGotNCoins);
        truck.gameObject.AddComponent<DeliveryTruckAnimation>();
    }

    // Scene values of the coins and ads: an interstitial at most every 3 minutes, none in the first
    // 30 s, before 20 of distance, within 3 minutes of a watched ad or 30 of a purchase, and more
    // likely the further the player has walked.
    static void SetUpCoinsAndAds(Game game)
    {
        game.coinMesh_MainMenu = game.score.coinCounterTransform;
        game.mainPlayerGround.allowCoins = true;
        Text("Text", game.speedUpTextAnimator.transform, Strings.Faster);
        game.adPrefs.chance = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 1f));
        game.adPrefs.minDist = 20;
        game.adPrefs.maxDist = 500;
        game.adPrefs.secTimeAfterGameStart = 30f;
        game.adPrefs.minTimeAfterInterstitial = 3f;
        game.adPrefs.minTimeAfterRewardAd = 3f;
        game.adPrefs.minTimeAfterPurchase = 30f;
    }
}
