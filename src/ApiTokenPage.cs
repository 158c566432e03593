/*
 * Shows a page for generating or revoking one ticker's API token, keeping its buttons in step with
 * the local ticker-user record's HasToken flag. Generate and Revoke each post a request with the
 * session, user id and ticker id, locking the page for the duration of the call. When a result
 * comes back, each sets HasToken locally and calls Update, which relabels the generate button and
 * enables or disables revoke. A newly generated token is shown on a separately pushed view page.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using telvelio.shared.RPC;

namespace telvelio
{
	class ApiTokenPage : StackPage
	{
		RPCTickerEx ticker;
		RPCTickerUser tickerUser;

		public ApiTokenPage(RPCTickerEx ticker) : base("ApiTokenPage")
		{
			this.ticker = ticker;

			// This may be null, and Update then treats the ticker as having no token.
			tickerUser = TickerAdminPage.GetLocalTickerUser(ticker);

			AddSpacer();
			var section = AddSection();
			// Only the label is kept, so Update can switch its text between the generate and
			// generate-new wordings.
			generateLabel = AddTextButton("GenerateNew", Generate).Label;
			AddSpacer();
			AddInfoLabel();
			AddLinkButton("OnlineInfo", "https://docs.example/building/usingapi/en");
			EndSection(section);

			AddSpacer();
			AddSpacer();
			AddSpacer();

			revokeButton = AddSubmitButton("Revoke", Revoke, true);
			revokeButton.Button.BorderColor= revokeButton.Button.BackgroundColor = Color.Red;

			AddSpacer();

			// Must run after both fields are assigned, since Update dereferences them.
			Update();
		}
		Label generateLabel;
		SubmitButton revokeButton;

		async Task Generate()
		{
			var request = new RPCTickerUserGenerateTokenRequest { Session = CoreInfo.GetUserSession(), UserId = CoreInfo.GetUser().UserId, TickerId = this.ticker.TickerId };
			LockPage();
			var response = await Post<RPCTickerUserGenerateTokenResponse>(request);
			// The page is unlocked whether or not the response carries a result.
			UnlockPage();
			if (response.HasResult())
			{
				// HasToken is changed on the local record rather than fetched again, so Update can
				// read it right away.
				if (this.tickerUser != null)
					this.tickerUser.HasToken = true;
				await this.Navigation.PushAsync(new ApiTokenViewPage(response.Result.Data));
				// This runs only after the push completes, so the label already reads as
				// generate-new when the user comes back.
				Update();
			}
		}

		async Task Revoke()
		{
			var request = new RPCTickerUserRevokeTokenRequest { Session = CoreInfo.GetUserSession(), UserId = CoreInfo.GetUser().UserId, TickerId = this.ticker.TickerId };
			LockPage();
			var response = await Post<RPCTickerUserRevokeTokenResponse>(request);
			UnlockPage();
			if (response.HasResult())
			{
				// HasToken is cleared even when Success is false, since either way no token
				// remains.
				if (this.tickerUser != null)
					this.tickerUser.HasToken = false;
				// The answer is false when there was no token to revoke.
				if (response.Result.Success)
					Notification("Revoked");
				Update();
			}
		}

		void Update()
		{
			// With no ticker user, revoke is disabled and the label uses the plain generate text.
			bool hasToken = false;
			if (tickerUser != null)
				hasToken = tickerUser.HasToken;

			if (hasToken)
			{
				revokeButton.Button.IsEnabled = true;
				generateLabel.Text = T("Views.GenerateNew");
			}
			else
			{
				revokeButton.Button.IsEnabled = false;
				generateLabel.Text = T("Views.Generate");
			}
		}
	}
}
