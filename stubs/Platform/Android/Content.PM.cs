// Stands in for Android.Content.PM of Mono.Android: the package manager, reading the app's AndroidManifest.xml.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		KeyboardHidden = 0x20,
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
	}

	public sealed class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public int VersionCode { get; internal set; }
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		/// <summary>
		/// The app's manifest, copied beside the app as Properties/AndroidManifest.xml.
		/// </summary>
		internal static XElement Manifest => manifest ?? (manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root);
		static XElement manifest;

		/// <summary>
		/// The installed package's version; only the app itself is installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			if (packageName != Manifest.Attribute("package").Value)
				throw new NameNotFoundException(packageName);
			return new PackageInfo
			{
				PackageName = packageName,
				VersionCode = int.Parse(Manifest.Attribute(AndroidNs + "versionCode").Value),
				VersionName = Manifest.Attribute(AndroidNs + "versionName").Value,
			};
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}
}
