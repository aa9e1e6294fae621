// Stand-in for UnityEngine.Events.UnityEvent: a list of runtime listeners called in order by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] List<UnityAction> m_Listeners;

		public void AddListener(UnityAction call)
		{
			(m_Listeners ??= new List<UnityAction>()).Add(call);
		}

		public void Invoke()
		{
			if (m_Listeners == null)
				return;
			foreach (UnityAction call in m_Listeners.ToArray())
				call();
		}
	}
}
