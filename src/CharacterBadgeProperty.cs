using UnityEngine;

[CreateAssetMenu]
public class CharacterBadgeProperty : ScriptableObject {
    #region STRUCTS/ENUMS

    /// <summary>
    /// Order matters only as stored in serialized assets; reordering changes what existing entries
    /// mean.
    /// </summary>
    public enum BadgeType {
        NORMAL,
        EMPTY,
        RANDOM, // used for shuffle, this property holds a unique model
    }

    /// <summary>
    /// Values are used as indexes into pricePointCosts, so that array must keep the same order and
    /// at least as many entries.
    /// </summary>
    public enum PricePoint {
        NONE, // used by badges we don't want to buy

        BASE,
        UNCOMMON,
        RARE,
        EPIC,
    }
    // holds price point cost and model icon to represent what you'll be spending
    [System.Serializable]
    public struct PricePointInfo {
        public int cost;
        public Mesh icon;
    }

    [System.Serializable]
    public struct BadgeInfo {
        public string name;
        public GameObject prefab;
        public BadgeType badgeType;
        public TranslationReference title;
        public TranslationReference description;
        public TranslationReference locked;
        public TranslationReference remainDesc;
        public string achievementId;
        public PricePoint price;

        // the world this badge is allowed to be flown in
        public WorldType requiresWorld;

        /// <summary>
        /// Badges priced NONE read entry 0, so that entry's cost applies to them.
        /// </summary>
        public int Cost { get { return CharacterBadgeProperty.Instance.pricePointCosts[(int)price].cost; } }
        public Mesh CostIcon { get { return CharacterBadgeProperty.Instance.pricePointCosts[(int)price].icon; } }
        public int RemainingToUnlock { get { return IsLocked() ? Achievements.Instance.RemainingAcheivementValue(achievementId) : 0; } }
        public bool IsLocked() {
            if(string.IsNullOrEmpty(achievementId)) {  return false; }
            Achievement achievement = Achievements.Instance.GetAchievementById(achievementId);
            // An achievement id that is not found counts as unlocked.
            return achievement != null && !achievement.unlockedSaveValue.Bool;
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||: free badges are owned once unlocked, and any badge
        /// flagged owned in the inventory counts no matter what.
        /// </summary>
        public bool IsPurchased() { return price == CharacterBadgeProperty.PricePoint.NONE && !IsLocked() || Inventory.Instance.GetItem("badge." + name, 0).Bool; }
        public bool CanAfford() { return Inventory.Instance.Coins.Value >= Cost; }
        /// <summary>
        /// Takes no affordability or ownership check; callers check CanAfford first, or coins can
        /// go negative.
        /// </summary>
        public void PurchaseBadge() {
            Inventory.Instance.Coins.Value -= Cost;
            Inventory.Instance.GetItem("badge." + name, 0).Bool = true;
        }

        public bool WorldIsUnlocked { get { return requiresWorld == WorldType.AllWorlds || World.GetWorldForType(requiresWorld).IsUnlocked(); } }
    }
    #endregion

    #region VARIABLES
    public PricePointInfo[] pricePointCosts;
    #endregion


    private static CharacterBadgeProperty instance = null;
    /// This is our instance member variable.
    /// The reason why this is static is because the Singleton 
    /// pattern requires a single instance for the whole class.

    public static CharacterBadgeProperty Instance {
        get {
            // Loaded lazily from Resources on first use; if the asset is missing, it stays null
            // and loading is attempted again on each access.
            return instance ?? (instance = Resources.Load("Badges\\BadgeProperty") as CharacterBadgeProperty);
        }
    }

    // returns if we did unlock a badge this game and have yet to display it
    // returns index if true, -1 if not
    public int UnlockedBadgeThisGame {
        get {
            // Returns the first match in list order, even if several badges unlocked this game.
            for (int i = 0; i < badges.Length; ++i) {
                if (Utils.IsNotNullOrEmpty(badges [i].achievementId)) {
                    Achievement ach = Achievements.Instance.GetAchievementById(badges [i].achievementId);
                    if (ach != null && ach.HasUnlockedThisGame)
                        return i;
                }
            }
            return -1;
        }
    }
    // returns if we can afford at least 1 badge in the collection
    public bool CanAffordBadge {
        get {
            int coins = Inventory.Instance.Coins.Value;
            for (int i = 0; i < badges.Length; ++i) {
                // Free badges count as purchased once unlocked, so only locked or paid badges can
                // be skipped here.
                if (!badges[i].IsLocked() && !badges[i].IsPurchased() && badges[i].Cost <= coins)
                    return true;
            }
            return false;
        }
    }
    // returns the affordable price point we can get, i.e. at 500 coins this will return 1 because it doesn't have
    // enough to afford 2, -1 if we can't afford any price point badges
    public int HighestPricePoint {
        get {
            int pos = 0;
            int coins = Inventory.Instance.Coins.Value;
            // Costs must be in ascending order; the loop stops at the first cost over the coin
            // total. With costs 0,100,500,1000 and 600 coins it returns 2.
            for (; pos < pricePointCosts.Length; ++pos) {
                if (pricePointCosts[pos].cost > coins)
                    break;
            }

            return pos - 1;
        }
    }

    #region VARIABLES
    public BadgeInfo[] badges = new BadgeInfo[0];
    #endregion
}
