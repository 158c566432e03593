using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace telvelio.Droid
{
	/// <summary>
	/// Shows pushed messages as notifications: each on its own, or, when the notification settings
	/// group them, as one notification (id 333) that counts them. NotificationCleared forgets the
	/// grouped ones once the user has seen or dismissed them.
	/// </summary>
	internal static class NotificationHandler
	{
		public const int GroupId = 333;

		static readonly List<string> grouped = new List<string>();
		static int nextId = GroupId + 1;

		public static void Show(Context context, string title, string text)
		{
			var settings = new AndroidSettings();
			settings.Load(context);
			var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

			if (settings.GroupNotifications)
			{
				int count;
				lock (grouped)
				{
					grouped.Add(text);
					count = grouped.Count;
				}
				if (count > 1)
					title = Tr.Get("Notifications.NewMessages", count);
				notificationManager.Notify(GroupId, new Notification.Builder(context).SetContentTitle(title).SetContentText(text).Build());
			}
			else
			{
				notificationManager.Notify(nextId++, new Notification.Builder(context).SetContentTitle(title).SetContentText(text).Build());
			}
		}

		public static void NotificationCleared(Context context)
		{
			lock (grouped)
				grouped.Clear();
		}
	}
}
