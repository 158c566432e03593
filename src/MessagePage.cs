/*
 * Shows one timeline message with share, favourite and ticker actions, plus admin actions when the
 * ticker is the user's own. The page starts either from a message already in hand or from an
 * external id, time key, feed id and ticker id, which InitalizeAsync posts to the server to fetch
 * the message. The constructors lock the page through Init, and at the end of a full build
 * InitalizeAsync unlocks it. Favourite events subscribed in InitalizeAsync are matched by message
 * id to refresh the message view and the favourite button, and OnPopped drops those subscriptions.
 */
using System;
using Xamarin.Forms;
using telvelio.shared.RPC;
using telvelio.shared;

namespace telvelio
{
	class MessagePage : StackPage
	{
		/// <summary>
		/// Set by the first constructor or filled in by InitalizeAsync from the server response;
		/// the handlers below read its ids, so it must be non-null before they run.
		/// </summary>
		RPCMessage message;

		ContentView messageViewContainer;
		MessageView messageView;
		RPCTicker ticker;
		IconButton favourite;

		/// <summary>
		/// Lookup keys used only by the id-based constructor; InitalizeAsync fetches only when
		/// messageId is above zero, so with no message and an id of zero or less the not-found
		/// frame is shown.
		/// </summary>
		long messageId;
		int timeKey;
		long feedId;
		long tickerId;

		public MessagePage(RPCMessage message) : base("MessagePage", true)
		{
			this.message = message;
			this.Init();
		}

		public MessagePage(long externalMessageId, int timeKey, long feedId, long tickerId) : base("MessagePage", true)
		{
			this.messageId = externalMessageId;
			this.timeKey = timeKey;
			this.feedId = feedId;
			this.tickerId = tickerId;
			this.Init();
		}

		void Init()
		{
			// The page stays locked until InitalizeAsync has built the content.
			this.LockPage(true);
		}

		public override void OnPopped()
		{
			base.OnPopped();
			// Pairs with the subscriptions in InitalizeAsync, so a popped page no longer reacts to
			// favourite events.
			PubSub.Unsubscribe<FavouriteAddedEvent>(this);
			PubSub.Unsubscribe<FavouriteRemovedEvent>(this);
		}

		void AddFavourite(FavouriteAddedEvent fav)
		{
			// Events carry a message id, and only those matching this page's message refresh the
			// views.
			if (fav.MessageId == this.message.MessageId)
			{
				this.messageView.UpdateFavourite();
				this.UpdateFavourite();
			}
		}

		void RemoveFavourite(FavouriteRemovedEvent fav)
		{
			if (fav.MessageId == this.message.MessageId)
			{
				this.messageView.UpdateFavourite();
				this.UpdateFavourite();
			}
		}

		void UpdateFavourite()
		{
			// Icon and colour follow the state held by FavouriteManager; this runs once after the
			// build and again after each matching add or remove event.
			if (FavouriteManager.IsFavourite(this.message.MessageId))
			{
				this.favourite.Icon = "\ue90b";
				this.favourite.IconColor = Theme.BaseColor;
			}
			else
			{
				this.favourite.Icon = "\ue90c";
				this.favourite.IconColor = Theme.SocialColor;
			}
		}

		async System.Threading.Tasks.Task Stats()
		{
			await this.Navigation.PushAsync(new MessageReachPage(this.message));
		}

		async System.Threading.Tasks.Task TickerAdmin()
		{
			// Passing true reloads the ticker from the server; a null result leaves the user on this
			// page.
			var ticker = await App.Instance.GetPersonalTicker(this.message.TickerId, true);
			if (ticker != null)
				await this.Navigation.PushAsync(new TickerAdminPage(ticker, false, null));
		}

		async System.Threading.Tasks.Task Obsolete(RPCTicker ticker)
		{
			// Reached only from the obsolete section, which is added only when the ticker's
			// Replacement is above zero.
			await this.Navigation.PushAsync(new TickerPage(ticker.Replacement, -1, 0L));
		}

		async System.Threading.Tasks.Task Delete()
		{
			var confirm = await this.Confirm("Delete", null);

			if (confirm)
			{
				// The lock comes only after the user confirms, so cancelling leaves the page
				// usable.
				this.LockPage(true);

				var user = CoreInfo.GetUser();
				var session = CoreInfo.GetUserSession();

				var request = new RPCFeedDeleteMessageRequest
				{
					UserId = user.UserId,
					Session = session,

					TickerId = this.message.TickerId,
					FeedId = this.message.FeedId,
					TimeKey = this.message.TimeKey,

					MessageId = this.message.MessageId
				};

				// The message is identified by ticker, feed, time key and message id, sent with
				// the user's id and session.
				var response = await this.Post<RPCFeedDeleteMessageResponse>(request, true, false);

				if (response.Success)
				{
					// The deleted-message event is published before this page is popped; when
					// Success is false neither happens and the page is just unlocked.
					await PubSub.PublishAsync(new MessageDeletedEvent { Message = this.message });
					await this.Navigation.PopAsync();
				}

				this.UnlockPage();
			}
		}

		protected override void OnRotated(double width, double height)
		{
			base.OnRotated(width, height);

			// Rotation can fire before InitalizeAsync has built the view or resolved the ticker,
			// so each of these is checked before the view is redrawn.
			if (this.messageView != null)
			{
				if (message != null)
				{
					if (ticker != null)
					{
						// Same lookup as in InitalizeAsync: a feed missing from the ticker is
						// replaced by a wrapper built from the message's ticker and feed ids.
						RPCFeed feed = ticker.Feeds.Find(f => f.FeedId == this.message.FeedId);
						if (feed == null)
							feed = new RPCFeedWrapper(this.message.TickerId, this.message.FeedId);

						this.messageView.Update(message, ticker, feed);
					}
				}
			}
		}

		protected override async System.Threading.Tasks.Task InitalizeAsync()
		{
			await base.InitalizeAsync();

			// Only the id-based constructor leaves message null, so this fetch runs just on that
			// path.
			if (message == null && this.messageId > 0)
			{
				var request = new RPCTimeLineGetMessageWithExternalIdRequest
				{
					Device = CoreInfo.GetDevice(),

					MessageId = this.messageId,
					TimeKey = this.timeKey,
					FeedId = this.feedId,
					TickerId = this.tickerId,

					AnnoucementReceiver = CoreInfo.GetUserId(0)
				};

				var response = await this.Post<RPCTimeLineGetMessageResponse>(request, false, false);

				// A null Result falls through to the not-found frame below.
				this.message = response.Result;
			}

			if (this.message == null)
			{
				this.CreateCenteredFrame("NotFound").ShowCenteredFrame(true);
				return;
			}

			// Ticker info is looked up by id and revision; when it or its Ticker is null, a
			// wrapper built from the ticker id is used instead, so later code can read Feeds,
			// Replacement and Revision.
			TickerManager.TickerInfo tickerInfo = await TickerManager.GetTickerInfoAsync(this.message.TickerId, this.message.TickerRevision, false);

			if (tickerInfo != null)
				this.ticker = tickerInfo.Ticker;
			if (this.ticker == null)
				this.ticker = new RPCTickerWrapper(message.TickerId);

			// Text and icon are each null when the matching app setting turns them off.
			string toolbarText = App.ShowToolbarText ? Tr.Get("Common.Share") : null;
			string toolbarIcon = App.ShowToolbarIcon ? "icons/ic_share.png" : null;

			this.ToolbarItems.Add(new ToolbarItem(toolbarText, toolbarIcon, () =>
			{
				// Sharing needs the looked-up ticker, so without ticker info the toolbar button
				// does nothing.
				if (tickerInfo != null)
					App.ShareMessage(this.message, tickerInfo.Ticker);
			}));

			PubSub.Subscribe<FavouriteAddedEvent>(this, this.AddFavourite);
			PubSub.Subscribe<FavouriteRemovedEvent>(this, this.RemoveFavourite);

			RPCFeed feed = this.ticker.Feeds.Find(f => f.FeedId == this.message.FeedId);
			if (feed == null)
				feed = new RPCFeedWrapper(this.message.TickerId, this.message.FeedId);

			MessageViewOptions options = new MessageViewOptions();
			options.ShowButtons = false;
			options.ShowEnd = false;

			this.messageView = new MessageView(message, this.ticker, feed, options);
			// Tapping the message itself is turned off; when there is a URL, the Open button below
			// calls MessageTapped instead.
			this.messageView.MessageTapEnabled = false;

			this.messageView.EnableTapEvents();

			this.messageViewContainer = new ContentView();
			this.messageViewContainer.Padding = new Thickness(0);
			this.messageViewContainer.Content = this.messageView;

			this.AddView(this.messageView, null);

			// TimeStamp is a Unix timestamp; the label shows it in local time as the short date
			// followed by the short time.
			DateTime messageDT = Helper.UnixTimeStampToDateTime(this.message.TimeStamp);
			DateTime messagePublished = messageDT.ToLocalTime();

			ExtendedLabel publishedLabel = new ExtendedLabel();
			publishedLabel.TextColor = Theme.BaseColor;
			publishedLabel.FontSize = App.SmallTextSize;
			publishedLabel.FontFamily = App.DefaultFont();
			publishedLabel.Text = Tr.Get("MessagePage.Views.Published", messagePublished.ToShortDateString() + " " + messagePublished.ToShortTimeString());

			ContentView publishedView = new ContentView();
			publishedView.Content = publishedLabel;
			publishedView.Padding = new Thickness(AppConstants.MessageLeftMargin - AppConstants.BorderMargin, 0, 0, 0);

			this.AddView(publishedView, null);

			if (this.ticker.Replacement > 0)
			{
				var obsoleteSection = this.AddSection("ObsoleteSection");

				var label = this.AddInfoLabel("ObsoleteInfo");
				label.TextColor = Color.Red;

				this.AddTextButton("Obsolete", this.Obsolete, this.ticker);

				this.EndSection(obsoleteSection, false);
			}

			var moreSection = this.AddSection("MoreSection");

			// Open and OpenInBrowser are added only when the message has a URL, and OpenInBrowser
			// only when the internal browser setting is on.
			if (!string.IsNullOrEmpty(this.message.Url))
			{
				this.AddIconButton("Open", async () =>
				{
					MessageView.MessageTapped(this.message);
					await System.Threading.Tasks.Task.Delay(0);
				});

				if (CoreInfo.Settings.UseInternalBrowser)
				{
					var openInBrowser = this.AddIconButton("OpenInBrowser", () =>
					{
						// An invalid URL makes the Uri constructor throw; the catch swallows it
						// and the button then does nothing.
						try
						{
							App.OpenUrl(new Uri(this.message.Url));
						}
						catch
						{ }
						return System.Threading.Tasks.Task.FromResult(true);
					});
					openInBrowser.Icon = "\ue90d";
				}
			}

			var share = this.AddIconButton("Share", async (data) =>
			{
				if (tickerInfo != null)
					App.ShareMessage(this.message, tickerInfo.Ticker);
				await System.Threading.Tasks.Task.Delay(0);
			});
			share.Icon = "\ue90e";

			this.favourite = this.AddIconButton("Favourite", async (data) =>
			{
				// Only the message view is refreshed here; the button's own icon is set by
				// UpdateFavourite.
				await MessageView.FavouriteTapped(this.message);

				this.messageView.UpdateFavourite();
			});

			// Sets the starting icon; favourite must already be assigned, because UpdateFavourite
			// writes to it.
			this.UpdateFavourite();

			this.AddTextButton("Ticker", async () =>
			{
				await this.Navigation.PushAsync(new TickerPage(this.ticker.TickerId, this.ticker.Revision, 0L));
			});

			this.EndSection(moreSection, false);

			// Stats, ticker admin and delete are offered only for the user's own tickers.
			if (CoreInfo.IsPersonalTicker(this.ticker.TickerId))
			{
				var adminSection = this.AddSection("AdminSection");

				this.AddTextButton("Stats", this.Stats);

				this.AddTextButton("TickerAdmin", this.TickerAdmin);

				var delete = this.AddIconButton("Delete", this.Delete);
				delete.Icon = "\uf057";
				delete.IconColor = Color.Red;

				this.EndSection(adminSection, false);
			}

			this.UnlockPage();
		}
	}
}
