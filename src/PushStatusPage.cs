/*
 * Runs a chain of push-notification checks and adds one status row, green or red, for each step in
 * "StatusSection". The chain goes: a local push token exists, the device record's PushId matches
 * it, and the server confirms it and sends a test push that arrives within 10 seconds. The first
 * failure adds a Retry button, which reruns the whole chain. Arrival of the test push is learned
 * through the PushTestEvent subscription, which sets testReceived and cancels testWait to end the
 * wait early. On Android, Google Play services are queried to show an error dialog or a
 * force-renew button.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

using ModernHttpClient;

using telvelio.shared.RPC;

namespace telvelio
{
	class PushStatusPage : StackPage
	{
		/// <summary>
		/// Reset at the start of each remote check and read after the wait, so only a push arriving
		/// during that run counts.
		/// </summary>
		private bool testReceived;
		private class StatusInfo
		{
			public Grid Layout;
			public AwesomeIcon Icon;
			public Label Label;
		}
		/// <summary>
		/// Replaced at the start of each remote check so a cancel from an earlier test cannot cut a
		/// new wait short.
		/// </summary>
		private CancellationTokenSource testWait;

		public PushStatusPage() : base ("PushStatusPage", false)
		{
			AddSpacer (5);
			testWait = new CancellationTokenSource ();

			PubSub.Subscribe <PushTestEvent> (this, PushTestResult);
		}

		private void PushTestResult(PushTestEvent test)
		{
			testReceived = true;
			try
			{
				// Any exception from Cancel is swallowed; testReceived is already set, so the
				// result still counts.
				testWait.Cancel();
			}
			catch {}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// Subscribed again when the page comes back, as OnDisappearing unsubscribes it.
			PubSub.Unsubscribe <PushTestEvent> (this);
			PubSub.Subscribe <PushTestEvent> (this, PushTestResult);
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			PubSub.Unsubscribe <PushTestEvent> (this);
		}

		/// <summary>
		/// Adds a 40-wide icon column and an auto-sized label column, with the label text looked up
		/// as "Views." plus name. The row is appended to the current section between spacers and
		/// followed by a ruler.
		/// </summary>
		private StatusInfo AddStatusInfo(bool success, string name)
		{
			Grid layout = new Grid ();
			layout.HorizontalOptions = LayoutOptions.StartAndExpand;
			layout.ColumnSpacing = 0;
			layout.Padding = new Thickness (0, 0, 5, 0);
			layout.ColumnDefinitions.Add (new ColumnDefinition () { Width = 40 });
			layout.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Auto });

			AwesomeIcon icon = new AwesomeIcon () { WidthRequest = 40, MinimumWidthRequest = 40 };
			if (success) {
				icon.Text = "\uF05D";
				icon.TextColor = Color.Green;
			} else {
				icon.Text = "\uF05C";
				icon.TextColor = Color.Red;
			}

			ExtendedLabel label = new ExtendedLabel () { FontFamily = App.DefaultFont (), TextColor = Theme.TextColor, FontSize = App.NormalTextSize };
			label.Text = T ("Views." + name);

			layout.Children.Add (icon, 0, 0);
			layout.Children.Add (label, 1, 0);

			AddSpacer (App.SpacerHeight);
			AddView (layout);
			AddSpacer (App.SpacerHeight);
			AddRuler ();

			return new StatusInfo () { Layout = layout, Icon = icon, Label = label };
		}

		private bool CheckPushEnabled()
		{
			string pushToken = App.Instance.CurrentPushId;

			if (string.IsNullOrEmpty (pushToken))
			{
				// With no token, Play services are checked and an error dialog is shown only when
				// the user can resolve the error.
				AddStatusInfo (false, "PushEnabled");
				
				int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (Droid.MainActivity.Instance);    
				if (resultCode != Android.Gms.Common.ConnectionResult.Success)
				{
					if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError (resultCode))
					{
						Android.Gms.Common.GoogleApiAvailability.Instance.ShowErrorDialogFragment (Droid.MainActivity.Instance, resultCode, 1972);
					}
				}

				AddRetry ();
				return false;
			}

			AddStatusInfo (true, "PushEnabled");

			return true;
		}

		private async Task Retry()
		{
			await CheckPushStatus ();
		}

		private void AddRetry()
		{
			StackPage.IconButton rtbtn = AddIconButton ("Retry", Retry);
			rtbtn.Icon = "\uF021"; 
		}

		private async Task<bool> CheckStoredPushId()
		{
			string pushToken = App.Instance.CurrentPushId;

			RPCDeviceEx dev = CoreInfo.GetDeviceEx ();
			string remote = dev.PushId;

			// A mismatch triggers one hello request and a re-read of the device record; for
			// example, local "a" against remote "b" is compared again after that request.
			if (pushToken != remote)
			{
				await App.Instance.SendHelloRequest (0, false, true);
				remote = CoreInfo.GetDeviceEx ().PushId;
			}

			bool success = remote == pushToken;
			// On failure the hello request is sent once more, so a later retry may see the IDs
			// match.
			if (!success) {
				await App.Instance.SendHelloRequest (0, false, true);
			}

			AddStatusInfo (success, "CheckStored");
			if (!success) AddRetry ();

			return success;
		}

		/// <summary>
		/// firstRun lets the method call itself once after a failed sync, so a second failure ends
		/// with a Retry button instead of further recursion.
		/// </summary>
		private async Task CheckRemotePushId(bool firstRun = true)
		{
			try
			{
				testReceived = false;

				try
				{
					testWait = new CancellationTokenSource();
				}
				catch {}
				
				RPCDeviceCheckPushRequest req = new RPCDeviceCheckPushRequest ();
				req.Device = CoreInfo.GetDevice ();
				req.SendPushNotification = true;

				RPCDeviceCheckPushResponse res = await PostEncrypted <RPCDeviceCheckPushResponse> (req);
				// Both conditions are needed: a response with no result or a different PushId
				// counts as not synced.
				bool deviceok = res.HasResult() && res.Result.PushId == App.Instance.CurrentPushId;
				AddStatusInfo (deviceok, "Synced");

				// After a connection error only Retry is offered, without a hello request or a
				// second attempt.
				if (res.HasConnectionError ())
				{
					AddRetry ();
				}
				else
				{
					if (!deviceok)
					{
						await App.Instance.SendHelloRequest (0, false, true);

						if (firstRun)
						{
							await CheckRemotePushId (false);
						}
						if (!firstRun) // if second try failes also offer to try again
						{
							AddRetry ();
						}
					}
					else
					{
						try
						{
							// Waits up to 10 seconds and ends early when PushTestResult cancels
							// the token; the resulting cancellation exception is swallowed so the
							// check goes on.
							await Task.Delay (10 * 1000, testWait.Token);
						}
						catch {};

						AddStatusInfo (testReceived, "TestMessage");
						if (testReceived)
						{
							Alert ("OK");
						}
						else
						{
							// The force-renew hint is shown only when the second attempt also got
							// no test push.
							if (!firstRun) AddInfoLabel ("ForceRenewInfo");
							AddRetry ();
						}
					}	
				}
			}
			catch {}
		}

		/* ********************** PLATFORM STUFF *************************** */
		private async Task RenewToken()
		{
			try
			{
				int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (Droid.MainActivity.Instance); 
				if (resultCode == Android.Gms.Common.ConnectionResult.Success)
				{
					if (await Confirm ("ForceRenew"))
					{
						// CheckPushStatus locks and unlocks the page on its own, and UnlockPage
						// runs after it returns.
						LockPage (true);

						Android.Content.Intent revokeIntent = new Android.Content.Intent (Droid.MainActivity.Instance, typeof (Droid.RevokeIntentService));
						Droid.MainActivity.Instance.StartService (revokeIntent);

						// Gives the revoke service time to run before the status is checked again.
						await Task.Delay (TimeSpan.FromSeconds (5));
						await CheckPushStatus ();

						UnlockPage ();
					}
				}
			}
			catch {}
		}
		private void AddForceRenewButton()
		{
			try
			{
				int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (Droid.MainActivity.Instance); 
				if (resultCode == Android.Gms.Common.ConnectionResult.Success)
				{
					AddTextButton ("ForceRenew", RenewToken);
				}
			}
			catch {}
		}
		/* ********************** END PLATFORM STUFF *************************** */

		private async Task CheckPushStatus()
		{
			// Clears an existing section and reuses it so that a retry replaces the old rows
			// instead of adding more.
			LockPage (true);

			await Task.Delay (500);

			Section statussection = GetSection ("StatusSection");
			if (statussection != null)
			{
				ClearSection ("StatusSection");
				SetSection ("StatusSection");
			}
			else
			{
				statussection = AddSection ("StatusSection");	
			}
			AddInfoLabel ("Info");

			try
			{
				// Each step runs only if the previous one succeeded, so at most one failure row
				// with a Retry button appears per run.
				if (CheckPushEnabled ())
				{
					if (await CheckStoredPushId ())
					{
						await CheckRemotePushId ();
					}
				}
			}
			catch {};

			/* ********************** PLATFORM STUFF *************************** */
			AddForceRenewButton ();
			/* ********************** END PLATFORM STUFF *************************** */		

			EndSection (statussection);
			UnlockPage ();
		}

		protected override async Task InitalizeAsync()
		{
			await base.InitalizeAsync ();
			// Runs the check once when the page initializes; Retry and RenewToken run it again.
			await CheckPushStatus();
		}
	}
}
