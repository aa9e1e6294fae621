/*
 * Keeps this ground's cracks in a circular doubly linked list, anchored on a sentinel and ordered
 * by ascending maxPos from sentinel.next to sentinel.prev. Cracks are inserted in order and then
 * numbered, and spatial queries walk that order. Update and FixedUpdate drive every crack's
 * per-frame and physics-step work. activeBiPed picks the walker for this ground: the main player's
 * BiPed, or the challenger's legs on the opponent's ground.
 */
using UnityEngine;
using System;

public class Ground : MonoBehaviour
{
    public int lastCollectedComboNumber = 0;
    int currentChunkIndex;
    float spawnPos;

    [NonSerialized]
    public int comboIndex;
    public bool allowCoins = false;
    float moveAwaySpeed = 0;
    /// <summary>
    /// Each loop stops when it comes back round to this node, so an empty list is one whose next
    /// reaches the sentinel straight away.
    /// </summary>
    public Crack crackListSentinel = Crack.NewSentinel;

    #region Properties
    public static Ground MainPlayerInstance
    {
        get { return Game.Instance.mainPlayerGround; }
    }

    public BiPed activeBiPed
    {
        get
        {
            Game game = Game.Instance;
            if (this == game.mainPlayerGround)
            {
                return BiPed.Instance;
            }
            else if (this == game.opponentPlayerGround && SteppyChallenges.challenerBiped != null)
            {
                return SteppyChallenges.challenerBiped.legs;
            }

            return null;
        }
    }
    #endregion

    /// <summary>
    /// Unlinking first lets a crack that is already in the list be moved. The backward walk stops
    /// at the last node with a smaller maxPos, so equal maxPos values go before existing ones.
    /// </summary>
    public void AddCrackToListInOrder(Crack crack)
    {
        crack.RemoveFromList();
        float maxPos = crack.maxPos;
        bool added = false;
        for (Crack node = crackListSentinel.prev; node != crackListSentinel; node = node.prev)
        {
            if (maxPos > node.maxPos)
            {
                crack.InsertAfterCrack(node);
                added = true;
                break;
            }
        }

        // No node had a smaller maxPos, so the crack becomes the new head.
        if (!added)
        {
            crack.InsertAfterCrack(crackListSentinel);
        }

        crack.ground = this;

        // Only the inserted crack and the ones after it are renumbered. The first crack is seeded
        // from the distance at its maxPos plus 1024, clamped at 0. For example, a head at distance
        // 5 gets index 1029 and the next crack 1030. Every renumbered crack is reset as well.
        int nextIndex = 0;
        if (crack.prevCrack != null)
        {
            nextIndex = crack.prevCrack.crackIndex + 1;
        }
        else
        {
            nextIndex = Game.Instance.GetDistanceForWorldPosition(crack.maxPos) + 1024;
        }
        nextIndex = Mathf.Max(nextIndex, 0);

        for (Crack node = crack; node != crackListSentinel; node = node.next)
        {
            node.crackIndex = nextIndex;
            nextIndex++;
            node.ResetCrack(false);
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    #region Logic

    /// <summary>
    /// Scans from the furthest crack backwards, so among several overlapping non-filled cracks the
    /// one with the largest maxPos is returned.
    /// </summary>
    public Crack CrackOverlapping(float zPos, float width)
    {
        for (Crack node = crackListSentinel.prev; node != crackListSentinel; node = node.prev)
        {
            if (node.IsOverlapping(zPos, width) && node.crackType != Crack.CrackType.FILLED)
            {
                return node;
            }
        }
        return null;
    }

    public Crack FurthestCrackBeforePosition(float zPos)
    {
        for (Crack node = crackListSentinel.prev; node != crackListSentinel; node = node.prev)
        {
            if (node.maxPos <= zPos)
            {
                return node;
            }
        }
        return null;
    }

    /// <summary>
    /// For example, with centerPos 10 and size 4 the span is 8..12. If the crack before it has
    /// maxPos 7 and length 2, then neededChange = 4 + (8 - 7) = 5. Stepping to cracks at 10 and
    /// then 13 subtracts 3 each time, so two cracks must allow midground characters. No crack
    /// before minPos means false.
    /// </summary>
    public bool CanSpawnMidgroundElementAtPos(float centerPos, float size)
    {
        float minPos = centerPos - (size * 0.5f);
        float maxPos = centerPos + (size * 0.5f);

        Crack closestCrack = ClosestCrackBeforePosition(minPos);

        if (closestCrack == null)
        {
            return false;
        }

        // When minPos lies past the end of the found crack, the check starts from the next crack
        // instead.
        if (minPos > closestCrack.maxPos + closestCrack.length)
        {
            closestCrack = closestCrack.nextCrack;
        }

        float neededChange = size + (minPos - closestCrack.maxPos);
        Crack node = closestCrack;
        while (neededChange > 0)
        {
            if (!node.allowMidgroundCharacters)
            {
                return false;
            }

            neededChange -= node.nextCrack.maxPos - node.maxPos;
            node = node.nextCrack;
        }
        return true;
    }

    /// <summary>
    /// Only the crack found by CrackOverlapping is considered. Each candidate moves one
    /// lenience-scaled edge onto a crack edge: the front edge onto minPos (backwards) or the back
    /// edge onto maxPos (forwards). For example, with min 10, max 12, zPos 11.5, width 1 and
    /// lenience 0.5, the candidates are -2 and 1, and 1 wins because zPos is past the centre of 11.
    /// With maxResult 0.5 the result is -2 instead.
    /// </summary>
    public float MovementNeededToAvoidAnyCracks(float zPos, float width, float minResult = float.MinValue, float maxResult = float.MaxValue)
    {
        Crack crack = CrackOverlapping(zPos, width);
        if (crack != null)
        {
            float crackCenter = Mathf.Lerp(crack.minPos, crack.maxPos, 0.5f);
            float biggerSizeChange = crack.minPos - (zPos + width * crack.OverlapLenience);
            float smallerSizeChange = crack.maxPos - (zPos - width * crack.OverlapLenience);
            bool takeSmaller = zPos > crackCenter;

            if (smallerSizeChange > maxResult)
            {
                takeSmaller = false;
            }
            else if (biggerSizeChange < minResult)
            {
                takeSmaller = true;
            }

            if (takeSmaller)
            {
                return smallerSizeChange;
            }
            else
            {
                return biggerSizeChange;
            }
        }

        return 0;
    }

    /// <summary>
    /// This returns null both when the first crack already ends after zPos and when no crack ends
    /// after it.
    /// </summary>
    public Crack ClosestCrackBeforePosition(float zPos)
    {
        Crack prevCrack = null;
        for (Crack node = crackListSentinel.next; node != crackListSentinel; node = node.next)
        {
            if (node.maxPos > zPos)
            {
                return prevCrack;
            }
            prevCrack = node;
        }
        return null;
    }

    public Crack ClosestCrackAfterPosition(float zPos)
    {
        for (Crack node = crackListSentinel.next; node != crackListSentinel; node = node.next)
        {
            if (node.maxPos > zPos)
            {
                return node;
            }
        }
        return null;
    }

    #endregion

    /// <summary>
    /// This is the z coordinate of the shared BiPed's position in this ground's local space.
    /// </summary>
    float currentBipedPos
    {
        get { return transform.InverseTransformPoint(BiPed.InstancePos).z; }
    }

    #region Update Functions
    // Update is called once per frame
    void Update()
    {
        for (Crack node = crackListSentinel.next; node != crackListSentinel; node = node.next)
        {
            node.Update();
        }
    }


    void FixedUpdate()
    {
        for (Crack node = crackListSentinel.next; node != crackListSentinel; node = node.next)
        {
            node.UpdateCollision();
        }
    }
    #endregion

    #region Debug
    public void ResetCracks()
    {
        for (Crack node = crackListSentinel.next; node != crackListSentinel; node = node.next)
        {
            node.ResetCrack(false);
        }
    }

    /// <summary>
    /// A linear search from the tail, returning null when no crack holds that index.
    /// </summary>
    public Crack FindCrackWithIndex(int index)
    {
        for (Crack node = crackListSentinel.prev; node != crackListSentinel; node = node.prev)
        {
            if (node.crackIndex == index)
            {
                return node;
            }
        }
        return null;
    }

    #endregion
}
