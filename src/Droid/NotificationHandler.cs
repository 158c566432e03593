using System.Collections.Generic;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;
using telvelio.shared.RPC;

namespace telvelio.Droid
{
	/// <summary>
	/// Shows pushed messages as notifications, with the sound, vibration and LED of the notification
	/// settings: each on its own, or, when the settings group them, as one notification (id 333) that
	/// counts them. Tapping one opens its message in MainActivity; tapping the group of several opens
	/// the timeline. NotificationCleared forgets the grouped ones once the user has seen them or swiped
	/// the group away (its delete intent reaches MainActivity as NotificationCanceled).
	/// </summary>
	internal static class NotificationHandler
	{
		public const int GroupId = 333;

		static readonly List<string> grouped = new List<string>();
		static int nextId = GroupId + 1;

		public static void Show(Context context, string title, string text, PushInfoEx push)
		{
			var settings = new AndroidSettings();
			settings.Load(context);
			var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

			int id = GroupId;
			if (settings.GroupNotifications)
			{
				int count;
				lock (grouped)
				{
					grouped.Add(text);
					count = grouped.Count;
				}
				if (count > 1)
				{
					title = Tr.Get("Notifications.NewMessages", count);
					push = null;
				}
			}
			else
			{
				id = nextId++;
			}
			var builder = new Notification.Builder(context).SetContentTitle(title).SetContentText(text).SetContentIntent(OpenIntent(context, id, push));
			if (id == GroupId)
				builder.SetDeleteIntent(PendingIntent.GetActivity(context, id, new Intent(context, typeof(MainActivity)).SetAction("NotificationCanceled"), PendingIntentFlags.UpdateCurrent));
			if (settings.PlaySound)
				builder.SetSound(settings.SoundUri == null ? Android.Provider.Settings.System.DefaultNotificationUri : Android.Net.Uri.Parse(settings.SoundUri));
			if (settings.Vibrate)
				builder.SetVibrate(new long[] { 0, 250, 250, 250 });
			if (settings.UseLed)
				builder.SetLights(settings.LedColor.ToAndroid(), 1000, 2000);
			notificationManager.Notify(id, builder.Build());
		}

		/// <summary>
		/// The intent MainActivity gets when the notification is tapped: the message's push data,
		/// or, without one, the timeline.
		/// </summary>
		static PendingIntent OpenIntent(Context context, int id, PushInfoEx push)
		{
			var intent = new Intent(context, typeof(MainActivity));
			if (push == null)
				intent.SetAction("NotificationOpenAction");
			else
				intent.SetAction("NotificationOpenSingleAction").PutExtra("pushdata", JsonConvert.SerializeObject(push)).PutExtra("notificationid", id);
			return PendingIntent.GetActivity(context, id, intent, PendingIntentFlags.UpdateCurrent);
		}

		public static void NotificationCleared(Context context)
		{
			lock (grouped)
				grouped.Clear();
		}
	}
}
