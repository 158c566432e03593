// Stands in for Android.Provider of Mono.Android: the media store's names and the device settings
// (ANDROID_ID, made once and kept in the data folder).
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
	public static class MediaStore
	{
		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
			}

			public static class ImageColumns
			{
				public const string Title = "title";
				public const string DateTaken = "datetaken";
				public const string Data = "_data";
				public const string BucketId = "bucket_id";
				public const string BucketDisplayName = "bucket_display_name";
			}
		}
	}

	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>
			/// The secure setting of that name; android_id is made on first use and kept, as a device does.
			/// </summary>
			public static string GetString(ContentResolver resolver, string name)
			{
				if (name != AndroidId)
					return null;
				string path = Path.Combine(Android.App.Host.DataFolder, "android_id");
				if (!File.Exists(path))
					File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
				return File.ReadAllText(path).Trim();
			}
		}

		public static class System
		{
			public static Android.Net.Uri DefaultNotificationUri { get; } = Android.Net.Uri.Parse("content://settings/system/notification_sound");
		}
	}
}
