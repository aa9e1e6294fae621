using UnityEngine;

/// <summary>
/// Goals along the street that unlock things (characters, worlds) when reached.
/// </summary>
public static class Unlockable
{
	public static bool HasLiveUnlockAtDistance(int distance)
	{
		// Behaviour comes with the unlocks issue.
		return false;
	}

	/// <summary>
	/// gain is how far past distance the next unlock lies.
	/// </summary>
	public static bool IsThereAnUnlockAhead(int distance, out int gain)
	{
		// Behaviour comes with the unlocks issue.
		gain = 0;
		return false;
	}

	/// <summary>
	/// True when worldType was changed to a newly unlocked world the game should switch to.
	/// </summary>
	public static bool NewModeSwitch(ref WorldType worldType)
	{
		// Behaviour comes with the unlocks issue.
		return false;
	}
}
