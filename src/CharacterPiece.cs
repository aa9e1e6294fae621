using System;

/// <summary>
/// A piece of a costume that replaces a piece of the character model.
/// </summary>
[Serializable]
public class CharacterPiece
{
}
