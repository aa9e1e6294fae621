using static TestGame;
using System.Linq;
using UnityEngine;
using Xunit;

// Challenges, the gameplay recording, deep links and the debug options, run on the scene the
// start builds.
public class ChallengeTests
{
    // A new start of the program with no saved progress but the tutorial behind (distance 100), no
    // challenge loaded and an empty match server.
    static Game Boot()
    {
        return TestGame.Boot(false, () =>
        {
            World.worlds[0].DistanceReachedBaseValue.Value = 100;
            SteppyChallenges.currentChallengeInfo = new SteppyChallenges.ChallengeInfo();
            MatchServer.Server.Clear();
        });
    }



    // A step; onto a crack it returns as the foot lands, before the fall (whose ragdoll and combo
    // payout a replay doesn't repeat).
    static void Step(bool ontoCrack)
    {
        TestGame.Step(ontoCrack);
        if (!ontoCrack)
            Run(0.1f);
    }

    [Fact]
    public void ARecordedRunReplaysToTheSameFootstepsAndScore()
    {
        Game game = Boot();
        for (int i = 0; i < 3; i++)
            Step(ontoCrack: false);
        Step(ontoCrack: true);
        BiPed player = BiPed.Instance;
        Assert.Equal(3, Score.Instance.score);
        Vector3[] feet = { player.inFrontFoot.solePos, player.backFoot.solePos };
        Run(6f);

        game.mainButtons.StartQuickMatch();
        Run(2f);
        Assert.Equal(MenuState.ChallengePrepare, game.menuState);
        Assert.Equal(Inventory.Instance.UserID, Program.ShownText(game.challengePrepareMenu.opponentPlayerUI.usernameText));
        game.worldSelectMenu.AcceptWorld();
        Run(3f);
        BiPed ghost = SteppyChallenges.challenerBiped.legs;
        for (int i = 0; i < 60 * 30 && !ghost.hasFallenOver; i++)
            MainScene.Frame();

        Assert.Equal(BiPed.DeathType.Crack, ghost.deathType);
        Assert.Equal(3, ghost.recordedInputPlaybackState.currentScore);
        Assert.Equal(4, ghost.recordedInputPlaybackState.currentFootstepIndex);
        Assert.Equal(feet[0].z, ghost.inFrontFoot.solePos.z, 3);
        Assert.Equal(feet[1].z, ghost.backFoot.solePos.z, 3);
        // No challenge is left loaded for the tests after.
        SteppyChallenges.currentChallengeInfo = new SteppyChallenges.ChallengeInfo();
    }

    [Fact]
    public void AQuickMatchWithNoStoredRunFindsNoOpponent()
    {
        Game game = Boot();
        game.mainButtons.StartQuickMatch();
        Assert.True(SteppyChallenges.IsOverlayUp);
        Run(1f);
        Assert.False(SteppyChallenges.IsOverlayUp);
        Assert.False(SteppyChallenges.currentChallengeInfo.IsValidChallenge);
        Assert.False(game.IsChallengeLoaded);
        Assert.Equal(MenuState.Gameplay, game.menuState);
    }

    // The link the system hands over is read within a second; "makesticker" opens the sticker
    // editor, which records a clip while it is up and saves it once its back button is pressed.
    [Fact]
    public void TheStickerLinkOpensTheEditorAndItsBackButtonSavesTheClip()
    {
        Game game = Boot();
        RecordGameplay recorder = game.mainButtons.gameplayRecorder;
        PlayerPrefs.SetString("url", "steppypants://makesticker");
        Run(1.5f);
        Assert.Equal(MenuState.StickerEditor, game.menuState);
        Run(1f);
        Assert.True(recorder.IsRecording);

        Program.Click("StickerEditorBack");
        Run(3f);
        Assert.NotEqual(MenuState.StickerEditor, game.menuState);
        Assert.True(recorder.HasSaved);
    }

    // A gift link needs the maker's key, which the game only holds as a placeholder.
    [Fact]
    public void AGiftLinkWithAWrongUserOrABadPayloadGrantsNothing()
    {
        Boot();
        int coins = Inventory.Instance.Coins.Value;
        string gift = "{\"userid\":\"someone else\",\"uniqueGift\":\"gift1\",\"Coins\":100}";
        foreach (string payload in new[] { System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(gift)), "not a payload" })
        {
            PlayerPrefs.SetString("url", "steppypants://" + payload);
            Run(1.5f);
            Assert.False(PlayerPrefs.HasKey("url"));
        }
        Assert.Equal(coins, Inventory.Instance.Coins.Value);
        Assert.False(PlayerPrefs.HasKey("gift1"));
    }

    // Recording starts with the first step; D held asks for the clip, saved once the recorder
    // stops, 2 s after the death.
    [Fact]
    public void ARunIsRecordedAndSavedAtItsEnd()
    {
        Game game = Boot();
        RecordGameplay recorder = game.mainButtons.gameplayRecorder;
        Assert.False(recorder.HasValidRecording);
        Step(ontoCrack: false);
        Assert.True(recorder.IsRecording);
        Input.PressKey(KeyCode.D);
        MainScene.Frame();
        Step(ontoCrack: true);
        Run(3f);
        Assert.True(recorder.HasValidRecording);
        Assert.True(recorder.HasSaved);
    }

    [Fact]
    public void DeveloperOptionsAndKeysActOnTheGame()
    {
        Boot();
        SROptions.Current.Give100Coins();
        Input.PressKey(KeyCode.C);
        MainScene.Frame();
        Assert.Equal(200, Inventory.Instance.Coins.Value);

        var language = Translations.Instance.currentLanguage;
        SROptions.Current.CycleLanguage();
        Assert.NotEqual(language, Translations.Instance.currentLanguage);

        CharacterSliceProperties slice = GlobalReferences.Instance.characters.First(c => !c.unlockedByDefault).head;
        SROptions.Current.UnlockAllCostumes();
        Assert.True(slice.isUnlocked);
        SROptions.Current.LockAllCostumes();
        Assert.False(slice.isUnlocked);

        SROptions.Current.DistancePlus100();
        Assert.Equal(200, Inventory.Instance.DistanceReached.Value);

        // Typed: a switch toggles, another setting takes its text, an unknown name is refused.
        Program.Option("Invincible");
        Program.Option("ForcedCameraAngle=2");
        Program.Option("NoSuchThing");
        Assert.Equal(2, DebugOptions.ForcedCameraAngle);
        Step(ontoCrack: true);
        Run(1f);
        Assert.False(BiPed.Instance.hasFallenOver);

        SROptions.Current.ResetProgress();
        Run(1f);
        Assert.Equal(0, Inventory.Instance.Coins.Value);
        Assert.Equal(0, Inventory.Instance.DistanceReached.Value);
    }
}
