/*
 * Holds localized strings in a ScriptableObject loaded from Resources: a list of keys and, per
 * language, a list of strings aligned with it by index. Adding or removing a key edits every
 * language's list in step and bumps the static GenerationId. After deserialization the language
 * list is rebuilt into SupportedLanguage order by name, with placeholder strings for any missing
 * language, so GetLanguage can index it by enum value. The chosen language lives in Inventory and
 * falls back to one derived from the device's system language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class Translations : ScriptableObject, ISerializationCallbackReceiver
{
    [Serializable]
    public class Language
    {
        public bool showInEditor;
        public string name;
        public string localeID;
        public string appStoreLocaleID;

        public List<string> strings = new List<string>();

        public string GetString(int stringIndex)
        {
            // Out of range returns an empty string, which IsTranslated reports as untranslated.
            if (stringIndex >= 0 && stringIndex < strings.Count)
            {
                return strings[stringIndex];
            }

            return String.Empty;
        }

        public void SetString(int stringIndex, string value)
        {
            // Out-of-range indices are ignored rather than growing the list.
            if (stringIndex >= 0 && stringIndex < strings.Count)
            {
                strings[stringIndex] = value;
                Instance.SetDirtyEditor();
            }
        }
    }

    static Translations __instance;
    public static Translations Instance
    {
        get
        {
            if (__instance == null)
            {
                // Loaded lazily from a Resources asset named Translations; while that load yields
                // null, the property retries on each access.
                __instance = (Translations)Resources.Load("Translations");
            }

            return __instance;
        }
    }

    /// <summary>
    /// Enum values double as indices into languages and as the value stored in Inventory, and
    /// OnAfterDeserialize matches languages by these names, so renaming or reordering members
    /// changes both. Count is a sentinel, making NumSupportedLanguages 13.
    /// </summary>
    public enum SupportedLanguage
    {
        Unknown = -1,
        English = 0,
        French,
        Italian,
        German,
        Spanish,
        ChineseSimplified,
        ChineseTraditional,
        Japanese,
        Korean,
        Indonesian,
        PortugueseBrazil,
        Turkish,
        Russian,
        Count,
    }
    public const int NumSupportedLanguages = (int)SupportedLanguage.Count;

    [NonSerialized]
    public SupportedLanguage _deviceLanguage = SupportedLanguage.Unknown;

    public SupportedLanguage deviceLanguage
    {
        get
        {
            if (_deviceLanguage == SupportedLanguage.Unknown)
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.English:
                    {
                        _deviceLanguage = SupportedLanguage.English;
                        break;
                    }
                    case SystemLanguage.French:
                    {
                        _deviceLanguage = SupportedLanguage.French;
                        break;
                    }
                    case SystemLanguage.Italian:
                    {
                        _deviceLanguage = SupportedLanguage.Italian;
                        break;
                    }
                    case SystemLanguage.German:
                    {
                        _deviceLanguage = SupportedLanguage.German;
                        break;
                    }
                    case SystemLanguage.Spanish:
                    {
                        _deviceLanguage = SupportedLanguage.Spanish;
                        break;
                    }
                    case SystemLanguage.ChineseSimplified:
                    {
                        _deviceLanguage = SupportedLanguage.ChineseSimplified;
                        break;
                    }
                    // Unspecified Chinese maps to Traditional, Portuguese to the Brazilian set,
                    // and any unlisted system language to English.
                    case SystemLanguage.ChineseTraditional:
                    case SystemLanguage.Chinese:
                    {
                        _deviceLanguage = SupportedLanguage.ChineseTraditional;
                        break;
                    }
                    case SystemLanguage.Japanese:
                    {
                        _deviceLanguage = SupportedLanguage.Japanese;
                        break;
                    }
                    case SystemLanguage.Korean:
                    {
                        _deviceLanguage = SupportedLanguage.Korean;
                        break;
                    }
                    case SystemLanguage.Indonesian:
                    {
                        _deviceLanguage = SupportedLanguage.Indonesian;
                        break;
                    }
                    case SystemLanguage.Portuguese:
                    {
                        _deviceLanguage = SupportedLanguage.PortugueseBrazil;
                        break;
                    }
                    case SystemLanguage.Turkish:
                    {
                        _deviceLanguage = SupportedLanguage.Turkish;
                        break;
                    }
                    case SystemLanguage.Russian:
                    {
                        _deviceLanguage = SupportedLanguage.Russian;
                        break;
                    }
                    default:
                    {
                        _deviceLanguage = SupportedLanguage.English;
                        break;
                    }
                }
            }

            if (_deviceLanguage == SupportedLanguage.Unknown)
            {
                _deviceLanguage = SupportedLanguage.English;
            }

            return _deviceLanguage;
        }
    }

    public SupportedLanguage currentLanguage
    {
        get
        {
            int value = Inventory.Instance.CurrentLanguage.Value;
            // An unset or invalid stored value, e.g. -1, falls back to the device language.
            if (value < 0 || value >= NumSupportedLanguages)
            {
                return deviceLanguage;
            }
            return (SupportedLanguage)value;
        }

        set
        {
            int index = (int)value;
            // Unknown and Count are ignored, leaving the stored value unchanged.
            if (index >= 0 && index < NumSupportedLanguages)
            {
                Inventory.Instance.CurrentLanguage.Value = index;
            }
        }
    }

    public void CycleLanguage()
    {
        // Wraps around, e.g. Russian (12) goes to 13 % 13 = 0, English. An invalid stored value
        // first resolves to the device language.
        Inventory.Instance.CurrentLanguage.Value = ((int)currentLanguage + 1) % NumSupportedLanguages;
    }

    /// <summary>
    /// Bumped whenever keys are added or removed or the language list is rebuilt.
    /// </summary>
    static public int GenerationId = 1;

    [SerializeField]
    List<string> translationKeys = new List<string>();

    public int NumTranslations
    {
        get
        {
            return translationKeys.Count;
        }
    }

    public string GetTranslationKey(int stringIndex)
    {
        return translationKeys.GetElementOrDefault(stringIndex);
    }

    public List<Language> languages = new List<Language>();

    public Language GetLanguage(SupportedLanguage language)
    {
        // Relies on languages being in enum order, which OnAfterDeserialize enforces.
        return languages.GetElementOrDefault((int)language);
    }

    public bool IsTranslated(int stringIndex, SupportedLanguage forLanguage = SupportedLanguage.Unknown)
    {
        string t = GetTranslation(stringIndex, forLanguage);
        // The "Untranslated" prefix marks placeholders created by GetTranslationIndex and
        // OnAfterDeserialize.
        return !string.IsNullOrEmpty(t) && !t.StartsWith("Untranslated");
    }

    public string GetTranslation(int stringIndex, SupportedLanguage language = SupportedLanguage.Unknown)
    {
        // Unknown stands for the current language.
        if (language == SupportedLanguage.Unknown)
        {
            language = currentLanguage;
        }
        Language l = GetLanguage(language);
        if (l != null)
        {
            return l.GetString(stringIndex);
        }
    
        return String.Empty;
    }

    public void SetDirtyEditor()
    {
    }

    public int GetTranslationIndex(string key, bool createIfNotThere = false)
    {
        int index = -1;
        // Null or empty keys are never searched or created and give -1.
        if (!String.IsNullOrEmpty(key))
        {
            for (int i = 0; i < translationKeys.Count; i++)
            {
                if (translationKeys[i] == key)
                {
                    index = i;
                    break;
                }
            }

            if (createIfNotThere && index < 0)
            {
                ++GenerationId;

                index = translationKeys.Count;
                translationKeys.Add(key);

                foreach (Language l in languages)
                {
                    // Each language gets a placeholder at the new index, e.g. "Untranslated French
                    // menu_play", keeping all lists as long as translationKeys.
                    l.strings.Add("Untranslated " + l.name + " " + key);
                }

                SetDirtyEditor();
            }
        }

        return index;
    }

    public void RemoveTranslationKey(int index)
    {
        if (index >= 0 && index < translationKeys.Count)
        {
            ++GenerationId;

            // Indices after the removed one shift down by one, so held indices go stale; the
            // GenerationId bump signals this. Each language's list must also hold the index.
            translationKeys.RemoveAt(index);
            foreach (Language l in languages)
            {
                l.strings.RemoveAt(index);
            }

            SetDirtyEditor();
        }
    }

    public void OnBeforeSerialize()
    {

    }

    public void OnAfterDeserialize()
    {
        List<Language> newLanguages = new List<Language>();
        bool differentOrder = false;
        for (int i = 0; i < NumSupportedLanguages; i++)
        {
            SupportedLanguage language = (SupportedLanguage)i;
            string languageName = language.ToString();
            Language l = null;
            for (int q = 0; q < languages.Count; q++)
            {
                // With duplicate names the last match wins.
                if (languages[q].name == languageName)
                {
                    // E.g. French found at position 2 instead of 1 marks the list for rebuilding.
                    if (q != i)
                    {
                        differentOrder = true;
                    }
                    l = languages[q];
                }
            }

            if (l == null)
            {
                differentOrder = true;
                l = new Language();
                l.name = languageName;
                for (int q = 0; q < translationKeys.Count; q++)
                {
                    l.strings.Add("Untranslated " + languageName + " " + translationKeys[q]);
                }
            }

            newLanguages.Add(l);
        }

        // The rebuilt list replaces the old one only when an entry moved or was missing; in that
        // case, languages whose names match no enum member are dropped.
        if (differentOrder)
        {
            ++GenerationId;

            languages = newLanguages;
        }
    }
}
