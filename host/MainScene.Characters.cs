// The main scene's character menus: the character select on the turn table and the prize machine.
using UnityEngine;

public static partial class MainScene
{
    // The turn table with its set arrows, the shown character's name and owned count, the button
    // that buys its locked slices and the way back.
    static CharacterTurnTable BuildCharacterSelect(Transform parent)
    {
        // The turn table's set-arrow mesh and tick sound are new named assets with no content,
        // made in code rather than loaded.
        var table = Add<CharacterTurnTable>("CharacterTurnTable", parent);
        table.setArrowMesh = new Mesh { name = "SetArrow" };
        table.tickSound = new AudioClip { name = "Tick" };
        // The name, owned count, buy and done controls all sit under uiCanvas. BuildBadgeSelect
        // later adds its Badges button to this same transform through game.characterTurnTable, so
        // this builder has to run first.
        table.uiCanvas = Obj("CharacterSelectUI", table.transform);
        Transform ui = table.uiCanvas.transform;
        table.characterNameText = Text("Name", ui, null);
        table.unlockedAmountText = Text("Unlocked", ui, null);
        // The button gets a null text key, so Button gives it an empty renderer array. The next
        // line replaces that with a single Price text the table can write into.
        table.buyButton = Button("BuyCharacter", ui, table.BuyPressed, null);
        table.buyButton.fontRenderers = new[] { Text("Price", table.buyButton.transform, null) };
        // This builder takes no Game, so the click handler reads Game.Instance when it is pressed,
        // not when the scene is built.
        Button("CharactersDone", ui, () => Game.Instance.IsInCharacterSelect = false, null);
        // The canvas starts hidden and is only shown when the character select is entered.
        table.uiCanvas.SetActive(false);
        return table;
    }

    // The prize machine, asleep until it is entered: its camera places, the wheel of rarities
    // (uncommon, rare), the claw, the tiles the player lands on, the launch and back buttons and
    // the result texts, with its animation played by LauncherAnimation.
    static CharacterLauncherMachine BuildLauncherMachine(Transform parent)
    {
        var machine = Add<CharacterLauncherMachine>("LauncherMachine", parent);
        // The machine is made inactive at once, so it stays asleep when the root is woken.
        // LauncherAnimation.OnEnable then runs each time the machine is later woken, clearing the
        // prize and coin flags and hiding the result panel.
        machine.gameObject.SetActive(false);
        Transform t = machine.transform;
        // LauncherAnimation.Awake finds the Animator and the machine with GetComponent, so both
        // have to be on this same object.
        machine.gameObject.AddComponent<Animator>();
        var animation = machine.gameObject.AddComponent<LauncherAnimation>();
        Place("HeadPos", t, new Vector3(0f, 2.5f, 2f));
        // The capsule places nest: CollectedCapsuleZPos holds CollectedCapsulePos, which holds
        // Top, Bottom and Item. Moving the Z object therefore carries all of them, and the final
        // camera places too.
        var capsuleZ = Place("CollectedCapsuleZPos", t, Vector3.zero);
        var capsule = Place("CollectedCapsulePos", capsuleZ, Vector3.zero);
        machine.collectedCapsuleTop = Place("Top", capsule, Vector3.up * 0.5f);
        machine.collectedCapsuleBottom = Place("Bottom", capsule, Vector3.zero);
        machine.collectedItemPosition = Place("Item", capsule, Vector3.up * 0.25f);
        machine.defaultCameraPosition = Place("DefaultCamera", t, new Vector3(5f, 3f, -4f));
        machine.defaultCameraLookat = Place("DefaultLookat", t, new Vector3(0f, 2f, 2f));
        machine.cameraPosition = Place("WheelCamera", t, new Vector3(3f, 3f, 0f));
        machine.cameraLookat = Place("WheelLookat", t, new Vector3(0f, 3f, 4f));
        // The final camera and its look-at point are children of capsuleZ rather than the machine,
        // so they follow the capsule's Z place.
        machine.finalCameraPosition = Place("FinalCamera", capsuleZ, new Vector3(4f, 2f, -2f));
        machine.finalCameraLookat = Place("FinalLookat", capsuleZ, new Vector3(0f, 1f, 0f));
        machine.finalCapsulePositionFromCamera = 2f;
        machine.groundedCameraFollowOffset = new Vector3(6f, 4f, -4f);
        machine.capsuleOffset = new Vector3(0f, 0.25f, 0f);
        machine.baseThing = Place("Wheel", t, new Vector3(0f, 3f, 4f));
        machine.launcherTransform = Place("Launcher", t, Vector3.zero);
        machine.claw = Place("Claw", t, Vector3.zero);
        machine.clawArmLeft = Place("ArmL", machine.claw, Vector3.zero);
        machine.clawArmRight = Place("ArmR", machine.claw, Vector3.zero);
        // The claw starts hidden. The launcher objects below also start hidden until
        // LauncherAnimation's StartLaunch clip turns them on.
        machine.claw.gameObject.SetActive(false);
        machine.launcherObjects = Add<LauncherObjects>("LauncherObjects", t);
        machine.launcherObjects.gameObject.SetActive(false);
        machine.sparklesTransform = Obj("Sparkles", t);
        machine.wheelSpinAudioSource = machine.gameObject.AddComponent<AudioSource>();
        machine.clawMovementAudioSource = machine.gameObject.AddComponent<AudioSource>();
        machine.colliders = new BoxCollider[0];
        machine.wedgeMaterial = new Material { name = "Wedge" };
        machine.tileMesh = new Mesh { name = "Tile" };
        machine.topCoinCapsuleMesh = new Mesh { name = "CoinCapsuleTop" };
        machine.bottomCoinCapsuleMesh = new Mesh { name = "CoinCapsuleBottom" };
        // The three capsule mesh pairs, the height offsets (0, 0.5, 1) and the spawn scales all
        // have three entries each.
        machine.topCapsuleMeshes = new[] { new Mesh(), new Mesh(), new Mesh() };
        machine.bottomCapsuleMeshes = new[] { new Mesh(), new Mesh(), new Mesh() };
        machine.typeHeightOffsets = new[] { 0f, 0.5f, 1f };
        machine.typeSpawnScales = new[] { 1f, 1f, 1f };
        machine.friction = 0.95f;
        // Distance rises linearly from 0 to 1. Height goes 0, then 1 at the halfway point, then
        // back to 0, which traces an arc over the jump.
        machine.jumpDistanceCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        machine.jumpHeightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        // There are two launch types. The green uncommon one awards 20 coins; the blue rare one
        // awards 50 and sets airFlyLength to 4. Every field not set here keeps its default.
        machine.launchTypes = new[]
        {
            new CharacterLauncherMachine.LaunchType { wedgeMesh = new Mesh(), wedgeMeshInverted = new Mesh(), color = Color.green, rarityTranslation = Strings.RarityUncommon, coinsToAward = 20 },
            new CharacterLauncherMachine.LaunchType { wedgeMesh = new Mesh(), wedgeMeshInverted = new Mesh(), color = Color.blue, rarityTranslation = Strings.RarityRare, coinsToAward = 50, airFlyLength = 4f },
        };

        machine.initialUICanvas = Obj("LauncherUI", t);
        Transform ui = machine.initialUICanvas.transform;
        // The only purchase button is the WinAPrize launch, which calls PurchaseLaunch.
        machine.purchaseButtons = new[] { Button("Launch", ui, machine.PurchaseLaunch, Strings.WinAPrize) };
        Button("LauncherBack", ui, machine.BackPressed, null);

        // The result canvas is handed to LauncherAnimation, which hides it in OnEnable and shows
        // it during the OpenCapsule clip.
        animation.resultCanvas = Obj("LauncherResult", t);
        Transform result = animation.resultCanvas.transform;
        machine.unlockedCharacterText = Text("Character", result, null);
        machine.unlockedCharacterRarityText = Text("Rarity", result, null);
        machine.unlockedCharacterAmountText = Text("Amount", result, null);
        machine.newPieceText = Text("NewPiece", result, Strings.NewPieceUnlocked);
        machine.oldPieceText = Text("OldPiece", result, Strings.GotSamePiece);
        machine.coinsAwardedText = Text("Coins", result, Strings.YouGotNCoins);
        Button("LauncherContinue", result, machine.ContinuePressed, null);
        return machine;
    }

    /// <summary>
    /// Place makes an empty child at a local position and returns its transform. Obj parents
    /// without keeping world position, so the given position is relative to the parent.
    /// </summary>
    static Transform Place(string name, Transform parent, Vector3 localPosition)
    {
        var place = Obj(name, parent).transform;
        place.localPosition = localPosition;
        return place;
    }
}
