/*
 * Builds an admin screen for one ticker and keeps it current while child pages edit that ticker.
 * InitalizeAsync optionally reloads the ticker, shows its header view, subscription count and
 * creation date, and adds the edit, feed, user and delete sections only when the signed-in user's
 * role on the ticker is admin. Each button pushes a child page that receives a fresh callback set
 * from Events(). When a child reports a change, Updated stores the new ticker, refreshes the
 * header and rebuilds the feed and user lists in place. Both removals and updates are passed on to
 * the listener the page was opened with.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
  internal class TickerAdminPage : StackPage
  {
    //--------------------------------------------------------------
    private RPCTickerEx  ticker;
    private TickerView  tickerView;
    /// <summary>
    /// Optional callbacks supplied by the opener; they may be null, so Removed and Updated check
    /// before forwarding.
    /// </summary>
    private TickerAdminEvents  listEvents;
    /// <summary>
    /// When true, InitalizeAsync fetches the ticker again before building any views.
    /// </summary>
    private bool  refresh;
    //--------------------------------------------------------------
    public TickerAdminPage(RPCTickerEx ticker, bool refresh = false,TickerAdminEvents events = null) : base("TickerAdminPage",true)
    {
 this.listEvents = events;
      this.ticker=ticker;
 this.refresh = refresh;
      // Paired with UnlockPage, which runs at the end of InitalizeAsync once every section has
      // been built.
      LockPage(true);
    }
    //--------------------------------------------------------------
    private TickerAdminEvents Events()
    {
      // A new callback set is made for each child page, and both delegates point back at this
      // page, so any change a child reports flows through Updated or Removed here.
      return new TickerAdminEvents()
      {
  Removed = Removed,
        Updated = Updated
      };
    }
    //--------------------------------------------------------------
    private void Removed(RPCTickerEx ticker)
    {
      // A removal is only forwarded; this page keeps its own ticker and views unchanged.
      if (listEvents != null)
 listEvents.Removed(ticker);
    }
    //--------------------------------------------------------------
    private void Updated(RPCTickerEx ticker)
    {
      if (listEvents != null)
         listEvents.Updated(ticker);

         // The stored ticker must be replaced before the rebuilds below, because UpdateFeeds and
         // UpdateUsers read FeedsEx and UsersEx from this.ticker.
         this.ticker = ticker;
         App.Instance.AddPersonalTicker(ticker);
      tickerView.Update(ticker);
      UpdateFeeds();
      UpdateUsers();
    }
    //--------------------------------------------------------------
    private async Task Information(object data)
    {
      await Navigation.PushAsync(new EditTickerInformationPage(ticker,Events()));
    }
    //--------------------------------------------------------------
    private async Task EditStyle(object data)
    {
 await Navigation.PushAsync(new EditTickerStylePage(ticker,Events()));
    }
    //--------------------------------------------------------------
    private async Task Subscriptions(object data)
    {
      // Opens the ticker's own page, where its feeds are subscribed; revision -1 reloads it from
      // the server and feed id 0 shows all feeds.
      await Navigation.PushAsync(new TickerPage(ticker.TickerId, -1, 0));
    }
    //--------------------------------------------------------------
    private class FeedSubSection : StackPage.SubSection
    {
      /// <summary>
      /// Carries the feed and its button, so EditFeed can recover the feed from the subsection
      /// handed to the button callback.
      /// </summary>
      public StackPage.TextButton  Button;
      public RPCFeedEx  Feed;

      public  FeedSubSection() : base()
      {
      }
    }
    //--------------------------------------------------------------
    private async Task AddFeed(object data)
    {
      await Navigation.PushAsync(new FeedCreatePage(ticker,Events()));
    }
    //--------------------------------------------------------------
 private async Task AddRssFeed(object data)
 {
   await Navigation.PushAsync(new AddRssFeedPage(ticker, Events()));
 }
    //--------------------------------------------------------------
    private async Task AddUser(object data)
    {
      await Navigation.PushAsync(new TickerUserAddPage(ticker,Events()));
    }
    //--------------------------------------------------------------
    private async Task UserToken(object data)
    {
      await Navigation.PushAsync(new ApiTokenPage(ticker));
     }
    //--------------------------------------------------------------
    private async Task Delete(object data)
    {
      await Navigation.PushAsync(new DeleteTickerPage(ticker,Events()));
    }
    //--------------------------------------------------------------
    private async Task EditOrder(object data)
    {
      await Navigation.PushAsync(new FeedSortOrderPage(ticker,Events()));
    }
    //--------------------------------------------------------------
 public static RPCTickerUser GetLocalTickerUser(RPCTickerEx ticker)
 {
  // Looks up the signed-in user's membership in the ticker by matching UserId. It returns null
  // when nobody is signed in, when the ticker has no user list, or when the user is not listed.
  RPCUser  user=CoreInfo.GetUser();

  if (user != null && ticker.UsersEx != null)
   return ticker.UsersEx.Find(a => a.UserId == user.UserId);

  return null;
 }
    //--------------------------------------------------------------
    private async Task EditUser(RPCTickerUser user)
    {
      await Navigation.PushAsync(new TickerUserEditPage(user,ticker,Events()));
    }
    //--------------------------------------------------------------
    private void UpdateUsers()
    {
      SubSection  userListSection=GetSubSection("UserList");
      Section  userSection=GetSection("UserSection");

      // The UserList subsection exists only for admins, so for other users this rebuild does
      // nothing.
      if (userListSection != null)
      {
        // The list height is rows times button height, so three users with a ButtonHeight of 44
        // give 132. Clearing the children first keeps a rebuild after Updated from duplicating
        // rows.
        userListSection.Layout.HeightRequest=ticker.UsersEx.Count*App.ButtonHeight;
        userListSection.Layout.Children.Clear();

        foreach (RPCTickerUser user in ticker.UsersEx)
        {
          // Targets the list layout before each row so that every user row is added inside the
          // UserList subsection.
          SetCurrentLayout(userListSection.Layout,false);

          AddSubSection(user.UserId.ToString(),null);

          StackPage.TextButton  button=AddTextButton<RPCTickerUser>(user.UserId.ToString(),EditUser,user);
          // The second text is the translated role, found under the key "Roles." followed by the
          // role value.
          SetLabelText(button.Label,user.Name,Tr.Get("Roles."+user.Role));

          EndSubSection(userSection);
        }
      }
    }
    //--------------------------------------------------------------
    private void UpdateFeeds()
    {
      SubSection  feedListSection=GetSubSection("FeedList");
      Section  feedSection=GetSection("FeedSection");

      if (feedListSection != null)
      {
        feedListSection.Layout.HeightRequest=ticker.FeedsEx.Count*App.ButtonHeight;
        feedListSection.Layout.Children.Clear();

        foreach (RPCFeedEx feed in ticker.FeedsEx)
        {
          SetCurrentLayout(feedListSection.Layout,false);

          // Stays "-" when the bridge value is not a defined BridgeType or is the Ticker bridge.
          // Otherwise it becomes the translated "Bridges." entry for that bridge name.
          string  bridgeName="-";

          if (EnumHelper.IsEnumValue<telvelio.bridgeservice.BridgeType>(feed.Bridge) == true)
          {
            if (feed.Bridge != telvelio.bridgeservice.BridgeType.Ticker)
	       bridgeName=Tr.Get("Bridges."+EnumHelper.EnumToString<telvelio.bridgeservice.BridgeType>(feed.Bridge));
          }

        // Each row gets its own FeedSubSection, which is also passed to the button as the value
        // EditFeed receives.
        FeedSubSection  feedSubSection=new FeedSubSection();

        AddSubSection(feed.FeedId.ToString(),feedSubSection);

        StackPage.TextButton  button=AddTextButton<FeedSubSection>(feed.FeedId.ToString(),EditFeed,feedSubSection);
        feedSubSection.Feed=feed;
        feedSubSection.Button=button;

        SetLabelText(button.Label,feed.Name,bridgeName);

          EndSubSection(feedSection);
        }
      }
    }
    //--------------------------------------------------------------
    private async Task EditFeed(SubSection feedSection)
    {
      // UpdateFeeds registers this callback only with FeedSubSection instances, so the cast yields
      // the feed of the row that was tapped.
      FeedSubSection  feedSubSection=feedSection as FeedSubSection;

      await Navigation.PushAsync(new FeedEditPage(feedSubSection.Feed,ticker,Events()));
    }
    //--------------------------------------------------------------
    private async Task Feedback()
    {
      await Navigation.PushAsync(new FeedbackPage(ticker));
    }
    //--------------------------------------------------------------
    protected async override Task InitalizeAsync()
    {
      if (refresh)
        {
        // A null result keeps the ticker passed to the constructor, so the page still builds.
        RPCTickerEx  refreshTicker=await App.Instance.GetPersonalTicker(ticker.TickerId,true);

        if (refreshTicker != null)
          this.ticker=refreshTicker;
        }

      //------------------
      AddSpacer(.5);

      tickerView = new TickerView(ticker,false,true);
                    AddView(tickerView);

      //------------------
      ExtendedLabel  subscriptionsLabel=new ExtendedLabel();
      subscriptionsLabel.TextColor=Theme.BaseColor;
      subscriptionsLabel.FontSize=App.NormalTextSize;
      subscriptionsLabel.FontFamily=App.DefaultFont(FontAttributes.None);
      subscriptionsLabel.Text=Tr.Get("TickerAdminPage.Views.Subscriptions",ticker.Subscriptions);

      ContentView  subscriptionsView=new ContentView();
      subscriptionsView.Content=subscriptionsLabel;
      subscriptionsView.Padding=new Thickness(AppConstants.MessageLeftMargin-AppConstants.BorderMargin,0,
                                                         0,0);
                    AddView(subscriptionsView);

      //------------------
      ExtendedLabel  createdLabel=new ExtendedLabel();
      createdLabel.TextColor=Theme.BaseColor;
      createdLabel.FontSize=App.NormalTextSize;
      createdLabel.FontFamily=App.DefaultFont(FontAttributes.None);
      // Timestamp is treated as Unix time, converted to local time, and shown as a short date.
      createdLabel.Text=Tr.Get("TickerAdminPage.Views.Created",Helper.UnixTimeStampToDateTime(ticker.Timestamp).ToLocalTime().ToShortDateString());

      ContentView createdView=new ContentView();
      createdView.Content=createdLabel;
      createdView.Padding=new Thickness(AppConstants.MessageLeftMargin-AppConstants.BorderMargin,0,
              0,0);
      AddView(createdView);

      //------------------
      AddSpacer(.5);

      //------------------
      bool  isAdmin=false;
      // isAdmin stays false unless the user is a member whose role equals AdminRole. Non-admins
      // then see only the header, the counts and the misc section.
      RPCTickerUser user = TickerAdminPage.GetLocalTickerUser(ticker);

      if (user != null)
        isAdmin = (user.Role == RPCTickerUser.AdminRole);

      //------------------
      if (isAdmin==true)
      {
 //--------------
 Section  editSection=AddSection("EditSection");

 // The warning is shown when the ticker lacks a category, a logo or a description.
 if (ticker.Category==RPCTickerCategory.None || ticker.Logo==null || String.IsNullOrEmpty(ticker.Description) == true)
 {
  ExtendedLabel  warningLabel=AddLabel("TickerWarning");
  warningLabel.TextColor=Color.Red;
 }

 AddTextButton("Information",Information);
 AddTextButton("Style",EditStyle);
 AddTextButton("Feedback",Feedback);

 EndSection(editSection,false);

 //--------------
 Section  feedSection=AddSection("FeedSection");

 // Added only when the ticker has no feeds at the time the page is built.
 if (ticker.FeedsEx.Count <= 0)
 {
  ExtendedLabel  warningLabel=AddLabel("FeedWarning");
  warningLabel.TextColor=Color.Red;
 }

 // Creates an empty, named FeedList placeholder that UpdateFeeds fills now and finds again by name
 // whenever Updated rebuilds it.
 AddSubSection("FeedList");
 EndSubSection(feedSection);

        UpdateFeeds();

 AddTextButton("AddFeed",AddFeed);
                    AddTextButton("AddRssFeed", AddRssFeed);
                    AddTextButton("Order",EditOrder);

 EndSection(feedSection,false);

 //--------------
 Section  userSection=AddSection("UserSection");

 // The UserList placeholder works the same way for UpdateUsers.
 AddSubSection("UserList");
 EndSubSection(userSection);

                    UpdateUsers();

 AddTextButton("AddUser", AddUser);

 EndSection(userSection,false);
      }

      //--------------
      Section  miscSection=AddSection("MiscSection");

      // These buttons are added for every user, admin or not.
      AddTextButton("Subscription", Subscriptions);
     AddTextButton("UserToken", UserToken);

      EndSection(miscSection,false);

      //--------------
      if (isAdmin==true)
      {
        // Deletion is offered only to admins and sits in its own section at the bottom of the
        // page.
        Section  deleteSection=AddSection("DeleteSection");

        AddTextButton("Delete", Delete);

        EndSection(deleteSection,false);
      }

      //--------------
      UnlockPage();
    }
    //--------------------------------------------------------------
  }
}
