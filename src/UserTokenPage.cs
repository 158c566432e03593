/*
 * Shows a token for the current user, with the page locked while it is fetched. The constructor
 * locks the page, and InitalizeAsync posts a token request built from the device, user and
 * session. It then unlocks the page and adds a section with the token only when the response has a
 * result.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace telvelio
{
	class UserTokenPage : StackPage
	{
		public UserTokenPage()
			: base("UserTokenPage")
		{
			AddSpacer(App.SpacerHeight);
			LockPage();
		}
		protected override async System.Threading.Tasks.Task InitalizeAsync()
		{
			await base.InitalizeAsync();

			var request = new telvelio.shared.RPC.RPCUserGenerateTokenRequest
			{
				Device = CoreInfo.GetDevice(),
				User = CoreInfo.GetUser(),
				Session = CoreInfo.GetUserSession()
			};
			var response =
				await Post<telvelio.shared.RPC.RPCUserGenerateTokenResponse>(
					request, true, true
				);

			// Unlocking comes before the result check, so a failed request does not leave the page
			// locked.
			UnlockPage();

			if (response.HasResult())
			{
				var section = AddSection();
				{
					Label tokenLabel = new ExtendedLabel
					{
						Text = response.Result.Data.ToString(),
						FontFamily = App.DefaultFont(FontAttributes.Bold),
						FontSize = App.LargeTextSize * 2,
						TextColor = Theme.TextColor,
						HorizontalOptions = LayoutOptions.Center
					};
					// This replaces the font set in the initializer with a monospaced font for
					// iOS, Android or Windows Phone.
					tokenLabel.FontFamily = Device.OnPlatform("Menlo-Regular", "Droid Sans Mono", "Segoe WP");
					AddView(tokenLabel);

				}

				EndSection(section);
			}
		}
	}
}
