/*
 * Tracks one offered or accepted mission together with the increment and world chosen for it, and
 * reports its target, remaining amount and reward. Prepare picks a random increment and resolves
 * the world for a new offer, Activate stores them with the mission name and a zeroed counter in
 * Inventory, and Load reads increment and world back from those same keys. OnAction and OnFall
 * update the shared "missionValue" item that Remaining reads, and Destroy clears the keys again.
 * MissionFormatProvider lets translated strings insert a MissionController's target, remaining
 * count, tag text or world title.
 */
using UnityEngine;
using System;

/// <summary>
/// A mission is dependant on the currently active world.
/// Whenever a level start we check the active mission
/// Compared to the actions the mission needs
/// </summary>
public class MissionController
{
	public MissionInfo mission = null;
	/// <summary>
	/// Index into the mission's linear target and reward formulas; it is chosen in Prepare or
	/// restored in Load.
	/// </summary>
	public int increment;
    public WorldType world;

	public MissionController()
	{
        
	}

    public int Target
    {
        // With no mission the target is 0, so Remaining is 0 unless "missionValue" holds a
        // negative number.
        get { return (mission != null) ? mission.GetTarget(increment, world) : 0; }
    }

    public int Remaining
    {
        // Clamped at zero, so overshooting does not go negative: with a target of 10 and a stored
        // value of 12, Remaining is 0, not -2.
        get { return Mathf.Max(0,Target - Inventory.Instance.GetItem("missionValue", 0).Value);}
    }

    public int Reward
    {
        get {return (mission != null) ? mission.GetReward(increment) : 0; }
    }

    public void Load(MissionInfo mi)
    {
        mission = mi;
		// A null mission leaves increment and world at whatever they held before.
		if(mission != null)
		{
			// These are the values Activate wrote, so a restored mission keeps the same target,
			// reward and world.
			increment = Inventory.Instance.GetItem("missionIncrement", 0).Value;
            world = (WorldType)Inventory.Instance.GetItem("missionWorld", 0).Value;
		}
    }

    public void Prepare(MissionInfo mi)
    {
        mission = mi;
        if (mission != null)
        {
            // The integer overload excludes the upper bound, so numOfMissions 4 gives an increment
            // from 0 to 3.
            increment = UnityEngine.Random.Range(0, mission.numOfMissions);
            // RandomWorld is resolved to the world active at the moment the mission is prepared.
            world = (mission.world == WorldType.RandomWorld) ? World.Instance.worldType : mission.world;
		}
    }

    public void Activate()
    {
        // Needs a mission set by Prepare or Load, because mission is dereferenced here.
        Inventory.Instance.GetString("currentMissionID", string.Empty).Value = mission.name;
		Inventory.Instance.GetItem("missionValue", 0).Value = 0;
        Inventory.Instance.GetItem("missionIncrement", 0).Value = increment;
        Inventory.Instance.GetItem("missionWorld", 0).Value = (int)world;

        // Drops any fraction left over from earlier actions, so it cannot count toward the new
        // mission.
        progress = 0;
    }

    /// <summary>
    /// Holds accumulated action amounts below one whole unit that have not yet been added to
    /// "missionValue".
    /// </summary>
    private float progress = 0f;
    public bool IsComplete()
    {
        return Remaining == 0;
    }

    public bool IsWorldExcluded
    {
        get
        {
            // exludeWorld is a bit mask indexed by the world type's integer value, so world type 3
            // tests the bit worth 8.
            return (mission.exludeWorld & (1 << (int)World.Instance.worldType)) != 0;
        }
    }

    public bool IsWorldMatch
    {
        get { return world == WorldType.AllWorlds || world == World.Instance.worldType; }
    }

    public bool ShowProgress
    {
        // The counter is hidden for single-count targets and for missions that reset when the
        // player falls.
        get { return Target > 1 && !mission.resetOnFall; }
    }

	public bool OnAction(MissionInfo.ActionType type, float delta, string tag)
	{
        // Only actions in the mission's world count, and an empty tagType accepts any tag.
        if (world == WorldType.AllWorlds || world == World.Instance.worldType)
		{
			if(Utils.IsNullOrEmpty(mission.tagType) || mission.tagType.Equals(tag))
			{
				if(mission.action == type)
				{
					// Deltas build up in progress until at least one whole unit is reached, which
					// is then moved into "missionValue": two deltas of 0.5 reach 1.0, add 1 and
					// leave 0.
					progress += delta;
					if(progress >= 1)
					{
						Inventory.Instance.GetItem("missionValue", 0).Value += Utils.RoundToInt(progress);
						progress -= Utils.RoundToInt(progress);
					}
					// Returns true only when the action counted toward this mission.
					return true;
				}
				// If we get a score progress, but the mission is Highscore, just translate it.
				if(mission.action == MissionInfo.ActionType.Highscore && type == MissionInfo.ActionType.Score)
				{
					progress += delta;
					if(progress >= 1)
					{
						Inventory.Instance.GetItem("missionValue", 0).Value += Utils.RoundToInt(progress);
						progress -= Utils.RoundToInt(progress);
					}
					return true;
				}
			}
		}
		
		return false;
    }

    public void OnFall()
    {
		// Both the stored count and the pending fraction are cleared, so the mission restarts from
		// zero.
		if(mission.resetOnFall)
		{
			Inventory.Instance.GetItem("missionValue", 0).Value = 0;
			progress = 0f;
		}
    }

    public void Destroy()
    {
        // Clears every key that Activate wrote, so a later Load no longer finds this mission's
        // values.
        Inventory.Instance.GetString("currentMissionID", string.Empty).Value = string.Empty;
		Inventory.Instance.GetItem("missionValue", 0).Value = -1;
		Inventory.Instance.GetItem("missionIncrement", 0).Value = -1;
        Inventory.Instance.GetItem("missionWorld", 0).Value = 9999;
	}


}

public class MissionFormatProvider : IFormatProvider, ICustomFormatter
{
	public MissionFormatProvider() {}

	public object GetFormat(Type formatType)
	{
		// Returning itself only for ICustomFormatter makes string formatting call Format for each
		// inserted argument.
		return formatType == typeof(ICustomFormatter) ? this : null;
	}

	public string Format(string format, object arg, IFormatProvider formatProvider)
	{
		// The exact type is compared, and any other argument gets its normal formatting in the
		// current culture.
		if(arg.GetType() != typeof(MissionController))
		{
			// Handle other types
			if (arg is IFormattable)
				return ((IFormattable)arg).ToString(format, System.Globalization.CultureInfo.CurrentCulture);
			return arg.ToString();
		}

		// If it is a Mission w/ special formatters, do that.
		MissionController mission = arg as MissionController;
		string val = string.Empty;
		// "t" gives the target, "r" the remaining count, "l" the translation for the tag and "w"
		// the world title; any other code gives an empty string.
		switch(format)
		{
		case "t":
			val = mission.Target.ToString();
			break;
		case "r":
			val = mission.Remaining.ToString();
			break;
        case "l":
            val = Translations.Instance.GetTranslation(Translations.Instance.GetTranslationIndex(mission.mission.tagType));
            break;
        case "w":
            val = World.GetWorldForType(mission.world).title.Translation;
            break;
		}

		return val;
	}




}
