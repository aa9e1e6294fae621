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

    // Where the crack was laid (see Lay) and what was laid, for a reset to put back.
    Transform parent;
    float holeLength;
    CrackType laidType;
    bool laidHasCoin;
    bool laidIsCoinBag;
    // Place in its combo: 1 for the first crack cleared in a row.
    int comboNumber;
    bool hasPaidCombo;

    const float TimeToLiftNextFootBeforeLosingCombo = 0.5f;
    const int MinComboLength = 3;
    const int CoinBagValue = 5;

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
        stepCount = 0;
        comboIndexOnStep = -1;
        comboNumber = 0;
        hasPaidCombo = false;
        currentComboColor = Color.white;
        firstSteppedOnAtTime = 0f;
        firstStartedLiftedNextFootAtTime = 0f;
        loseComboAtTime = 0f;
        timeNeededToLiftFootBeforeLosingCombo = TimeToLiftNextFootBeforeLosingCombo;
        // A revive keeps what the run changed (filled cracks, collected coins); a new round gets
        // the street as it was laid.
        if (!isRevive)
        {
            crackType = laidType;
            hasCoin = laidHasCoin;
            isCoinBag = laidIsCoinBag;
            isSafePaver = false;
            if (obstacle != null)
            {
                obstacle.isFilled = false;
            }
        }
        if (parent != null)
        {
            UpdatePosition();
        }
    }

    /// <summary>
    /// Lays the crack in ground's list: its hole ends at local z localStartPoint of parent and is
    /// holeLength long. The crack's current type and coins are what a reset puts back.
    /// </summary>
    public void Lay(Ground ground, Transform parent, float holeLength)
    {
        this.ground = ground;
        this.parent = parent;
        this.holeLength = holeLength;
        laidType = crackType;
        laidHasCoin = hasCoin;
        laidIsCoinBag = isCoinBag;
        UpdatePosition();
        ground.AddCrackToListInOrder(this);
    }

    /// <summary>
    /// Positions follow the object the crack was laid on, so cracks move with their chunk when
    /// the level is shifted back to a new checkpoint (PersistentLevelChunkPlacer.SetBaseChunkIndex).
    /// </summary>
    void UpdatePosition()
    {
        maxPos = ground.transform.InverseTransformPoint(parent.TransformPoint(new Vector3(0f, 0f, localStartPoint))).z;
        minPos = maxPos - holeLength;
        centerOfCrackHole = parent.TransformPoint(new Vector3(0f, 0.0625f, localStartPoint - holeLength * 0.5f));
    }

    public void SteppedOn(Foot foot)
    {
        if (obstacle != null)
        {
            obstacle.SteppedOn(foot);
        }
        foot.biPed.FootTouchedCrack(foot, this);
    }

    public void SteppedOff(Foot foot)
    {
        if (obstacle != null)
        {
            obstacle.SteppedOff(foot);
        }
    }

    /// <summary>
    /// A foot landed past this crack (the furthest one behind it). The first landing past it
    /// scores every crack cleared since the last one stepped over; cleared quickly one after the
    /// other they build a combo. Landing again between the same cracks loses the combo.
    /// </summary>
    public void SteppedInBetween(Foot foot)
    {
        BiPed biPed = foot.biPed;
        if (stepCount != 0)
        {
            if (stepCount > 0)
            {
                stepCount++;
                biPed.LoseCombo();
            }
            return;
        }

        Crack last = biPed.lastCrackSteppedOver;
        if (last != null && last.ground != ground)
        {
            last = null;
        }
        int cleared = 1;
        if (last != null)
        {
            for (Crack c = prevCrack; c != null && c.stepCount == 0 && c.crackIndex > last.crackIndex; c = c.prevCrack)
            {
                cleared++;
            }
        }

        bool continuesCombo = last != null && last.stepCount > 0 && last.comboIndexOnStep == ground.comboIndex && last.loseComboAtTime <= 0f;
        if (!continuesCombo)
        {
            ground.comboIndex++;
        }
        int number = (continuesCombo ? last.comboNumber : 0) + cleared;
        bool isMainPlayer = biPed.characterType == CharacterType.MainPlayer;
        bool speedup = false;
        Crack crack = this;
        for (int i = 0; i < cleared; i++, crack = crack.prevCrack)
        {
            crack.stepCount = 1;
            crack.comboIndexOnStep = ground.comboIndex;
            crack.comboNumber = number - i;
            crack.currentComboColor = Game.Instance.GetColorForCombo(crack.comboNumber);
            speedup |= crack.isSpeedupCrack;
            if (crack.hasCoin && isMainPlayer)
            {
                Game.Instance.AddCollectedCoin(crack.centerOfCrackHole + Vector3.up * 0.25f, Quaternion.identity, Coin.Destination.CoinCounter_MainMenu, crack.isCoinBag ? CoinBagValue : 1);
                crack.hasCoin = false;
                crack.isCoinBag = false;
            }
        }

        firstSteppedOnAtTime = Time.time;
        biPed.lastCrackSteppedOver = this;
        int lastCheckpoint = World.Instance.LastCheckpointDistance;
        biPed.CurrentDistanceReached = DistanceReachedForCrack;
        // A new checkpoint reached: the street left behind is dropped.
        if (isMainPlayer && World.Instance.LastCheckpointDistance != lastCheckpoint)
        {
            Game.Instance.levelChunks.OnCheckpointChange();
        }

        // Speed-up cracks only count in a combo: the step must follow the last one in time.
        if (speedup && continuesCombo && World.Instance.comboType == World.ComboType.SPEEDUP)
        {
            biPed.currentSpeedMultiplier *= biPed.movementProperties.speedupAmountFromNotStopping;
            if (isMainPlayer)
            {
                Score.Instance.ShowSpeedupComboText(ground, number, centerOfCrackHole);
            }
        }

        if (isMainPlayer)
        {
            if (World.Instance.scoreType == World.ScoreType.COLLECTED)
            {
                Score.Instance.collectedScore += cleared;
            }
            else
            {
                Score.Instance.AddStep(cleared);
            }
            Mission.Instance.OnAction(MissionInfo.ActionType.Step);
            Mission.Instance.OnAction(MissionInfo.ActionType.Score, cleared);
        }
    }

    public void StartedLiftingNextFoot()
    {
        if (firstStartedLiftedNextFootAtTime <= 0f)
        {
            firstStartedLiftedNextFootAtTime = Time.time;
        }
    }

    /// <summary>
    /// BiPed.LoseCombo gives each crack of a lost combo a time, later the further back it lies:
    /// at that time the crack sends its combo point to the score as a popup. Where the score is
    /// collected instead, the combo's first crack, last in line, counts the combo and shows it.
    /// </summary>
    public void Update()
    {
        if (obstacle != null)
        {
            obstacle.Update();
        }
        if (hasCoin)
        {
            var references = GlobalReferences.Instance;
            SceneRender.DrawMesh(isCoinBag ? references.CoinBagMesh : references.CoinMesh, centerOfCrackHole + Vector3.forward * length * 0.5f, Quaternion.identity, references.CoinMaterial, Layers.World.Index);
        }
        if (loseComboAtTime > 0f && !hasPaidCombo && stepCount > 0 && Time.time >= loseComboAtTime)
        {
            hasPaidCombo = true;
            Crack end = this;
            while (end.nextCrack != null && end.nextCrack.stepCount > 0 && end.nextCrack.comboIndexOnStep == comboIndexOnStep)
            {
                end = end.nextCrack;
            }
            int comboLength = end.comboNumber;
            if (comboLength < MinComboLength || ground != Ground.MainPlayerInstance)
            {
                return;
            }
            if (World.Instance.scoreType == World.ScoreType.COLLECTED)
            {
                if (comboNumber == 1)
                {
                    ground.lastCollectedComboNumber++;
                    Score.Instance.ShowComboText(ground, comboLength, end.centerOfCrackHole + Vector3.up * 0.5f);
                }
            }
            else
            {
                // The popup adds its point to the score when it reaches the counter.
                Game.Instance.InstantiateScorePopup(centerOfCrackHole, 1, comboNumber);
            }
        }
    }

    public void UpdateCollision()
    {
        if (obstacle != null)
        {
            obstacle.FixedUpdate();
        }
    }
}
