using UnityEngine;

/// <summary>
/// The achievements badges are unlocked by, each following a counter the game saves.
/// HasUnlockedThisGame marks an unlock since the current run started.
/// </summary>
public class Achievements {
    static Achievements instance;
    public static Achievements Instance { get { return instance ?? (instance = new Achievements()); } }

    public Achievement[] achievements = {
        new Achievement("games_10", "Games", 10),
        new Achievement("games_100", "Games", 100),
        new Achievement("gifts_10", "GiftsOpened", 10),
        new Achievement("revives_10", "RevivesUsed", 10),
        new Achievement("crack_10", "DeathCount_Crack", 10),
        new Achievement("car_10", "DeathCount_HitByCar", 10),
        new Achievement("burned_10", "DeathCount_Burned", 10),
        new Achievement("ice_10", "DeathCount_Ice", 10),
        new Achievement("caught_5", "DeathCount_CaughtPlayer", 5),
    };

    bool wasInRun;

    public Achievement GetAchievementById(string id) {
        foreach (Achievement a in achievements) {
            if (a.id == id) {
                return a;
            }
        }
        return null;
    }

    public int RemainingAcheivementValue(string id) {
        Achievement a = GetAchievementById(id);
        return a == null ? 0 : Mathf.Max(0, a.target - a.progress.Value);
    }

    /// <summary>
    /// Called every frame: notes which achievements are still locked when a run starts, saves the
    /// unlock of every achievement whose counter reached its target, and reports changed progress
    /// (in percent) to the social service once the player is signed in.
    /// </summary>
    public void CheckAchievements() {
        bool inRun = Game.Instance != null && Game.Instance.HasPlayerStartedStepping;
        foreach (Achievement a in achievements) {
            if (inRun && !wasInRun) {
                a.wasLockedAtGameStart = !a.unlockedSaveValue.Bool;
            }
            if (a.IsReached && !a.unlockedSaveValue.Bool) {
                a.unlockedSaveValue.Bool = true;
            }
            int progress = Mathf.Min(a.progress.Value, a.target);
            if (progress > 0 && progress != a.lastReportedProgress && Leaderboards.IsAuthenticated) {
                a.lastReportedProgress = progress;
                Social.ReportProgress(a.id, 100.0 * progress / a.target, success => { });
            }
        }
        wasInRun = inRun;
    }
}
