/*
 * Holds a translation key and caches its index in Translations, looking it up again whenever
 * Translations.GenerationId changes. Translation and Formated resolve that index with
 * SupportedLanguage.Unknown, while GetTranslationForLanguage takes a language explicitly.
 * Deserialisation clears the cached generation, so the first read after loading looks the key up
 * afresh.
 */
using System;
using UnityEngine;

[Serializable]
public class TranslationReference : ISerializationCallbackReceiver {
    [SerializeField]
    private string key;
    /// <summary>
    /// A value of 0 means no lookup has been cached, so if Translations.GenerationId is itself 0
    /// the lookup repeats on every read.
    /// </summary>
    private int generationId;
    private int stringIndex;

    private bool allowCreation;

    public TranslationReference() {
    }

    public TranslationReference(string key, bool allowCreation) {
        this.key = key;
        this.allowCreation = allowCreation;
    }

    public static TranslationReference Empty = new TranslationReference();

    public string Key {
        get {
            return key;
        }
    }

    public int StringIndex {
        get {
            // A null or empty key gives -1 without consulting Translations.
            if (String.IsNullOrEmpty(key))
                stringIndex = -1;
            else if (generationId == 0 || generationId != Translations.GenerationId) {
                generationId = Translations.GenerationId;
                stringIndex = Translations.Instance.GetTranslationIndex(key, allowCreation);
            }

            return stringIndex;
        }
    }

    public string Translation {
        get {
            return Translations.Instance.GetTranslation(StringIndex, Translations.SupportedLanguage.Unknown);
        }
    }

    public string GetTranslationForLanguage(Translations.SupportedLanguage lang) {
        return Translations.Instance.GetTranslation(StringIndex, lang);
    }

    public string Formated(params object[] args) {
        // Placeholders in the translated text index into args, and a placeholder past args.Length
        // makes String.Format throw a FormatException.
        return String.Format(Translation, args);
    }

    public void OnBeforeSerialize() {
    }

    public void OnAfterDeserialize() {
        generationId = 0;
    }
}
