// Stand-in for UnityEngine.UI.Selectable and Navigation: keeps the list of enabled selectables and their settings; navigates nothing itself.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode { None = 0, Automatic = 3 }

		public Mode mode;
	}

	public class Selectable : EventSystems.UIBehaviour
	{
		public static List<Selectable> allSelectables = new List<Selectable>();

		public bool interactable = true;
		public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

		protected virtual void OnEnable()
		{
			allSelectables.Add(this);
		}

		protected virtual void OnDisable()
		{
			allSelectables.Remove(this);
		}
	}
}
