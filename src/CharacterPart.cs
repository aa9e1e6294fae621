/// <summary>
/// A part of a character, in the same order as CharacterSlice.Type.
/// </summary>
public enum CharacterPart
{
    Legs,
    Head,
    Body,
}
