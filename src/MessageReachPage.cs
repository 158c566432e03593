/*
 * Shows how far one of the user's own messages reached. The constructor locks the page.
 * InitalizeAsync then posts a reach request that names the message by ticker, feed, time key and
 * message id, along with the current user and session. It fills a "Reach" section with three
 * counts or a no-stats label, and unlocks the page last.
 */
using System;
using System.Threading.Tasks;
using telvelio.shared.RPC;

namespace telvelio
{
	/// <summary>
	/// How far one's own message reached: pushes sent, impressions and interactions.
	/// </summary>
	internal class MessageReachPage : StackPage
	{
		private RPCMessage message;

		public MessageReachPage(RPCMessage message) : base("MessageReachPage")
		{
			this.message = message;
			LockPage(true);
		}

		protected override async Task InitalizeAsync()
		{
			await base.InitalizeAsync();

			var request = new RPCFeedMessageReachRequest
			{
				UserId = CoreInfo.GetUser().UserId,
				Session = CoreInfo.GetUserSession(),
				TickerId = message.TickerId,
				FeedId = message.FeedId,
				TimeKey = message.TimeKey,
				MessageId = message.MessageId
			};
			var response = await Post<RPCFeedMessageReachResponse>(request);

			AddSpacer(App.SpacerHeight);
			var section = AddSection("Reach");
			// Counts are shown only when the call returned a result and that result reports stats;
			// a failed call and a result without stats both show the NoStats label.
			if (response.HasResult() && response.Result.HasStats)
			{
				AddLabel("PushCount", T("Views.PushCount", response.Result.PushCount));
				AddLabel("Impressions", T("Views.Impressions", response.Result.Impressions));
				AddLabel("Interactions", T("Views.Interactions", response.Result.Interactions));
			}
			else
			{
				AddLabel("NoStats");
			}
			EndSection(section);

			UnlockPage();
		}
	}
}
