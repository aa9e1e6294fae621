/// <summary>
/// The identifier each tag is held to, as (identifier, tag) pairs; the first count are in use.
/// </summary>
public class RestrictedTagIdentifiers {
	public struct Pair {
		public int identifier;
		public int tag;
	}

	public Pair[] pairs = new Pair[4];
	public int count;

	public void Clear() {
		count = 0;
	}
}
