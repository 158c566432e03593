// Stands in for what the phone's system shows or answers for an app (the share sheet, the browser, toasts,
// notifications, the image and ringtone pickers) and for the app's data folder; the Launcher sets the hooks.
using System;
using System.IO;
using Android.Content;

namespace Android.App
{
	/// <summary>
	/// The device around the app: the data folder and the two hooks the Launcher sets.
	/// </summary>
	public static class Host
	{
		/// <summary>
		/// The app's data folder: TELVELIO_HOME, else .telvelio in the working folder.
		/// </summary>
		public static string DataFolder
		{
			get
			{
				string home = global::System.Environment.GetEnvironmentVariable("TELVELIO_HOME");
				if (String.IsNullOrEmpty(home))
					home = Path.Combine(Directory.GetCurrentDirectory(), ".telvelio");
				Directory.CreateDirectory(home);
				return Path.GetFullPath(home);
			}
		}

		/// <summary>
		/// Shows one line to the user: a toast, a notification, the share sheet or an opened URL.
		/// </summary>
		public static Action<string> Show = Console.WriteLine;

		/// <summary>
		/// Takes a StartActivityForResult request (image picker, ringtone picker); the answer goes back
		/// through Activity.DispatchActivityResult.
		/// </summary>
		public static Action<Activity, Intent, int> StartForResult = (activity, intent, requestCode) =>
			Show(intent.Describe());
	}
}
