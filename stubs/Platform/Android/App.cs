// Stands in for Android.App of Mono.Android: Activity and its lifecycle (driven by the Launcher), services,
// the notification manager (notifications go to the Launcher, which can open them or swipe them away), pending intents and the
// activity and intent attributes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	/// <summary>
	/// A screen of the app. The Launcher runs its lifecycle through the Perform methods, as Android does.
	/// </summary>
	public class Activity : ContextWrapper
	{
		static readonly Dictionary<Type, Activity> created = new Dictionary<Type, Activity>();

		public Activity()
		{
			Window = new Window(this);
		}

		public Intent Intent { get; set; }
		public Window Window { get; }
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
		public bool IsFinishing { get; private set; }
		public bool IsResumed { get; private set; }

		public virtual void SetTheme(int resid)
		{
			Resources.App.CurrentTheme = new Resources.Theme(resid);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Host.StartForResult(this, intent, requestCode);
		}

		/// <summary>
		/// Sends the app to the background: the activity pauses and stops.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			if (IsResumed)
				PerformPause();
			PerformStop();
			Host.Show("moved to back");
			return true;
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void Finish()
		{
			IsFinishing = true;
			Host.Show("finished");
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		/// <summary>
		/// Creates the activity on the calling thread, which becomes the main thread.
		/// </summary>
		public void PerformCreate(Bundle savedInstanceState)
		{
			Looper.PrepareMainLooper();
			lock (created)
				created[GetType()] = this;
			OnCreate(savedInstanceState);
		}

		public void PerformStart() => OnStart();

		public void PerformResume()
		{
			OnResume();
			IsResumed = true;
		}

		public void PerformPause()
		{
			IsResumed = false;
			OnPause();
		}

		public void PerformStop() => OnStop();

		public void PerformNewIntent(Intent intent)
		{
			Intent = intent;
			OnNewIntent(intent);
		}

		/// <summary>
		/// The created activity of that class, or null.
		/// </summary>
		internal static Activity Of(Type type)
		{
			lock (created)
				return created.TryGetValue(type, out Activity activity) ? activity : null;
		}

		/// <summary>
		/// Gives the answer of an activity started for a result.
		/// </summary>
		public void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
	}

	[Flags]
	public enum StartCommandFlags
	{
		None = 0,
	}

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate()
		{
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.NotSticky;
		}
	}

	/// <summary>
	/// A service that handles each intent on a worker thread.
	/// </summary>
	public abstract class IntentService : Service
	{
		protected abstract void OnHandleIntent(Intent intent);

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			Task.Run(() => OnHandleIntent(intent));
			return StartCommandResult.NotSticky;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x08000000,
	}

	/// <summary>
	/// An intent the system sends for the app later, e.g. when the user taps a notification.
	/// </summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Intent intent)
		{
			Intent = intent;
		}

		public Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(intent);
		}

		/// <summary>
		/// Brings the intent's activity to the front with the intent, as a single-task activity gets it:
		/// paused, given the new intent, resumed. Must run on the main thread.
		/// </summary>
		public void Send()
		{
			Activity activity = Activity.Of(Intent.Component);
			if (activity == null)
				throw new InvalidOperationException(Intent.Component + " is not running");
			if (activity.IsResumed)
				activity.PerformPause();
			activity.PerformNewIntent(Intent);
			activity.PerformResume();
		}
	}

	/// <summary>
	/// A notification's title, text, sound, vibration pattern, light colour, the intent sent when it is tapped
	/// and the one sent when it is swiped away.
	/// </summary>
	public sealed class Notification : Java.Lang.Object
	{
		public string Title { get; private set; }
		public string Text { get; private set; }
		public PendingIntent ContentIntent { get; private set; }
		public PendingIntent DeleteIntent { get; private set; }
		public Android.Net.Uri Sound { get; private set; }
		public long[] Vibrate { get; private set; }
		public int? LedARGB { get; private set; }

		/// <summary>
		/// What the user notices besides the text: its sound, vibration and light.
		/// </summary>
		internal string Alerts => (Sound == null ? "no sound" : "sound " + Sound) + ", " + (Vibrate == null ? "no vibration" : "vibration") + ", " + (LedARGB == null ? "no light" : "light #" + LedARGB.Value.ToString("X8"));

		public sealed class Builder
		{
			readonly Notification notification = new Notification();

			public Builder(Context context)
			{
			}

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				notification.ContentIntent = intent;
				return this;
			}

			public Builder SetDeleteIntent(PendingIntent intent)
			{
				notification.DeleteIntent = intent;
				return this;
			}

			public Builder SetSound(Android.Net.Uri sound)
			{
				notification.Sound = sound;
				return this;
			}

			public Builder SetVibrate(long[] pattern)
			{
				notification.Vibrate = pattern;
				return this;
			}

			public Builder SetLights(int argb, int onMs, int offMs)
			{
				notification.LedARGB = argb;
				return this;
			}

			public Notification Build() => notification;
		}
	}

	/// <summary>
	/// The notification tray: a posted notification is shown to the user through the Launcher, with its id,
	/// and stays there until cancelled; Open is the user's tap on it, Dismiss the swipe that takes it away.
	/// </summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<int, Notification> active = new Dictionary<int, Notification>();

		public IReadOnlyDictionary<int, Notification> Active => active;

		public void Notify(int id, Notification notification)
		{
			lock (active)
				active[id] = notification;
			Host.Show("notification " + id + ": " + notification.Title + ": " + notification.Text + " (" + notification.Alerts + ")");
		}

		/// <summary>
		/// Taps the posted notification of that id: its content intent is sent. Must run on the main thread.
		/// </summary>
		public void Open(int id)
		{
			Notification notification;
			lock (active)
				if (!active.TryGetValue(id, out notification))
					throw new ArgumentException("no notification " + id);
			notification.ContentIntent?.Send();
		}

		/// <summary>
		/// Swipes the posted notification of that id away: it leaves the tray and its delete intent is sent. Must
		/// run on the main thread.
		/// </summary>
		public void Dismiss(int id)
		{
			Notification notification;
			lock (active)
				if (!active.Remove(id, out notification))
					throw new ArgumentException("no notification " + id);
			notification.DeleteIntent?.Send();
		}

		public void Cancel(int id)
		{
			lock (active)
				active.Remove(id);
		}

		public void CancelAll()
		{
			lock (active)
				active.Clear();
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool AlwaysRetainTaskState { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public string Icon { get; set; }
		public string Label { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public bool AutoVerify { get; set; }
		public string[] Categories { get; set; }
		public string DataHost { get; set; }
		public string DataPathPrefix { get; set; }
		public string DataScheme { get; set; }
	}
}
