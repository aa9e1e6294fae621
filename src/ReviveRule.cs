/*
 * Decides, with a random roll, whether a revive may be offered for the current run. CanRevive
 * compares the effective score and the stored counters in Inventory against two serialized tables.
 * The bestScoreCutoff table gates on lifetime best score and games played. The
 * effectiveScoreCuttoff table is then tried entry by entry, and each entry that passes gets its
 * own random chance. Every table entry is a set of minimums.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class ReviveRule
{
    public float minDistanceReached;

    [Serializable]
    public struct BestScoreCutoff
    {
        public int minScore;
        public int minGames;
    }
    public BestScoreCutoff[] bestScoreCutoff;

    [Serializable]
    public struct EffectiveScoreCuttoff
    {
        public int minScore;
        public float minPercentBestScore;
        public int minGamesAtCheckpoint;
        public int minGamesSinceShownOption;
        public float chanceToShow;
    }
    public EffectiveScoreCuttoff[] effectiveScoreCuttoff;

    public bool CanRevive
    {
        get
        {
            // No revive when the current run already matches or beats the best score, or before
            // the required distance has been reached.
            if (Score.effectiveScore >= Inventory.Instance.BestScore.Value)
            {
                return false;
            }
            else if (Inventory.Instance.DistanceReached.Value < this.minDistanceReached)
            {
                return false;
            }
            else
            {
                // Only the first entry whose minScore and minGames both pass is used. Its inner
                // check decides the result, and the loop never moves on to a later entry.
                for (int i = 0; i < bestScoreCutoff.Length; i += 1)
                {
                    if (Inventory.Instance.BestScore < bestScoreCutoff[i].minScore)
                    {
                        continue;
                    }
                    if (Inventory.Instance.Games.Value < bestScoreCutoff[i].minGames)
                    {
                        continue;
                    }

                    int numGamesSinceShownReviveOption = Inventory.Instance.Games.Value - Inventory.Instance.LastShowedReviveOptionAtGameCount.Value;
                    int numGamesSinceLastCheckpointReached = Inventory.Instance.Games.Value - Inventory.Instance.GamesTotalWhenReachedLastCheckpoint.Value;

                    for (int j = 0; j < effectiveScoreCuttoff.Length; j += 1)
                    {
                        if (Score.effectiveScore < effectiveScoreCuttoff[j].minScore)
                        {
                            continue;
                        }

                        // minPercentBestScore is used as a fraction. With a best of 200 and 0.5,
                        // the run needs an effective score of at least 100.
                        if (Score.effectiveScore < (int)Inventory.Instance.BestScoreWithoutRevive * effectiveScoreCuttoff[j].minPercentBestScore)
                        {
                            continue;
                        }
                        if (numGamesSinceLastCheckpointReached < effectiveScoreCuttoff[j].minGamesAtCheckpoint)
                        {
                            continue;
                        }

                        if (numGamesSinceShownReviveOption < effectiveScoreCuttoff[j].minGamesSinceShownOption)
                        {
                            continue;
                        }

                        // The booster is 1 for the first four showings. After that it is
                        // (revivesUsed + 3) / showCount + 0.25, clamped to [0.5, 1]. For example,
                        // 10 showings with 1 revive used gives 0.65, and 20 showings with none
                        // used gives 0.4, raised to 0.5.
                        float chanceBooster =
                            Inventory.Instance.ReviveOptionShowCount.Value < 5 ? 1f :
                            Mathf.Clamp(
                                Mathf.Max(
                                    (float)(Inventory.Instance.RevivesUsed.Value + 3)) / Inventory.Instance.ReviveOptionShowCount.Value
                                + 0.25f
                                , 0.5f, 1f);

                        // Each passing entry rolls separately, so several matching entries give
                        // several chances before the final false.
                        if (Random.value < effectiveScoreCuttoff[j].chanceToShow * chanceBooster)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                //no rule matched. return false:
                return false;
            }
        }
    }
}
