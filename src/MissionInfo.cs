/*
 * Asset describing one kind of mission: which action counts, an optional tag, its world and linear
 * formulas for target and reward over an increment index.
 */
using UnityEngine;

[CreateAssetMenu()]
public class MissionInfo : ScriptableObject
{
    public enum ActionType
    {
        Distance,
        Score,
        Coins,
        Coffee,
        Checkpoint,
        Step,
        Paver,
        Landmark,
        Highscore,
        UniquePaver
    }

    public TranslationReference startStr;
    public ActionType action;
    public string tagType;

    [HideInInspector]
    public int exludeWorld = 0;
    public bool resetOnFall = false;
    public bool showIncrementFootEffect = false;

    public WorldType world = WorldType.AllWorlds;

    public int minTarget = 0;
    /// <summary>
    /// For non-Highscore missions: minTarget 10, incrTarget 5 and increment 2 give 20.
    /// </summary>
    public int incrTarget = 0;

    public float minPercentage = 0f;
    public float incrPercentage = 0f;

    public int minReward = 0;
    public int incrReward = 0;

    /// <summary>
    /// Prepare draws increments from 0 up to this value minus one.
    /// </summary>
    public int numOfMissions = 0;

    public float chance = 0f;

    public int GetTarget(int increment, WorldType forWorld)
    {
        if(action == ActionType.Highscore)
        {
            var percentage = minPercentage + incrPercentage * increment;
            // A Highscore target is a fraction of the best score in the world the mission is for.
            // With a best of 1000, minPercentage 0.5, incrPercentage 0.1 and increment 2, the
            // target is 700.
            return (int)((int)World.GetWorldForType(forWorld).BestScore * percentage);
        }
        else
        {
            return minTarget + incrTarget * increment;
        }
    }

    public int GetReward(int increment)
    {
        // minReward 50, incrReward 25 and increment 3 give 125.
        return minReward + incrReward * increment;
    }
}
