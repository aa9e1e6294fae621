using System;

/// <summary>
/// A tag, and the identifier it must carry (0: any identifier).
/// </summary>
[Serializable]
public class TagWithIdentifier {
	public TagId tag;
	public int identifier;
}
