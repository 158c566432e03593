// Stands in for Android.OS of Mono.Android: the device's build facts (from this machine), bundles and the
// external storage (a folder in the data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Lollipop = 21,
		Tiramisu = 33,
	}

	public static class Build
	{
		public static string Manufacturer => "dotnet";
		public static string Model => global::System.Environment.MachineName;
		public static string Serial => "unknown";

		public static class VERSION
		{
			public static string Release => global::System.Environment.OSVersion.Version.ToString();
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal void Put(string key, object value) => values[key] = value;
		internal object Get(string key) => values.TryGetValue(key, out object v) ? v : null;

		public void PutString(string key, string value) => Put(key, value);
		public void PutInt(string key, int value) => Put(key, value);

		public string GetString(string key) => Get(key) as string;
		public int GetInt(string key) => Get(key) is int i ? i : 0;
	}

	public static class Environment
	{
		public const string MediaMounted = "mounted";
		public static string DirectoryPictures => "Pictures";

		/// <summary>
		/// The shared storage is the folder "storage" in the data folder, always mounted.
		/// </summary>
		public static string ExternalStorageState => MediaMounted;

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			string path = Path.Combine(Android.App.Host.DataFolder, "storage", type);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}
	}
}
