using System;
using telvelio.bridgeservice;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	/// <summary>
	/// Creates a channel fed by an RSS connector: the create form, with the connector page opened
	/// on RSS first. A config that passes its test is saved with the channel.
	/// </summary>
	internal class AddRssFeedPage : FeedCreatePage
	{
		public AddRssFeedPage(RPCTickerEx ticker, TickerAdminEvents events) : base(ticker, events)
		{
		}

		protected override void InitalizeDone()
		{
			base.InitalizeDone();
			Navigation.PushAsync(new BridgeConfigPage(new RssConfig(), new BridgeConfigEvent() { Modified = BridgeModified })).FireAndForget();
		}
	}
}
