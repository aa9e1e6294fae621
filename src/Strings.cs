/*
 * Holds one static TranslationReference per piece of game, store or offer text, and fills them all
 * in the static constructor by reflection, so each reference's key is exactly its field name. The
 * C# runtime runs that constructor before any static member of the class is first read, so no
 * field is null when it is used. The same pass builds choosableTranslationKeys, a list of every
 * key led by two fixed placeholder entries. Adding a public static TranslationReference field is
 * enough to register a new key, and renaming a field changes the key it looks up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class Strings {
    public static TranslationReference WinAPrize;
    public static TranslationReference TutorialText;
    public static TranslationReference TutorialTextHold;
    public static TranslationReference TutorialTextHoldNotTooMuch;
    public static TranslationReference TutorialTextCrack;
    public static TranslationReference RestorePurchases;
    public static TranslationReference Credits;
    public static TranslationReference PrivacyPolicy;

    public static TranslationReference Buy;
    public static TranslationReference Faster;
    public static TranslationReference CoinsToGo;
    public static TranslationReference NewBest;
    public static TranslationReference BestScore;
    public static TranslationReference BestScoreTimed;
    public static TranslationReference EarnCoins;
    public static TranslationReference OtherPlayerTopScoreFormat;
    public static TranslationReference CoinsEarnedFromAd;
    public static TranslationReference SpecialDelivery;
    public static TranslationReference SpecialDeliveryReadyIn;
    public static TranslationReference YouGotNCoins;
    public static TranslationReference CharacterAmountUnlockedFormating;
    public static TranslationReference NewPieceUnlocked;
    public static TranslationReference GotSamePiece;
    public static TranslationReference DeliveryReadyNotification;

    public static TranslationReference Checkpoint;

    public static TranslationReference ComboPointsFormat;
    public static TranslationReference NumberOfCoinsEarned;
    public static TranslationReference Start;
    public static TranslationReference Combo;

    public static TranslationReference Settings;
    public static TranslationReference NearbyScoreIsOn;
    public static TranslationReference NearbyScoreGot;

    public static TranslationReference TweetTextLowScore;
    public static TranslationReference TweetTextHighScore;
    public static TranslationReference TweetTextOkayScore;
    public static TranslationReference TweetTextBestScore;

    public static TranslationReference RarityUncommon;
    public static TranslationReference RarityRare;

    public static TranslationReference DisableShadows;

    public static TranslationReference CheckpointChallengeCheckpointText;
    public static TranslationReference RaceModeFinish;

    public static TranslationReference DefaultLocalPlayerName;
    public static TranslationReference DefaultOpponentPlayerName;
    public static TranslationReference QuickMatchButtonText;

    // Offers
    public static TranslationReference LimitedOffer_AllSets1Dollar;
    public static TranslationReference LimitedOffer;
    public static TranslationReference LimitedOffer_ChildrensDay;

    public static TranslationReference Language;
    public static TranslationReference LocaleLanguageName;
    
    public static TranslationReference Ok;
    public static TranslationReference Cancel;
    public static TranslationReference ShareGif;
    public static TranslationReference FailedToUploadGIF;

    public static TranslationReference GenericCheckConnectionMessage;

    public static TranslationReference AppStoreDescription;
    public static TranslationReference AppStoreName;
    public static TranslationReference AppStoreKeywords;
    public static TranslationReference GooglePlayDescription;
    public static TranslationReference GooglePlayLocaleIds;
    public static TranslationReference GooglePlayShortDescription;
    public static TranslationReference GooglePlayYoutubeVideo;
    public static TranslationReference IAPDescriptionFormat;
    public static TranslationReference ChallengeCheckpointReplacement;
    public static TranslationReference ChallengeCheckpointReplacementSetScore;

    /// <summary>
    /// Indices 0 and 1 are always the placeholders " - " and "???", so any real key sits at index 2
    /// or above; the keys follow in the order GetFields returns them, which .NET does not promise
    /// to be declaration order.
    /// </summary>
    public static string[] choosableTranslationKeys;

    static Strings()
    {
        var result = new List<string>();
        result.Add(" - ");
        result.Add("???");
        
        Type t = typeof(Strings);
        // Only public static fields are returned; choosableTranslationKeys itself is among them
        // and is dropped by the type check below.
        var fields = t.GetFields(BindingFlags.Static | BindingFlags.Public);
        foreach (var field in fields)
        {
            // An exact type comparison, so a field typed as a subclass of TranslationReference
            // would be neither filled nor listed.
            if (field.FieldType == typeof(TranslationReference))
            {
                // The null target is used because the fields are static; allowCreation true is
                // passed on to Translations.Instance.GetTranslationIndex whenever the reference
                // resolves its index.
                field.SetValue(null, new TranslationReference(field.Name, true));
                result.Add(field.Name);
            }
        }
        
        choosableTranslationKeys = result.ToArray();
    }

}
