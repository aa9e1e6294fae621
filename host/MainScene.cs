// The main scene, built in code as the engine would load it: every object that Game's fields and
// the menus reach, real components where the game runs through them, blank objects for art.
// Everything is built under an inactive root, wired, then woken at once (Awake in hierarchy order,
// Game first), as a scene load does.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public static partial class MainScene
{
    public static Game Build()
    {
        // The root starts inactive, so no component wakes while it is being added or while its
        // fields are being filled. Every reference is already in place when the root is activated
        // at the end.
        var root = new GameObject("Scene");
        root.SetActive(false);
        // The shared flag is reset on each build. Frame only ever ORs into it, so once it turns
        // true it stays true until the next Build.
        StreetScreen.shared = false;

        // Game is added before anything else, so it is first in hierarchy order.
        var game = Add<Game>("Game", root.transform);

        // Cameras: the main camera (tag MainCamera) with the HUD camera under it, and the UI camera.
        var camera = Obj("Main Camera", root.transform);
        // The MainCamera tag is what Unity's Camera.main looks for.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The FOV setter is asked for a 50-degree horizontal field of view and is handed to
        // MainCamera.
        var fov = camera.AddComponent<FieldOfViewSetter>();
        fov.desiredXFieldOfView = 50f;
        var mainCamera = camera.AddComponent<MainCamera>();
        mainCamera.fovSetter = fov;
        mainCamera.audioSources = new AudioSource[3];
        // MainCamera gets three audio sources, each routed to the shared SFX mixer group.
        // GlobalReferences.Instance is read here at build time, so it must already exist before
        // Build is called.
        for (int i = 0; i < mainCamera.audioSources.Length; i++)
        {
            mainCamera.audioSources[i] = camera.AddComponent<AudioSource>();
            mainCamera.audioSources[i].outputAudioMixerGroup = GlobalReferences.Instance.sfxMixerGroup;
        }
        // The camera mover is on the main camera's own object, so moving it moves the camera.
        game.cameraMover = camera.AddComponent<LagToTransform>();
        // The HUD camera is a child of the main camera, so it follows the main camera's transform.
        var hudCamera = Obj("HUD Camera", camera.transform);
        hudCamera.AddComponent<Camera>();
        var secondary = hudCamera.AddComponent<SecondaryCamera>();
        // The four effect shaders are new empty Shader objects.
        secondary.vignetteShader = new Shader();
        secondary.separableBlurShader = new Shader();
        secondary.chromAberrationShader = new Shader();
        secondary.convertDepthShader = new Shader();

        // Lighting: the settings and the main light on one object.
        var lighting = Add<LightingSettings>("Lighting", root.transform);
        lighting.gameObject.AddComponent<Light>();
        lighting.postRenderedHudLighting = Resources.Load("HudLighting") as LightingStateFile;
        // The effects array is empty, so there are no lighting effect objects.
        lighting.effects = new GameObject[0];

        var uiCamera = Obj("UI Camera", root.transform);
        uiCamera.AddComponent<Camera>();
        // The UI camera is handed the same lighting settings object.
        uiCamera.AddComponent<UICamera>().lighting = lighting;

        var eventSystem = Add<EventSystem>("EventSystem", root.transform);
        game.mainEventSystem = eventSystem;

        // The world: sky, street chunks, grounds, cars, platform, players.
        game.rootTransform = Obj("World", root.transform).transform;
        game.skySphere = Obj("SkySphere", game.rootTransform).transform;
        game.levelChunks = Add<PersistentLevelChunkPlacer>("LevelChunks", game.rootTransform);
        game.levelChunks.tagConditionIfChunkEnvironmentsAreDifferent = new TagConditionsSerialized();
        game.mainPlayerGround = Add<Ground>("MainPlayerGround", game.rootTransform);
        game.opponentPlayerGround = Add<Ground>("OpponentPlayerGround", game.rootTransform);
        game.carsRoot = Obj("Cars", game.rootTransform).transform;
        game.preGamePlatform = Obj("PreGamePlatform", game.rootTransform);
        game.otherPlayers = Add<OtherPlayers>("OtherPlayers", game.rootTransform);
        // The character select is built here, before BuildBadgeSelect, which adds a button to this
        // table's uiCanvas.
        game.characterTurnTable = BuildCharacterSelect(game.rootTransform);
        game.music = Add<PlayMusicWithSteps>("Music", root.transform);
        // Each of the three music tracks has its own 20-second clip.
        game.music.menu = new PlayMusicWithSteps.Track { clip = new AudioClip { name = "MenuMusic", length = 20f } };
        game.music.intro = new PlayMusicWithSteps.Track { clip = new AudioClip { name = "IntroMusic", length = 20f } };
        game.music.solo = new PlayMusicWithSteps.Track { clip = new AudioClip { name = "SoloMusic", length = 20f } };
        // The Effects/Sparkle and Effects/ScorePopup resources must load as GameObjects carrying
        // these components; otherwise the as-cast gives null and GetComponent throws.
        game.sparklePoolable = (Resources.Load("Effects/Sparkle") as GameObject).GetComponent<PoolableAsset>();
        game.scorePopupPrefab = (Resources.Load("Effects/ScorePopup") as GameObject).GetComponent<ScorePopup>();

        // The title logo and the boot animation (the icon leaves after 20 frames).
        game.logoMover = Add<LagToTransform>("Logo", root.transform);
        game.bootupAnimation = Add<Animation>("Bootup", root.transform);
        // The boot animation holds one 1-second clip, named IconOut, with the Icon object as its
        // child.
        game.bootupAnimation.AddClip(new AnimationClip { length = 1f }, "IconOut");
        Obj("Icon", game.bootupAnimation.transform);

        var hud = Obj("HUD", root.transform).transform;
        game.buildVersion = Text("BuildVersion", hud, null);
        // The score of a nearby player, read from the radio (whose functions are empty in the code).
        var nearbyScore = Add<RealtimeScoreSharing>("NearbyScore", hud);
        nearbyScore.output = Text("Text", nearbyScore.transform, null);
        game.inputBlocker = Obj("InputBlocker", hud);
        game.youDied = Obj("YouDied", hud);
        // The death notice holds for 2.
        game.youDied.AddComponent<YouDiedAnimator>().holdTime = 2f;
        Text("Text", game.youDied.transform, null);
        // The count-in before a challenge or a timed run: its clip is sampled by Game, 1.5 s long.
        game.countdownAnimation = Add<Animation>("Countdown", hud);
        // The countdown clip is registered under the name CountDownTimer.
        game.countdownAnimation.AddClip(new AnimationClip { length = 1.5f }, "CountDownTimer");
        game.speedUpTextAnimator = Add<Animator>("SpeedUpText", hud);
        // The speed-up text starts hidden; SetUpCoinsAndAds adds its Faster text later.
        game.speedUpTextAnimator.gameObject.SetActive(false);
        game.halloweenRunText = Obj("HalloweenRunText", hud);
        game.halloweenRunText.SetActive(false);

        // The order here matters. BuildSettings binds handlers on game.mainButtons, so the buttons
        // must exist first. SetUpCoinsAndAds reads game.score.coinCounterTransform, so the score
        // must be built before that call near the end.
        game.mainButtons = BuildMainButtons(game, hud);
        game.score = BuildScore(hud);
        game.missionDisplay = BuildMissionDisplay(hud);
        BuildSettings(game, root.transform);

        // The world select is built before the challenge prepare menu, whose two player panels are
        // placed under its challengesPrepareCanvas.
        game.worldSelectMenu = BuildWorldSelect(root.transform);
        game.stickerEditorMenu = Add<StickerEditorMenu>("StickerEditorMenu", root.transform);
        // The canvas is kept in a static field so Frame can scale it each frame.
        stickerEditorCanvas = Obj("Canvas", game.stickerEditorMenu.transform).transform;
        Button("StickerEditorBack", stickerEditorCanvas, () => game.IsInStickerEditor = false, null);
        game.challengePrepareMenu = Add<ChallengePrepareMenu>("ChallengePrepareMenu", root.transform);
        game.challengePrepareMenu.localPlayerUI = PlayerUI("LocalPlayer", game.worldSelectMenu.challengesPrepareCanvas.transform);
        game.challengePrepareMenu.opponentPlayerUI = PlayerUI("OpponentPlayer", game.worldSelectMenu.challengesPrepareCanvas.transform);
        // Reads the deep link the system hands over (PlayerPrefs "url", set by the start's `url`).
        Add<DevGiftManager>("DevGiftManager", root.transform);
        // The prize machine is only woken when it is entered; the badge menu hides its own canvas.
        game.badgeSelectMenu = game.mainButtons.badgeSelectMenu = BuildBadgeSelect(game, root.transform);
        game.launcherMachine = BuildLauncherMachine(root.transform);

        // Serialized values of the scene: camera places and movement.
        game.comboColorCycle = new[] { Color.yellow, Color.green, Color.blue, Color.red };
        game.gameplayCameraPositions = new[] { new Vector3(5f, 2.5f, -1f) };
        game.gameplayCameraOffsets = new[] { new Vector3(0f, 0f, 1f) };
        game.preGameCameraPosition = new Vector3(8f, 3f, -3f);
        game.preGameCameraLookat = new Vector3(0f, 1f, 2f);
        game.startupCameraPosition = new Vector3(8f, 3f, -3f);
        game.settingsCameraPositionOffset = new Vector3(6f, 2f, 0f);
        game.settingsCameraRotationOffset = Quaternion.identity;
        game.creditsCameraPositionOffset = new Vector3(6f, 4f, 0f);
        game.creditsCameraLookatOffset = new Vector3(0f, 2f, 0f);
        game.pauseMenuHeadCameraPositionOffset = new Vector3(3f, 0f, 0f);
        // These are the drag and acceleration of the camera's movement.
        game.cameraDrag = 0.8f;
        game.cameraAcceleration = 10f;
        // The death camera settings are a 0.5 shake-done time, a 1.5 zoom-out time, a 35-degree
        // field of view and no extra rotation.
        game.deathCamera.zoomOutAtTime = 1.5f;
        game.deathCamera.shakeDoneAtTime = 0.5f;
        game.deathCamera.fieldOfView = 35f;
        game.deathCamera.rotationOffset = Quaternion.identity;
        // Time slowdown starts at 0.25 and rises to 1 over the curve.
        game.timeSlowdownCurve = new AnimationCurve(new Keyframe(0f, 0.25f), new Keyframe(1f, 1f));
        game.backFootPickupCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        game.switchWordsCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        SetUpCoinsAndAds(game);
        // Only the front-foot drop curve has keys; pelvis bob and the dance curves are empty.
        game.movementProperties = new BiPed.MovementProperties
        {
            pelvisBob = new AnimationCurve(),
            frontFootDropCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)),
            danceRotation = new AnimationCurve(),
            dancePelvisX = new AnimationCurve(),
            dancePelvisY = new AnimationCurve(),
            dancePelvisZ = new AnimationCurve(),
        };

        // Activating the root wakes everything at once. Objects deactivated on their own stay
        // asleep: the launcher machine, delivery truck, speed-up text, claw, launcher objects and
        // the hidden canvases.
        root.SetActive(true);
        return game;
    }

    // The sticker editor's canvas, which comes in with the editor as its animation in the scene does.
    static Transform stickerEditorCanvas;

    // One frame of the engine: the scripts' frame (the scene's animations follow it), then the
    // cameras draw in order (main, HUD, UI), calling their scripts' OnPreCull, OnPreRender and
    // OnPostRender.
    public static void Frame()
    {
        // The scripts' frame runs first, so the canvas scale and shared flag below read the values
        // from this frame's updates.
        PlayerLoop.Frame();
        // The canvas is null before any Build. Otherwise its uniform scale equals the editor
        // amount: an amount of 0.5 gives a scale of (0.5, 0.5, 0.5).
        if (stickerEditorCanvas != null)
            stickerEditorCanvas.localScale = Vector3.one * Game.Instance.stickerEditorMenuAmount;
        // The game shares with nearby players at a scored step and at a death.
        StreetScreen.shared |= Score.Instance != null && (Score.Instance.score != 0 || Game.Instance.HasPlayerDied);
        // Inactive or disabled cameras are skipped. Each camera gets all three messages before the
        // next camera is handled.
        foreach (var camera in Camera.FindObjectsOfType<Camera>())
        {
            if (!camera.isActiveAndEnabled)
                continue;
            // The messages are sent in turn, so every active, enabled script on a camera gets
            // OnPreCull before any of them gets OnPreRender.
            foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                foreach (var script in camera.GetComponents<MonoBehaviour>())
                    if (script.isActiveAndEnabled)
                        Send(script, message);
        }
    }

    static void Send(MonoBehaviour script, string message)
    {
        // Reflection looks for an instance method with this name and no parameters, public or not.
        // If there is none, method is null and nothing is called.
        var method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        // An exception thrown inside the script arrives wrapped. Its inner exception is logged,
        // and the loop goes on to the remaining scripts and cameras.
        try { method?.Invoke(script, null); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }

    static MainButtons BuildMainButtons(Game game, Transform hud)
    {
        var buttons = Add<MainButtons>("MainButtons", hud);
        Transform t = buttons.transform;
        var curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // AnimationCurve is a class, so all five fields point to one curve object; a change to one
        // changes them all.
        buttons.scaleCurveX = buttons.scaleCurveY = buttons.lookAtCameraCurve = buttons.positionOffsetCurve = buttons.uploadCanvasArcAmountCurve = curve;
        buttons.gameplayRecorder = Add<RecordGameplay>("GameplayRecorder", t);
        buttons.deliveryTruck = Add<DeliveryTruck>("DeliveryTruck", t);
        // The truck is filled in and then deactivated. Its animation's OnEnable restarts the clip
        // each time the truck is woken later.
        BuildDeliveryTruck(buttons.deliveryTruck);
        buttons.deliveryTruck.gameObject.SetActive(false);

        // Shown before the first step: the world switch, the characters and the settings.
        var worldSwitch = Named("WorldSwitch", t);
        // This button has no click action of its own; it carries the named-element name
        // ModeSelect.
        buttons.worldSelectButton = Button("ModeSelect", worldSwitch, null, Strings.Start, "ModeSelect");
        Button("Characters", worldSwitch, () => game.IsInCharacterSelect = true, null);
        Button("Settings", worldSwitch, () => game.IsInSettings = true, Strings.Settings);
        Text("Tutorial", Named("TutorialAnimation", t), Strings.TutorialText);
        Button("Pause", Named("Pause", t), () => game.IsPaused = true, null);
        Button("Unpause", Named("Unpause", t), () => game.IsPaused = false, null);
        Text("NewBest", Named("NewBest", t), Strings.NewBest);
        Named("Processing", t);
        Named("CharacterSlicesUnlockedCounter", t);
        var coinsFromAd = Named("CoinsEarnedFromAd", t);
        buttons.coinsEarnedFromAdText = Text("Text", coinsFromAd, Strings.CoinsEarnedFromAd);
        buttons.coinsEarnedFromAdNumberText = Text("Number", coinsFromAd, Strings.NumberOfCoinsEarned);

        // The end-of-run popups.
        var revive = Named("ReviveMenu", t);
        // The revive option arrays hold the buttons' game objects rather than the buttons
        // themselves.
        buttons.reviveFromCoinsObjects = new[] { Button("PayForRevive", revive, buttons.PayForRevive, null).gameObject };
        buttons.reviveFromVideoObjects = new[] { Button("WatchAdForRevive", revive, buttons.WatchAdForRevive, null).gameObject };
        Button("SkipRevive", revive, buttons.SkipReviveMenuPressed, null);
        buttons.reviveMenuCounter = Add<NumericCounter>("Counter", revive);
        // Both popup counters are set to CustomDesiredValue rather than to coins or score.
        buttons.reviveMenuCounter.valueSource = NumericCounter.ValueSource.CustomDesiredValue;
        buttons.reviveCost = Text("Cost", revive, null);
        var doubleCoins = Named("DoubleCoinsMenu", t);
        Button("WatchAdForDoubleCoins", doubleCoins, buttons.WatchAdForDoubleCoins, null);
        Button("SkipDoubleCoins", doubleCoins, buttons.SkipDoubleCoinsMenuPressed, null);
        buttons.doubleCoinsCounter = Add<NumericCounter>("Counter", doubleCoins);
        buttons.doubleCoinsCounter.valueSource = NumericCounter.ValueSource.CustomDesiredValue;
        buttons.doubleCoinsNumber = Text("Number", doubleCoins, Strings.NumberOfCoinsEarned);
        var badgeUnlock = Named("BadgeUnlockMenu", t);
        Button("SkipBadgeUnlock", badgeUnlock, buttons.SkipBadgeUnlockMenuPressed, null);
        buttons.badgeUnlockPreview = Add<BadgeUnlockUI>("BadgeUnlockPreview", badgeUnlock);
        var reminder = Named("SetReminderMenu", t);
        Button("YesToSetReminder", reminder, buttons.YesToSetReminder, Strings.Ok);
        Button("NoToSetReminder", reminder, buttons.NoToSetReminder, Strings.Cancel);
        buttons.timeTillFreeGiftReminderText = Text("TimeTillFreeGift", reminder, null);

        // The end-of-run menu: offers in the middle, the bottom row below.
        buttons.mainMenuCanvas = Obj("MainMenuCanvas", t).transform;
        // The menu canvas is placed by world position, not local position.
        buttons.mainMenuCanvas.position = new Vector3(5f, 0f, 0f);
        buttons.specialButtons = Obj("SpecialButtons", buttons.mainMenuCanvas, true).transform as RectTransform;
        Transform special = buttons.specialButtons;
        // Continue, WinAPrize, BuyABadge, WorldReminder and Upload get no click action here, only
        // a uiName. Both WorldReminder and the world switch's button carry the name ModeSelect.
        Button("Continue", special, null, null, "Continue");
        buttons.freeGiftButton = Button("FreeGift", special, buttons.OpenFreeGift, Strings.SpecialDelivery);
        buttons.watchAdButton = Button("WatchAd", special, buttons.WatchAd, Strings.EarnCoins);
        buttons.winAPrizeButton = Button("WinAPrize", special, null, Strings.WinAPrize, "WinAPrize");
        buttons.coinsToGoText = Text("CoinsToGo", buttons.winAPrizeButton.transform, Strings.CoinsToGo);
        buttons.buyBadgeButton = Button("BuyABadge", special, null, null, "BuyABadge");
        buttons.worldReminderButton = Button("WorldReminder", special, null, null, "ModeSelect");
        buttons.costumeReminderButton = Button("CostumeReminder", special, () => game.IsInCharacterSelect = true, null);
        buttons.quickMatchReminderButton = Button("QuickMatchReminder", special, buttons.StartQuickMatch, Strings.QuickMatchButtonText);
        buttons.limitedTimeOfferContainer = Obj("LimitedTimeOffer", special);
        buttons.limitedTimeOfferTitleText = Text("Title", buttons.limitedTimeOfferContainer.transform, null);
        var offerButton = Button("ShowLimitedOffer", buttons.limitedTimeOfferContainer.transform, buttons.ShowLimitedOfferPressed, Strings.LimitedOffer);
        // Index 0 exists because a non-null text key makes Button create exactly one text
        // renderer.
        buttons.limitedTimeOfferButtonText = offerButton.fontRenderers[0];
        buttons.timeTillFreeGiftText = Text("TimeTillFreeGift", buttons.freeGiftButton.transform, null);
        buttons.postGameChallengeUI = Obj("PostGameChallengeUI", buttons.mainMenuCanvas);
        buttons.localChallengePlayerUI = PlayerUI("LocalPlayer", buttons.postGameChallengeUI.transform);
        buttons.opponentChallengePlayerUI = PlayerUI("OpponentPlayer", buttons.postGameChallengeUI.transform);
        // The challenge result panel starts hidden.
        buttons.postGameChallengeUI.SetActive(false);
        buttons.bottomButtons = Obj("BottomButtons", buttons.mainMenuCanvas, true).transform as RectTransform;
        Transform bottom = buttons.bottomButtons;
        buttons.leaderboardButton = Button("Leaderboards", bottom, buttons.LeaderboardsPressed, null);
        buttons.unitySocialEntryPointButton = Button("QuickMatch", bottom, buttons.StartQuickMatch, null).gameObject;
        buttons.uploadButton = Button("Upload", bottom, null, null, "Upload");
        Button("Characters", bottom, () => game.IsInCharacterSelect = true, null);
        Button("Settings", bottom, () => game.IsInSettings = true, Strings.Settings);
        return buttons;
    }

    static Score BuildScore(Transform hud)
    {
        // The score sits under a camera positioner, which sits under a named Score element. The
        // coin counter is the score's sibling under the same positioner.
        var positioner = Add<PositionInFrontOfCamera>("ScorePositioner", Named("Score", hud));
        var score = Add<Score>("Score", positioner.transform);
        // A Score-driven counter is added to the score's own object.
        score.gameObject.AddComponent<NumericCounter>().valueSource = NumericCounter.ValueSource.Score;
        score.scaleWhenInGame = 1f;
        // In-game placement is the same in portrait and landscape, (0, 0.35, 5). Menu placement is
        // (0, 0.25, 5).
        score.screenPosWhenInGame = score.screenPosWhenInGamePortrait = new Vector3(0f, 0.35f, 5f);
        score.screenPosWhenInMenu = new Vector3(0f, 0.25f, 5f);
        score.menuTransform = Obj("ScoreMenu", hud).transform;
        score.menuFinalPosition = Obj("MenuFinalPosition", score.menuTransform).transform;
        score.challengeMenuFinalPosition = Obj("ChallengeMenuFinalPosition", score.menuTransform).transform;
        score.coinFinalPosition = Obj("CoinFinalPosition", score.menuTransform).transform;
        score.coinCounter = Add<NumericCounter>("CoinCounter", positioner.transform);
        score.coinCounter.valueSource = NumericCounter.ValueSource.Coins;
        score.coinCounterTransform = score.coinCounter.transform;
        score.bestScoreText = Text("BestScore", score.transform, Strings.BestScore);
        // The combo sound list is empty.
        score.comboSounds = new AudioClip[0];
        score.comboTextPrefab = (Resources.Load("Effects/ComboText") as GameObject).GetComponent<FontRenderer>();
        return score;
    }

    static MissionDisplay BuildMissionDisplay(Transform hud)
    {
        var display = Add<MissionDisplay>("MissionDisplay", hud);
        Transform t = display.transform;
        display.toastBody = Add<FontRendererExtended>("Toast", t);
        display.counterContainer = Obj("Counter", t);
        display.counter = Add<NumericCounter>("Number", display.counterContainer.transform);
        // The counter's text uses the ToGo key, and the wrong-world text uses MissionOtherWorld.
        display.counterTranslation = new TranslationReference("ToGo", false);
        display.preCounter = Text("Pre", display.counterContainer.transform, null);
        display.postCounter = Text("Post", display.counterContainer.transform, null);
        display.wrongWorld = Text("WrongWorld", t, new TranslationReference("MissionOtherWorld", false));
        display.questTick = Obj("Tick", t).transform;
        display.cancelQuest = Button("CancelQuest", t, display.CancelQuest, Strings.Cancel);
        // Two separate audio sources on the display's object serve the normal toast and the
        // completion toast.
        display.toastNormalAudio = display.gameObject.AddComponent<AudioSource>();
        display.toastCompleteAudio = display.gameObject.AddComponent<AudioSource>();
        return display;
    }

    // The settings truck: the menu, the language list and the credits, each on its own canvas.
    static void BuildSettings(Game game, Transform parent)
    {
        game.settingsStuff = Obj("Settings", parent).transform;
        // All three settings canvases sit under one centre, at local position (0, 1.5, 3).
        var centre = Obj("Centre", game.settingsStuff).transform;
        centre.localPosition = new Vector3(0f, 1.5f, 3f);

        game.settingsMenuCanvas = Obj("SettingsMenuCanvas", centre);
        Transform menu = game.settingsMenuCanvas.transform;
        Button("Language", menu, () => game.IsSelectingLanguage = true, Strings.Language);
        Button("Credits", menu, () => game.IsViewingCredits = true, Strings.Credits);
        game.restorePurchasesButton = Button("RestorePurchases", menu, game.mainButtons.RestorePurchases, Strings.RestorePurchases);
        game.privacyPolicyButton = Button("PrivacyPolicy", menu, game.mainButtons.PrivacyPolicyPressed, Strings.PrivacyPolicy);
        Button("Back", menu, game.ExitSettings, null);

        game.settingsLanguageCanvas = Obj("SettingsLanguageCanvas", centre);
        // One button is made for each language from English up to but not including Count, named
        // by the enum value's text.
        for (var language = Translations.SupportedLanguage.English; language < Translations.SupportedLanguage.Count; language++)
        {
            // Since the root is still inactive, adding LanguageChangeButton before the text is set
            // has no effect on waking. The text itself has no key.
            var button = Button(language.ToString(), game.settingsLanguageCanvas.transform, null, null);
            button.gameObject.AddComponent<LanguageChangeButton>();
            button.fontRenderers = new[] { Text("Text", button.transform, null) };
        }
        // Every Back button in settings calls game.ExitSettings.
        Button("Back", game.settingsLanguageCanvas.transform, game.ExitSettings, null);

        game.settingsCreditsStuff = Obj("Credits", centre);
        game.settingsCreditsBack = Button("Back", game.settingsCreditsStuff.transform, game.ExitSettings, null).gameObject;
        game.settingsCreditsNames = Text("Names", game.settingsCreditsStuff.transform, Strings.Credits).gameObject;
    }

    static WorldSelectMenu BuildWorldSelect(Transform parent)
    {
        // The world select camera offsets match the pre-game camera's position and look-at values
        // set in Build.
        var menu = Add<WorldSelectMenu>("WorldSelectMenu", parent);
        Transform t = menu.transform;
        menu.cameraPositionOffset = new Vector3(8f, 3f, -3f);
        menu.cameraLookatOffset = new Vector3(0f, 1f, 2f);
        menu.m_distanceBetweenWorlds = 10f;
        menu.uiCanvas = Obj("UICanvas", t);
        Transform ui = menu.uiCanvas.transform;
        // The menu's UI pieces use rect transforms nested as top and bottom offsets, with info and
        // button containers inside them.
        menu.topOffset = Obj("Top", ui, true).transform as RectTransform;
        menu.bottomOffset = Obj("Bottom", ui, true).transform as RectTransform;
        menu.bottomInfo = Obj("BottomInfo", menu.bottomOffset, true).transform as RectTransform;
        menu.infoContainer = Obj("Info", menu.topOffset, true).transform as RectTransform;
        menu.worldInfoContainer = Obj("WorldInfo", menu.infoContainer, true).transform as RectTransform;
        menu.buttonsContainer = Obj("Buttons", menu.bottomOffset, true).transform as RectTransform;
        menu.worldTitleText = Text("Title", menu.infoContainer, null);
        menu.worldInfoText = Text("Info", menu.worldInfoContainer, null);
        menu.worldCounterText = Text("Counter", menu.infoContainer, null);
        menu.worldToGoText = Text("ToGo", menu.worldInfoContainer, new TranslationReference("ToGo", false));
        // Both Play and PlayChallenge call AcceptWorld.
        menu.playButton = Button("Play", menu.buttonsContainer, menu.AcceptWorld, Strings.Start);
        menu.quickMatchButton = Button("QuickMatchWorld", menu.buttonsContainer, menu.StartQuickMatch, Strings.QuickMatchButtonText);
        // The challenge about to be raced: both players (filled by the prepare menu) and its start.
        menu.challengesPrepareCanvas = Obj("ChallengePrepareCanvas", t);
        Button("PlayChallenge", menu.challengesPrepareCanvas.transform, menu.AcceptWorld, Strings.Start);
        menu.leftArrowPos = Obj("LeftArrow", t).transform;
        menu.rightArrowPos = Obj("RightArrow", t).transform;
        // Like the character select's Done button, Back reads Game.Instance only when it is
        // clicked.
        Button("Back", menu.buttonsContainer, () => Game.Instance.IsInWorldSelect = false, null);
        return menu;
    }

    static GameObject Obj(string name, Transform parent, bool rect = false)
    {
        // When rect is set, the object is created with a RectTransform in place of a plain
        // Transform.
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Passing false keeps the object's local position, rotation and scale as they are, instead
        // of preserving its world placement.
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        // Add makes a child object with the given name and puts one component of type T on it.
        return Obj(name, parent).AddComponent<T>();
    }

    static Transform Named(string uiName, Transform parent)
    {
        var element = Add<NamedUIElement>(uiName, parent);
        element.uiName = uiName;
        return element.transform;
    }

    // One side of a challenge: the player's name and where the score counter goes.
    static ChallengePrepareMenu.PlayerUI PlayerUI(string name, Transform parent)
    {
        var side = Obj(name, parent).transform;
        // Each player panel gets a Name text and a Score rect marking where the score counter
        // goes.
        return new ChallengePrepareMenu.PlayerUI { usernameText = Text("Name", side, null), scorePosition = Obj("Score", side, true).transform as RectTransform };
    }

    static FontRenderer Text(string name, Transform parent, TranslationReference key)
    {
        var text = Add<FontRenderer>(name, parent);
        // The key may be null, which leaves the text without a translation.
        text.translationKey = key;
        return text;
    }

    // A button with its text; uiName makes it a named element MainButtons wires by name.
    static MeshButton Button(string name, Transform parent, UnityAction onClick, TranslationReference text, string uiName = null)
    {
        // Buttons always get a RectTransform, and the NamedUIElement, when there is one, is added
        // before the MeshButton.
        var go = Obj(name, parent, true);
        if (uiName != null)
            go.AddComponent<NamedUIElement>().uiName = uiName;
        var button = go.AddComponent<MeshButton>();
        // A null action adds no listener, so the button does nothing until it is wired elsewhere.
        if (onClick != null)
            button.onClick.AddListener(onClick);
        // fontRenderers is never null: it holds one Text child when a key is given, and is empty
        // otherwise.
        button.fontRenderers = text != null ? new[] { Text("Text", go.transform, text) } : new FontRenderer[0];
        return button;
    }
}
