// Stand-in for UnityEngine.EventSystems.ExecuteEvents and the submit/cancel/move handler interfaces: sends an event to every active component on the target that handles it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public interface ICancelHandler : IEventSystemHandler
	{
		void OnCancel(BaseEventData eventData);
	}

	public interface IMoveHandler : IEventSystemHandler
	{
		void OnMove(AxisEventData eventData);
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);
		public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, e) => h.OnCancel(e);
		public static EventFunction<IMoveHandler> moveHandler { get; } = (h, e) => h.OnMove((AxisEventData)e);

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null)
				return false;
			var components = new List<Component>();
			target.GetComponents<Component>(components);
			bool handled = false;
			foreach (Component c in components)
			{
				if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
				{
					// A throwing handler ends the loop and reaches the caller; Unity logs the
					// exception and goes on to the next handler.
					functor(handler, eventData);
					handled = true;
				}
			}
			return handled;
		}
	}
}
