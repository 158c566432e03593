/*
 * Builds a fixed 45-unit row with a tappable "load older" label over a background box, with a thin
 * ruler along the bottom. A tap invokes the LoadTapped callback, and CalculatedHeight reports the
 * row height. Update() places the ruler again for the current screen width.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using telvelio.shared.RPC;
using telvelio.shared;

namespace telvelio
{
	class TimeLineMessageLoaderView : AbsoluteLayout
	{
		BoxView endRuler;
		public TimeLineMessageLoaderView(LoaderInfo loaderInfo)
		{
			var bg = new BoxView { BackgroundColor = Theme.BackgroundColor };
			AbsoluteLayout.SetLayoutFlags(bg, AbsoluteLayoutFlags.All);
			// The proportional height of 1.1 lets the background run 10% past the layout's height.
			AbsoluteLayout.SetLayoutBounds(bg, new Rectangle(0, 0, 1, 1.1));
			this.Children.Add(bg);

			label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
			label.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
			AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.WidthProportional);
			// The label spans the full width with a fixed height of 44, one unit short of the row.
			AbsoluteLayout.SetLayoutBounds(label, new Rectangle(0, 0, 1, 44));
			label.FormattedText = new FormattedString() { Spans = { new Span() { ForegroundColor = Theme.BaseColor, Text = Tr.Get("MessagesPage.LoadOlder"), FontSize = App.LargeTextSize, FontFamily = App.DefaultFont(FontAttributes.None) } } };
			Update(loaderInfo);
			this.Children.Add(label);

			var tgr = new TapGestureRecognizer();
			// LoadTapped is read at tap time, so it can be assigned after construction but must be
			// set before the first tap.
			tgr.Command = new Command(() => LoadTapped());
			label.GestureRecognizers.Add(tgr);

			double rowHeight = 45;

			endRuler = new BoxView() { BackgroundColor = Theme.RulerColor };
			this.Children.Add(endRuler);
			// These are absolute bounds: a ruler 0.5 thick at y 44.5, inset by BorderMargin on
			// each side. For example, a screen width of 360 with a margin of 16 gives a width of
			// 328.
			AbsoluteLayout.SetLayoutBounds(endRuler, new Rectangle(AppConstants.BorderMargin, rowHeight - 0.5, App.ScreenWidth - 2 * AppConstants.BorderMargin, 0.5));
			CalculatedHeight = this.HeightRequest = rowHeight;
		}

		public System.Action LoadTapped;

		ExtendedLabel label = new ExtendedLabel();

		public double CalculatedHeight { get; private set; }

		public void Update()
		{
			double rowHeight = 45;
			// This recomputes the ruler width from the current App.ScreenWidth.
			AbsoluteLayout.SetLayoutBounds(endRuler, new Rectangle(AppConstants.BorderMargin, rowHeight - 0.5, App.ScreenWidth - 2 * AppConstants.BorderMargin, 0.5));
		}

		public void Update(LoaderInfo loaderInfo)
		{
		}
	}
}
