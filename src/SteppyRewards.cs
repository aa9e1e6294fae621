using UnityEngine;

/// <summary>
/// Rewards given to the player from outside a run. There is no reward service to connect to, so
/// only the debug claim gives one: RewardCoins coins.
/// </summary>
public static class SteppyRewards
{
    public const int RewardCoins = 100;

    public static void Initialise()
    {
    }

    public static void DEBUG_ClaimReward()
    {
        Inventory.Instance.Coins.Value += RewardCoins;
        Debug.Log("SteppyRewards: claimed " + RewardCoins + " coins");
    }
}
