using System;
using UnityEngine;

// The game started as the start (host/) starts it, for the tests.
public static class TestGame
{
    // A new start of the program with the saved progress kept or wiped; `before` runs ahead of the
    // scene on the fresh start (e.g. to set progress already made).
    public static Game Boot(bool keepProgress = false, Action before = null)
    {
        PlayerLoop.Reset();
        if (!keepProgress)
            PlayerPrefs.DeleteAll();
        before?.Invoke();
        // The font triangulates its glyphs on worker threads in real time, and these frames run
        // faster than real time: the start waits for the printable ASCII glyphs first.
        while (!PCFFont.Instance.HasProcessedGlyph('~'))
        {
            PCFFont.Instance.Update();
            System.Threading.Thread.Sleep(1);
        }
        Game game = MainScene.Build();
        Run(4f);
        return game;
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < seconds * 60f; i++)
            MainScene.Frame();
    }

    // A tap at a point of the screen, given as fractions of its size.
    public static void Tap(float x, float y)
    {
        Input.SetHold(true, new Vector2(Screen.width * x, Screen.height * y));
        Run(0.1f);
        Input.SetHold(false, new Vector2(Screen.width * x, Screen.height * y));
        Run(0.1f);
    }

    public static void Hold(bool down)
    {
        Input.SetHold(down, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        MainScene.Frame();
    }

    // Lifts the back foot, holds until the game's own landing prediction puts it clear past the
    // next crack (its heel half a foot past it, or just past it), or on it, lets go and waits until
    // the foot lands or the player falls.
    public static void Step(bool ontoCrack, Ground ground = null, bool justClear = false)
    {
        BiPed biPed = BiPed.Instance;
        ground = ground ?? Game.Instance.mainPlayerGround;
        Crack next = ground.ClosestCrackAfterPosition(biPed.inFrontFoot.tippyToePos.z);
        Hold(true);
        // A few frames, so a fixed step has picked the foot to lift.
        Run(0.05f);
        Foot foot = biPed.currentFoot;
        for (int i = 0; i < 600; i++)
        {
            float z = Foot.CalculateLanding(foot).solePos.z;
            Crack under = ground.CrackOverlapping(z, foot.footCollision);
            if (ontoCrack ? under == next : under == null && z - foot.footLength * (justClear ? 0.5f : 1f) > next.maxPos)
                break;
            MainScene.Frame();
        }
        Hold(false);
        for (int i = 0; i < 600 && !foot.isAttachedToGround && !biPed.hasFallenOver; i++)
            MainScene.Frame();
    }
}
