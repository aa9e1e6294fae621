// Stand-in for UnityEngine.Social (and the local user of UnityEngine.SocialPlatforms): a local
// player who always signs in; scores and achievement progress are recorded and logged, every call
// reports success, and no UI is shown.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalPlayer : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                Debug.Log("Social: local user authenticated");
                callback?.Invoke(true);
            }
        }

        static readonly List<(long score, string board)> scores = new List<(long score, string board)>();
        static readonly List<(string achievementID, double progress)> progress = new List<(string achievementID, double progress)>();

        public static ILocalUser localUser { get; } = new LocalPlayer();

        // Every ReportScore / ReportProgress call so far, oldest first.
        public static IReadOnlyList<(long score, string board)> reportedScores => scores;
        public static IReadOnlyList<(string achievementID, double progress)> reportedProgress => progress;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            scores.Add((score, board));
            Debug.Log("Social: ReportScore " + score + " to " + board);
            callback?.Invoke(true);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Social.progress.Add((achievementID, progress));
            Debug.Log("Social: ReportProgress " + achievementID + " " + progress);
            callback?.Invoke(true);
        }

        public static void ShowAchievementsUI() { Debug.Log("Social: ShowAchievementsUI"); }
        public static void ShowLeaderboardUI() { Debug.Log("Social: ShowLeaderboardUI"); }
    }
}
