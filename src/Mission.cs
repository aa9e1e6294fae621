using System;
using UnityEngine;

/// <summary>
/// Holds the one active mission and passes the game's actions on to it.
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

    public MissionController ActiveMission;

    /// <summary>
    /// Goes up whenever the active mission's progress may have changed, so displays know to
    /// refresh.
    /// </summary>
    public int LastMissionUpdateIndex;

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

    public void OnAction(MissionInfo.ActionType type, float delta = 1f, string tag = null)
    {
        // Completing a mission and paying its reward come with the missions issue.
        if (ActiveMission != null && ActiveMission.OnAction(type, delta, tag))
        {
            LastMissionUpdateIndex++;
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
        }
    }

    public MissionController FindNewMission()
    {
        // Behaviour comes with the missions issue.
        return null;
    }
}
