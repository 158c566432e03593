/*
 * Shows a ticker either in full, with a section for every feed, or narrowed to one feed with that
 * feed's messages. The constructors only record what to load and lock the page. InitalizeAsync
 * resolves the ticker info, picks and fetches the single feed, then shows an adult-content frame
 * or calls Update to build the layout. Update pairs a subscription switch with a notification
 * switch per feed and stores each pair, so UpdateSwitches can resync them on appearing and on
 * cloud sync events. The toggle handlers push changes through tickerInfo and optionally
 * CloudManager, and PubSub subscriptions made in Update are released in OnPopped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms;
using telvelio.shared.RPC;

namespace telvelio
{
	/// <summary>
	/// The page runs in full mode unless showSingleFeed is set, which only the constructor taking a
	/// feed does.
	/// </summary>
	class TickerPage : StackPage
	{
		/// <summary>
		/// Set only in full mode; OnRotated refreshes it when present.
		/// </summary>
		TickerView tickerView;
		/// <summary>
		/// Left null by the id and identifier constructors and loaded in InitalizeAsync; the other
		/// constructors pass it in, so the same instance is shared between pages pushed from here.
		/// </summary>
		TickerManager.TickerInfo tickerInfo;

		/// <summary>
		/// Used by InitalizeAsync only when tickerId is neither positive nor WelcomePage.WelcomeId.
		/// </summary>
		string tickerIdentifier;
		long tickerId;
		/// <summary>
		/// Passed with the id to GetTickerInfoAsync; -1 is the default used when reloading a
		/// replacement ticker.
		/// </summary>
		int revision;

		/// <summary>
		/// One entry per feed section built by Update, read by UpdateSwitches to resync both
		/// switches of each feed.
		/// </summary>
		private List<TickerSwitches> tickerSwitches = new List<TickerSwitches>();

		/// <summary>
		/// A positive feedId makes InitalizeAsync build the full page and then push a single-feed
		/// page for that feed on top.
		/// </summary>
		public TickerPage (long tickerId, int revision = -1, long feedId = 0) : base("TickerPage")
		{
			this.tickerId = tickerId;
			this.revision = revision;

			this.singleFeedId = feedId;

			LockPage ();
		}

		/// <summary>
		/// tickerId stays 0 here, which sends InitalizeAsync down the identifier lookup.
		/// </summary>
		public TickerPage(string tickerIdentifier, long feedId = 0) : base("TickerPage")
		{
			this.tickerIdentifier = tickerIdentifier;

			this.singleFeedId = feedId;

			LockPage ();
		}

		/// <summary>
		/// Opened by the "ShowTicker" button on a single-feed page to show the same ticker in full.
		/// </summary>
		TickerPage (TickerManager.TickerInfo tickerInfo) : base("TickerPage")
		{
			this.tickerInfo = tickerInfo;

			revision = tickerInfo.Ticker.Revision;

			LockPage ();
		}

		bool showSingleFeed = false;
		List<RPCMessage> singleFeedMessages = null;
		RPCFeed singleFeed = null;
		long singleFeedId = 0;
		/// <summary>
		/// A null feedMessages list makes InitalizeAsync fetch the messages from the server; a
		/// supplied list is shown as is.
		/// </summary>
		TickerPage (TickerManager.TickerInfo tickerInfo, RPCFeed feed, List<RPCMessage> feedMessages = null) : base("TickerPage")
		{
			this.tickerInfo = tickerInfo;
			this.singleFeed = feed;
			this.singleFeedMessages = feedMessages;

			try
			{
				// The welcome feed gets the one built-in welcome message, and the non-null list
				// also stops InitalizeAsync from fetching.
				if (feed.FeedId == WelcomePage.WelcomeId)
				{
					singleFeedMessages = new List<RPCMessage>();
					singleFeedMessages.Add(WelcomePage.WelcomeMessage);
				}
			}
			catch
			{
			}

			showSingleFeed = true;

			if (feed != null)
			{
				this.Title = feed.Name;
			}

			LockPage();
		}

		/// <summary>
		/// Bound to the tap command on each feed header in full mode; no messages are passed, so
		/// the new page fetches them.
		/// </summary>
		async void FeedTapped(RPCFeed feed)
		{
			await Navigation.PushAsync(new TickerPage(tickerInfo, feed));
		}

		/// <summary>
		/// The data argument is ignored; the button only needs the ticker already held in
		/// tickerInfo.
		/// </summary>
		async Task Ticker (object data)
		{
			await Navigation.PushAsync (new TickerPage (tickerInfo));
		}

		/// <summary>
		/// Nothing is pushed when GetPersonalTicker returns null.
		/// </summary>
		async Task TickerAdmin ()
		{
			var personalTicker = await App.Instance.GetPersonalTicker (tickerInfo.Ticker.TickerId, true);

			if (personalTicker != null)
			{
				await Navigation.PushAsync(new TickerAdminPage(personalTicker));
			}
		}

		async Task Feedback ()
		{
			await Navigation.PushAsync (new FeedbackPage (tickerInfo.Ticker));
		}

		/// <summary>
		/// Bound to the obsolete section's button, which passes the current ticker whose
		/// Replacement holds the new ticker id.
		/// </summary>
		async Task Obsolete(RPCTicker ticker)
		{
			// -1 is passed as the revision, so the replacement ticker is reloaded from the server;
			// the feed id keeps its default 0, so it opens in full.
			await Navigation.PushAsync(new TickerPage(ticker.Replacement, -1));
		}

		/// <summary>
		/// Filled only in single-feed mode, one view per shown message; used by the favourite,
		/// deletion and rotation handlers.
		/// </summary>
		List<MessageView> messageViews = new List<MessageView>();

		/// <summary>
		/// Only the first view with the matching message id is refreshed; with no match nothing
		/// changes.
		/// </summary>
		private void AddFavourite(FavouriteAddedEvent fav)
		{
			long id = fav.MessageId;

			foreach (var view in messageViews)
			{
				if (view.Message.MessageId == id)
				{
					view.UpdateFavourite();
					break;
				}
			}
		}

		private void RemoveFavourite(FavouriteRemovedEvent fav)
		{
			long id = fav.MessageId;

			foreach (var view in messageViews)
			{
				if (view.Message.MessageId == id)
				{
					view.UpdateFavourite();
					break;
				}
			}
		}

		/// <summary>
		/// The matching view is taken out of the page layout; views for other messages are
		/// untouched.
		/// </summary>
		private void MessageDeleted(MessageDeletedEvent del)
		{
			long id = del.Message.MessageId;

			foreach (var view in messageViews)
			{
				if (view.Message.MessageId == id)
				{
					this.StackLayout.Children.Remove(view);
					break;
				}
			}
		}

		/// <summary>
		/// A cloud sync can change subscriptions and notifications elsewhere, so every switch pair
		/// is rechecked against tickerInfo.
		/// </summary>
		private void CloudSyncUpdate(CloudSyncUpdatedEvent sync)
		{
			UpdateSwitches();
		}

		protected override async Task InitalizeAsync ()
		{
			await base.InitalizeAsync();

			this.SwitchAutoHeight = false;

			if (tickerInfo == null)
			{
				// Example: a page built from an identifier has tickerId 0, so it takes the
				// identifier branch; the welcome ticker id is allowed through the id branch
				// explicitly.
				if (tickerId > 0 || tickerId == WelcomePage.WelcomeId)
				{
					tickerInfo = await TickerManager.GetTickerInfoAsync (tickerId, revision);
				}
				else
				{
					tickerInfo = await TickerManager.GetTickerInfoAsync(tickerIdentifier);
				}
			}

			// If no feed in the ticker has singleFeedId, singleFeed stays null and no single-feed
			// page is pushed later.
			if (tickerInfo != null && singleFeedId > 0)
			{
				foreach (var feed in tickerInfo.Ticker.Feeds)
				{
					if (feed.FeedId == singleFeedId)
					{
						this.singleFeed = feed;
						break;
					}
				}
			}

			// Messages are fetched only once the single feed is known and none were handed in by
			// the constructor.
			if (tickerInfo != null && singleFeed != null && singleFeedMessages == null)
			{
				var req = new RPCTimeLineGetFeedMessagesRequest();

				req.Device = CoreInfo.GetDevice ();
				req.FeedId = singleFeed.FeedId;

				req.AnnoucementReceiver = CoreInfo.GetUserId ();

				var result = await Post<RPCTimeLineGetFeedMessagesResponse>(req, false, false);

				if (result.HasResult())
				{
					this.singleFeedMessages = result.Result.List;

					try
					{
						foreach(var msg in this.singleFeedMessages)
						{
							// Each message carries its ticker revision so the manager can compare
							// it with the cached one; any exception in this loop is swallowed and
							// the messages are still shown.
							TickerManager.CheckTickerRevision (msg.TickerId, msg.TickerRevision);
						}
					}
					catch
					{
					}
				}
			}

			// Adult tickers are hidden behind a centered frame unless the setting allows them;
			// Update is not called, so no sections or subscriptions are created.
			if (tickerInfo != null && RPCTicker.HasAdultContent(tickerInfo.Ticker) && !CoreInfo.Settings.ShowAdultContent)
			{
				this.UnlockPage();

				var centeredFrame = CreateCenteredFrame ("TickerAdultContent");
				centeredFrame.ShowCenteredFrame(true);
			}
			else
			{
				this.Update ();

				if (singleFeedId > 0 && singleFeed != null)
				{
					// Cleared before the push, so a later pass through this method would neither
					// match the feed again nor push a second single-feed page.
					singleFeedId = 0;
					await Navigation.PushAsync (new TickerPage (tickerInfo, singleFeed, singleFeedMessages));
				}

				this.UnlockPage();
			}
		}

		void Update ()
		{
			// A missing ticker, or single-feed mode without a resolved feed, shows the empty frame
			// and builds nothing else.
			if (tickerInfo == null || (showSingleFeed && singleFeed == null))
			{
				var centeredFrame = CreateCenteredFrame ("Empty");
				centeredFrame.ShowCenteredFrame(true);

				return;
			}

			var ticker = tickerInfo.Ticker;

			// Refreshes tickerId from the loaded ticker, so the toggle handlers and UpdateSwitches
			// use the real id even when the page was opened by identifier.
			this.tickerId = ticker.TickerId;

			// A positive Replacement marks the ticker obsolete: no share toolbar item is added,
			// and a red notice with a button to the replacement is shown.
			bool isObsolete = (ticker.Replacement > 0);

			if (isObsolete == false)
			{
				string text = App.ShowToolbarText? Tr.Get("Common.Share") : null;
				string icon = App.ShowToolbarIcon ? "icons/ic_share.png" : null;

				ToolbarItems.Add(new ToolbarItem(text, icon, () =>
					{
						// The feed id is read when the item is tapped: the single feed's id in
						// single-feed mode, 0 in full mode.
						long feedId = 0;
						if (singleFeed != null)
						{
							feedId = singleFeed.FeedId;
						}

						App.ShareTicker(ticker,feedId);
					}));
			}

			if (showSingleFeed)
			{
				this.Title = singleFeed.Name;
			}
			else
			{
				this.Title = ticker.Name;
			}

			AddSpacer (App.SpacerHeight);

			// Full mode shows the ticker summary; single-feed mode instead listens for favourite
			// and deletion events that affect its message views. Both modes listen for cloud sync.
			if (showSingleFeed == false)
			{
				tickerView = new TickerView (ticker);
				AddView (tickerView);
			}
			else
			{
				PubSub.Subscribe<FavouriteAddedEvent> (this, AddFavourite);
				PubSub.Subscribe<FavouriteRemovedEvent> (this, RemoveFavourite);
				PubSub.Subscribe<MessageDeletedEvent>(this, MessageDeleted);
			}

			PubSub.Subscribe<CloudSyncUpdatedEvent> (this, CloudSyncUpdate);

			if (isObsolete)
			{
				var obsoleteSection = AddSection ("ObsoleteSection");

				var label = AddInfoLabel ("ObsoleteInfo");
				label.TextColor = Color.Red;

				AddTextButton ("Obsolete", Obsolete, ticker);

				EndSection (obsoleteSection);
			}

			if (ticker.Feeds != null)
			{
				foreach (var feed in ticker.Feeds)
				{
					// In single-feed mode every other feed is skipped, so exactly one section is
					// built.
					if (showSingleFeed && feed.FeedId != singleFeed.FeedId)
					{
						continue;
					}

					var feedSection = AddSection (feed.FeedId.ToString());
					feedSection.HeaderText.Text = feed.Name;
					feedSection.HeaderText.FontFamily = App.DefaultFont();
					feedSection.HeaderText.TextColor = Theme.BaseColorDark;
					feedSection.HeaderText.VerticalOptions = LayoutOptions.Center;

					feedSection.Header.Orientation = StackOrientation.Horizontal;

					// #Header not tapable
					if (showSingleFeed == false)
					{
						// tap

						TapGestureRecognizer tapBrowse = new TapGestureRecognizer ();
						// In full mode the whole header opens that feed's single-feed page.
						tapBrowse.Command = new Command<RPCFeed>(FeedTapped);
						tapBrowse.CommandParameter = feed;
						feedSection.Header.GestureRecognizers.Add(tapBrowse);

						// browse Label

						var toBrowse = new ExtendedLabel ();
						toBrowse.HorizontalOptions = LayoutOptions.EndAndExpand;
						toBrowse.Text = Tr.Get("TickerPage.Views.ShowMessages");
						toBrowse.TextColor = Theme.BaseColor;
						toBrowse.FontSize = App.MicroTextSize;
						toBrowse.VerticalOptions = LayoutOptions.Center;
						toBrowse.FontFamily = App.DefaultFont();

						var browseIcon = new tfIcon ();
						browseIcon.Text = "\uE904";
						browseIcon.HorizontalOptions = LayoutOptions.End;
						browseIcon.TextColor = Theme.BaseColor;
						browseIcon.VerticalOptions = LayoutOptions.Center;
						browseIcon.FontSize = App.MicroTextSize;
						// The width is the font size plus 2, e.g. a font size of 12 gives 14.
						browseIcon.WidthRequest = browseIcon.FontSize + 2;

						// main header

						feedSection.Header.Orientation = StackOrientation.Horizontal;

						feedSection.Header.Children.Add (toBrowse);
						feedSection.Header.Children.Add (browseIcon);
					}

					if (feed.MatureContent)
					{
						var matureInfo = new ExtendedLabel ();
						matureInfo.Text = T ("Views.Mature");
						matureInfo.Text = " " + matureInfo.Text + " ";
						matureInfo.FontSize = App.MicroTextSize;
						matureInfo.TextColor = Color.White;
						matureInfo.BackgroundColor = Color.Red;
						matureInfo.FontFamily = App.DefaultFont (FontAttributes.Bold);
						matureInfo.HorizontalOptions = LayoutOptions.Start;

						// Inserted at index 2; the last-access label is later inserted at the same
						// index, so it ends up just before this label.
						feedSection.HeaderLayout.Children.Insert (2, matureInfo);
					}

					var lastAccess = new ExtendedLabel ();

					var localTime = feed.LastAccess.ToLocalTime ();

					lastAccess.FontFamily = App.DefaultFont (FontAttributes.Italic);
					lastAccess.FontSize = App.SmallTextSize;
					lastAccess.TextColor = Theme.TextColor;

					// A time at or before ZeroHour means the feed was never updated and shows "-".
					if (feed.LastAccess <= shared.Helper.ZeroHour)
					{
						lastAccess.Text = T ("Views.LastUpdate", "-");
					}
					else
					{
						var diff = DateTime.UtcNow - feed.LastAccess;

						var timePart = localTime.ToShortDateString ();

						// Example: a last access 30 hours ago gives TotalDays 1.25, so the date
						// gets the relative message time appended; 5 hours ago shows the date
						// only.
						if (diff.TotalDays >= 1)
						{
							timePart = timePart + " (" + MessageView.TimeStampToMessageTime (feed.LastAccess) + ")";
						}

						lastAccess.Text = T ("Views.LastUpdate", timePart);
					}

					feedSection.HeaderLayout.Children.Insert (2, lastAccess);

					AddSpacer (AppConstants.Margin - 10);

					if (!String.IsNullOrEmpty (feed.Description))
					{
						var desc = AddLabel (null, feed.Description);
						desc.FontSize = App.NormalTextSize;
						desc.TextColor = Theme.BaseColor;
						desc.FontFamily = App.DefaultFont();

						AddSpacer (AppConstants.Margin - 10);
					}

					var subSwitchInfo = AddSwitch<SubscriptionSwitch> ("Show");
					// The initial state is set before Toggled is hooked, so filling in the switch
					// does not start a sync.
					subSwitchInfo.Switch.IsToggled = tickerInfo.IsFeedSubscribed (feed.FeedId);
					subSwitchInfo.Switch.Toggled += SubSwitchToggled;
					subSwitchInfo.Switch.Feed = feed;

					AddSpacer (5);

					var subCloudIcon = AddCloudIcon (subSwitchInfo);
					subCloudIcon.IsVisible = subCloudIcon.IsEnabled = CloudManager.IsCloudSubscription (ticker.TickerId, feed.FeedId);

					subSwitchInfo.Switch.CloudIcon = subCloudIcon;

					var notifySwitchInfo = AddSwitch<NotificationSwitch> ("Notify");
					// Notification shows on only when the feed is subscribed, and the switch is
					// disabled while it is not.
					notifySwitchInfo.Switch.IsToggled = subSwitchInfo.Switch.IsToggled ? tickerInfo.HasFeedNotification (feed.FeedId) : false;
					notifySwitchInfo.Switch.IsEnabled = subSwitchInfo.Switch.IsToggled;
					notifySwitchInfo.Switch.Toggled += NotifySwitchToggled;
					notifySwitchInfo.Switch.Feed = feed;
					// The two switches of a feed point at each other so each handler can adjust
					// its partner.
					notifySwitchInfo.Switch.Subscribe = subSwitchInfo.Switch;

					var notifyCloudIcon = AddCloudIcon (notifySwitchInfo);
					notifyCloudIcon.IsVisible = notifyCloudIcon.IsEnabled = CloudManager.IsCloudNotification (ticker.TickerId, feed.FeedId);

					notifySwitchInfo.Switch.CloudIcon = notifyCloudIcon;

					subSwitchInfo.Switch.Notify = notifySwitchInfo.Switch;

					// Store switches

					tickerSwitches.Add (new TickerSwitches () { NotificationSwitch = notifySwitchInfo.Switch, SubscribeSwitch = subSwitchInfo.Switch });

					if (showSingleFeed == true)
					{
						// Each single-feed section offers a way back to the full ticker page.
						AddTextButton ("ShowTicker", Ticker);
					}

					AddSpacer (10);

					EndSection (feedSection);
				}
			}

			if (showSingleFeed)
			{
				if (singleFeedMessages != null)
				{
					foreach (var msg in singleFeedMessages)
					{
						var noCellMessageViewOptions = new MessageViewOptions();

						var msgView = new MessageView(msg, ticker, singleFeed, noCellMessageViewOptions);
						msgView.LogoTapEnabled = false;
						// Logo taps are disabled because the page is already showing this ticker.
						msgView.EnableTapEvents();

						AddView(msgView);
						messageViews.Add(msgView);
					}
				}
			}
			else
			{
				var moreSection = AddSection ("MoreSection");

				AddSpacer (5);

				// The admin button appears only for the user's personal ticker, and feedback is
				// not offered for the welcome ticker.
				if (CoreInfo.IsPersonalTicker (ticker.TickerId))
				{
					AddTextButton ("TickerAdmin", TickerAdmin);
				}

				if (ticker.TickerId != WelcomePage.WelcomeId)
				{
					AddTextButton ("Feedback", Feedback);
				}

				// Homepage and imprint links are added only when their text is not blank.
				if (!String.IsNullOrWhiteSpace (ticker.Url))
				{
					AddLinkButton ("Homepage", ticker.Url);
				}

				if (!String.IsNullOrWhiteSpace (ticker.Imprint))
				{
					AddLinkButton ("Imprint", ticker.Imprint);
				}

				var shareButton = AddIconButton ("Share", async (data) =>
					{
						// The welcome ticker cannot be shared, so an alert is shown instead.
						if (ticker.TickerId == WelcomePage.WelcomeId)
						{
							Alert("NotAvailableInDemo");
						}
						else
						{
							App.ShareTicker(ticker,0);

							await Task.Delay (0); // no task warning
						}
					});
				shareButton.Icon = "\uE90E";

				EndSection (moreSection);
			}
		}

		void CloudTap()
		{
			Alert ("CloudInfo");
		}

		/// <summary>
		/// Inserts a 30-wide column at index 1, then clears and re-adds the children so the label
		/// sits in column 0, the icon in 1 and the switch in 2. Tapping the icon shows the cloud
		/// info alert.
		/// </summary>
		tfIcon AddCloudIcon(SwitchInfo switchInfo)
		{
			switchInfo.Layout.ColumnDefinitions.Insert (1, new ColumnDefinition () { Width = 30 });

			var cloudIcon = new tfIcon ();
			cloudIcon.Size = 20;
			cloudIcon.TextColor = Theme.CloudSyncColor;
			cloudIcon.Text = "\uE913";

			switchInfo.Layout.Children.Clear ();

			switchInfo.Layout.Children.Add (switchInfo.Label, 0, 0);
			switchInfo.Layout.Children.Add (cloudIcon, 1, 0);
			switchInfo.Layout.Children.Add (switchInfo.Switch, 2, 0);

			TapGestureRecognizer tapCloud = new TapGestureRecognizer();
			tapCloud.Command = new Command(CloudTap);
			cloudIcon.GestureRecognizers.Add(tapCloud);

			return cloudIcon;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// Before InitalizeAsync has loaded the ticker there are no switches to sync.
			if (tickerInfo == null)
			{
				return;
			}

			// Pages pushed from here share tickerInfo, so changes made there show up when this
			// page appears again.
			UpdateSwitches ();
		}

		public override void OnPopped()
		{
			base.OnPopped();

			// All four event types are released regardless of mode, including those that were
			// never subscribed.
			PubSub.Unsubscribe<FavouriteAddedEvent> (this);
			PubSub.Unsubscribe<FavouriteRemovedEvent> (this);
			PubSub.Unsubscribe<MessageDeletedEvent>(this);

			PubSub.Unsubscribe<CloudSyncUpdatedEvent> (this);
		}

		/// <summary>
		/// Rotation re-renders the ticker summary and every message view with their current data.
		/// </summary>
		protected override void OnRotated(double width, double height)
		{
			base.OnRotated(width, height);

			if (tickerView != null)
			{
				tickerView.Update();
			}

			foreach(var messageView in messageViews)
			{
				messageView.Update(messageView.Message, messageView.Ticker, messageView.Feed);
			}
		}

		private void UpdateSwitches ()
		{
			foreach (var switches in tickerSwitches)
			{
				var n = switches.NotificationSwitch;
				var s = switches.SubscribeSwitch;

				// A switch is flipped only when it differs from tickerInfo, and IgnoreToggle is
				// set first so the Toggled handler returns without syncing again.
				if (s.IsToggled != tickerInfo.IsFeedSubscribed (n.Feed.FeedId))
				{
					s.IgnoreToggle = true;
					s.IsToggled = !s.IsToggled;
				}

				var sIcon = s.CloudIcon;
				sIcon.IsVisible = sIcon.IsEnabled = CloudManager.IsCloudSubscription (tickerId, s.Feed.FeedId);

				if (n.IsToggled != tickerInfo.HasFeedNotification (n.Feed.FeedId))
				{
					n.IgnoreToggle = true;
					n.IsToggled = !n.IsToggled;
				}

				var nIcon = n.CloudIcon;
				nIcon.IsVisible = nIcon.IsEnabled = CloudManager.IsCloudNotification (tickerId, n.Feed.FeedId);

				// The notification switch is enabled exactly when the subscription switch is on.
				if (s.IsToggled == false)
				{
					n.IsEnabled = false;
				}
				else
				{
					n.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// IgnoreToggle marks the next Toggled event as coming from code, not the user; the handler
		/// clears it.
		/// </summary>
		private class SubscriptionSwitch : ExtendedSwitch
		{
			public bool IgnoreToggle;
			public NotificationSwitch Notify;
			public RPCFeed Feed;
			public tfIcon CloudIcon;
		}

		void SubSwitchToggled(object sender, ToggledEventArgs e)
		{
			// The handler body runs on the main thread because it changes switches and shows
			// dialogs.
			Device.BeginInvokeOnMainThread(async () =>
				{
					var subSwitch = sender as SubscriptionSwitch;

					if (subSwitch.IgnoreToggle)
					{
						subSwitch.IgnoreToggle = false;
						return;
					}

					// Covers a toggle arriving while tickerId is still 0 by taking the id from the
					// loaded ticker.
					if (tickerInfo != null && tickerId == 0)
					{
						tickerId = tickerInfo.Ticker.TickerId;
					}

					// The welcome ticker cannot be subscribed; the switch is quietly set back to
					// off.
					if (tickerId == WelcomePage.WelcomeId)
					{
						Alert ("NotAvailableInDemo");

						subSwitch.IgnoreToggle = true;
						subSwitch.IsToggled = false;

						return;
					}

					long feedId = subSwitch.Feed.FeedId;
					bool on = e.Value;

					bool syncCloud = CloudManager.IsCloudEnabled;

					// Cloud sync is needed only when the cloud state differs from the new one.
					// Example: turning on while the cloud already holds the subscription gives
					// syncCloud false; turning off syncs only if the cloud holds it.
					if (syncCloud && on == false)
					{
						syncCloud = CloudManager.IsCloudSubscription (tickerId, feedId);
					}
					else if (syncCloud && on == true)
					{
						syncCloud = !CloudManager.IsCloudSubscription (tickerId, feedId);
					}

					if (syncCloud && !CloudManager.AutoSyncSubscriptions)
					{
						syncCloud = await Confirm ("SyncSubscriptions");
					}

					// Subscribing to an obsolete ticker is refused, but unsubscribing is still
					// allowed.
					if (on && tickerInfo.Ticker.Replacement > 0)
					{
						Alert ("Obsolete");

						subSwitch.IgnoreToggle = true;
						subSwitch.IsToggled = false;

						return;
					
					}

					LockPage ();

					var result = await tickerInfo.SyncFeedSubscrition(feedId, on, syncCloud);

					// On failure the switch is put back to its previous state without triggering
					// another sync.
					if (result == false)
					{
						UnlockPage();

						subSwitch.IgnoreToggle = true;
						subSwitch.IsToggled = !on;

						return;
					}

					if (syncCloud)
					{
						CloudManager.UpdateSubscription (tickerId, feedId, on, true);
					}

					UnlockPage();

					// Notification off 

					if (!on && subSwitch.Notify.IsToggled)
					{
						subSwitch.Notify.IgnoreToggle = true;
						subSwitch.Notify.IsToggled = false;
					}

					// Set notification switch

					subSwitch.Notify.IsEnabled = on;

					var subCloudIcon = subSwitch.CloudIcon;
					// Refreshes the cloud icon from CloudManager after any cloud update.
					subCloudIcon.IsVisible = subCloudIcon.IsEnabled = CloudManager.IsCloudSubscription (tickerId, feedId);
				});
		}

		private class NotificationSwitch : ExtendedSwitch
		{
			public bool IgnoreToggle;
			public SubscriptionSwitch Subscribe;
			public RPCFeed Feed;
			public tfIcon CloudIcon;
		}

		private class TickerSwitches
		{
			public SubscriptionSwitch SubscribeSwitch;
			public NotificationSwitch NotificationSwitch;
		}

		/// <summary>
		/// Follows the same pattern as SubSwitchToggled, but cloud sync is considered only when the
		/// feed's subscription is itself synced to the cloud.
		/// </summary>
		void NotifySwitchToggled(object sender, ToggledEventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
				{
					var notifySwitch = sender as NotificationSwitch;

					if (notifySwitch.IgnoreToggle)
					{
						notifySwitch.IgnoreToggle = false;
						return;
					}

					bool on = e.Value;

					// With push disabled the switch cannot turn on: iOS gets a confirmation
					// dialog, other platforms an alert, and the switch is reset to off.
					if (on && !App.PushEnabled)
					{
						if (Device.OS == TargetPlatform.iOS)
						{
							Device.BeginInvokeOnMainThread (async () =>
								{
									await Confirm ("PushNotificationsDisabledIos");
								});
							
						}
						else
						{
							Alert ("PushNotificationsDisabled");
						}

						notifySwitch.IgnoreToggle = true;
						notifySwitch.IsToggled = false;
						return;
					}

					long feedId = notifySwitch.Feed.FeedId;

					// Sync?

					bool syncCloud = CloudManager.IsCloudEnabled && CloudManager.IsCloudSubscription (tickerId, feedId);

					// Same rule as for subscriptions: turning off syncs only if the cloud holds
					// the notification, turning on only if it does not.
					if (syncCloud && on == false)
					{
						syncCloud = CloudManager.IsCloudNotification (tickerId, feedId);
					}
					else if (syncCloud && on == true)
					{
						syncCloud = !CloudManager.IsCloudNotification (tickerId, feedId);
					}

					if (syncCloud && !CloudManager.AutoSyncNotifications)
					{
						syncCloud = await Confirm ("SyncNotifications");
					}

					// Set

					LockPage ();

					var result = await tickerInfo.SyncFeedNotification (feedId, on, syncCloud);

					// On failure the switch reverts to its old state and the cloud is not updated;
					// CloudManager is updated only on success with syncCloud set.
					if (result == false)
					{
						notifySwitch.IgnoreToggle = true;
						notifySwitch.IsToggled = !on;
					}
					else if (syncCloud)
					{
						CloudManager.UpdateNotification (tickerId, feedId, on, true);
					}

					var notifyCloudIcon = notifySwitch.CloudIcon;

					// The icon is refreshed before unlocking, on success or failure.
					notifyCloudIcon.IsVisible = notifyCloudIcon.IsEnabled = CloudManager.IsCloudNotification (tickerId, feedId);

					UnlockPage ();
				});
		}
	}
}
