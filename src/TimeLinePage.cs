using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace telvelio
{
	using shared.RPC;
	using system;

	class TimeLinePage : BaseContentPage
	{
		public static TimeLinePage Instance { get; private set; }

		ListViewLayout<TimeLineMessageViewItem, TimeLineMessageViewCell> listViewLayout;
		ObservableCollectionFast<TimeLineMessageViewItem> messageList;

		TimeLine timeLine;
		bool timeLineInit = false;
		readonly object timeLineLock = new object();
		Image adBackground;
		int adRecurrence = 8;
		bool querying = false;

		public TimeLinePage()
			: base("MessagesPage")
		{
			Instance = this;

			if (Device.OS == TargetPlatform.Windows)
			{
				var toolbarItem = new ToolbarItem(T("Refresh"), "icons/ic_refresh.png", async () => 
				{
					await QueryLatestMessages(true);
				}, ToolbarItemOrder.Default, 0);
				ToolbarItems.Add(toolbarItem);
			}			

			if (Device.OS == TargetPlatform.Android)
			{
                string text = App.ShowToolbarText ? T("Up") : null;
                string icon = App.ShowToolbarIcon ? "icons/ic_arrow_drop_up_white.png" : null;

				ToolbarItem toolbarItem = new ToolbarItem(text, icon, () => 
				{
					ScrollToTop();
				}, ToolbarItemOrder.Default, 0);
				ToolbarItems.Add(toolbarItem);
			}

            if (Device.OS != TargetPlatform.iOS)
			{
				string text = App.ShowToolbarText ? Tr.Get("TrendPage.Title") : null;
				string icon = App.ShowToolbarIcon ? "icons/ic_trending.png" : null;

				ToolbarItem toolbarItem = new ToolbarItem(text, icon, async () => 
				{
					await App.Instance.SwitchToTrending();
				}, ToolbarItemOrder.Default, 0);
				ToolbarItems.Add(toolbarItem);
			}

			if (Device.OS == TargetPlatform.iOS)
			{
				string text = App.ShowToolbarText ? Tr.Get("TickerListPage.MenuTitle") : null;
				string icon = App.ShowToolbarIcon ? "icons/ic_apps.png" : null;

				ToolbarItem toolbarItem = new ToolbarItem(text, icon, async () => 
				{
					await Navigation.PushAsync(new SubscribedTickersPage());
				}, ToolbarItemOrder.Default, 0);
				ToolbarItems.Add(toolbarItem);
			}

			adBackground = new Image();
			AbsoluteLayout.SetLayoutFlags(adBackground, AbsoluteLayoutFlags.SizeProportional);
			AbsoluteLayout.SetLayoutBounds(adBackground, new Rectangle(0, 0, 1, 1));
			adBackground.Aspect = Aspect.AspectFit;
			Absolute.Children.Add(adBackground);

			listViewLayout = new ListViewLayout<TimeLineMessageViewItem, TimeLineMessageViewCell>(this, Absolute, true);
			listViewLayout.ListView.Refreshing += async (sender, e) => 
			{
				await QueryLatestMessages(false);
			};
			listViewLayout.ListView.ItemTemplate = new TimeLineTemplateSelector();

			if (Device.OS == TargetPlatform.Windows)
			{
				listViewLayout.ListView.IsPullToRefreshEnabled = false;
			}

			PubSub.Subscribe<FavouriteAddedEvent>(this, FavouriteAdded);
			PubSub.Subscribe<FavouriteRemovedEvent>(this, FavouriteRemoved);
            PubSub.Subscribe<MessageDeletedEvent>(this, MessageDeleted);
            PubSub.Subscribe<MarkAsReadEvent>(this, MarkAsRead);

			messageList = listViewLayout.Items;

			IsActive = false;

			done = true;
		}

		class TimeLineTemplateSelector : DataTemplateSelector
		{
			readonly DataTemplate messageTemplate;
			readonly DataTemplate loaderTemplate;
			readonly DataTemplate trendTemplate;
			readonly DataTemplate advertisingTemplate;

			public TimeLineTemplateSelector()
			{
				messageTemplate = new DataTemplate(typeof(TimeLineMessageViewCell));
				loaderTemplate = new DataTemplate(typeof(TimeLineLoaderCell));
				trendTemplate = new DataTemplate(typeof(TimeLineTrendMessageViewCell));
				advertisingTemplate = new DataTemplate(typeof(AdvertisingCell<TimeLineMessageViewItem>));
			}

			protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
			{
				if (item == null)
					return null;

				var messageItem = item as TimeLineMessageViewItem;
				if (messageItem.Type == TimeLineMessageViewItem.ItemType.Message)
					return this.messageTemplate;

				if (messageItem.Type == TimeLineMessageViewItem.ItemType.Loader)
					return this.loaderTemplate;

				if (messageItem.Type == TimeLineMessageViewItem.ItemType.Trend)
					return this.trendTemplate;

				if (messageItem.Type == TimeLineMessageViewItem.ItemType.Advertisement)
					return this.advertisingTemplate;

				throw new Exception("TimeLineTemplateSelector.OnSelectTemplate failed");
			}
		}

		public void LoaderTapped(LoaderInfo loaderInfo)
		{
			Device.BeginInvokeOnMainThread(async () => 
			{
				await QueryOlderMessages(loaderInfo);
			});
		}

		public void ScrollToTop()
		{
			listViewLayout.ScrollToTop();
		}

		public void Reset()
		{
			listViewLayout.Reset();
		}

		public void UpdateAd(Color color, byte[] imageData, int adRecurrence)
		{
			this.adRecurrence = Math.Max(adRecurrence, 8);

			adBackground.BackgroundColor = color;
			try
			{
				adBackground.Source = null;
			}
			catch
			{
			}

			if (imageData != null && imageData.Length > 0)
			{
				adBackground.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageData));
			}
		}

		async Task Write(object data)
		{
			List<RPCTickerEx> tickerList = await App.Instance.GetPersonalTickerList();
			if (tickerList == null || tickerList.Count == 0)
			{
				Alert("NoTickersFound");
				return;
			}

			await Navigation.PushAsync(new SendMessagePage(tickerList));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				bool showCreate = true;
				bool showMarkAsRead = true;

				if (TickersPage.IsLoggedIn() && CoreInfo.Settings.TimelineShowSendMessage)
				{
					showCreate = false;
					var createTBI = GetToolbarItem("create");
					if (createTBI == null)
					{
						string text = App.ShowToolbarText ? Tr.Get("TickersPage.Views.WriteMessage") : null;
						string icon = App.ShowToolbarIcon ? "icons/ic_create.png" : null;

						var toolbarItem = new ExtendedToolbarItem(text, icon, async () => 
						{
							await Write(null);
						}, ToolbarItemOrder.Default, 0);

						toolbarItem.Tag = "create";
						ToolbarItems.Add(toolbarItem);
					}
				}

				if (CoreInfo.Settings.TimelineEnableMarkAsRead)
				{
					showMarkAsRead = false;
					var markAsReadTBI = GetToolbarItem("markasread");
					if (markAsReadTBI == null)
					{
						string text = App.ShowToolbarText ? T("MarkAsRead") : null;
						string icon = App.ShowToolbarIcon ? "icons/ic_markread.png" : null;

						var toolbarItem = new ExtendedToolbarItem(text, icon, async () => 
						{
							long latest = long.MaxValue;
							for (int i = 0; i < messageList.Count; i++)
							{
								var item = messageList[i];
								if (item.Type == TimeLineMessageViewItem.ItemType.Message)
								{
									if (item.Message != null)
									{
										latest = item.Message.MessageId;
										break;
									}
								}
							}
							MarkAsReadManager.MarkAllAsRead(latest);
							await PubSub.PublishAsync(new MarkAsReadEvent { MessageId = -1 });
						}, ToolbarItemOrder.Default, 0);

						toolbarItem.Tag = "markasread";
						ToolbarItems.Add(toolbarItem);
					}
				}

				if (showCreate)
				{
					var createTBI = GetToolbarItem("create");
					if (createTBI != null)
					{
						ToolbarItems.Remove(createTBI);
					}
				}

				if (showMarkAsRead)
				{
					var markAsReadTBI = GetToolbarItem("markasread");
					if (markAsReadTBI != null)
					{
						ToolbarItems.Remove(markAsReadTBI);
					}
				}
			}
			catch
			{
				return;
			}
		}

		void FavouriteAdded(FavouriteAddedEvent fav)
		{
			for (int i = 0; i < messageList.Count; i++)
			{
				var item = messageList[i];
				var message = item.Message;
				if (message != null)
				{
					if (message.MessageId == fav.MessageId)
					{
						item.UpdateEvent = fav;
					}
				}
			}
		}

		void FavouriteRemoved(FavouriteRemovedEvent fav)
		{
			for (int i = 0; i < messageList.Count; i++)
			{
				var item = messageList[i];
				var message = item.Message;
				if (message != null)
				{
					if (message.MessageId == fav.MessageId)
					{
						item.UpdateEvent = fav;
					}
				}
			}
		}

		void MessageDeleted(MessageDeletedEvent del)
		{
            try
            {
                var messageId = del.Message.MessageId;
                for (int i = 0; i < messageList.Count; i++)
                {
                    var message = messageList[i].Message;
                    if (message != null && message.MessageId == messageId)
                    {
                        messageList.RemoveAt(i, true);
                        break;
                    }
                }
            }
            catch 
            {
            }
		}

        void MarkAsRead(MarkAsReadEvent mark)
		{
            if (mark.MessageId == -1)
            {
                for (int i = 0; i < messageList.Count; i++)
                {
                    var item = messageList[i];
                    if (item.Type == TimeLineMessageViewItem.ItemType.Message)
                    {
                        item.UpdateEvent = mark;
                    }
                }
            }
		}

        protected override async Task InitalizeAsync()
		{
			timeLine = await TimeLine.LoadTimeLine("TimeLineSegments.lst", 50);

			PresentSavedMessages();

			if (messageList.Count <= 10)
			{
				var ticker = WelcomePage.WelcomeTicker;
				var message = WelcomePage.WelcomeMessage;
				messageList.Add(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Message, message, ticker));
			}

			var device = CoreInfo.GetDevice();
			if (device.DeviceId == 0)
			{
				timeLineInit = true;
				return;
			}

            await QueryLatestMessages(true);

			await CheckLaunchInfo();

			timeLineInit = true;
		}

		public override void ThemeChanged()
		{
			base.ThemeChanged();

			listViewLayout.Reset();
		}

		public double MeasureLabelHeight(Label label, double width)
		{
			try
			{
				var testLabel = new ExtendedLabel 
				{ 
					FormattedText = label.FormattedText,
					WidthRequest = width,
					Text = label.Text,
					FontSize = label.FontSize,
				};
				Absolute.Children.Add(testLabel, new Point(-width, 0));
				Absolute.Children.Remove(testLabel);
				return testLabel.Height;
			}
			catch
			{
			}
            return 450;
		}

		public TimeLineMessageViewItem FindMessageItem(int timekey, long messageid)
		{
			var index = timeLine.Segments.BinarySearch(new TimeLineSegment(timekey));
			if (index >= 0)
			{
				var segment = timeLine.Segments[index];
				var messageItems = segment.MessageItems;
				for (int i = 0; i < messageItems.Count; i++)
				{
					var item = messageItems[i];
					if (item.Message.MessageId == messageid)
					{
						return item;
					}
				}
			}
			return null;
		}
		public TimeLineMessageViewItem FindMessageItemByExternalId(int timekey, long externalId)
		{
			var index = timeLine.Segments.BinarySearch(new TimeLineSegment(timekey));
			if (index >= 0)
			{
				var segment = timeLine.Segments[index];
				var messageItems = segment.MessageItems;
				for (int i = 0; i < messageItems.Count; i++)
				{
					var item = messageItems[i];
					if (item.Message.ExternalId == externalId)
					{
						return item;
					}
				}
			}
			return null;
		}
		public TimeLineMessageViewItem FindMessageItem(RPCMessage message)
		{
			return FindMessageItem(message.TimeKey, message.MessageId);
		}
		public async Task CheckLaunchInfo(bool runQuery = false)
		{
			if (CoreInfo.Settings.AppReady)
			{
				var pushInfo = App.LaunchPushInfo;
				var schemeInfo = App.LaunchSchemeInfo;
				if (pushInfo != null || schemeInfo != null)
				{
					App.LaunchPushInfo = null;
					App.LaunchSchemeInfo = null;

					if (pushInfo != null)
					{
                        await App.Instance.SwitchToTimeLine(true);

                        var item = FindMessageItem(pushInfo.TimeKey, pushInfo.MessageId);
						if (item != null)
						{
							Device.StartTimer(TimeSpan.FromMilliseconds(50), () => 
							{
								listViewLayout.ListView.ScrollTo(item, ScrollToPosition.Start, false);
								return false;
							});
						}
						else
						{
							// try query and retry
							if (runQuery)
							{
								App.LaunchPushInfo = pushInfo;
								App.LaunchSchemeInfo = schemeInfo;
								QueryAndCheckLaunchInfo();
								return;
							}
							else
							{
								await ShowMessage(pushInfo.MessageId, pushInfo.TimeKey, pushInfo.FeedId, pushInfo.TickerId, null);
							}
						}
					}

					if (schemeInfo != null)
					{
						await App.Instance.SwitchToTimeLine(true);

						if (!string.IsNullOrEmpty(schemeInfo.TickerIdentifier) || schemeInfo.TickerId > 0)
						{
							await App.Instance.PopAllModal();

							if (schemeInfo.TickerId > 0)
							{
								await App.Instance.CurrentPage.Navigation.PushAsync(new TickerPage(schemeInfo.TickerId, 0, schemeInfo.FeedId));
							}
							else
							{
								await App.Instance.CurrentPage.Navigation.PushAsync(new TickerPage(schemeInfo.TickerIdentifier, schemeInfo.FeedId));
							}
						}
						else if (schemeInfo.ExternalMessageId > 0)
						{
							await ShowMessage(schemeInfo.ExternalMessageId, 0, 0, 0, null);
						}

						schemeInfo = null;
					}
				}
			}
		}
		async Task ShowMessage(long messageId, int timeKey, long feedId, long tickerId, RPCMessage message)
		{
			if (message != null)
			{
				await Navigation.PushAsync(new MessagePage(message));
			}
			else if (messageId > 0)
			{
				await Navigation.PushAsync(new MessagePage(messageId, timeKey, feedId, tickerId));
			}
			else
			{
				Notification("MessageQueryFailed");
			}
		}

		public void QueryAndCheckLaunchInfo(bool reRunQuery = false)
		{
			if (!CoreInfo.Settings.AppReady)
				return;

			if (!timeLineInit)
				return;

			if (!IsActive)
				return;

			var pushInfo = App.LaunchPushInfo;
			var schemeInfo = App.LaunchSchemeInfo;
			if (pushInfo == null && schemeInfo == null)
				return;

			Device.BeginInvokeOnMainThread(async () => 
			{
				await QueryLatestMessages(true);
				if (!querying)
				{
					await CheckLaunchInfo(reRunQuery);
				}
			});
		}

		public bool IsActive { get; private set; }

		public void Save()
		{
			if (!querying)
			{
				querying = true;

				if (timeLine != null)
				{
					timeLine.Save();
				}

				querying = false;
			}
		}

		public void OnSleep()
		{
			IsActive = false;

			Save();
		}

		public void QueryForNewMessages()
		{
			if (!timeLineInit)
				return;

			if (!TickerManager.HasSubscriptions)
			{
				Device.BeginInvokeOnMainThread(async () => 
				{
					await CheckLaunchInfo();
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(async () => 
				{
					if (App.LaunchPushInfo != null || App.LaunchSchemeInfo != null)
					{
						await App.Instance.SwitchToTimeLine(true);
					}
					await QueryLatestMessages(true);
					if (!querying)
					{
						await CheckLaunchInfo();
					}
				});
			}
		}

		public void OnResume()
		{
			IsActive = true;

			QueryForNewMessages();
		}

		bool UpdateTimeLine(RPCTimeLineGetMessagesResponse response)
		{
			bool added = false;

			lock (timeLineLock)
			{
				if (response.HasResult())
				{
					response.Result.TimeLines.Sort();
					for (int i = 0; i < response.Result.TimeLines.Count; i++)
					{
						var item = response.Result.TimeLines[i];

						var index = timeLine.Segments.BinarySearch(new TimeLineSegment(item.TimeKey));
						TimeLineSegment segment = null;
						if (index >= 0)
						{
							segment = timeLine.Segments[index];
							segment.Completed = item.Complete;
						}
						else
						{
							segment = TimeLineSegment.NewActiveSegment(item.TimeKey);
							segment.Completed = item.Complete;
							timeLine.Segments.Add(segment);
							timeLine.Segments.Sort();
						}

						if (!segment.Completed)
							segment.MessageId = response.Result.MessageId;

						for (int j = 0; j < item.Messages.Count; j++)
						{
							var message = item.Messages[j];
							var ticker = TickerManager.GetTickerInfo(message.TickerId, message.TickerRevision);
							if (ticker != null && ticker.Ticker != null)
							{
								if (segment.AddMessageItem(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Message, message, ticker.Ticker)))
								{
									added = true;
								}
							}
							else
							{
								if (segment.AddMessageItem(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Message, message, new RPCTickerWrapper(message.TickerId))))
								{
									added = true;
								}
							}

							segment.MessageId = Math.Max(segment.MessageId, message.MessageId);
						}

						segment.SortMessageItems();
					}
				}
			}

			return added;
		}

		Task<bool> UpdateTimeLineAsync(RPCTimeLineGetMessagesResponse response)
		{
			return Task.Run(() => 
			{
				return UpdateTimeLine(response);
			});
		}

		void PresentSavedMessages()
		{
			var items = new List<TimeLineMessageViewItem>();
			TimeLineSegment lastSegment = null;
			for (int i = 0; i < timeLine.Segments.Count; i++)
			{
				LoaderInfo loader = null;

				var segment = timeLine.Segments[i];
				if (segment.Active)
				{
					if (i > 0 && !segment.Completed)
					{
						loader = new LoaderInfo { StartTimeKey = segment.TimeKey, EndTimeKey = segment.TimeKey };
					}
					if (lastSegment != null)
					{
						int offset = RPCMessage.CalculateOffset(segment.TimeKey, lastSegment.TimeKey);
						if (offset != 1)
						{
							if (loader != null)
							{
								loader.StartTimeKey = Math.Max(loader.StartTimeKey, RPCMessage.ChangeTimeKey(lastSegment.TimeKey, -1));
								loader.EndTimeKey = Math.Min(loader.EndTimeKey, segment.TimeKey);
							}
							else
							{
								loader = new LoaderInfo { StartTimeKey = RPCMessage.ChangeTimeKey(lastSegment.TimeKey, -1), EndTimeKey = segment.TimeKey };
							}
						}
					}
				}
				else
				{
					if (lastSegment != null)
					{
						int timeKey = lastSegment.TimeKey;
						loader = new LoaderInfo { StartTimeKey = timeKey, EndTimeKey = RPCMessage.ChangeTimeKey(timeKey, -16) };
					}
				}

				var item = items.LastOrDefault();
				if (item != null && item.LoaderInfo != null && loader != null)
				{
					item.LoaderInfo.EndTimeKey = loader.EndTimeKey;
				}
				else if (loader != null)
				{
					items.Add(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Loader) { LoaderInfo = loader });
				}

				if (!segment.Active)
				{
					break;
				}

				if (segment.MessageItemsCount > 0)
				{
					items.AddRange(segment.MessageItems);
				}

				lastSegment = segment;
			}

			if (items.Count > 0)
			{
				try
				{
#if !SHOW_INFO
	                if (adRecurrence > 0)
	                {
	                    var index = 0;
	                    while (true)
	                    {
	                        if (items[index].Type == TimeLineMessageViewItem.ItemType.Message)
	                        {
	                            items[index].SkipSeparatorLine = true;
	                            items.Insert(index + 1, new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Advertisement));
	                        }
	                        index += (adRecurrence - 1);
	                        if (index >= items.Count - 3)
	                        {
	                            break;
	                        }
	                    }
	                }
#endif
				}
				catch
				{
				}

				messageList.AddRange(items, true);
			}
		}

		bool ShouldQueryTrendData()
		{
			var rate = CoreInfo.Settings.TimelineTrendingRate;
			if (rate <= 0)
				return false;

			var diff = DateTime.UtcNow - CoreInfo.Settings.LastTrendExcerptUpdate;
			return diff.TotalHours >= rate;
		}

		void PresentLatestMessages(RPCTrendDataResult trendDataResult)
		{
			var first = messageList.FirstOrDefault();

			long latestMessageId = 0;
			RPCMessage latestMessage = null;
			TimeLineSegment latestSegment = null;
		
			for (int i = 0; i < messageList.Count; i++)
			{
				var item = messageList[i];
				if (item.Type == TimeLineMessageViewItem.ItemType.Message)
				{
					latestMessageId = item.Message.MessageId;
					latestMessage = item.Message;
					foreach (var s in timeLine.Segments)
					{
						if (latestMessage.TimeKey == s.TimeKey)
						{
							latestSegment = s;
							break;
						}
					}
					break;
				}
			}

			var items = new List<TimeLineMessageViewItem>();

			for (int i = 0; i < timeLine.Segments.Count; i++)
			{
				var segment = timeLine.Segments[i];
				if (!segment.Active)
					break;

				foreach (var item in segment.MessageItems)
				{
					if (item.Message.MessageId <= latestMessageId)
						break;

					items.Add(item);
				}
			}

			if (items.Count > 0)
			{
				var newLatestMessage = items.Last().Message;
				if (latestMessage != null && latestSegment != null)
				{
					int offset = RPCMessage.CalculateOffset(latestMessage.TimeKey, newLatestMessage.TimeKey);
					if ((offset == 1 && !latestSegment.Completed) || offset > 1)
					{
						int timeKey = latestMessage.TimeKey;
						if (latestSegment.Completed)
						{
							timeKey = RPCMessage.ChangeTimeKey(timeKey, 1);
						}
						var loader = new LoaderInfo { StartTimeKey = RPCMessage.ChangeTimeKey(newLatestMessage.TimeKey, -1), EndTimeKey = timeKey };
						if (first != null && first.Type == TimeLineMessageViewItem.ItemType.Loader && first.LoaderInfo != null)
						{
							first.LoaderInfo.StartTimeKey = Math.Max(loader.StartTimeKey, first.LoaderInfo.StartTimeKey);
							first.LoaderInfo.EndTimeKey = Math.Min(loader.EndTimeKey, first.LoaderInfo.EndTimeKey);
						}
						else
						{
							items.Add(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Loader) { LoaderInfo = loader });
						}
					}
				}

				try
				{
					var rate = CoreInfo.Settings.TimelineTrendingRate;
					if (rate > 0)
					{
						TimeSpan diff = DateTime.UtcNow - CoreInfo.Settings.LastTrendExcerptUpdate;
						bool show = false;
						if (diff.TotalHours >= 20)
						{
							show = true;
						}
						else if (diff.TotalHours >= rate)
						{
							int count = items.Count;
							for (int i = 0; i < messageList.Count; i++)
							{
								var m = messageList[i];
								if (m.Type == TimeLineMessageViewItem.ItemType.Trend)
								{
									break;
								}

								if (++count >= 10)
								{
									show = true;
									break;
								}
							}
						}

						if (show && trendDataResult != null && trendDataResult.TrendData != null && trendDataResult.TrendData.Count > 0)
						{
							if (items.Count > 1)
							{
								foreach (var t in trendDataResult.TrendData)
								{
									items.Add(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Trend, t.Message, t.Ticker));
								}
								CoreInfo.Settings.LastTrendExcerptUpdate = DateTime.UtcNow;
								App.SaveSettings();
							}
						}
					}
				}
				catch
				{
				}

#if !SHOW_INFO
	            try
	            {
	                int recurrenceCount = 0;
	                for (int i = 0; i < items.Count; i++)
	                {
	                    var item = items[i];
	                    if (item.Type == TimeLineMessageViewItem.ItemType.Message)
	                    {
	                        ++recurrenceCount;
	                    }
	                    else if (item.Type == TimeLineMessageViewItem.ItemType.Trend)
	                    {
	                        ++recurrenceCount;
	                    }
	                    else if (item.Type == TimeLineMessageViewItem.ItemType.Advertisement)
	                    {
	                        break;
	                    }
	                    if (recurrenceCount > adRecurrence)
	                    {
	                        break;
	                    }
	                }
	                if (recurrenceCount < adRecurrence)
	                {
	                    for (int i = 0; i < messageList.Count; i++)
	                    {
	                        var item = messageList[i];
	                        if (item.Type == TimeLineMessageViewItem.ItemType.Message)
	                        {
	                            ++recurrenceCount;
	                        }
	                        else if (item.Type == TimeLineMessageViewItem.ItemType.Trend)
	                        {
	                            ++recurrenceCount;
	                        }
	                        else if (item.Type == TimeLineMessageViewItem.ItemType.Advertisement)
	                        {
	                            break;
	                        }
	                        if (recurrenceCount > adRecurrence)
	                        {
	                            break;
	                        }
	                    }
	                }
	                if (recurrenceCount >= adRecurrence && adRecurrence > 0)
	                {
	                    var index = 0;
	                    adRecurrence = Math.Max(2, adRecurrence);
	                    while (true)
	                    {
	                        try
	                        {
	                            if (items[index].Type == TimeLineMessageViewItem.ItemType.Message)
	                            {
	                                items[index].SkipSeparatorLine = true;
	                                items.Insert(index + 1, new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Advertisement));
	                                index += (adRecurrence - 1);
	                            }
	                            else
	                            {
	                                ++index;
	                            }
	                            if (index >= items.Count - 3)
	                            {
	                                break;
	                            }
	                        }
	                        catch
	                        {
	                        }
	                    }
	                }
	            }
	            catch
	            {
	            }
#endif
				messageList.AddRangeAtIndex(items, 0);
			}
		}

		async Task QueryLatestMessages(bool showIndicator)
		{
			if (CoreInfo.Settings.AppReady && CoreInfo.IsRegistered && TickerManager.HasSubscriptions)
			{
				if (querying)
				{
					if (listViewLayout.ListView.IsRefreshing)
						listViewLayout.ListView.EndRefresh();
					return;
				}

				querying = true;
				Loading = showIndicator;
				if (listViewLayout.ListView.IsRefreshing)
					listViewLayout.ListView.EndRefresh();

				var timeKey = 0;
				var messageId = 0L;
				lock (timeLineLock)
				{
					if (timeLine.Segments.Count == 0)
					{
						timeKey = RPCMessage.CalculateTimeKey(shared.Helper.UnixTimeStampUtcNow);
						messageId = 0;
					}
					else
					{
						var segment = timeLine.Segments[0];
						timeKey = segment.TimeKey;
						messageId = segment.MessageId;
					}
				}

				var request = new RPCTimeLineGetMessagesRequest();
				request.LanguageCode = String.Empty;
				request.Device = CoreInfo.GetDevice();
				request.TimeKey = timeKey;
				request.LatestMessageId = messageId;
				request.Older = false;
				request.AnnoucementReceiver = CoreInfo.GetUserId(0);

				var response = await Post<RPCTimeLineGetMessagesResponse>(request);

				RPCTrendDataResult trendDataResult = null;
				var added = false;

				if (await UpdateTimeLineAsync(response))
				{
					LockPage(false);

					if (ShouldQueryTrendData())
					{
						var client = new system.Client();
						var url = system.Resolver.Current.ResolveTrendUri(App.RegionCode(), response.CurrentTrendTimeKey, true);
						var trendDataResponse = await client.Get<RPCTrendDataResponse>(url);
						trendDataResult = trendDataResponse.Result;
					}
					Notification("NewMessages");
					added = true;
					listViewLayout.KeepScrollPosition();
				}

				PresentLatestMessages(trendDataResult);

				if (added)
				{
					UnlockPage();
				}

				Loading = false;
				querying = false;
			}
			else
			{
				if (listViewLayout.ListView.IsRefreshing)
					listViewLayout.ListView.EndRefresh();
			}
		}

		void PresentOlderMessages(TimeLineMessageViewItem loader, int loaderIndex)
		{
			var firstMessageId = long.MaxValue;
			for (int i = loaderIndex; i >= 0; i--)
			{
				var item = messageList[i];
				if (item.Type == TimeLineMessageViewItem.ItemType.Message)
				{
					firstMessageId = item.Message.MessageId;
					break;
				}
			}

			var lastMessageId = 0L;
			for (int i = loaderIndex; i < messageList.Count; i++)
			{
				var item = messageList[i];
				if (item.Type == TimeLineMessageViewItem.ItemType.Message)
				{
					lastMessageId = item.Message.MessageId;
					break;
				}
			}

			var items = new List<TimeLineMessageViewItem>();

			var index = timeLine.Segments.BinarySearch(new TimeLineSegment(loader.LoaderInfo.StartTimeKey));
			TimeLineSegment lastSegment = null;
			if (index >= 0)
			{
				for (int i = index; i < timeLine.Segments.Count; i++)
				{
					var segment = timeLine.Segments[i];
					if (lastSegment != null)
					{
						int offset = RPCMessage.CalculateOffset(segment.TimeKey, lastSegment.TimeKey);
						if (offset != 1)
						{
							break;
						}
					}
					if (!segment.Active)
					{
						break;
					}

					bool reachedLast = false;
					var messageItems = segment.MessageItems;
					for (int j = 0; j < messageItems.Count; j++)
					{
						var item = messageItems[j];
						var messageId = item.Message.MessageId;
						if (messageId <= lastMessageId)
						{
							reachedLast = true;
							break;
						}

						if (messageId < firstMessageId)
						{
							items.Add(item);
						}
					}
					if (reachedLast)
					{
						break;
					}
					lastSegment = segment;

					if (items.Count > 300)
					{
						break;
					}
				}
			}

			bool hideSeparator = items.Count == 0;

			messageList.RemoveAt(loaderIndex, hideSeparator);

			if (items.Count > 0)
			{
				var oldest = items.Last();
				var message = oldest.Message;
				var l = loader.LoaderInfo;
				var newTimeKey = RPCMessage.ChangeTimeKey(message.TimeKey, -1);
				int offset = RPCMessage.CalculateOffset(l.EndTimeKey, newTimeKey);
				if (offset >= 0)
				{
					l.StartTimeKey = newTimeKey;
					items.Add(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Loader) { LoaderInfo = l });
				}

				items[0].SkipSeparatorLine = true;
				items.Insert(1, new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Advertisement));
			}
			else if (lastSegment != null)
			{
				var l = loader.LoaderInfo;
				var timeKey = RPCMessage.ChangeTimeKey(lastSegment.TimeKey, -1);
				l.StartTimeKey = timeKey;
				l.EndTimeKey = RPCMessage.ChangeTimeKey(timeKey, -16);
				items.Add(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Loader) { LoaderInfo = l });
			}

			if (items.Count > 0)
			{
				messageList.AddRangeAtIndex(items, loaderIndex);
			}
		}

		async Task QueryOlderMessages(LoaderInfo loaderInfo)
		{
			if (!querying)
			{
				querying = true;

				LockPage(true);

				var loaderIndex = 0;
				TimeLineMessageViewItem loaderItem = null;
				for (int i = 0; i < messageList.Count; i++)
				{
					var item = messageList[i];
					if (item.Type == TimeLineMessageViewItem.ItemType.Loader)
					{
						if (ReferenceEquals(item.LoaderInfo, loaderInfo))
						{
							loaderIndex = i;
							loaderItem = item;
							break;
						}
					}
				}

				if (loaderItem != null)
				{
					var timeKey = loaderInfo.StartTimeKey;
					while (timeKey >= loaderInfo.EndTimeKey)
					{
						TimeLineSegment segment = null;
						var index = timeLine.Segments.BinarySearch(new TimeLineSegment(timeKey));
						if (index >= 0)
						{
							segment = timeLine.Segments[index];
							if (segment.Completed)
							{
								if (segment.Active || segment.LoadMessages())
								{ 
									timeKey = RPCMessage.ChangeTimeKey(timeKey, -1);
								}
								else
								{
									break;
								}
							}
							else
							{
								break;
							}
						}
						else
						{
							break;
						}
					}

					if (timeKey >= loaderInfo.EndTimeKey)
					{
						var request = new RPCTimeLineGetMessagesRequest();
						request.Device = CoreInfo.GetDevice();
						request.TimeKey = timeKey;
						request.LatestMessageId = loaderInfo.EndTimeKey;
						request.Older = true;
						request.AnnoucementReceiver = CoreInfo.GetUserId(0);

						var response = await Post<RPCTimeLineGetMessagesResponse>(request);
						await UpdateTimeLineAsync(response);
					}

					PresentOlderMessages(loaderItem, loaderIndex);
				}

				UnlockPage();

				querying = false;
			}
		}

	}
}
