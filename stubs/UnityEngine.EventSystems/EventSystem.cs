// Stand-in for UnityEngine.EventSystems.EventSystem: keeps the current event system and the selected object; no pointer is ever over the UI.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { return s_systems.Count > 0 ? s_systems[0] : null; }
			set
			{
				s_systems.Remove(value);
				s_systems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		public bool IsPointerOverGameObject()
		{
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}

		protected virtual void OnEnable()
		{
			s_systems.Add(this);
		}

		protected virtual void OnDisable()
		{
			s_systems.Remove(this);
		}
	}
}
