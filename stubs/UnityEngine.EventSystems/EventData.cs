// Stand-in for UnityEngine.EventSystems event data (AbstractEventData, BaseEventData, AxisEventData, MoveDirection).
namespace UnityEngine.EventSystems
{
	public enum MoveDirection { Left, Up, Right, Down, None }

	public abstract class AbstractEventData
	{
		public virtual bool used { get; private set; }

		public virtual void Use()
		{
			used = true;
		}
	}

	public class BaseEventData : AbstractEventData
	{
		/// <summary>
		/// Ignores eventSystem, which Unity keeps for its module and selection.
		/// </summary>
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class AxisEventData : BaseEventData
	{
		public Vector2 moveVector;
		public MoveDirection moveDir;

		public AxisEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
