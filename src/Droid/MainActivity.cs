/*
 * Hosts the Xamarin.Forms app as the launcher activity and routes incoming intents into the shared
 * App. These intents are deep links in the custom schemes and app-link paths, plus notification
 * actions. OnCreate sets up themes, storage, image sources and Forms, checks the launch intent,
 * and only then creates App. Because the activity is SingleTask, later intents arrive through
 * OnNewIntent and take the same check path. The static Instance and Active fields expose the
 * running activity and whether it is in the foreground. SaveDevice persists the device identity to
 * private shared preferences.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Gms.Common;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using telvelio.shared.RPC;
using Newtonsoft.Json;

// Forms' image renderer loads an image through the handler registered for its source's type.
[assembly: ExportImageSourceHandler(typeof(telvelio.ExtendedUriImageSource), typeof(telvelio.ExtendedImageLoaderSourceHandler))]
[assembly: ExportImageSourceHandler(typeof(telvelio.ExtendedFileImageSource), typeof(telvelio.ExtendedFileImageSourceHandler))]

namespace telvelio.Droid
{
	// SingleTask reuses one activity instance, so links tapped while it runs reach OnNewIntent
	// instead of OnCreate. The listed configuration changes keep rotation from recreating it.
	[Activity(Label = "tickers", Icon = "@drawable/icon", Theme = "@style/SplashTheme", MainLauncher = true, AlwaysRetainTaskState = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
	[IntentFilter(new[] { Intent.ActionView },
		DataScheme = "telvelio",
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataScheme = "tickers",
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataPathPrefix = "/t/",
		DataHost = "app-links.example",
		DataScheme = "https", AutoVerify = true,
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataPathPrefix = "/m/",
		DataHost = "app-links.example",
		DataScheme = "https", AutoVerify = true,
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataPathPrefix = "/appwelcome",
		DataHost = "app-links.example",
		DataScheme = "https", AutoVerify = true,
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataPathPrefix = "/t/",
		DataHost = "app-links.example",
		DataScheme = "http", AutoVerify = true,
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataPathPrefix = "/m/",
		DataHost = "app-links.example",
		DataScheme = "http", AutoVerify = true,
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	[IntentFilter(new[] { Intent.ActionView },
		DataPathPrefix = "/appwelcome",
		DataHost = "app-links.example",
		DataScheme = "http", AutoVerify = true,
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }),
	]
	public class MainActivity : FormsAppCompatActivity
	{
		private static Action firstPendingAction = null;
		private static Action secondPendingAction = null;

		public MainActivity()
		{
		}

		public static MainActivity Instance { get; private set; }
		public static bool Active = false;

		internal void SaveDevice(RPCDeviceEx device)
		{
			// Only a positive DeviceId is written; zero or negative leaves any stored values
			// untouched.
			if (device.DeviceId > 0)
			{
				using (ISharedPreferences prefs = this.GetSharedPreferences("tfprefs", FileCreationMode.Private))
				{
					ISharedPreferencesEditor editor = prefs.Edit();
					editor.PutLong("DeviceId", device.DeviceId);
					// SharedPreferences holds no byte arrays, so the session bytes are stored as
					// Base64; Convert.ToBase64String throws on a null array.
					editor.PutString("SessionId", Convert.ToBase64String(device.SessionId));
					// An empty PushId keeps whatever PushId was stored earlier.
					if (!String.IsNullOrEmpty(device.PushId))
					{
						editor.PutString("PushId", device.PushId);
					}
					// Commit writes synchronously, so the values are on disk when SaveDevice
					// returns.
					editor.Commit();
				}
			}
		}

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			System.Console.WriteLine("OnCreate");
			// These resources are assigned before base.OnCreate, which uses them when building the
			// Forms toolbar and tabs.
			ToolbarResource = Resource.Layout.toolbar;
			TabLayoutResource = Resource.Layout.tabs;

			// Replaces the SplashTheme named in the Activity attribute before any views are
			// created.
			this.SetTheme(Resource.Style.MainTheme_Base);

			base.OnCreate(bundle);

			Instance = this;

			NativeSettings.Context = this;
			ThemeManager.Init();

			telvelio.IO.AndroidStorage.Init(this);

			ExtendedUriImageSource.Init();

			Xamarin.Forms.Forms.Init(this, bundle);
			// Phones are locked to portrait; other idioms keep free rotation.
			if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}

			// Runs before LoadApplication, so a deep link or push payload is recorded in App's
			// static state before App is constructed.
			CheckNewIntent(Intent);
			CheckNotificationIntend(Intent);

			LoadApplication(new App());
			try
			{
				this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				this.SupportActionBar.SetHomeButtonEnabled(true);
			}
			catch (Exception exc)
			{
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			MainActivity.Active = true;
			// Runs on every return to the foreground, clearing the grouped notification since the
			// user is now looking at the app.
			NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
			// Cancels the grouped notification whenever the screen comes back to the
			// foreground, then lets NotificationHandler reset its state.
			notificationManager.Cancel(NotificationHandler.GroupId);
			NotificationHandler.NotificationCleared(this);
		}

		protected override void OnPause()
		{
			base.OnPause();
			// Cleared here so background code can tell the screen is no longer visible.
			MainActivity.Active = false;
			System.GC.Collect();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Forwards every result to App.Instance, which must already exist from
			// LoadApplication.
			App.Instance.OnActivityResult(requestCode, resultCode, data);
		}

		private void CheckNewIntent(Intent intent)
		{
			try
			{
				Android.Net.Uri uri = intent.Data;
				if (uri != null)
				{
					// The full URI string is passed on, whatever its scheme or path.
					App.CheckBrowsingRequest(uri.ToString());
				}
			}
			catch (Exception exc)
			{
			}
		}

		private void CheckNotificationIntend(Intent intent)
		{
			try
			{
				// A tap on the grouped notification clears any pending single payload and opens
				// the timeline on the UI thread.
				if (intent.Action == "NotificationOpenAction")
				{
					App.LaunchPushInfo = null;
					try
					{
						Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
						{
							try
							{
								await App.Instance.SwitchToTimeLine();
							}
							catch { }
						});
					}
					catch { }
				}
				else if (intent.Action == "NotificationOpenSingleAction")
				{
					// get all data of single notification regarding of the fact that there might more than one notifcation
					try
					{
						// The payload is read from the intent itself, so each notification carries
						// its own data even when several are shown.
						string pushdata = intent.Extras.GetString("pushdata");
						int id = intent.Extras.GetInt("notificationid");
						NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
						// Only the tapped notification is dismissed; others stay visible.
						notificationManager.Cancel(id);
						// Cleared first so that, if deserialization throws, no earlier payload
						// remains.
						App.LaunchPushInfo = null;
						App.LaunchPushInfo = JsonConvert.DeserializeObject<PushInfoEx>(pushdata);
						// An active timeline handles the payload immediately; otherwise it stays
						// in App.LaunchPushInfo for later.
						if (TimeLinePage.Instance.IsActive)
						{
							Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
							{
								try
								{
									await TimeLinePage.Instance.CheckLaunchInfo();
								}
								catch { }
							});
						}
					}
					catch { }
				}
				else if (intent.Action == Android.Content.Intent.ActionView)
				{
					// Deep links reached through OnNewIntent take the same path as on launch.
					CheckNewIntent(intent);
				}
				else if (intent.Action == "NotificationCanceled")
				{
					// Notification was canceled by swiping it away or being cleared
					NotificationHandler.NotificationCleared(this);
				}
			}
			catch
			{
			}

		}

		protected override void OnNewIntent(Android.Content.Intent intent)
		{
			// Runs before base.OnNewIntent.
			CheckNotificationIntend(intent);
			base.OnNewIntent(intent);
		}

		public bool IsPlayServicesAvailable()
		{
			try
			{
				// Any result other than Success, or any exception, makes this return false.
				int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
				if (resultCode != ConnectionResult.Success)
				{
					if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
					{
						// A resolvable error is only written to the console; no resolution dialog
						// is shown.
						Console.WriteLine(Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
					}
					else
					{
						Console.WriteLine("Sorry, this device is not supported");
					}
					return false;
				}
				Console.WriteLine("Google Play Services is available.");

				return true;
			}
			catch
			{
			}
			return false;
		}

	}
}
