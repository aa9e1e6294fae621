/// <summary>
/// Reached when the saved counter it follows gets to its target. The unlock is saved in the
/// inventory as "achievement.&lt;id&gt;".
/// </summary>
public class Achievement {
    public string id;
    public InventoryItem progress;
    public int target;
    public InventoryItem unlockedSaveValue;
    public bool HasUnlockedThisGame;
    public int lastReportedProgress = -1;

    public Achievement(string id, string progressItemName, int target) {
        this.id = id;
        this.target = target;
        progress = Inventory.Instance.GetItem(progressItemName);
        unlockedSaveValue = Inventory.Instance.GetItem("achievement." + id);
    }
}
