// Stand-in for UnitySocial.PlaySession: no play session is ever active; Pause and Resume do nothing.
namespace UnitySocial
{
	public static class PlaySession
	{
		public static bool isActive { get { return false; } }

		public static void Pause()
		{
		}

		public static void Resume()
		{
		}
	}
}
