using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using telvelio.shared;
using telvelio.shared.RPC;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;

namespace telvelio
{
  // app feature to swap between advertising and message cells in trending

  class TrendTemplateSelector : DataTemplateSelector
  {
    readonly DataTemplate spacerTemplate;
    readonly DataTemplate messageTemplate;

    public TrendTemplateSelector ()
    {
      spacerTemplate = new DataTemplate (typeof(SpacerCell));
      messageTemplate = new DataTemplate (typeof(TrendMessageCell));
    }

    protected override DataTemplate OnSelectTemplate (object item, BindableObject container)
    {
      var trendItem = item as TrendItem;
      if (item == null) {
        return null;
      }
      if (trendItem.TrendType == TrendType.Advertising) {
        return spacerTemplate;
      } else {
        return messageTemplate;
      }
    }
  }

  class TrendItem : MessageViewItemGeneric<TrendItem>
  {
    public override TrendItem Item{ get{ return this;} }
    public TrendItem (TrendType trendType)
    {
      TrendType = trendType;
      
    }
    public TrendItem (TrendType trendType, RPCMessage message, RPCTicker ticker, RPCFeed feed)
    {
      TrendType = trendType;
      Message = message;
      Ticker = ticker;
      Feed = feed;
    }

    public TrendType TrendType { get; private set; }
    public int TimeKey;
  }

  class AdvertisingCell<T> : GenericViewCell<T> where T : IGenericListViewItem<T> 
  {
    StackLayout layout;
    StackLayout tickerLink;
    public AdvertisingCell () 
    {
    }

    protected override void ItemChanged (T item)
    {
      // The layout is built once per cell and reused when the cell is recycled for another item.
      if(View == null)
      {
        // create layout: the ticker link will always be present but may be hidden
        layout = new StackLayout
        {
          VerticalOptions = LayoutOptions.FillAndExpand,
          HorizontalOptions = LayoutOptions.FillAndExpand,
        };
          
        tickerLink = new StackLayout{
          BackgroundColor = Theme.BaseColor,
          VerticalOptions = LayoutOptions.EndAndExpand,
          HorizontalOptions = LayoutOptions.EndAndExpand,
          Padding = new Thickness(8, 2, 4, 2),
          Orientation = StackOrientation.Horizontal,
          Spacing = 5,
        };
          
        var text = new ExtendedLabel { FontSize = 22, TextColor = Theme.DefaultNavigationColor, Text = "Ticker" };
        var icon = new tfIcon { Text = "\uE904", TextColor = Theme.DefaultNavigationColor, WidthRequest = 22, FontSize = 22 };
          
        tickerLink.Children.Add (text);
        tickerLink.Children.Add (icon);
        layout.Children.Add (tickerLink);

        // tapping on ad area
        var tapGestureRecognizer = new TapGestureRecognizer ();
        tapGestureRecognizer.Command = new Command(async () => {
          await AdManager.AdTapped();
        });
        layout.GestureRecognizers.Add (tapGestureRecognizer);
          
        // tapping on ticker name opens ticker
        tapGestureRecognizer = new TapGestureRecognizer ();
        tapGestureRecognizer.Command = new Command(()=>{
          AdManager.AdTickerTapped();
        });
        text.GestureRecognizers.Add (tapGestureRecognizer);
        
        View = layout;
      }

      try{
        // If the ad lookup throws, the ticker keeps its last visibility and the margin is left
        // unchanged.
        tickerLink.IsVisible = AdManager.AdTickerId() > 0;
        layout.Margin = new Thickness (0, 0, AppConstants.BorderMargin, AppConstants.Margin);
      } catch{}
      // Both HeightRequest and the cell Height are set so that rows with uneven heights size
      // correctly.
      View.HeightRequest = Height = AdHeight;
    }
      
    public static int AdHeight {
      get {
        // 40% of the screen height, e.g. 1000 gives 400.
        return (int)(App.ScreenHeight * 0.4);
      }
    }
  }

  // an empty cell
  class SpacerCell : GenericViewCell<TrendItem>
  {
    StackLayout layout;
    public SpacerCell () 
    {
    }

    public static int SpacerHeight {
      get {
        return 10;
      }
    }
    protected override void ItemChanged (TrendItem item)
    {
      if (layout == null) {
        // basic white vertical layout
        layout = new StackLayout ();
        layout.BackgroundColor = Theme.BaseColor;
        View = layout;

      }
      View.HeightRequest = Height = SpacerHeight;
    }
  }

  class TrendMessageCell : MessageViewCellGeneric<TrendItem>
  {
    public TrendMessageCell ()
    {
    }

    protected override void ItemChanged (TrendItem item)
    {
 
      var message = item.Message;
      var ticker = item.Ticker;
      var feed = item.Feed;

      // happens when showing welcome message. Display from welcome page.
      if (message == null) {
        message = WelcomePage.WelcomeMessage;
        ticker = WelcomePage.WelcomeTicker;
        feed = WelcomePage.WelcomeFeed;
      }

      // not sure why tickers or feeds wouldn't be present since they should be packed in response but leave in just in case
      if (ticker == null) {
        ticker = new RPCTickerWrapper (message.TickerId);
      }

      if (feed == null) {
        feed = new RPCFeedWrapper (message.TickerId, message.FeedId);
      }

      // expanded / collapsed display in trending is per user preference
      if (messageView == null) {
        var options = new MessageViewOptions {
          InCell = true,
          ShowImage = false,
          Excerpt = true,
          ShowTrendBorder = true
        };

        if (CoreInfo.Settings.TrendingShowFullMessage) {
          options = new MessageViewOptions {
            InCell = true,
            ShowTrendBorder = true
          };
        }

        View = messageView = new MessageView(message, ticker, feed, options);

        // need to remove border
        messageView.UpdateSeparatorLine (false);
      } else {
        messageView.Update (message, ticker, feed);
      }

      View.HeightRequest = Height = messageView.CalculatedHeight;
    }
  }

  class TrendPage : BaseContentPage
  {
    static IO.Storage storage = IO.Storage.CacheStorage;
    /// <summary>
    /// The cache file uses format 2 in cache storage and is shared by every TrendPage instance.
    /// </summary>
    static PackableFile<RPCTrendDataResult> storageData = new PackableFile<RPCTrendDataResult>("trenddata.dat", 2, storage);

    public static TrendPage Instance { get; private set; }
    TrendTemplateSelector templateSelector = new TrendTemplateSelector();
    ListViewLayout<TrendItem,TrendMessageCell> listViewLayout;
    public TrendPage () : base("TrendPage")
    {
      Instance = this;

      listViewLayout = new ListViewLayout<TrendItem, TrendMessageCell> (this, Absolute, true);
      // This replaces the default TrendMessageCell template, so spacer rows and message rows can
      // share one list.
      listViewLayout.ListView.ItemTemplate = templateSelector; // need to override item template

      listViewLayout.ListView.Refreshing += async (object sender, EventArgs e) => {
        // The pull spinner is cleared before the request starts. Refresh locks the page itself
        // while it works.
        listViewLayout.ListView.IsRefreshing = false;
        await Refresh();
      };

      PubSub.Subscribe<FavouriteAddedEvent>(this, FavouriteAdded);
      PubSub.Subscribe<FavouriteRemovedEvent>(this, FavouriteRemoved);
    }

    public override void ThemeChanged ()
    {
      base.ThemeChanged ();
      listViewLayout.Reset ();
    }

    void FavouriteAdded(FavouriteAddedEvent fav)
    {
      for (int i = 0; i < listViewLayout.Items.Count; i++) {
        var trendItem = listViewLayout.Items [i];
        if (trendItem.Message != null && trendItem.Message.MessageId == fav.MessageId) {
          trendItem.UpdateEvent = fav;
        }
      }
    }

    void FavouriteRemoved(FavouriteRemovedEvent fav)
    {
      for (int i = 0; i < listViewLayout.Items.Count; i++) {
        var trendItem = listViewLayout.Items [i];
        if (trendItem.Message != null && trendItem.Message.MessageId == fav.MessageId) {
          trendItem.UpdateEvent = fav;
        }
      }
    }
    public override void OnPopped ()
    {
      base.OnPopped ();
      // With Instance cleared, the static Reset does nothing until a new page is created.
      Instance = null;
      PubSub.Unsubscribe<FavouriteAddedEvent> (this);
      PubSub.Unsubscribe<FavouriteRemovedEvent> (this);
    }

    public void ScrollToTop ()
    {
      listViewLayout.ScrollToTop ();
    }

    public static void Reset ()
    {
      if (Instance != null) {
        Instance.listViewLayout.Reset ();
      }
    }

    void UpdateListView (RPCTrendDataResult trendDataResult)
    {
      if (trendDataResult == null || trendDataResult.TrendData == null || trendDataResult.TrendData.Count <= 0) {
        return;
      }

      // update list - if the specified time key is the same as the current one don't update
      if (trendDataResult.TimeKey <= GetListTimeKey ()) {
        return;
      }

      // get the messages
      var list = trendDataResult.TrendData;

      // Rows are inserted from index 0, so a new batch goes above the older ones while keeping the
      // server's order. i counts only the rows actually inserted.
      var i = 0;
      foreach (var item in list) {
        // A message whose feed is not among its ticker's feeds is dropped, and it does not advance
        // i.
        var feed = item.Ticker.Feeds.Find (f => f.FeedId == item.Message.FeedId);
        if (feed != null) {

          // check saved ticker is same revision
          TickerManager.CheckTickerRevision (item.Ticker.TickerId, item.Ticker.Revision);
          TickerManager.CheckTickerRevision (item.Ticker.TickerId, item.Message.TickerRevision);

          listViewLayout.Items.Insert (i, new TrendItem (TrendType.Message, item.Message, item.Ticker, feed){TimeKey = trendDataResult.TimeKey});
          i++;        
        }
      }

      if (list.Count > 0) {
        // The selector renders Advertising items with SpacerCell, so each batch ends with a spacer
        // row. It carries the batch's time key, in case no row of the batch was kept.
        var trendItemAdvertising = new TrendItem (TrendType.Advertising){TimeKey = trendDataResult.TimeKey};
        listViewLayout.Items.Insert (i, trendItemAdvertising);
      }  

      // scroll to first cell
      var firstItem = listViewLayout.Items.FirstOrDefault ();
      if (firstItem != null) {
        listViewLayout.ListView.ScrollTo (firstItem, ScrollToPosition.Start, true);
      }
    }

    /// <summary>
    /// Returns 0 for an empty list or any failure, so any positive key from the server counts as
    /// newer.
    /// </summary>
    int GetListTimeKey ()
    {
      try{

      var trendItem = listViewLayout.Items.FirstOrDefault ();
      if (trendItem != null) {
        return trendItem.TimeKey;
      }
      }catch{}

      return 0;
    }

    static bool storageLoaded = false;
    static DateTime lastCheck = DateTime.MinValue;
    // refresh on pull or when the page appears
    async Task Refresh()
    {
      LockPage (true);

      var currentTimeKeyRequest = new RPCTrendCurrentTimeKeyRequest {
        Device = CoreInfo.GetDevice ()
      };

      var currentTimeKeyResponse = await Post<RPCTrendCurrentTimeKeyResponse> (currentTimeKeyRequest);
      var currentTimeKey = 0;

      if (currentTimeKeyResponse.HasResult ()) {
        currentTimeKey = (int)currentTimeKeyResponse.Result.Data;
      }

      // load the current time bucket locally if the server hasn't supplied one (clock issue)
      if (currentTimeKey == 0) {
        currentTimeKey = RPCTrendData.CurrentTimeKey (0);
      }

      // is new time key from server greater than the one we have?
      if (currentTimeKey > GetListTimeKey ()) {
        var client = new system.Client ();
        var trendDataResponse = await client.Get<RPCTrendDataResponse> (system.Resolver.Current.ResolveTrendUri (App.RegionCode (), currentTimeKey, false));

        // if the latest time bucket on the server has no data, go back one bucket
        if (!trendDataResponse.HasResult ()) {
          trendDataResponse = await client.Get<RPCTrendDataResponse> (system.Resolver.Current.ResolveTrendUri (App.RegionCode (), currentTimeKey - 1, false));
        }

        if (trendDataResponse.HasResult ()) {          
          // The result is saved before the list is updated, so it is still in the cache if
          // UpdateListView throws.
          storageData.Item = trendDataResponse.Result;
          storageData.Save ();
          try {
            UpdateListView (trendDataResponse.Result);
          } catch {
          }
        }
      }
      UnlockPage ();
    }

    protected override void OnAppearing ()
    {
      base.OnAppearing ();

      // if returning from browser etc we don't need to reload since this is expensive. would be better to listen for region change and read message changed
      if (skipRefresh == true) {
        skipRefresh = false;
        return;
      }

      Device.BeginInvokeOnMainThread (async () => {

        // load stored messages if first time opening trending
        if (!storageLoaded) {
          storageLoaded = true;

          // load in main thread - slow for some reason
          storageData.Load ();
        }

        // if data is available, show it - otherwise they'll see the welcome on first message
        try {
          // The same cached result is passed in each time the page appears. The TimeKey check
          // keeps it from adding duplicate rows.
          UpdateListView (storageData.Item); 
        } catch {
        }

        // check for refresh once every 5 minutes
        var checkTimeSpan = DateTime.UtcNow - lastCheck;
        // lastCheck is static and starts at MinValue, so the first appearance always refreshes. It
        // is set only after Refresh finishes.
        if (checkTimeSpan > TimeSpan.FromMinutes (5)) {
          await Refresh ();
          lastCheck = DateTime.UtcNow;
        }
      });
    }

    // when closing browser or message views from trending we don't want to refresh since it's placing a heavy load on the cpu
    bool skipRefresh = false;
    protected override void OnDisappearing ()
    {
      base.OnDisappearing ();
      // if on of these pages on top, skip refresh
      var t = App.Instance.CurrentPage.GetType ();
      // The comparison also matches this page's own type.
      if (t == typeof(BrowserPage) || t == typeof(MessagePage) || t == this.GetType ()) {
        skipRefresh = true;
      }
    }
  }

}
