/*
 * Shows a list of ticker excerpts supplied by a subclass's GetTickers, and opens a TickerPage for
 * the ticker the user selects. The constructor builds the list and locks the page. InitalizeAsync
 * then checks announcements, loads the tickers, and either fills the list or shows an "Empty"
 * frame, then unlocks the page. A theme change resets the list layout.
 */
using MR.Gestures;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio
{
    internal abstract class TickerListPageBase2 : BaseContentPage
	{
        /// <summary>
        /// Subclasses supply the items. An empty list shows the "Empty" frame instead of the list.
        /// </summary>
        protected abstract Task<List<TickerExcerptViewItem>> GetTickers();
        protected ListViewLayout<TickerExcerptViewItem, TickerExcerptViewCell> listViewLayout;

        public TickerListPageBase2() : base("TickerListPage")
		{
            listViewLayout = new ListViewLayout<TickerExcerptViewItem, TickerExcerptViewCell>(this, Absolute);

            listViewLayout.ListView.IsPullToRefreshEnabled = false;
            listViewLayout.ListView.ItemTemplate = new TrendTemplateSelector();
            // The page stays locked until InitalizeAsync finishes and calls UnlockPage.
            LockPage(true);

            listViewLayout.ItemSelected = async (wrapper) =>
            {
                await Navigation.PushAsync(new TickerPage(wrapper.Ticker.TickerId));
            };

            done = true;
        }

		public override void ThemeChanged()
		{
			base.ThemeChanged();

			listViewLayout.Reset();
		}

		protected override async Task InitalizeAsync()
		{
			await base.InitalizeAsync();

            await AnnouncementManager.Check();

            var tickers = await GetTickers();

            if (tickers.Count > 0)
            {
                // Items appear in the order GetTickers returns them.
                listViewLayout.Items.AddRange(tickers, true);
            }
            else
            {
                CenteredFrame centeredFrame = CreateCenteredFrame("Empty");
                centeredFrame.ShowCenteredFrame();
            }

			UnlockPage();
		}

		private class TrendTemplateSelector : DataTemplateSelector
		{
			private readonly DataTemplate cellTemplate;

			public TrendTemplateSelector()
			{
				cellTemplate = new DataTemplate(typeof(TickerExcerptViewCell));
			}

			/// <summary>
			/// Every item gets the same cell template, whatever its type.
			/// </summary>
			protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
			{
				return cellTemplate;
			}
		}
	}
}
