using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The street's jobs, run on the scene the start builds.
public class StreetTests
{
    static Game Boot()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        foreach (FieldInfo field in typeof(Game).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (!field.IsLiteral && !field.IsInitOnly)
                field.SetValue(null, null);
        typeof(Game).TypeInitializer.Invoke(null, null);
        Inventory.Instance.Reload();
        Game game = MainScene.Build();
        Run(4f);
        return game;
    }

    static void Run(float seconds)
    {
        for (int i = 0; i < seconds * 60f; i++)
            MainScene.Frame();
    }

    static List<Crack> Cracks(Ground ground)
    {
        var list = new List<Crack>();
        for (Crack c = ground.crackListSentinel.next; c != ground.crackListSentinel; c = c.next)
            list.Add(c);
        return list;
    }

    static void Hold(bool down) { Input.SetHold(down, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)); MainScene.Frame(); }

    static void Show(string what)
    {
        var b = BiPed.Instance;
        System.Console.WriteLine(what + " t=" + Time.time.ToString("0.00") + " feet " + string.Join(" | ", b.feet.Select(f => f.name + " heel " + f.heelPos.z.ToString("0.000") + " toe " + f.tippyToePos.z.ToString("0.000") + " att " + f.isAttachedToGround)) + " last " + (b.lastCrackSteppedOver == null ? "-" : b.lastCrackSteppedOver.maxPos.ToString()) + " score " + Score.Instance.score + " dead " + b.deathType + " len " + b.feet[0].footLength);
    }

    // Holds until the lifted foot would land as wanted (clear of every crack past the next one,
    // or on the next crack), then lets go and waits for it to land.
    static void Step(Ground ground, bool ontoCrack)
    {
        BiPed biPed = BiPed.Instance;
        Foot foot = biPed.currentFoot;
        Crack next = ground.ClosestCrackAfterPosition(biPed.inFrontFoot.tippyToePos.z);
        Hold(true);
        for (int i = 0; i < 600; i++)
        {
            float z = Foot.CalculateLanding(foot).solePos.z;
            Crack under = ground.CrackOverlapping(z, foot.footCollision);
            if (ontoCrack ? under == next : (under == null && z - foot.footLength > next.maxPos))
                break;
            MainScene.Frame();
        }
        Show("  release");
        Hold(false);
        Run(0.5f);
    }

    [Fact]
    public void Scratch()
    {
        Game game = Boot();
        game.movementProperties.footSpeed = 2f;
        game.movementProperties.forwardAcceleration = 8f;
        game.movementProperties.downSpeed = 10f;
        game.movementProperties.zFrictionWhenTouchingGround = 0.5f;
        Show("start");
        for (int i = 0; i < 5; i++) { Step(game.mainPlayerGround, false); Show("after"); }
        Step(game.mainPlayerGround, true); Show("after");
        Run(3f);
        System.Console.WriteLine(Program.ScreenText());
    }
}
