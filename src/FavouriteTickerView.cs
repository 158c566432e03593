/*
 * Shows a favourite as a ticker view whose description lists the favourite's messages instead of
 * the ticker's own description, and adds a line counting the messages not shown.
 */
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Text;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    class FavouriteTickerView : TickerView
    {
        FavouriteListItem item;

        /// <summary>
        /// Passes autoInit false so the base does not run Init before item is set; Init calls the
        /// UpdateDescription override, which reads item.
        /// </summary>
        public FavouriteTickerView(RPCTicker ticker, FavouriteListItem listItem) : base(ticker, true, false)
        {
            item = listItem;
            Init(ticker);
        }

        protected override void UpdateDescription(RPCTicker ticker, Xamarin.Forms.Label label)
        {
            int count = 0;
            StringBuilder strBuilder = new StringBuilder();

            foreach(var m in item.MessagesEnum)
            {
                var s = m.Title;
                if (String.IsNullOrEmpty(s))
                    s = m.Message;
                // Each line is the message title, or the message text when the title is empty,
                // shortened to fit; no more than MaxLatestCount lines are added.
                strBuilder.AppendLine(App.ShortenText(s, (int)App.MicroTextSize));
                count++;
                
                if(count >= FavouriteListItem.MaxLatestCount)
                {
                    break;
                }
            }

            if (strBuilder.Length > 0)
                strBuilder.Remove(strBuilder.Length - 1, 1);

            label.WidthRequest = 5000;
			label.Text = null;
			label.FormattedText = new FormattedString
            {
                Spans =
                    {
                        new Span { Text = strBuilder.ToString(),
                            FontSize = App.NormalTextSize-2,
                            ForegroundColor = Theme.TextColor,
                            FontFamily = App.DefaultFont(),
                        },
                    }
            };

            // MessageCount can exceed the lines shown, because UnPack keeps the stored count even
            // when it reads fewer messages; e.g. 8 stored and 5 shown gives moreCount 3.
            int moreCount = item.MessageCount-count;
            if(moreCount > 0)
            {
                if(Device.OS != TargetPlatform.Windows)
                {
                    label.FormattedText.Spans.Add(new Span
                    {
                        Text = "\n"
                    });
                }
                label.FormattedText.Spans.Add(new Span
                {
                    Text = Tr.Get("FavouritesPage.More", moreCount),
                    ForegroundColor = Theme.BaseColor,
					FontSize = App.MicroTextSize,
					FontFamily = App.DefaultFont()
                });
            }
        }
    }
}
