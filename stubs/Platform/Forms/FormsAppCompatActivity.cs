// Stands in for FormsAppCompatActivity of Xamarin.Forms.Platform.Android: it holds the Forms application, runs its
// start, sleep and resume with the activity's lifecycle, and takes the back button. Nothing is drawn.
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AppCompatActivity
	{
		Application application;
		bool started;
		bool paused;

		public static int ToolbarResource { get; set; }
		public static int TabLayoutResource { get; set; }

		protected void LoadApplication(Application application)
		{
			this.application = application;
			Application.Current = application;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// The application's start runs once, when the activity first starts after LoadApplication.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			if (application != null && !started)
			{
				started = true;
				application.SendStart();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (paused)
			{
				paused = false;
				application?.SendResume();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			paused = true;
			application?.SendSleep();
		}

		/// <summary>
		/// The top modal page takes the back button first, and is closed when it does not use it; then the main
		/// page; when neither uses it, the activity's own back closes it.
		/// </summary>
		public override void OnBackPressed()
		{
			Page main = application?.MainPage;
			if (main != null)
			{
				var modals = main.Navigation.ModalStack;
				if (modals.Count > 0)
				{
					if (!modals[modals.Count - 1].SendBackButtonPressed())
						main.Navigation.PopModalAsync();
					return;
				}
				if (main.SendBackButtonPressed())
					return;
			}
			base.OnBackPressed();
		}
	}
}
