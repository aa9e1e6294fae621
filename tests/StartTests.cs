/*
 * Boots the game and drives its menus by pressing active buttons found by name. It then checks the
 * game's state flags, time scale and drawn texts. Button matches only active and enabled buttons,
 * so it throws while a menu is hidden. RenderedText reads the private renderingText field by
 * reflection, which shows the text as drawn after translation.
 */
using static TestGame;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The start's jobs, run on the scene the start builds.
public class StartTests
{
    static MeshButton Button(string name)
    {
        return Object.FindObjectsOfType<MeshButton>().First(b => b.isActiveAndEnabled && b.name == name);
    }

    static string RenderedText(FontRenderer text)
    {
        return (string)typeof(FontRenderer).GetField("renderingText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(text);
    }

    [Fact]
    public void BootPlaysThroughToTheMainMenu()
    {
        Game game = Boot();
        Assert.True(game.IsInGameplay);
        Assert.False(game.IsDoingStartupOrTransitionOut);
        Assert.True(Button("ModeSelect").isActiveAndEnabled);
        Assert.True(Button("Settings").isActiveAndEnabled);
        Assert.Equal(Application.version, Program.ShownText(game.buildVersion));
    }

    [Fact]
    public void EscapePausesARunAndResumesIt()
    {
        Game game = Boot();
        // A short hold and release starts stepping, so Escape pauses a run that is already under
        // way.
        Input.SetHold(true, Vector2.zero);
        Run(0.3f);
        Input.SetHold(false, Vector2.zero);
        Run(0.2f);
        Assert.True(game.HasPlayerStartedStepping);

        Input.PressKey(KeyCode.Escape);
        Run(0.5f);
        Assert.True(game.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Button("Unpause").isActiveAndEnabled);

        Input.PressKey(KeyCode.Escape);
        Run(0.1f);
        Assert.False(game.IsPaused);
    }

    // MainButtons wires a named element's XButtonPressed, an instance method, by its name.
    [Fact]
    public void NamedMenuButtonRunsItsHandler()
    {
        Game game = Boot();
        Program.Click("ModeSelect");
        Assert.True(game.IsInWorldSelect);
    }

    [Fact]
    public void ChosenLanguageChangesTheSettingsTexts()
    {
        Game game = Boot();
        Button("Settings").OnPressed();
        Run(1f);
        // The same renderer is read again after the language change, so the title changes in
        // place.
        FontRenderer title = Button("Language").fontRenderers[0];
        Assert.Equal("Language", RenderedText(title));

        Button("Language").OnPressed();
        Run(1f);
        Button("French").OnPressed();
        Run(1f);
        Assert.Equal(Translations.SupportedLanguage.French, Translations.Instance.currentLanguage);
        Assert.Equal("Langue", RenderedText(title));
        // Choosing a language also closes the language list.
        Assert.False(game.IsSelectingLanguage);
    }
}
