// Stands in for Google Play services' availability check (Android.Gms.Common of Xamarin.GooglePlayServices):
// this device has them.
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}

	public sealed class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

		/// <summary>
		/// Always false here, while Google Play services counts missing or outdated services as
		/// resolvable.
		/// </summary>
		public bool IsUserResolvableError(int errorCode) => false;

		public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";

		public bool ShowErrorDialogFragment(Activity activity, int errorCode, int requestCode)
		{
			Host.Show("Google Play services: " + GetErrorString(errorCode));
			return true;
		}
	}
}
