// Stand-in for Prime31's Etcetera Android plugin (device not available here): local notifications are recorded and logged.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title, subtitle, tickerText, largeIcon, smallIcon;
		public int requestCode, color;
		public bool vibrate;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}
	}

	public static class EtceteraAndroid
	{
		// The notifications waiting to fire, in the order they were scheduled.
		public static readonly List<AndroidNotificationConfiguration> Scheduled = new List<AndroidNotificationConfiguration>();

		// Returns the notification's id, its request code.
		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			Scheduled.Add(config);
			Console.WriteLine("EtceteraAndroid.scheduleNotification: #" + config.requestCode + " in " + config.secondsFromNow + " s: " + config.title + " - " + config.subtitle);
			return config.requestCode;
		}

		public static void cancelNotification(int notificationId)
		{
			int n = Scheduled.RemoveAll(c => c.requestCode == notificationId);
			Console.WriteLine("EtceteraAndroid.cancelNotification: #" + notificationId + " (" + n + " removed)");
		}

		public static void cancelAllNotifications()
		{
			Console.WriteLine("EtceteraAndroid.cancelAllNotifications: " + Scheduled.Count + " removed");
			Scheduled.Clear();
		}
	}
}
