using System;
using System.Collections.Generic;
using System.Linq;

namespace telvelio
{
	partial class SendMessagePage
	{
		/// <summary>
		/// Fills the feed picker with the chosen ticker's feeds, keyed by FeedId. The feed of the
		/// last post is preselected when it belongs to this ticker; otherwise no feed is chosen.
		/// </summary>
		private void TickerChanged(object sender, EventArgs e)
		{
			var tickerId=tickerPicker.GetSelection();
			var ticker=tickerList.FirstOrDefault(t => t.TickerId.ToString() == tickerId);
			var dict=new Dictionary<string, string>();

			if (ticker != null && ticker.FeedsEx != null) {
				foreach (var feed in ticker.FeedsEx) {
					dict[feed.FeedId.ToString()]=feed.Name;
				}
			}

			feedPicker.SetItems(dict);
			feedPicker.SetSelection(savedFeedSelection.ToString());
		}
	}
}
