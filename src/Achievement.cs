/// <summary>
/// Reached when the saved counter it follows gets to its target. The unlock is saved in the
/// inventory as "achievement.&lt;id&gt;".
/// </summary>
public class Achievement {
    public string id;
    public InventoryItem progress;
    public int target;
    public InventoryItem unlockedSaveValue;
    public bool wasLockedAtGameStart;
    public int lastReportedProgress = -1;

    public Achievement(string id, string progressItemName, int target) {
        this.id = id;
        this.target = target;
        progress = Inventory.Instance.GetItem(progressItemName);
        unlockedSaveValue = Inventory.Instance.GetItem("achievement." + id);
    }

    public bool IsReached { get { return progress.Value >= target; } }

    /// <summary>
    /// Reached since the current run started. Read from the counter itself, so a counter raised
    /// just before the end-of-run menu asks (a death) counts before CheckAchievements runs again.
    /// </summary>
    public bool HasUnlockedThisGame { get { return wasLockedAtGameStart && IsReached; } }
}
