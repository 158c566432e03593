/*
 * A user account page that builds a cloud-sync section with three sync switches, a profile section
 * of navigation buttons and a logout button. UpdateViews fills the name and mail labels and the
 * switch states from CoreInfo and CloudManager; it runs after the page is built, after sync is
 * enabled, and is handed to the mail page. OnDisappearing writes the switch states back to the
 * settings and saves them. Logout first turns off cloud sync on the server when it is active, then
 * sends the logout request, and on success resets the login, runs the callback and pops the page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using telvelio.shared.RPC;

namespace telvelio
{
	class UserProfilePage : StackPage
	{
		/// <summary>
		/// Run after a successful logout, before the page is popped; may be null, which Logout
		/// checks.
		/// </summary>
		System.Action logoutSuccess;

		/// <summary>
		/// When true, EnableSync is started once the page has finished initializing.
		/// </summary>
		bool askForSync;

		public UserProfilePage(System.Action logoutSuccess, bool askForSync = false) : base(nameof(UserProfilePage), true)
		{
			this.logoutSuccess = logoutSuccess;
			this.askForSync = askForSync;
		}

		IconButton nameButton;

		async Task NameClicked()
		{
			await Task.Delay(0);
		}

		TextButton mailButton;
		async Task MailClicked()
		{
			// UpdateViews is handed over as a callback so the mail page can refresh this page's
			// labels.
			await Navigation.PushAsync(new UserChangeMailPage(UpdateViews));
		}

		async Task ChangePw()
		{
			await Navigation.PushAsync(new UserChangePasswordPage());
		}

		async Task UserToken()
		{
			await Navigation.PushAsync(new UserTokenPage());
		}

		async Task EnableSync()
		{
			// When sync is already on, the page is never locked, so no unlock is needed before
			// returning.
			if (CloudManager.IsCloudEnabled)
			{
				Alert("AlreadyActive");
				return;
			}

			LockPage();

			var success = await CloudManager.TryEnableCloud();
			if (success)
			{
				Alert("Enabled");
				// Refreshing enables the three sync switches, whose IsEnabled follows
				// CloudManager.IsCloudEnabled.
				UpdateViews();
			}

			UnlockPage();
		}

		async Task SyncDevices()
		{
			await Navigation.PushAsync(new CloudDeviceListPage());
		}

		async Task Logout()
		{
            var confirmed = await Confirm("LogoutMessage");

            if (!confirmed)
                return;

			LockPage();

            try
            {
				var user = CoreInfo.GetUser();
				var session = CoreInfo.GetUserSession();
				var device = CoreInfo.GetDevice();

	            // With sync active, the server must confirm disabling it first; if it refuses, the
	            // page is unlocked and logout stops, leaving the user signed in.
	            if (CloudManager.IsCloudEnabled)
	            {
	                var request = new RPCCloudDisableRequest()
	                {
	                    Device = device,
	                    Session = session,
	                    UserId = user.UserId,
	                    DeviceId = device.DeviceId,
	                };

	                var r = await Post<RPCBoolResponse>(request);

	                if (r.Success)
	                    await CloudManager.DisableCloud();
	                else
	                {
	                    UnlockPage();
	                    return;
	                }
	            }

	            var req = new RPCUserLogoutRequest()
	            {
	                Device = device,
	                User = user,
	                Session = session,
	            };

	            // The logout request is sent even when sync was never enabled.
	            var result = await Post<RPCUserLogoutResponse>(req);

	            // Unlocked before the result is checked, so both the error and the success paths
	            // leave the page usable.
	            UnlockPage();

	            // Connection errors show no message here; only other errors do, and a missing or
	            // unsuccessful Result just returns.
	            if (result.HasNonConnectionErrors())
	            {
	                ErrorMessage(result.Error);
	                return;
	            }

	            if (result.Result != null && result.Result.Success)
	            {
	                App.Instance.LoginSuccess(null, null);

	                if (logoutSuccess != null)
	                    logoutSuccess();

	                await Navigation.PopAsync();
	            }
			}
			catch
			{}
		}

		async Task Annoucements()
		{
			await Navigation.PushAsync(new AnnouncementPage());
		}

		async protected override Task InitalizeAsync()
		{
			// The sections must be built before UpdateViews, which reads nameButton, mailButton
			// and the switches looked up by name.
			await base.InitalizeAsync();

			Section section;

			{
				AddSpacer(App.SpacerHeight);

				section = AddSection("TickerSyncSection", null);

				section.Header.Orientation = StackOrientation.Horizontal;

				var sync = new tfIcon();
				sync.Text = "\uE913";
				section.HeaderText.TextColor = sync.TextColor = Theme.CloudSyncColor;
				sync.VerticalOptions = LayoutOptions.Center;
				sync.Size = 20;
				sync.Margin = new Thickness(4, 0, 0, 0);
				section.Header.Children.Add(sync);

				AddInfoLabel("EnableSyncInfo");

				// Added only if sync is off when the page is built; it is not removed after
				// enabling, and a second tap shows AlreadyActive.
				if (!CloudManager.IsCloudEnabled)
					AddTextButton("EnableSync", EnableSync);

				AddTextButton("SyncDevices", SyncDevices);

				AddSwitch("SubscriptionsSync");
				AddSwitch("NotifcationsSync");
				AddSwitch("FavouritesSync");
				AddSpacer(5);
				AddInfoLabel("SyncInfo");

				EndSection(section);
			}

			section = AddSection("ProfileSection", null);
			nameButton = AddIconButton("Name", NameClicked);
			nameButton.Icon = string.Empty;
			mailButton = AddTextButton("Email", MailClicked);
			AddTextButton("ChangePW", ChangePw);
			AddTextButton(nameof(UserToken), UserToken);

			AddTextButton("Announcements", Annoucements);

			EndSection(section);

			AddSubmitButton(nameof(Logout), Logout);

            UpdateViews();

			// Queued on the main thread so EnableSync runs after initialization returns rather
			// than inside it.
			if(askForSync)
				Device.BeginInvokeOnMainThread(async () =>
				{
					await EnableSync();
				});
		}

		/// <summary>
		/// In Xamarin.Forms this also fires when a child page is pushed on top, so settings are
		/// saved then too.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			var syncSubs = GetView<ExtendedSwitch>("SubscriptionsSync");
			CoreInfo.Settings.AutoSyncSubscriptions = syncSubs.IsToggled;

			var syncNotif = GetView<ExtendedSwitch>("NotifcationsSync");
			CoreInfo.Settings.AutoSyncNotifications = syncNotif.IsToggled;

			var syncFav = GetView<ExtendedSwitch>("FavouritesSync");
			CoreInfo.Settings.AutoSyncFavourites = syncFav.IsToggled;

			App.SaveSettings();
		}

		void UpdateViews()
		{
			var user = CoreInfo.GetUser();

			// A name of "  " is blank, so GetString shows "-" instead.
			var name = user != null ? GetString(user.Name) : "-";
			var mail = user != null ? GetString(user.Email) : "-";

			SetLabelText(this.nameButton.Label, name, T("Views.Name"));
			SetLabelText(this.mailButton.Label, mail, T("Views.Email"));

			var subscriptionsSwitch = GetView<ExtendedSwitch>("SubscriptionsSync");
			subscriptionsSwitch.IsToggled = CoreInfo.Settings.AutoSyncSubscriptions;
			// While sync is off the switches are disabled but still show their stored values.
			subscriptionsSwitch.IsEnabled = CloudManager.IsCloudEnabled;

			var notificationsSwitch = GetView<ExtendedSwitch>("NotifcationsSync");
			notificationsSwitch.IsToggled = CoreInfo.Settings.AutoSyncNotifications;
			notificationsSwitch.IsEnabled = CloudManager.IsCloudEnabled;

			var favouritesSwitch = GetView<ExtendedSwitch>("FavouritesSync");
			favouritesSwitch.IsToggled = CoreInfo.Settings.AutoSyncFavourites;
			favouritesSwitch.IsEnabled = CloudManager.IsCloudEnabled;
		}

		/// <summary>
		/// Returns def for null, empty or whitespace-only values, otherwise the value unchanged.
		/// </summary>
		string GetString(string value, string def = "-")
		{
			if (string.IsNullOrWhiteSpace(value))
				return def;

			return value;
		}
	}
}
