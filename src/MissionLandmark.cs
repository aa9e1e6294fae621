/*
 * Reports a single Landmark action with its tag when the distance for its position falls below the
 * world's mission distance. The first check while a mission is active marks landmarks already
 * below that distance as seen without reporting them, and OnEnable clears both flags so a reused
 * object counts again.
 */
using UnityEngine;

public class MissionLandmark : MonoBehaviour
{
    protected bool landmarkSeen = false;
    protected bool readyForCheck = false;

    public string missionTag = string.Empty;

    public void OnEnable()
    {
        readyForCheck = false;
        landmarkSeen = false;
    }

    public void Setup(string tag)
    {
        missionTag = tag;
    }

    public void Update()
    {
        if(landmarkSeen)
        {
            return;
        }

        if(readyForCheck)
        {
            if(Game.Instance.GetDistanceForWorldPosition(transform.position.z) < World.Instance.MissionDistance.Value)
            {
                Mission.Instance.OnAction(MissionInfo.ActionType.Landmark, 1f, missionTag);
                landmarkSeen = true;
            }
            return;
        }

        if(Mission.Instance.HasActiveMission)
        {
            // A landmark already within range at the first check is marked seen without reporting,
            // so it does not count.
            landmarkSeen = Game.Instance.GetDistanceForWorldPosition(transform.position.z) < World.Instance.MissionDistance.Value;
            readyForCheck = true;
        }
    }

    /// <summary>
    /// Static and false, so the spheres (red when seen, green when not) draw only if this is set to
    /// true.
    /// </summary>
    private static bool drawGizmos = false;
    public void OnDrawGizmos()
    {
        if(drawGizmos)
        {
            Color col = Gizmos.color;
            Gizmos.color = landmarkSeen ? Color.red : Color.green;
            Gizmos.DrawSphere(transform.position, 1);
            Gizmos.color = col;
        }
    }
}
