// The start: builds the main scene, runs frames at 60 per second and reads typed commands, one per
// line, from standard input or from a file given as argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        MainScene.Build();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            string arg = words.Length > 1 ? words[1].Trim() : "";
            Console.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "wait": Run((int)Math.Round(float.Parse(arg) / PlayerLoop.FrameDuration)); break;
                case "frames": Run(int.Parse(arg)); break;
                // `hold X Y`: touch down at that point, as fractions of the screen (the middle by default).
                case "hold": Input.SetHold(true, touchAt = At(arg)); Run(1); break;
                case "release": Input.SetHold(false, touchAt); Run(1); break;
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); Run(1); break;
                case "click": Click(arg); Run(1); break;
                case "screen": Console.Write(ScreenText()); break;
                // The debug panel's entry of that name (SROptions), and a link opened on the device.
                case "option": Option(arg); Run(1); break;
                case "url": PlayerPrefs.SetString("url", arg); Run(1); break;
                case "quit": return 0;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        return 0;
    }

    // An entry of the debug panel: a button runs (an error in it is logged, as the engine does), a
    // switch toggles, `NAME=VALUE` sets another entry from its text.
    public static void Option(string arg)
    {
        string[] nameValue = arg.Split('=', 2);
        MethodInfo method = typeof(SROptions).GetMethod(nameValue[0], Type.EmptyTypes);
        PropertyInfo property = typeof(SROptions).GetProperty(nameValue[0]);
        try
        {
            if (method != null && nameValue.Length == 1)
                method.Invoke(SROptions.Current, null);
            else if (property != null && nameValue.Length == 1 && property.PropertyType == typeof(bool))
                property.SetValue(SROptions.Current, !(bool)property.GetValue(SROptions.Current));
            else if (property != null && nameValue.Length == 2)
                property.SetValue(SROptions.Current, Convert.ChangeType(nameValue[1], property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            else
            {
                Console.WriteLine("no option " + arg);
                return;
            }
            if (property != null)
                Console.WriteLine(property.Name + " = " + property.GetValue(SROptions.Current));
        }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
        {
            Console.WriteLine("cannot set " + arg);
        }
    }

    static Vector2 touchAt;

    static Vector2 At(string arg)
    {
        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return xy.Length == 2 ? new Vector2(Screen.width * float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), Screen.height * float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture))
            : new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    }

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            MainScene.Frame();
    }

    // Taps the active button of that name, as a finger on it would.
    public static void Click(string name)
    {
        var button = VisibleButtons().FirstOrDefault(b => ButtonName(b) == name);
        if (button == null)
            Console.WriteLine("no active button " + name);
        else
            button.OnPressed();
    }

    static IEnumerable<MeshButton> VisibleButtons()
    {
        return UnityEngine.Object.FindObjectsOfType<MeshButton>().Where(b => b.isActiveAndEnabled && b.transform.lossyScale != Vector3.zero);
    }

    static string ButtonName(MeshButton button)
    {
        var named = button.GetComponent<NamedUIElement>();
        return named != null ? named.uiName : button.name;
    }

    // What a player would see: menu state, every visible text and counter, the buttons, score, coins
    // and distance.
    public static string ScreenText()
    {
        var game = Game.Instance;
        var s = new System.Text.StringBuilder();
        s.AppendLine($"menu: {game.menuState} in-game menu: {game.inGameMenuState} settings: {(game.IsInSettings ? game.settingsSubState.ToString() : "-")} language: {Translations.Instance?.currentLanguage.ToString() ?? "-"}");
        foreach (var text in UnityEngine.Object.FindObjectsOfType<FontRenderer>())
        {
            if (text.isActiveAndEnabled && text.transform.lossyScale != Vector3.zero && text.fontSize > 0f && text.alpha > 0f)
                s.AppendLine($"text {Path(text.transform)}: \"{ShownText(text)}\"");
        }
        foreach (var counter in UnityEngine.Object.FindObjectsOfType<NumericCounter>())
        {
            if (counter.isActiveAndEnabled && counter.transform.lossyScale != Vector3.zero && counter.fontSize > 0f && counter.alpha > 0f)
                s.AppendLine($"counter {Path(counter.transform)}: \"{counter.shownText}\" (value {counter.currentValue})");
        }
        // The player's character on the turn table: each slice's character, and the locked look.
        s.AppendLine("character: " + string.Join(", ", new[] { CharacterSlice.Type.Legs, CharacterSlice.Type.Body, CharacterSlice.Type.Head }.Select(type =>
        {
            var slice = CharacterTurnTable.Instance.GetSelectedSlice(type);
            bool locked = slice.renderers.Any(r => r.renderer.sharedMaterial == GlobalReferences.Instance.lockedCharacterMaterial);
            return $"{type.ToString().ToLower()} {slice.properties.characterProperties.translatedNameKey.Translation}{(locked ? " (locked)" : "")}";
        })));
        // Badges shown: worn on a character (CharacterBadge's child), and the unlock preview.
        foreach (var badge in UnityEngine.Object.FindObjectsOfType<CharacterBadge>())
        {
            if (badge.transform.childCount > 0 && badge.transform.GetChild(0).gameObject.activeInHierarchy)
                s.AppendLine("badge worn: " + badge.currentLoadedBadgeInfo.name);
        }
        foreach (var preview in UnityEngine.Object.FindObjectsOfType<BadgeUnlockUI>())
        {
            if (preview.isActiveAndEnabled && preview.transform.lossyScale != Vector3.zero && preview.transform.childCount > 0)
                s.AppendLine("badge unlocked: " + preview.transform.GetChild(0).name.Replace("(Clone)", ""));
        }
        StreetScreen.Append(s);
        s.AppendLine("buttons: " + string.Join(", ", VisibleButtons().Select(b => ButtonName(b) + (b.interactable ? "" : " (off)"))));
        s.AppendLine($"score: {game.score.score} coins: {Inventory.Instance.Coins.Value} distance: {Inventory.Instance.DistanceReached.Value} world: {World.Instance.worldType}");
        return s.ToString();
    }

    // The text as FontRenderer shows it: its translation, else its own text, with the inserted
    // string or number.
    public static string ShownText(FontRenderer text)
    {
        string shown = (string)typeof(FontRenderer).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(text);
        if (text.translationKey != null && !string.IsNullOrEmpty(text.translationKey.Key))
            shown = Translations.Instance != null ? text.translationKey.Translation : "[" + text.translationKey.Key + "]";
        var extended = text as FontRendererExtended;
        try
        {
            shown = extended != null && extended.objectToInsert != null ? string.Format(extended.formatProvider, shown, extended.objectToInsert)
                : string.Format(shown ?? "", string.IsNullOrEmpty(text.stringToInsert) ? (object)text.numberToInsert : text.stringToInsert);
        }
        catch (FormatException) { }
        return shown;
    }

    static string Path(Transform t)
    {
        return t.parent == null || t.parent.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
