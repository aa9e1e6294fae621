// Stand-in for the game's match server: keeps in memory the runs players send it and hands one of
// them back as the opponent of a quick match. No network; it makes up no runs.
using System.Collections.Generic;

namespace MatchServer
{
	public static class Server
	{
		struct Run
		{
			public int world;
			public object data;
		}

		static readonly List<Run> runs = new List<Run>();

		// A run as the game sends it, kept unread, for the world it was played in.
		public static void SendRun(int world, object run)
		{
			runs.Add(new Run { world = world, data = run });
		}

		// The latest run sent for that world, or null when there is none.
		public static object QuickMatch(int world)
		{
			for (int i = runs.Count - 1; i >= 0; i--)
			{
				if (runs[i].world == world)
					return runs[i].data;
			}
			return null;
		}

		// Forgets every run (a test's own call).
		public static void Clear()
		{
			runs.Clear();
		}
	}
}
