/*
 * Holds the shared layout sizes for message and ticker views. The static constructor computes them
 * once, on first use of the class, from App's text sizes, App.ScreenWidth, the device idiom and
 * the OS, so those App values must already be set by then. Screens at least 720 wide, or any
 * non-phone idiom, get larger values; phones from 340 to 719 wide only get a wider border.
 * BorderMargin and the derived properties are worked out again on every read.
 */
using System;
using Xamarin.Forms;

namespace telvelio
{
	class AppConstants
	{
		public static int Margin;
		public static int TickerNameTextSize;
		public static int TickerLogoSize;

		public static int TickerExcerptMargin;
		public static int TickerExcerptTopPadding;

		public static int MessageTextSize;

		public static int TitleTextSize;

		public static int MessageTopPadding;
		public static int MessageDateTopPadding;

		public static int MessageLineBreakSize;

		public static int CalculatedMessageHeightOffset;

		public static int ImageMaxHeight = Int32.MaxValue;
		/// <summary>
		/// Field initializers run before this body, so ImageMaxHeight stays Int32.MaxValue unless
		/// the large-screen branch lowers it.
		/// </summary>
		static AppConstants()
		{
			// Set first because the branches below and the getters depend on it.
			Windows = Device.OS == TargetPlatform.Windows;

			TickerNameTextSize = (int)App.LargeTextSize + 2;
			MessageTextSize = (int)App.NormalTextSize;

			TitleTextSize = MessageTextSize + 2;

			#region settings widths
			// Goes through the property setter into borderMargin, which the getter returns when no
			// override applies.
			BorderMargin = 10;
			Margin = 15;

			TickerLogoSize = 45;

			MessageDateTopPadding = 16;
			if (Windows)
			{
				MessageDateTopPadding = 12;
			}

			MessageLineBreakSize = 5;

			TickerExcerptMargin = 10;
			TickerExcerptTopPadding = 6;

			if (App.ScreenWidth >= 720 || Device.Idiom != TargetIdiom.Phone)
			{
				BorderMargin = 34;
				Margin = 20;

				TickerLogoSize = 70;

				MessageDateTopPadding = 30;
				if (Windows)
				{
					MessageDateTopPadding = 18;
				}

				MessageLineBreakSize = 10;

				TickerExcerptTopPadding = 12;

				ImageMaxHeight = 133;
			}
			else if (App.ScreenWidth >= 340)
			{
				BorderMargin = 15;
			}

			MessageTopPadding = -6;
			CalculatedMessageHeightOffset = -11;
			#endregion
		}

		private static bool Windows;

		private static int borderMargin;
		/// <summary>
		/// On iOS, screen widths of exactly 768, 1024 and 1366 return fixed margins. On other
		/// non-phone devices the content is centred at 900 wide once the screen is wider than 900
		/// plus both stored margins; for example, width 1200 with borderMargin 34 gives 1200 &gt;
		/// 968, so (1200 - 900) / 2 = 150.
		/// </summary>
		public static int BorderMargin {
			get 
			{
				if (Device.OS == TargetPlatform.iOS)
				{
					int screenwidth = (int)App.ScreenWidth;
					if (screenwidth == 768)
					{
						return 34;
					}
					else if (screenwidth == 1024)
					{
						return 112;
					}
					else if (screenwidth == 1366)
					{
						return 232;
					}
				}
				else if (Device.Idiom != TargetIdiom.Phone)
				{
					int screenwidth = (int)App.ScreenWidth;
					if (screenwidth > 900 + 2 * borderMargin)
					{
						return (screenwidth - 900) / 2;
					}
				}
				return borderMargin;
			}
			set{ borderMargin = value; }
		}

		public static Point TickerNamePosition
		{
			get
			{
				int offset = 8;
				if (Windows)
				{
					offset = 12;
				}
				return new Point (BorderMargin - 1, Margin - offset);
			}
		}

		public static int TickerLogoTopOffset
		{
			get
			{
				int offset = 10;
				if (Windows)
				{
					offset = 14;
				}
				// For example, with TickerNameTextSize 20 and Margin 15 on a non-Windows device:
				// 20 + 30 - 10 = 40.
				return TickerNameTextSize + 2 * Margin - offset;
			}
		}

		public static int MessageLeftMargin {
			get {
				// Messages start to the right of the border, the logo and one more margin.
				return TickerLogoSize + BorderMargin + Margin;
			}
		}
	}
}
