using UnityEngine;

/// <summary>
/// Builds the web an obstacle lays over a crack.
/// </summary>
public static class WebBuilder
{
	/// <summary>
	/// Returns the web object under parent, with the bones ObstacleObject looks up: "Base", "FootR"
	/// and "FootL".
	/// </summary>
	public static GameObject CreateWeb(Transform parent)
	{
		// The web's mesh comes with the street issue; only the named bones are made here.
		var web = new GameObject("Web");
		web.transform.SetParent(parent, false);
		foreach (var boneName in new[] { "Base", "FootR", "FootL" })
		{
			new GameObject(boneName).transform.SetParent(web.transform, false);
		}
		return web;
	}
}
