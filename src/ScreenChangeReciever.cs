using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls its owner back when the screen size changes. Game calls the static Update once a frame.
/// </summary>
public class ScreenChangeReciever
{
	public delegate void ChangedCallback();

	static List<ScreenChangeReciever> registered = new List<ScreenChangeReciever>();
	static int lastWidth;
	static int lastHeight;

	ChangedCallback callback;

	/// <summary>
	/// True when Screen.width or Screen.height differs from the last call (the first call counts a
	/// change from 0 x 0); every registered callback is then called.
	/// </summary>
	public static bool Update()
	{
		if (Screen.width == lastWidth && Screen.height == lastHeight) {
			return false;
		}
		lastWidth = Screen.width;
		lastHeight = Screen.height;
		// A copy, so a callback may register or unregister receivers.
		foreach (var reciever in registered.ToArray()) {
			reciever.callback();
		}
		return true;
	}

	public void Register(ChangedCallback changedCallback)
	{
		callback = changedCallback;
		if (!registered.Contains(this)) {
			registered.Add(this);
		}
	}

	public void UnRegister()
	{
		registered.Remove(this);
		callback = null;
	}
}
