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

	// The world a quick match was asked for, until the match service answers; null when none is.
	static World quickMatchWorld;
	// Where the run being played started, sent with it.
	static int runStartingDistance;

	/// <summary>
	/// The match service is the game's own server, always there; the ghost lives beside the player.
	/// </summary>
	public static void Initialise()
	{
		IsSupported = true;
		challenerBiped = new GameObject("ChallengerBiped").AddComponent<ChallengerBiped>();
		challenerBiped.transform.SetParent(Game.Instance.rootTransform);
	}

	public static void Update()
	{
		// The ghost starts where the player does, until it is spawned.
		if (challenerBiped.legs == null)
		{
			challenerBiped.transform.position = Game.Instance.characterSpawnOffset;
		}

		if (quickMatchWorld == null)
		{
			return;
		}
		World world = quickMatchWorld;
		quickMatchWorld = null;
		IsOverlayUp = false;
		gameShouldBePaused = false;

		ChallengeInfo run = MatchServer.Server.QuickMatch((int)world.worldType) as ChallengeInfo;
		if (run == null)
		{
			Debug.Log("Quick match: no opponent found in " + world.name);
			return;
		}
		// A fresh challenge from the stored run, so playing it marks only this one as performed.
		ChallengeInfo info = new ChallengeInfo();
		info.world = run.world;
		info.startingDistance = run.startingDistance;
		info.recordedInput = run.recordedInput;
		info.characterCustomization = run.characterCustomization;
		info.opponentPlayer = run.opponentPlayer;
		info.opponentBestScore = run.opponentBestScore;
		info.hasOpponentSetScore = run.hasOpponentSetScore;
		currentChallengeInfo = info;
		Debug.Log("Quick match: " + run.opponentPlayer.username + " in " + run.world.name + ", score " + run.opponentBestScore);

		// A ghost left from a challenge before is rebuilt for this one.
		challenerBiped.DestroyCharacter();
		Game.Instance.menuState = MenuState.ChallengePrepare;
		Game.Instance.ReloadScene();
	}

	/// <summary>
	/// Asks the match service for an opponent in that world; the answer comes in Update, with the
	/// overlay up meanwhile.
	/// </summary>
	public static void StartQuickMatch(World world)
	{
		quickMatchWorld = world;
		IsOverlayUp = true;
		gameShouldBePaused = true;
	}

	public static void DebugTestChallenge()
	{
		StartQuickMatch(World.worlds.GetClampedElementOrDefault(DebugOptions.WorldTypeForChallengeTest));
	}

	/// <summary>
	/// A run started in a loaded challenge counts as the player's go at it.
	/// </summary>
	public static void GameStarted()
	{
		runStartingDistance = World.Instance.LastCheckpointDistance;
		if (currentChallengeInfo.IsValidChallenge)
		{
			currentChallengeInfo.hasPerformedInChallenge = true;
		}
	}

	/// <summary>
	/// A finished run goes to the match service as a challenge for whoever is matched against it.
	/// </summary>
	public static void GameEnded(bool canceledGame)
	{
		if (canceledGame)
		{
			return;
		}
		Inventory inventory = Inventory.Instance;
		ChallengeInfo run = new ChallengeInfo();
		run.world = World.Instance;
		run.startingDistance = runStartingDistance;
		run.recordedInput = BiPed.Instance.recordedInput;
		run.characterCustomization.Head = inventory.SelectedHead.Value.ToString();
		run.characterCustomization.Body = inventory.SelectedBody.Value.ToString();
		run.characterCustomization.Legs = inventory.SelectedLegs.Value.ToString();
		run.characterCustomization.BeFemale = inventory.BeFemale.Value;
		run.opponentPlayer.username = inventory.UserID;
		run.opponentBestScore = Score.Instance.score;
		run.hasOpponentSetScore = true;
		MatchServer.Server.SendRun((int)run.world.worldType, run);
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
