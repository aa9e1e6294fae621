// Stand-in for the UTNotifications plug-in manager: remembers that it was initialised; a scheduled
// local notification is kept in `scheduled` and logged (there is no device to show it).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	public class Manager
	{
		public static Manager Instance { get; } = new Manager();

		bool m_initialized;
		public readonly List<(DateTime time, string title, string text, int id)> scheduled = new List<(DateTime, string, string, int)>();

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			m_initialized = true;
			return true;
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id)
		{
			scheduled.Add((triggerDateTime, title, text, id));
			Debug.Log("Notification " + id + " scheduled for " + triggerDateTime.ToString("u") + ": " + title + " - " + text);
		}
	}
}
