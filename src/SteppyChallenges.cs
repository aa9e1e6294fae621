using UnityEngine;

/// <summary>
/// Challenges against another player's recorded run: the current challenge and the state the game
/// reads about it.
/// </summary>
public static class SteppyChallenges
{
	public class CharacterCustomisation
	{
		// Character indices, as text.
		public string Head;
		public string Body;
		public string Legs;
		// Nonzero means female.
		public int BeFemale;
	}

	public class ChallengeInfo
	{
		public class Opponent
		{
			public string username;
			public string avatarURL;
		}

		public World world;
		public int startingDistance;
		public InputRecording recordedInput;
		public CharacterCustomisation characterCustomization = new CharacterCustomisation();
		public Opponent localPlayer = new Opponent();
		public Opponent opponentPlayer = new Opponent();
		// Negative when the opponent has no best score.
		public int opponentBestScore = -1;
		public bool hasOpponentSetScore;
		public bool hasPerformedInChallenge;

		public bool IsValidChallenge
		{
			get { return world != null; }
		}
	}

	// Never null: an empty info means no challenge.
	public static ChallengeInfo currentChallengeInfo = new ChallengeInfo();
	public static ChallengerBiped challenerBiped;

	public static bool IsSupported;
	public static bool IsOverlayUp;
	public static bool gameShouldBePaused;

	public static void Initialise()
	{
		// The match service comes with the challenges issue.
	}

	public static void Update()
	{
		// The match service comes with the challenges issue.
	}

	public static void StartQuickMatch(World world)
	{
		// The match service comes with the challenges issue.
	}

	public static void DebugTestChallenge()
	{
		// The match service comes with the challenges issue.
	}

	/// <summary>
	/// A run started in a loaded challenge counts as the player's go at it.
	/// </summary>
	public static void GameStarted()
	{
		if (currentChallengeInfo.IsValidChallenge)
		{
			currentChallengeInfo.hasPerformedInChallenge = true;
		}
	}

	public static void GameEnded(bool canceledGame)
	{
		// Sending the result comes with the challenges issue.
	}

	public static void ClearChallengeIfHasBeenPerformedIn()
	{
		if (currentChallengeInfo.hasPerformedInChallenge)
		{
			currentChallengeInfo = new ChallengeInfo();
		}
	}

	public static void UnloadChallengeLevel()
	{
		currentChallengeInfo = new ChallengeInfo();
		Game.Instance.ReloadScene();
	}
}
