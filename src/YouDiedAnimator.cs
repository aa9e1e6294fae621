/*
 * Sets the text shown when a run ends, each time the object is enabled. It shows a new-best
 * message, or a finish message when the death type is reaching a checkpoint. Otherwise it picks a
 * random translated death phrase that differs from the last one. It then starts the text's
 * animate-in and schedules its animate-out after holdTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class YouDiedAnimator : MonoBehaviour
{
    private void Start()
    {
    }

    private void OnEnable()
    {
        FontRenderer fontRenderer = base.GetComponentInChildren<FontRenderer>();
        if (Score.Instance.isNewBest)
        {
            fontRenderer.translationKey = Strings.NewBest;
        }
        else if (BiPed.Instance != null && BiPed.Instance.deathType == BiPed.DeathType.ReachedCheckpoint)
        {
            fontRenderer.translationKey = Strings.RaceModeFinish;
        }
        else
        {
            List<string> phraseKeys = new List<string>();
            Translations translations = Translations.Instance;
            // A forced debug choice clears the last key, so every phrase is a candidate and the
            // forced index points into the full list.
            if (DebugOptions.ForceDeathText >= 0)
            {
                YouDiedAnimator.lastChosenKey = string.Empty;
            }
            for (int i = 0; i < translations.NumTranslations; i++)
            {
                string translationKey = translations.GetTranslationKey(i);
                // Only translated keys with the phrase prefix are candidates, and skipping the
                // last chosen key avoids showing the same phrase twice in a row.
                if (translationKey != YouDiedAnimator.lastChosenKey && translationKey.StartsWith("DeathPhrase"))
                {
                    if (translations.IsTranslated(i, Translations.SupportedLanguage.Unknown))
                    {
                        phraseKeys.Add(translationKey);
                    }
                }
            }
            // The int overload excludes the maximum, so the index is always below phraseKeys.Count.
            int phraseIndex = UnityEngine.Random.Range(0, phraseKeys.Count);
            if (DebugOptions.ForceDeathText >= 0)
            {
                // The forced index is capped at the last candidate.
                phraseIndex = Mathf.Min(DebugOptions.ForceDeathText, phraseKeys.Count - 1);
            }
            YouDiedAnimator.lastChosenKey = phraseKeys.GetElementOrDefault(phraseIndex);
            fontRenderer.translationKey = new TranslationReference(YouDiedAnimator.lastChosenKey, false);
        }
        fontRenderer.animateInStartingAtUnscaledTime = Game.unscaledTime;
        fontRenderer.animateOutStartingAtUnscaledTime = Game.unscaledTime + this.holdTime;
        base.transform.localScale = Vector3.one;
    }

    public float holdTime;

    public string[] textOptions;

    public string[] phrases;

    /// <summary>
    /// Static, so the no-repeat rule holds across instances and across repeated enables.
    /// </summary>
    private static string lastChosenKey;
}
