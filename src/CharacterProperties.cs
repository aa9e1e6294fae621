using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// One character of the game: its three slices, rarity, store products and saved selection.
/// Its index in GlobalReferences.characters is set when that list is loaded.
/// </summary>
[CreateAssetMenu]
public class CharacterProperties : ScriptableObject, ISerializationCallbackReceiver
{
    public TranslationReference translatedNameKey;
    public int rarity;
    public bool unlockedByDefault;
    public bool canBeUnlockedInLauncher = true;

    public LegsSliceProperties legs;
    public BodySliceProperties body;
    public HeadSliceProperties head;

    // Store products: a premium character has one product; any other has one product per
    // combination of locked slices, indexed by the combination's bits (bit = slice type index).
    public string baseProductName;
    public string premiumProductName;
    public string[] lockedCombinationProductNames = new string[ 8 ];

    public int characterIndex;

    public static int NumCharacters
    {
        get{
            var characters = GlobalReferences.Instance.characters;
            return characters != null ? characters.Length : 0;
        }
    }

    public static CharacterProperties GetCharacterProperties( int index )
    {
        return Utils.GetElementOrDefault( GlobalReferences.Instance.characters, index );
    }

    public static CharacterProperties GetCharacterProperties( string productOrAssetName )
    {
        var characters = GlobalReferences.Instance.characters;
        if( characters != null )
        {
            foreach (var character in characters) {
                if( character != null && ( character.baseProductName == productOrAssetName || character.name == productOrAssetName ) )
                {
                    return character;
                }
            }
        }
        return null;
    }

    internal string SaveKey
    {
        get{
            return string.IsNullOrEmpty( baseProductName ) ? name : baseProductName;
        }
    }

    internal bool IsPremiumOwned
    {
        get{
            return !string.IsNullOrEmpty( premiumProductName ) && Inventory.Instance.GetItem( premiumProductName ).Bool;
        }
    }

    public InventoryItem selectedBadgeItem
    {
        get{
            return Inventory.Instance.GetItem( "selectedBadge." + SaveKey );
        }
    }

    public CharacterSliceProperties GetPropertiesForSliceType( CharacterSlice.Type type )
    {
        switch( type )
        {
            case CharacterSlice.Type.Legs: return legs;
            case CharacterSlice.Type.Body: return body;
            case CharacterSlice.Type.Head: return head;
        }
        return null;
    }

    // Bit (1 << slice type index) is set for each owned slice; 0 means nothing owned, 7 all.
    public int unlockedCombinationIndex
    {
        get{
            int combination = 0;
            for (int i = 0; i < 3; i++) {
                var slice = GetPropertiesForSliceType( (CharacterSlice.Type)i );
                if( slice != null && slice.isUnlocked )
                {
                    combination |= 1 << i;
                }
            }
            return combination;
        }
    }

    public int lockedCombinationIndex
    {
        get{
            return 7 & ~unlockedCombinationIndex;
        }
    }

    public int numSlicesUnlocked
    {
        get{
            int count = 0;
            for (int i = 0; i < 3; i++) {
                if( ( unlockedCombinationIndex & ( 1 << i ) ) != 0 )
                {
                    count++;
                }
            }
            return count;
        }
    }

    public bool isFullyUnlocked
    {
        get{
            return unlockedCombinationIndex == 7;
        }
    }

    public static bool HasAnyLimitedOffers
    {
        get{
            for (int i = 0; i < NumCharacters; i++) {
                var character = GetCharacterProperties( i );
                if( character != null && character.IsLimitedOfferRunningForLockedCombination( character.lockedCombinationIndex ) )
                {
                    return true;
                }
            }
            return false;
        }
    }

    // The store's product for buying the given locked slices (0 buys nothing), or null while the
    // store has none.
    public Product GetPurchaseProductForLockedCombination( int combination )
    {
        if( combination == 0 )
        {
            return null;
        }
        if( !string.IsNullOrEmpty( premiumProductName ) )
        {
            return Inventory.GetProduct( premiumProductName );
        }
        return Inventory.GetProduct( Utils.GetElementOrDefault( lockedCombinationProductNames, combination ) );
    }

    public string GetLocalizedPriceForLockedCombination( int combination )
    {
        var product = GetPurchaseProductForLockedCombination( combination );
        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    // The store gives prices as text in one currency and format, so their digits compare as
    // amounts in the smallest unit: "$2.99" is 299.
    static long PriceInSmallestUnit( Product product )
    {
        long amount = 0;
        foreach (char c in product.metadata.localizedPriceString) {
            if( char.IsDigit( c ) )
            {
                amount = amount * 10 + ( c - '0' );
            }
        }
        return amount;
    }

    /// <summary>
    /// True when the combination costs less than any one of its slices bought on its own, as it
    /// does while its price is lowered.
    /// </summary>
    public bool ComboIsCheaperThanSinglePrice( int combination )
    {
        var combo = GetPurchaseProductForLockedCombination( combination );
        if( combo == null )
        {
            return false;
        }
        for (int i = 0; i < 3; i++) {
            if( ( combination & ( 1 << i ) ) != 0 )
            {
                var single = GetPurchaseProductForLockedCombination( 1 << i );
                if( single == null || single == combo || PriceInSmallestUnit( combo ) >= PriceInSmallestUnit( single ) )
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsLimitedOfferRunningForLockedCombination( int combination )
    {
        return Inventory.Instance.IsLimitedOfferRunning && ComboIsCheaperThanSinglePrice( combination );
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Each slice knows the character it belongs to.
        if( legs != null ) legs.characterProperties = this;
        if( body != null ) body.characterProperties = this;
        if( head != null ) head.characterProperties = this;
    }
}
