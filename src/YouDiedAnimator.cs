using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class YouDiedAnimator : MonoBehaviour
{
    private void Start()
    {
    }

    /// <summary>
    /// Shows the new-best text first, then the finish text for checkpoint deaths, otherwise a
    /// random death phrase.
    /// </summary>
    private void OnEnable()
    {
        FontRenderer componentInChildren = base.GetComponentInChildren<FontRenderer>();
        if (Score.Instance.isNewBest)
        {
            componentInChildren.translationKey = Strings.NewBest;
        }
        else if (BiPed.Instance != null && BiPed.Instance.deathType == BiPed.DeathType.ReachedCheckpoint)
        {
            componentInChildren.translationKey = Strings.RaceModeFinish;
        }
        else
        {
            List<string> list = new List<string>();
            Translations instance = Translations.Instance;
            // When a forced phrase is set, nothing is excluded, so the forced index refers to the
            // full list.
            if (DebugOptions.ForceDeathText >= 0)
            {
                YouDiedAnimator.lastChosenKey = string.Empty;
            }
            for (int i = 0; i < instance.NumTranslations; i++)
            {
                string translationKey = instance.GetTranslationKey(i);
                // The last shown phrase is left out so the same one never appears twice in a row.
                if (translationKey != YouDiedAnimator.lastChosenKey && translationKey.StartsWith("DeathPhrase"))
                {
                    if (instance.IsTranslated(i, Translations.SupportedLanguage.Unknown))
                    {
                        list.Add(translationKey);
                    }
                }
            }
            // The int overload excludes the maximum, so the index is always below list.Count.
            int num = UnityEngine.Random.Range(0, list.Count);
            if (DebugOptions.ForceDeathText >= 0)
            {
                // Clamped so a forced index past the end picks the last phrase.
                num = Mathf.Min(DebugOptions.ForceDeathText, list.Count - 1);
            }
            YouDiedAnimator.lastChosenKey = list.GetElementOrDefault(num);
            componentInChildren.translationKey = new TranslationReference(YouDiedAnimator.lastChosenKey, false);
        }
        componentInChildren.animateInStartingAtUnscaledTime = Game.unscaledTime;
        componentInChildren.animateOutStartingAtUnscaledTime = Game.unscaledTime + this.holdTime;
        base.transform.localScale = Vector3.one;
    }

    public float holdTime;

    public string[] textOptions;

    public string[] phrases;

    private static string lastChosenKey;
}
