using UnityEngine;

/// <summary>
/// Goals along the street that unlock things when reached: a locked world opens once the
/// distances reached in every world add up to its unlockRequirementInsertNumber, so on the street
/// of the world being played its goal lies at that number less what the other worlds add. A
/// challenge's street counts for no world, so it has no goals.
/// </summary>
public static class Unlockable
{
	/// <summary>
	/// The distance in the current world at which a world unlocks; -1 for an unlocked one.
	/// </summary>
	static int UnlockDistance(World locked)
	{
		if (Game.Instance.IsChallengeLoaded || locked.IsUnlocked())
		{
			return -1;
		}
		int distance = locked.unlockRequirementInsertNumber;
		foreach (var world in World.worlds)
		{
			if (world != World.Instance)
			{
				distance -= world.DistanceReachedBaseValue.Value;
			}
		}
		return distance;
	}

	/// <summary>
	/// True when a world unlocks on the stretch from this checkpoint distance to the next one.
	/// </summary>
	public static bool HasLiveUnlockAtDistance(int distance)
	{
		int nextCheckpoint = World.Instance.GetNextCheckpointAtDistance(distance);
		foreach (var world in World.worlds)
		{
			int unlockAt = UnlockDistance(world);
			if (unlockAt >= distance && unlockAt < nextCheckpoint)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// gain is how far past distance the next unlock lies.
	/// </summary>
	public static bool IsThereAnUnlockAhead(int distance, out int gain)
	{
		gain = 0;
		bool found = false;
		foreach (var world in World.worlds)
		{
			int unlockAt = UnlockDistance(world);
			if (unlockAt >= distance && (!found || unlockAt - distance < gain))
			{
				gain = unlockAt - distance;
				found = true;
			}
		}
		return found;
	}

	/// <summary>
	/// True when worldType was changed: a saved world that is locked (again, or never was opened)
	/// gives way to the nearest unlocked world before it in the list, the first being always open.
	/// </summary>
	public static bool NewModeSwitch(ref WorldType worldType)
	{
		int index = System.Array.IndexOf(World.worlds, World.GetWorldForType(worldType));
		if (World.worlds[index].IsUnlocked())
		{
			return false;
		}
		while (index > 0 && !World.worlds[index].IsUnlocked())
		{
			index--;
		}
		worldType = World.worlds[index].worldType;
		return true;
	}
}
