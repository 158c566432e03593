// Stands in for AndroidX.AppCompat.App (Xamarin.AndroidX.AppCompat): AppCompatActivity and its action bar.
using Android.App;

namespace AndroidX.AppCompat.App
{
	public class ActionBar : Java.Lang.Object
	{
		public bool DisplayHomeAsUpEnabled { get; private set; }
		public bool HomeButtonEnabled { get; private set; }

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			DisplayHomeAsUpEnabled = showHomeAsUp;
		}

		public void SetHomeButtonEnabled(bool enabled)
		{
			HomeButtonEnabled = enabled;
		}
	}

	public class AppCompatActivity : Activity
	{
		/// <summary>
		/// Never null in this stub, unlike AppCompat, which gives null when the theme has no action
		/// bar.
		/// </summary>
		public ActionBar SupportActionBar { get; } = new ActionBar();
	}
}
