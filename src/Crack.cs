using UnityEngine;

/// <summary>
/// A crack between two pavers, kept in its Ground's circular doubly linked list (see
/// Ground.crackListSentinel). next/prev are the raw links, sentinel included; nextCrack/prevCrack
/// are the neighbouring real cracks, or null at either end.
/// </summary>
public class Crack
{
    public enum CrackType
    {
        // A plain crack: the first value, so a new crack is an ordinary one.
        NORMAL,
        EXPLOSIVE,
        FILLED,
        GEYSER,
        WEB,
    }

    public Crack next;
    public Crack prev;
    bool isSentinel;

    public Ground ground;
    public int crackIndex;
    public CrackType crackType;
    public ObstacleObject obstacle;
    // Negative picks the obstacle's random stats; otherwise an index into its custom stats.
    public int obstacleIndexOverride = -1;
    public float obstacleTimeOffset;

    // Extent along the ground's z: the hole spans minPos to maxPos.
    public float minPos;
    public float maxPos;
    public float length;
    public float localStartPoint;
    public Vector3 centerOfCrackHole;
    // Fraction of a foot's width counted on each side of its centre when testing overlap; 0.5 is
    // the whole foot, less forgives a foot that clips the crack's edge.
    public float OverlapLenience = 0.5f;

    public bool allowMidgroundCharacters;
    public bool isSafePaver;
    public bool isSpeedupCrack;
    public bool hasCoin;
    public bool isCoinBag;

    public int stepCount;
    public int comboIndexOnStep;
    public Color currentComboColor = Color.white;
    public float firstSteppedOnAtTime;
    public float firstStartedLiftedNextFootAtTime;
    public float loseComboAtTime;
    public float timeNeededToLiftFootBeforeLosingCombo;

    public Crack()
    {
        next = this;
        prev = this;
    }

    /// <summary>
    /// An empty list: a head that links to itself.
    /// </summary>
    public static Crack NewSentinel
    {
        get
        {
            var sentinel = new Crack();
            sentinel.isSentinel = true;
            return sentinel;
        }
    }

    public Crack nextCrack
    {
        get { return (next == this || next.isSentinel) ? null : next; }
    }

    public Crack prevCrack
    {
        get { return (prev == this || prev.isSentinel) ? null : prev; }
    }

    /// <summary>
    /// Growing-checkpoint worlds number their cracks from distance + 1024 (see
    /// Ground.AddCrackToListInOrder and Game.GetWorldPositionForDistanceReached).
    /// </summary>
    public int DistanceReachedForCrack
    {
        get { return crackIndex - 1024; }
    }

    public void InsertAfterCrack(Crack crack)
    {
        RemoveFromList();
        prev = crack;
        next = crack.next;
        crack.next.prev = this;
        crack.next = this;
    }

    public void RemoveFromList()
    {
        prev.next = next;
        next.prev = prev;
        next = this;
        prev = this;
    }

    /// <summary>
    /// True when a foot centred at zPos, width wide (scaled by OverlapLenience), reaches into the
    /// hole; touching an edge does not count.
    /// </summary>
    public bool IsOverlapping(float zPos, float width)
    {
        return zPos + width * OverlapLenience > minPos && zPos - width * OverlapLenience < maxPos;
    }

    public void ResetCrack(bool isRevive)
    {
        // Behaviour comes with the street issue.
    }

    public void SteppedOn(Foot foot)
    {
        // Behaviour comes with the street issue.
    }

    public void SteppedOff(Foot foot)
    {
        // Behaviour comes with the street issue.
    }

    public void SteppedInBetween(Foot foot)
    {
        // Behaviour comes with the street issue.
    }

    public void StartedLiftingNextFoot()
    {
        // Behaviour comes with the street issue.
    }

    public void Update()
    {
        // Behaviour comes with the street issue.
    }

    public void UpdateCollision()
    {
        // Behaviour comes with the street issue.
    }
}
