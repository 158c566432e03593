/*
 * Shows a modal welcome screen that registers the device with the server and lists top tickers
 * before the app is marked ready. On first display Connect retries the hello request and then the
 * explore-list request, up to four times each with growing delays. It then adds tappable ticker
 * excerpts and turns the button into Next or Retry. Next reruns Connect while the device is still
 * unregistered; otherwise it saves settings, closes the modal and resumes the timeline. Static
 * getters also build a placeholder ticker, feed and message that share WelcomeId.
 */
namespace telvelio
{
	using System;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using Xamarin.Forms;

	using telvelio.shared;
	using telvelio.shared.RPC;


	class WelcomePage : StackPage
	{
		public const bool ForceOpen = false;

		IconButton nextButton;

		RPCExploreListResponse highlights;

		const int retryDelay = 1000;

		static RPCTicker welcomeTicker = null;

		/// <summary>
		/// The ticker, feed and message all use this id, so the placeholder message points at the
		/// placeholder ticker and feed.
		/// </summary>
		public const Int64 WelcomeId = -1337;
		public static RPCTicker WelcomeTicker
		{
			get
			{
				// Built once and cached in the static field, so the timestamp and translated texts
				// are those of the first access.
				if (welcomeTicker != null)
				{
					return welcomeTicker;
				}

				welcomeTicker = new RPCTicker();
				welcomeTicker.TickerId = WelcomeId;
				welcomeTicker.Name = Tr.Get("Help.WelcomeTicker.Name");
				welcomeTicker.Identifier = Tr.Get("Help.WelcomeTicker.Identifier");
				welcomeTicker.Url = "https://newsapp.example/";
				welcomeTicker.Timestamp = Helper.UnixTimeStampUtcNow;
				welcomeTicker.Category = RPCTickerCategory.Technology;
				welcomeTicker.Imprint = "https://newsapp.example/contact";
				welcomeTicker.Description = Tr.Get("Help.WelcomeTicker.TickerText");
				welcomeTicker.Logo = null;

				var feed = new RPCFeed();
				feed.FeedId = WelcomeId;
				feed.LastAccess = welcomeTicker.Timestamp.UnixTimeStampToDateTime();
				feed.Name = Tr.Get("Help.WelcomeTicker.Feed");
				feed.Description = Tr.Get("Help.WelcomeTicker.FeedText");

				welcomeTicker.Feeds = new List<RPCFeed>();
				welcomeTicker.Feeds.Add(feed);

				return welcomeTicker;
			}
		}

		public static RPCFeed WelcomeFeed
		{
			get
			{
				// Relies on the getter above adding exactly one feed.
				return WelcomeTicker.Feeds[0];
			}
		}

		static RPCMessage welcomeMessage;
		public static RPCMessage WelcomeMessage
		{
			get
			{
				if (welcomeMessage != null)
				{
					return welcomeMessage;
				}

				welcomeMessage = new RPCMessage();
				welcomeMessage.MessageId = WelcomeId;
				welcomeMessage.TickerId = WelcomeId;
				welcomeMessage.FeedId = WelcomeId;
				welcomeMessage.TimeStamp = Helper.UnixTimeStampUtcNow;
				welcomeMessage.TimeKey = RPCMessage.CalculateTimeKey(welcomeMessage.TimeStamp);
				welcomeMessage.Url = "https://newsapp.example/";
				welcomeMessage.Title = Tr.Get("Help.WelcomeTicker.Title");
				welcomeMessage.Message = Tr.Get("Help.WelcomeTicker.Message");
				welcomeMessage.ImageCopyright = "Jane Roe, CC BY 2.0";
				welcomeMessage.Image = new RPCMedia
				{
					Info = Convert.FromBase64String("Q4oAOjCAXkyEGDF6AAABAg=="),
				};

				return welcomeMessage;
			}
		}

		public WelcomePage() : base("WelcomePage")
		{
			SkipiOSInset = true;

			AddSpacer(App.SpacerHeight);

			ShowErrorToasts = false;
			Section section = AddSection("WelcomeSection");
			AddInfoLabel("WelcomeInfo");
			EndSection(section);

			nextButton = AddIconButton("Next", Next);
			// Stays empty until Connect sets it to Connecting, then to Next or Retry.
			nextButton.Label.Text = string.Empty;
			nextButton.Layout.Padding = new Thickness(10, 0, 0, 10);

			AddSpacer(App.SpacerHeight);

			done = true;
		}

		async Task Next()
		{
			// The button doubles as Retry: while registration is missing, a tap reruns both
			// request loops instead of leaving the page.
			if (!CoreInfo.IsRegistered)
			{
				await Connect(); // retry all
				return;
			}

			App.Instance.EnableRemoteNotifications();
			CoreInfo.Settings.AppReady = true;
			// The internal browser is turned off on tablets and on for every other idiom.
			CoreInfo.Settings.UseInternalBrowser = !(Device.Idiom == TargetIdiom.Tablet);
			App.SaveSettings();

			await App.Instance.PopModal(this);

			if (TimeLinePage.Instance != null)
			{
				TimeLinePage.Instance.OnResume();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled, so the hardware back button does not
			// leave the welcome screen.
			return true;
		}

		protected override async Task InitalizeAsync()
		{
			await base.InitalizeAsync();
			await Connect();
		}

		async Task Connect()
		{
			int retry = 0;

			nextButton.IconVisible = false;
			nextButton.Label.Text = T("Connecting"); 
			// Stays locked until both loops finish; UnlockPage runs below whatever the requests
			// returned.
			LockPage(true);

			retry = 0;
			while (true)
			{
				await App.Instance.SendHelloRequest(0, false);

				// The counter rises only after a failed attempt. The delays after failures 1, 2
				// and 3 are 1000, 2000 and 3000 ms, and the fourth failure stops without waiting,
				// about 6 s of waiting in all.
				if (CoreInfo.IsRegistered || ++retry >= 4)
				{
					break;
				}
				await Task.Delay(retry * retryDelay);
			}

			// Runs whether or not registration succeeded, on the same four-try schedule, sending
			// whatever GetDevice returns.
			retry = 0;
			while (true)
			{
				var request = new RPCExploreListRequestV3();
				request.Device = CoreInfo.GetDevice();
				request.Category = RPCTickerCategory.Unknown;
				request.CountryCode = App.RegionCode();
				request.LanguageCode = App.LanguageCode;
				request.TopTickersOnly = true;

				highlights = await Post<RPCExploreListResponse>(request);
				if (highlights.HasResult())
				{
					break;
				}	
				if (++retry >= 4)
				{
					break;
				}
				await Task.Delay(retry * retryDelay);
			}
			
			nextButton.IconVisible = true;
			UnlockPage();

			if (CoreInfo.IsRegistered)
			{
				// The ticker section is added only for a non-empty result; the Next state does not
				// depend on it.
				if (highlights.HasResult() && highlights.Result.Count > 0)
				{
					var section = AddSection("TickerSection", null, 2);

					var tickerInfoLabel = AddInfoLabel("TickerInfo");
					tickerInfoLabel.FontFamily = App.DefaultFont();
					tickerInfoLabel.TextColor = Theme.TextColor;

					foreach (var ticker in highlights.Result.List)
					{
						TickerExcerptView tickerView = new TickerExcerptView(ticker, 2 * AppConstants.BorderMargin);
						AddView(tickerView);

						TapGestureRecognizer tapGestureRecognizer;
						tapGestureRecognizer = new TapGestureRecognizer();
						// Each excerpt's command receives its own ticker through CommandParameter
						// and opens that ticker's page, passing this page along.
						tapGestureRecognizer.Command = new Command<RPCTicker>(async (RPCTicker tappedTicker) =>
						{
							App.Instance.EnableRemoteNotifications();
							await TickerManager.OpenTickerPage(tappedTicker.TickerId, tappedTicker.Revision, this);
						});
						tapGestureRecognizer.CommandParameter = ticker;
						tickerView.GestureRecognizers.Add(tapGestureRecognizer);
					}

					EndSection(section);
				}

				nextButton.Icon = IconFont.AngleRight;
				nextButton.Label.Text = T("Next");
			}
			else
			{
				nextButton.Icon = IconFont.Refresh;
				nextButton.Label.Text = T("Retry");
				// The Retry label and icon stay, so a tap on the button goes back through Connect.
				Alert("WelcomeFailed");
			}
		}
	}
}
