// Stands in for Android.Runtime and Android.Resource of Mono.Android: the attribute that names the app's
// Resource class, and the framework's resource ids the app reads.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Attribute
		{
			public const int ProgressBarStyleHorizontal = 0x01010078;
		}

		public static class Id
		{
			public const int Message = 0x0102000b;
		}
	}
}
