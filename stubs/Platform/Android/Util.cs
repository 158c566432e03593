// Stands in for Android.Util of Mono.Android: the device's display (a 1080 x 1920 phone at density 3) and
// attribute sets.
namespace Android.Util
{
	public sealed class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; } = 1080;
		public int HeightPixels { get; } = 1920;
		public float Density { get; } = 3f;
	}

	public interface IAttributeSet
	{
	}
}
