/// <summary>
/// What happened in the current run; reset when a new run starts.
/// </summary>
public class PerGameStats
{
    public int coinsCollected;
    public bool missionCompleted;
    public bool purchaseSuccessful;

    public void Reset()
    {
        coinsCollected = 0;
        missionCompleted = false;
        purchaseSuccessful = false;
    }
}
