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
}
