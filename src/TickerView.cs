/*
 * Two absolute-layout views show a ticker: a compact excerpt row with an arrow, and a fuller view
 * with logo, name and description. Both build the name from the ticker name followed by its
 * translated category. Both cancel and clear the logo source when disappearing and reload it when
 * appearing. The fuller view creates its children in Init, which its constructor runs unless
 * autoInit is false, and Init measures the description to set CalculatedHeight and HeightRequest.
 * On a theme change, each view rebuilds its name so that the new theme colours are applied.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using telvelio.shared.RPC;

namespace telvelio
{
	class TickerExcerptView : AbsoluteLayout, IThemeable
	{
		ExtendedImage logo;
		ExtendedLabel name;
		ExtendedLabel descriptions;

		public TickerExcerptView(RPCTicker ticker, int padding = 0, bool inCell = false)
		{
			// The height is one logo plus the excerpt margin above and below it; the ruler and the
			// arrow are placed against this value.
			HeightRequest = AppConstants.TickerLogoSize + 2*AppConstants.TickerExcerptMargin;

			int margin = 0;
			if (inCell)
				margin = AppConstants.BorderMargin;

			logo = new ExtendedImage();
			logo.HeightRequest = logo.WidthRequest = AppConstants.TickerLogoSize;

			name = new ExtendedLabel { LineBreakMode = LineBreakMode.NoWrap };

			descriptions = new ExtendedLabel();
			descriptions.TextColor = Theme.TextColor;
			descriptions.FontFamily = App.DefaultFont();
			descriptions.FontSize = App.NormalTextSize - 2;
			descriptions.LineBreakMode = LineBreakMode.NoWrap;

			// Name and description sit to the right of the logo. The description goes below the
			// name, offset by the name text size and the margins, raised by 4 units and shifted 1
			// unit right.
			Children.Add(name, new Xamarin.Forms.Point(margin+ AppConstants.TickerLogoSize + AppConstants.TickerExcerptMargin, AppConstants.TickerExcerptTopPadding));
			Children.Add(descriptions, new Xamarin.Forms.Point(margin + AppConstants.TickerLogoSize + AppConstants.TickerExcerptMargin + 1, -4+AppConstants.TickerExcerptMargin + AppConstants.TickerNameTextSize + AppConstants.TickerExcerptTopPadding));
			Children.Add(logo, new Xamarin.Forms.Point(margin, AppConstants.TickerExcerptMargin));

			double height = App.RulerHeight;
			Xamarin.Forms.Color color = Theme.RulerColor;

			// In a cell the ruler is 0.5 high and has a fixed width of the screen less both
			// margins and the padding. Otherwise it uses App.RulerHeight and a proportional width
			// of 1, which spans the whole layout.
			if (inCell)
			{
				height = 0.5;
			}

			var ruler = new Ruler(height, color);

			if (inCell)
			{
				SetLayoutBounds(ruler, new Rectangle(margin, HeightRequest - height, App.ScreenWidth - 2 * margin - padding, height));
			}
			else
			{
				SetLayoutFlags(ruler, AbsoluteLayoutFlags.WidthProportional);
				SetLayoutBounds(ruler, new Rectangle(0, HeightRequest - height, 1, height));
			}

			Children.Add(ruler);

			var arrow = new tfIcon
			{
				Text = "\uE902",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				HeightRequest = HeightRequest,
				WidthRequest = 20,
				TextColor = Theme.ArrowColor
			};

			// In a cell the arrow gets a fixed x near the right screen edge; otherwise
			// XProportional with x 1 aligns it to the layout's right edge.
			if (inCell)
			{
				SetLayoutBounds(arrow, new Rectangle(App.ScreenWidth - margin - padding- 10, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			}
			else
			{
				SetLayoutFlags(arrow, AbsoluteLayoutFlags.XProportional);
				SetLayoutBounds(arrow, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			}

			Children.Add(arrow);

			Update(ticker);
		}

		public RPCTicker Ticker
		{
			get;
			private set;
		}

		public void OnAppearing()
		{
			// Cancels any pending logo load before the source is reset. Exceptions from Cancel are
			// swallowed, so the logo is still reloaded from Ticker.Logo.
			try
			{
				if (logo.Source != null)
                    logo.Source.Cancel();
			}
			catch
            {
            }
			logo.Source = TickerOptions.GetLogoSource(Ticker.Logo);
		}

		/// <summary>
		/// Cancels and clears the logo; OnAppearing sets it again from Ticker.Logo.
		/// </summary>
		public void OnDisppearing()
		{
			try
            {
				if (logo.Source != null)
					logo.Source.Cancel();
            }
            catch
            {
            }
			logo.Source = null;
		}

		public void Update(RPCTicker ticker, bool forceUpdate=false)
		{
			// Returns early for the same ticker (compared with ==) unless forceUpdate is set;
			// ThemeChanged sets it to reapply the colours.
			if (Ticker == ticker && !forceUpdate)
				return;

			Ticker = ticker;

			logo.Source = TickerOptions.GetLogoSource(ticker.Logo);

			var category = TickerOptions.GetCategory(ticker.Category);
			if (category == null)
				category = String.Empty;

			name.FormattedText = new FormattedString
			{
				Spans =
			{
				new Span { Text = ticker.Name,
					ForegroundColor = Theme.TickerNameColor,
					FontSize = AppConstants.TickerNameTextSize,
					FontFamily= App.DefaultFont()
				},
				new Span { Text = "  "+ category,
					ForegroundColor = Theme.BaseColor,
					FontSize = App.SmallTextSize,
					FontFamily= App.DefaultFont()
				},
			}
			};

			// A positive Replacement puts a red star span before the name.
			if (ticker.Replacement > 0)
			{
				name.FormattedText.Spans.Insert(0, new Span
				{
					Text = "* ",
					ForegroundColor = Xamarin.Forms.Color.Red,
					FontSize = AppConstants.TickerNameTextSize,
					FontFamily = App.DefaultFont()
				});
			}


			descriptions.TextColor = Theme.TextColor;

			var s = ticker.Description;
			if (s == null)
				s = string.Empty;
			
			// Only the first line is shown. The check i > 0 keeps a description that starts with a
			// newline whole: "\nabc" gives i 0 and is not cut.
			int i = s.IndexOf('\n');
			if(i > 0)
			{
				s = s.Substring(0, i);
			}

			descriptions.Text = App.ShortenText(s, (int)descriptions.FontSize);
		}

		public void ThemeChanged()
		{
			Update(Ticker, true);
		}
	}

	class TickerView : AbsoluteLayout, IThemeable
	{
		RPCTicker ticker ;
		bool inCell;
		Image tickerLogo;
		ExtendedLabel tickerName;
		ExtendedLabel description;

		/// <summary>
		/// With autoInit false no children are built, so the subclass must call Init itself before
		/// the view is used.
		/// </summary>
		public TickerView(RPCTicker ticker, bool inCell = false, bool autoInit = true)
		{
			this.inCell = inCell;
			this.ticker = ticker;

			if (autoInit)
				Init(ticker);
		}

		public double CalculatedHeight
		{
			get;
			private set;
		}

		/// <summary>
		/// Init and UpdateDescription(RPCTicker) both fill the description label through this
		/// method, so an override changes both.
		/// </summary>
		protected virtual void UpdateDescription(RPCTicker ticker, Xamarin.Forms.Label label)
		{
			label.Text = ticker.Description; 
		}

		public void OnAppearing()
		{
			try
            {
				if (tickerLogo.Source != null)
					tickerLogo.Source.Cancel();
			}
			catch
            {
            }
			tickerLogo.Source = TickerOptions.GetLogoSource(ticker.Logo);
		}

		public void OnDisppearing()
		{
			try
			{
				if (tickerLogo.Source != null)
					tickerLogo.Source.Cancel();
			}
			catch
			{
			}
			tickerLogo.Source = null;
		}

		/// <summary>
		/// Refreshes logo, name and description on the existing children without recomputing the
		/// height; Update() recomputes it.
		/// </summary>
		public void Update(RPCTicker ticker)
		{
			this.ticker = ticker;
			UpdateLogo(ticker);
			UpdateName(ticker);
			UpdateDescription(ticker);
		}

        /// <summary>
        /// Unlike OnAppearing, this uses GetImageSource, so the logo gets the one-day cache and is
        /// not kept in memory.
        /// </summary>
        public void UpdateLogo(RPCTicker ticker)
		{
			tickerLogo.Source = TickerOptions.GetImageSource(ticker.Logo, RPCMediaOptions.NONE);
        }

        public void UpdateLogo(ImageSource source)
        {
            tickerLogo.Source = source;
        }

		public void UpdateName(RPCTicker ticker)
		{
			var category = TickerOptions.GetCategory(ticker.Category);
			if (category == null)
				category = String.Empty;
			
			tickerName.FormattedText = new FormattedString
			{
				Spans =
			{
				new Span { Text = ticker.Name,
					ForegroundColor = Theme.TickerNameColor,
					FontSize = AppConstants.TickerNameTextSize,
					FontFamily= App.DefaultFont()
				},
				new Span { Text = "  "+ category,
					ForegroundColor = Theme.BaseColor,
					FontSize = App.SmallTextSize,
					FontFamily= App.DefaultFont()
				},
			}
			};

		
		}

		public void UpdateDescription(RPCTicker ticker)
		{
			UpdateDescription(ticker, description);
		}

		protected void Init(RPCTicker ticker)
		{
			// Outside a cell, a negative left padding of BorderMargin shifts the content left and
			// offsets the logo's x position of BorderMargin.
			if (!inCell)
			{
                Padding = new Xamarin.Forms.Thickness(-AppConstants.BorderMargin, 0, 0, 0);
			}

			// For the ticker whose id is WelcomePage.WelcomeId, the resolved logo is replaced by a
			// local file image.
			tickerLogo = TickerOptions.GetLogo(ticker.Logo);
            if (ticker.TickerId == WelcomePage.WelcomeId)
			{
				tickerLogo.Source = Xamarin.Forms.ImageSource.FromFile("Images/welcomelogo.png");
			}
			tickerLogo.WidthRequest = tickerLogo.HeightRequest = AppConstants.TickerLogoSize;

			tickerName = new ExtendedLabel();
			tickerName.LineBreakMode = LineBreakMode.NoWrap;
			UpdateName(ticker);
			Children.Add(tickerLogo, new Xamarin.Forms.Point(AppConstants.BorderMargin, AppConstants.TickerLogoTopOffset));
			Children.Add(tickerName, AppConstants.TickerNamePosition);

			description = new ExtendedLabel();
			description.TextColor = Theme.TextColor;
			description.FontSize = AppConstants.MessageTextSize+1;
			description.WidthRequest = App.ScreenWidth - AppConstants.MessageLeftMargin - AppConstants.BorderMargin;
			description.FontFamily = App.DefaultFont();
			UpdateDescription(ticker);

			// The height is the larger of the logo column (top offset + logo size + margin) and
			// the text column (top offset + top padding + measured description + margin), cut to a
			// whole number. E.g. with offset 10, logo 40, margin 10, padding 5 and a 60-high
			// description, the logo column is 60 and the text column 85, so the height is 85.
			double height = AppConstants.TickerLogoTopOffset + AppConstants.TickerLogoSize + AppConstants.Margin;

			double labelHeight = AppConstants.TickerLogoTopOffset + AppConstants.MessageTopPadding;
			// Measured after WidthRequest is set, because the label's wrapped height depends on
			// its width.
			double descriptionHeight = App.CalculateLabelHeight(description, description.WidthRequest);
			labelHeight += descriptionHeight + AppConstants.Margin;

			Children.Add(description, new Xamarin.Forms.Point(AppConstants.MessageLeftMargin, AppConstants.TickerLogoTopOffset + AppConstants.MessageTopPadding));
			height = (int)Math.Max(height, labelHeight);

			if (inCell)
			{
				var ruler = new BoxView();
				ruler.BackgroundColor = Theme.RulerColor;
				Children.Add(ruler);
				// In a cell, a 0.5-high ruler is drawn along the bottom edge, inset by
				// BorderMargin on each side.
				SetLayoutBounds(ruler, new Rectangle(AppConstants.BorderMargin, height - 0.5, App.ScreenWidth - 2 * AppConstants.BorderMargin, 0.5));
			}
			CalculatedHeight = height;
			HeightRequest = height;
		}

		/// <summary>
		/// Recomputes the description width and the height as Init does, for a changed screen width
		/// or description; it does not add or move children.
		/// </summary>
		public void Update()
		{
			description.WidthRequest = App.ScreenWidth - AppConstants.MessageLeftMargin - AppConstants.BorderMargin;

			double height = AppConstants.TickerLogoTopOffset + AppConstants.TickerLogoSize + AppConstants.Margin;

			double labelHeight = AppConstants.TickerLogoTopOffset + AppConstants.MessageTopPadding;
			double descriptionHeight = App.CalculateLabelHeight(description, description.WidthRequest);
			labelHeight += descriptionHeight + AppConstants.Margin;

			height = (int)Math.Max(height, labelHeight);

			HeightRequest = height;
			CalculatedHeight = height;
		}

		public void ThemeChanged()
		{
			// Rebuilds logo, name and description from the stored ticker; the description colour
			// is set separately because the label keeps its own TextColor.
			Update(ticker);
			description.TextColor = Theme.TextColor;
		}
	}
}
