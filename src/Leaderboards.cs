using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's leaderboards on the platform's social service. Scores submitted before the player is
/// signed in wait, the best per board, and are reported by Update once signed in.
/// </summary>
public static class Leaderboards {
	public static string DistanceReached = "DistanceReached";
	public static string Scores = "Scores";

	static bool hasAskedToLogin;
	static Dictionary<string, long> pendingScores = new Dictionary<string, long>();

	public static bool IsAuthenticated => Social.localUser.authenticated;

	/// <summary>
	/// Called each frame the login view may show; signs in once per session.
	/// </summary>
	public static void PermitLoginView() {
		if (!hasAskedToLogin && !IsAuthenticated) {
			hasAskedToLogin = true;
			Social.localUser.Authenticate(success => Debug.Log("Leaderboards: signed in " + success));
		}
	}

	public static void SubmitScore(string board, long score) {
		long pending;
		if (!pendingScores.TryGetValue(board, out pending) || score > pending) {
			pendingScores[board] = score;
		}
		Update();
	}

	public static void Update() {
		if (pendingScores.Count > 0 && IsAuthenticated) {
			foreach (var pair in pendingScores) {
				Social.ReportScore(pair.Value, pair.Key, success => { });
			}
			pendingScores.Clear();
		}
	}

	public static void ShowUI() {
		Social.ShowLeaderboardUI();
	}
}
