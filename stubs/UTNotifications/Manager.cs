// Stand-in for the UTNotifications plug-in manager: remembers that it was initialised; schedules no notifications.
namespace UTNotifications
{
	public class Manager
	{
		public static Manager Instance { get; } = new Manager();

		bool m_initialized;

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			m_initialized = true;
			return true;
		}
	}
}
