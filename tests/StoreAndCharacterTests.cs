using static TestGame;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Characters from the start's scene: the prize machine, the store and the character select.
public class StoreAndCharacterTests
{
    // A start of the game; past the tutorial (distance), a death no longer reloads the scene at once.
    static Game Boot(bool keepProgress = false, int distance = 0)
    {
        return TestGame.Boot(keepProgress, () =>
        {
            if (distance > 0)
                Inventory.Instance.DistanceReached.Value = distance;
        });
    }


    static void Click(string name)
    {
        Object.FindObjectsOfType<MeshButton>().First(b => b.isActiveAndEnabled && b.name == name).OnPressed();
    }

    static CharacterProperties Chef => CharacterProperties.GetCharacterProperties("character.chef");
    static CharacterProperties Robot => CharacterProperties.GetCharacterProperties("character.robot");

    [Fact]
    public void ThePrizeMachineRefusesWithoutCoinsAndWinsTheWeightedPieceForAHundred()
    {
        Game game = Boot(distance: Game.LengthPerChunk);
        game.IsInLauncherSelect = true;
        Run(1f);
        Assert.True(BiPed.ActiveDeadInstance != null);
        CharacterLauncherMachine machine = game.launcherMachine;
        machine.PurchaseLaunch();
        Assert.False(machine.hasStartedLaunch);

        // The chef's legs were won last, so they weigh nothing; a new piece weighs 6, three times
        // that unless it is legs again. The running sums of the tiles (chef legs, body, head, none,
        // robot legs, ...) are 0, 1800, 3600, 3600, 4200: a roll of 3600 lands on the robot's legs.
        Chef.legs.Unlock();
        Inventory.Instance.RandomValueForNextCharacterUnlock.Value = 3600;
        Inventory.Instance.Coins.Value = 130;
        machine.PurchaseLaunch();
        Assert.Equal(30, Inventory.Instance.Coins.Value);
        // In flight the head is pulled toward the belly; after the landing the spin dies down.
        Run(5f);
        CharacterRigidbody belly = BiPed.Instance.belly, head = BiPed.Instance.head;
        Assert.True(Vector3.Dot(head.body.velocity - belly.body.velocity, belly.centerOfMassPos - head.centerOfMassPos) > 0f);
        float spin = belly.body.angularVelocity.magnitude;
        Run(7f);
        Assert.True(belly.body.angularVelocity.magnitude < spin / 10f);
        Assert.True(Robot.legs.isUnlocked);
        Assert.Equal(1, Robot.unlockedCombinationIndex);
        Assert.Equal(2, Inventory.Instance.CharacterUnlockCount.Value);
        Assert.Equal(30, Inventory.Instance.Coins.Value);
    }

    [Fact]
    public void APieceWonAgainPaysItsRaritysCoinsOnce()
    {
        Game game = Boot(distance: Game.LengthPerChunk);
        foreach (var character in new[] { Chef, Robot })
            for (int i = 0; i < 3; i++)
                character.GetPropertiesForSliceType((CharacterSlice.Type)i).Unlock();
        // Every piece is owned; a roll of 0 lands on the first tile with weight, the chef's legs.
        Inventory.Instance.RandomValueForNextCharacterUnlock.Value = 0;
        Inventory.Instance.Coins.Value = 100;
        game.IsInLauncherSelect = true;
        Run(1f);
        game.launcherMachine.PurchaseLaunch();
        Run(14f);
        Assert.Equal(7, Inventory.Instance.LastGotRepeatAtUnlockCount.Value);
        Assert.Equal(7, Chef.legs.unlockedValue.Value);
        Assert.Equal(20, Inventory.Instance.Coins.Value);
    }

    [Fact]
    public void OnlyAPaidPurchaseUnlocksTheBoughtSlicesAndSelectsThem()
    {
        Game game = Boot();
        Chef.body.Unlock();
        game.IsInCharacterSelect = true;
        Run(1f);
        Tap(0.9f, 0.75f);
        Tap(0.9f, 0.35f);
        Assert.Equal(5, Chef.lockedCombinationIndex);

        // The store stand-in declines: nothing changes.
        game.characterTurnTable.BuyPressed();
        Run(0.5f);
        Assert.Equal(5, Chef.lockedCombinationIndex);
        Assert.Equal(0, Inventory.Instance.SelectedLegs.Value);

        UnityPurchasing.PayForTest("character.chef.legshead");
        Assert.True(Chef.isFullyUnlocked);
        Assert.True(Chef.legs.wasPurchased && Chef.head.wasPurchased && !Chef.body.wasPurchased);
        Assert.Equal(Chef.characterIndex, Inventory.Instance.SelectedLegs.Value);
        Assert.Equal(Chef.characterIndex, Inventory.Instance.SelectedHead.Value);
    }

    [Fact]
    public void TheCostumeStandAndTheOnesiePackSellAtTheStoresPriceAndTheUnpaidPurchaseUnlocksNothing()
    {
        // Two pieces won: the stand shows a locked character where the street starts.
        PlayerPrefs.DeleteAll();
        Inventory.Instance.CharacterUnlockCount.Value = 2;
        Game game = Boot(keepProgress: true);
        Click("CostumeStand");
        Run(1f);
        Assert.Equal(InGameMenuState.CostumeBuy, game.inGameMenuState);
        Assert.Equal("$0.99", Program.ShownText(CostumeUpsell.ActiveInstance.purchaseButton.fontRenderers[0]));
        Click("BuyCostume");
        Run(0.5f);
        Assert.Equal(0, Chef.unlockedCombinationIndex + Robot.unlockedCombinationIndex);
        Assert.Equal(InGameMenuState.CostumeBuy, game.inGameMenuState);

        // Past the first checkpoint the onesie pack takes the place.
        game = Boot(keepProgress: true, distance: Game.LengthPerChunk);
        Assert.True(CostumeUpsell.ActiveInstance == null);
        Click("OnesiePack");
        Run(1f);
        Assert.Equal("$0.99", Program.ShownText(OnesieUpsell.ActiveInstance.purchaseButton.fontRenderers[0]));
        Click("BuyOnesie");
        Run(0.5f);
        Assert.False(Inventory.Instance.GetItem("packs.onesiestarter").Bool);
        Assert.Equal(0, CharacterProperties.GetCharacterProperties("Onesie").unlockedCombinationIndex);
    }

    [Fact]
    public void RestorePurchasesInTheSettingsAsksTheStore()
    {
        Game game = Boot();
        game.IsInSettings = true;
        Run(1f);
        Click("RestorePurchases");
        Assert.False(Inventory.Instance.canInteractWithPurchaseUI);
    }

    [Fact]
    public void AChosenPieceIsTheSelectionAfterAReload()
    {
        Game game = Boot();
        Chef.head.Unlock();
        game.IsInCharacterSelect = true;
        Run(1f);
        Tap(0.9f, 0.75f);
        game.IsInCharacterSelect = false;
        Run(1f);

        game = Boot(keepProgress: true);
        Assert.Equal(Chef.characterIndex, game.characterTurnTable.GetSelectedSlice(CharacterSlice.Type.Head).characterIndex);
        Assert.Equal(0, game.characterTurnTable.GetSelectedSlice(CharacterSlice.Type.Legs).characterIndex);
    }

    static GameObject CaptureRoot()
    {
        return Object.FindObjectsOfType<Transform>().Single(t => t.name == "rootCapture").gameObject;
    }

    static MeshRenderer[] Captured()
    {
        Input.PressKey(KeyCode.O);
        MainScene.Frame();
        return CaptureRoot().GetComponentsInChildren<MeshRenderer>();
    }

    // The O key keeps the meshes drawn in a frame as objects; the prize machine's locked pieces,
    // drawn with a block that sets no colour, keep their material's. A new capture clears the last
    // one with its materials, and a capture root lost with its scene is made again.
    [Fact]
    public void TheOKeyKeepsTheDrawnFrameWithItsColours()
    {
        Game game = Boot(distance: Game.LengthPerChunk);
        game.IsInLauncherSelect = true;
        Run(1f);
        Inventory.Instance.Coins.Value = 100;
        game.launcherMachine.PurchaseLaunch();
        Run(8f);
        MeshRenderer[] locked = Captured().Where(r => r.sharedMaterial.name.StartsWith("Wedge (Instance)")).ToArray();
        Assert.NotEmpty(locked);
        Assert.All(locked, r => Assert.Equal(Color.white, r.sharedMaterial.color));

        Material kept = locked[0].sharedMaterial;
        Object.Destroy(CaptureRoot());
        MainScene.Frame();
        Assert.NotEmpty(Captured());
        Assert.True(kept == null);
    }
}
