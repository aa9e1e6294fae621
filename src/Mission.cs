using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the one active mission and passes the game's actions on to it. The mission kinds are the
/// MissionInfo assets at Resources/Missions/0, 1, 2... (the first missing number ends the list).
/// </summary>
public class Mission
{
    public static IFormatProvider FormatProvider = new MissionFormatProvider();

    static Mission s_instance;
    public static Mission Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Mission();
            }
            return s_instance;
        }
    }

    static MissionInfo[] s_missions;
    static MissionInfo[] Missions
    {
        get
        {
            if (s_missions == null)
            {
                var loaded = new List<MissionInfo>();
                for (var info = Resources.Load("Missions/0") as MissionInfo; info != null; info = Resources.Load("Missions/" + loaded.Count) as MissionInfo)
                {
                    loaded.Add(info);
                }
                s_missions = loaded.ToArray();
            }
            return s_missions;
        }
    }

    public MissionController ActiveMission;

    /// <summary>
    /// Goes up whenever the active mission's progress may have changed, so displays know to
    /// refresh.
    /// </summary>
    public int LastMissionUpdateIndex;

    /// <summary>
    /// Picks up the mission accepted in an earlier session, saved under "currentMissionID".
    /// </summary>
    Mission()
    {
        string id = Inventory.Instance.GetString("currentMissionID", string.Empty).Value;
        MissionInfo info = string.IsNullOrEmpty(id) ? null : Array.Find(Missions, x => x.name == id);
        if (info != null)
        {
            ActiveMission = new MissionController();
            ActiveMission.Load(info);
        }
    }

    public bool HasActiveMission
    {
        get { return ActiveMission != null; }
    }

    public void ActivateMission(MissionController mission)
    {
        ActiveMission = mission;
        mission.Activate();
        LastMissionUpdateIndex++;
    }

    public void CancelActiveMission()
    {
        if (ActiveMission != null)
        {
            ActiveMission.Destroy();
            ActiveMission = null;
            LastMissionUpdateIndex++;
        }
    }

    /// <summary>
    /// Actions done in a world the mission excludes don't count.
    /// </summary>
    public void OnAction(MissionInfo.ActionType type, float delta = 1f, string tag = null)
    {
        if (ActiveMission != null && !ActiveMission.IsWorldExcluded && ActiveMission.OnAction(type, delta, tag))
        {
            LastMissionUpdateIndex++;
            if (ActiveMission.IsComplete())
            {
                Complete();
            }
        }
    }

    public void OnFall()
    {
        if (ActiveMission != null)
        {
            ActiveMission.OnFall();
            LastMissionUpdateIndex++;
        }
    }

    public void ForceComplete()
    {
        if (ActiveMission != null)
        {
            Inventory.Instance.GetItem("missionValue", 0).Value = ActiveMission.Target;
            LastMissionUpdateIndex++;
            Complete();
        }
    }

    /// <summary>
    /// The display shows the tick and pays the reward in coins; the mission slot is freed for the
    /// next stand.
    /// </summary>
    void Complete()
    {
        Game.Instance.missionDisplay.TriggerCompleted(ActiveMission.Reward);
        Game.Instance.thisGame.missionCompleted = true;
        ActiveMission.Destroy();
        ActiveMission = null;
        LastMissionUpdateIndex++;
    }

    /// <summary>
    /// A random mission for the world being played (its own, any world's or a RandomWorld one),
    /// weighted by chance; one whose target comes to nothing (a Highscore mission before any best
    /// score) doesn't fit. Null when none fits.
    /// </summary>
    public MissionController FindNewMission()
    {
        WorldType worldType = World.Instance.worldType;
        MissionInfo picked = null;
        float totalChance = 0f;
        foreach (var info in Missions)
        {
            WorldType missionWorld = info.world == WorldType.RandomWorld ? worldType : info.world;
            bool forThisWorld = missionWorld == WorldType.AllWorlds || missionWorld == worldType;
            if (forThisWorld && (info.exludeWorld & (1 << (int)worldType)) == 0 && info.chance > 0f && info.GetTarget(0, missionWorld) > 0)
            {
                // One pass: each candidate takes the pick with its share of the chances so far.
                totalChance += info.chance;
                if (UnityEngine.Random.value * totalChance < info.chance)
                {
                    picked = info;
                }
            }
        }
        if (picked == null)
        {
            return null;
        }
        var mission = new MissionController();
        mission.Prepare(picked);
        return mission;
    }
}
