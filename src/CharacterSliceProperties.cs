using UnityEngine;

/// <summary>
/// The data of one slice (legs, body or head) of a character, and whether the player owns it.
/// unlockedValue is 0 while locked, the unlock count at the time it was last won in the
/// launcher, or -1 once bought.
/// </summary>
public class CharacterSliceProperties : ScriptableObject
{
    // Linked by the owning CharacterProperties when it is loaded.
    public CharacterProperties characterProperties;

    // The slice's model: every node with a mesh is a body, joined to the nearest body above it.
    public GameObject prefab;
    public GameObject femalePrefab;

    public int TypeIndex
    {
        get{
            if( this is HeadSliceProperties )
            {
                return (int)CharacterSlice.Type.Head;
            }
            if( this is BodySliceProperties )
            {
                return (int)CharacterSlice.Type.Body;
            }
            return (int)CharacterSlice.Type.Legs;
        }
    }

    public InventoryItem unlockedValue
    {
        get{
            string key = characterProperties != null ? characterProperties.SaveKey : name;
            return Inventory.Instance.GetItem( "unlocked." + key + "." + ((CharacterSlice.Type)TypeIndex).ToString().ToLower() );
        }
    }

    public bool wasPurchased
    {
        get{
            return unlockedValue.Value < 0;
        }
    }

    public bool isUnlocked
    {
        get{
            if( characterProperties != null && ( characterProperties.unlockedByDefault || characterProperties.IsPremiumOwned ) )
            {
                return true;
            }
            return unlockedValue.Value != 0;
        }
    }

    /// <summary>
    /// Counts one more unlock and stamps this slice with the new count (a bought slice keeps -1).
    /// Winning a slice already owned records the count as the last repeat. The random value for
    /// the next launch is rolled again.
    /// </summary>
    public void Unlock()
    {
        var inventory = Inventory.Instance;
        bool wasAlreadyUnlocked = isUnlocked;
        inventory.CharacterUnlockCount.Value++;
        if( wasAlreadyUnlocked )
        {
            inventory.LastGotRepeatAtUnlockCount.Value = inventory.CharacterUnlockCount.Value;
        }
        if( !wasPurchased )
        {
            unlockedValue.Value = inventory.CharacterUnlockCount.Value;
        }
        inventory.RandomValueForNextCharacterUnlock.Value = Random.Range( 0, int.MaxValue );
    }

    public static CharacterSliceProperties GetPropertiesForCharacterAndType( int characterIndex, CharacterPart part )
    {
        var character = CharacterProperties.GetCharacterProperties( characterIndex );
        if( character == null )
        {
            return null;
        }
        switch( part )
        {
            case CharacterPart.Head: return character.head;
            case CharacterPart.Body: return character.body;
            default: return character.legs;
        }
    }
}
