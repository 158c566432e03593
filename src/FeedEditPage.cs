/*
 * Builds the create and edit forms for a feed belonging to a ticker. The shared base lays out name
 * and description and, unless SimpleLayout is set, a feature-gated mature switch, a prefix and a
 * bridge picker whose page reports the chosen config back through BridgeModified. The edit page
 * fills the controls from the feed and sends only changed fields, while the create page sends
 * every field. Both lock the page while posting, call events.Updated on a non-null result and then
 * pop the page.
 */
using System;
using System.Threading.Tasks;
using telvelio.bridgeservice;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Linq;

namespace telvelio
{
	/// <summary>
	/// Carries the callback handed to BridgeConfigPage; the base page sets it to BridgeModified.
	/// </summary>
	internal class BridgeConfigEvent
	{
		public System.Action<BridgeConfig> Modified;
	}

    internal class FeedAddEditBasePage : StackPage
    {
        /// <summary>
        /// When true, Initalize skips the mature, prefix and bridge sections, leaving those
        /// controls null.
        /// </summary>
        protected bool SimpleLayout = false;
		/// <summary>
		/// Read inside Initalize, so a subclass must set it before calling base.Initalize.
		/// </summary>
		protected bool ShowFeedNameWarning = true;
        protected RPCTickerEx ticker;
        protected TickerAdminEvents events;

        protected Entry name = null;
        protected Entry prefix = null;
        protected Editor description = null;
        protected Switch mature = null;
        protected TextButton bridge = null;
        /// <summary>
        /// config is the bridge currently selected on the form; originalConfig is the copy loaded
        /// from the feed and is compared against it on save. Both stay null when there is no
        /// bridge.
        /// </summary>
        protected BridgeConfig config = default(BridgeConfig);
        protected BridgeConfig originalConfig = default(BridgeConfig);

        public FeedAddEditBasePage(RPCTickerEx ticker, TickerAdminEvents events) : base ("FeedAddEditPage", true)
        {
            this.events = events;
            this.ticker = ticker;

            AddSpacer();
        }

        protected override void Initalize()
        {
            var section = AddSection("Name");
            name = AddEntry("NameEntry");
			if(ShowFeedNameWarning)
				AddLabel("NameWarning").TextColor = Color.Red;
            EndSection(section);

            section = AddSection("Description");
            description = AddEditor("DescriptionEntry");
            EndSection(section);

            if (SimpleLayout == false)
            {
				SwitchInfo<ExtendedSwitch> info = null;
                // Without this feature level, mature stays null, which is why the save and create
                // paths check it before reading IsToggled.
                if (CoreInfo.HasFeatureLevel(FeatureLevel.EnableMature)) {
                    section = AddSection("MatureContent");
                    info = AddSwitch("Mature");
                    mature = info.Switch;
                    EndSection(section);
                }

                section = AddSection("Prefix");
                prefix = AddEntry("PrefixEntry");
                AddSpacer(5);
                AddInfoLabel("PrefixInfo");
                EndSection(section);

                section = AddSection("Bridge");
                bridge = AddTextButton("BridgeName", Config);
                // Starts with the name for no bridge; the edit page overwrites it with the feed's
                // bridge.
                bridge.Label.Text = GetBridgeName(BridgeType.None);
                AddSpacer(5);
                AddInfoLabel("BridgeInfo");
                AddLinkButton("OnlineInfo", "https://www.vendor.example/building/connectors");
                EndSection(section);
            }
        }

        async Task Config(object data)
        {
            // Passes the current config, which may be null, with BridgeModified as the callback
            // that writes the result back.
            await Navigation.PushAsync(new BridgeConfigPage(config, new BridgeConfigEvent() { Modified = BridgeModified } ));
        }

        /// <summary>
        /// A null config means no bridge, so the label falls back to the name for BridgeType.None.
        /// </summary>
        protected void BridgeModified(BridgeConfig bridgeConfig)
        {
            config = bridgeConfig;
            if (config == null)
                bridge.Label.Text = GetBridgeName(BridgeType.None);
            else
                bridge.Label.Text = GetBridgeName(config.BridgeType);
        }

        /// <summary>
        /// Looks up the translation key "Bridges." plus the EnumToString text. It returns "-" when
        /// that text is empty or the key has no translation.
        /// </summary>
        public static string GetBridgeName(BridgeType bridgeType)
        {
            var name = bridgeType.EnumToString();
            if(string.IsNullOrEmpty(name) == false)
            {
                bool found;
                var val = Tr.Get("Bridges." + name, out found);
                if (found)
                    return val;
            }

            return "-";
        }
    }

    internal class FeedEditPage : FeedAddEditBasePage
    {
        RPCFeedEx feed;

        public FeedEditPage(RPCFeedEx feed, RPCTickerEx ticker, TickerAdminEvents events) : base(ticker, events)
        {
            this.feed = feed;

            Title = T("SaveTitle");
        }

        protected override void Initalize()
        {
			// Shows the name warning only while the feed still carries the name "Feed"; it is set
			// before base.Initalize because the base reads it there.
			ShowFeedNameWarning = feed.Name == "Feed";
            base.Initalize();

            name.Text = feed.Name;
            prefix.Text = feed.Prefix;
            description.Text = feed.Description;
            if (mature != null)
                mature.IsToggled = feed.MatureContent;
            bridge.Label.Text = GetBridgeName(feed.Bridge);
            // The JSON is deserialized into the concrete type that GetConfigType maps from the
            // feed's bridge. An unknown type or unparsable data is ignored, leaving config and
            // originalConfig null.
            if (string.IsNullOrEmpty(feed.ConfigData) == false)
            {
                Type bridgeConfigType = BridgeConfig.GetConfigType(feed.Bridge);
                if (bridgeConfigType != null)
                {
                    try
                    {
                        config = JsonConvert.DeserializeObject(feed.ConfigData, bridgeConfigType) as BridgeConfig;
						// Deserialized a second time so that originalConfig is a separate
						// instance, keeping the baseline apart from the object being edited.
						originalConfig = JsonConvert.DeserializeObject(feed.ConfigData, bridgeConfigType) as BridgeConfig;
                    }
                    catch { }
                }
            }

            AddSubmitButton("Save", SaveFeed);

            AddSpacer();
			AddSpacer();
			AddSpacer();
            var button = AddSubmitButton("Delete", DeleteFeed);
            button.Button.BorderColor = button.Button.BackgroundColor = Color.Red;
            ToolbarItems.Remove(ToolbarItems.Last());

			AddSpacer();
        }

        async Task SaveFeed()
        {
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            RPCFeedUpdateRequest request = new RPCFeedUpdateRequest()
            {
                UserId = user.UserId,
                Session = session,
                TickerId = ticker.TickerId,
                FeedId = feed.FeedId
            };

			// Bridge fields are sent only when the selection differs from the loaded one. A
			// cleared selection sends the integer of BridgeType.None with empty data.
			if (BridgeConfig.Equal(config, originalConfig) == false)
			{
                var bridgeType = BridgeType.None;
                var configData = String.Empty;
				if (config != null)
				{
					bridgeType = config.BridgeType;
					configData = config.ToJsonWriteablePropertiesOnly();
				}
                request.AddValue("BridgeType", ((int)bridgeType).ToString());
                request.AddValue("BridgeData", configData);
            }

            // Each field is compared with the loaded feed, and only differing ones are added to
            // request.Values.
            if (name.Text != feed.Name)
            {
                request.AddValue("Name", name.Text);
            }

            if (description.Text != feed.Description)
            {
                request.AddValue("Description", description.Text);
            }

            if (prefix.Text != feed.Prefix)
            {
                request.AddValue("Prefix", prefix.Text);
            }

            if (mature != null && mature.IsToggled != feed.MatureContent)
            {
                // The switch state is encoded as "1" or "0".
                request.AddValue("MatureContent", mature.IsToggled ? "1" : "0");
            }

            // With no changes, nothing is posted and the page stays open.
            if (request.Values.Count > 0)
            {
                LockPage(true);
                var res = await Post<RPCFeedUpdateResponse>(request);
                UnlockPage();
                // A null result leaves the user on the now unlocked page to retry.
                if (res.Result != null)
                {
                    if (events != null)
                        events.Updated(res.Result);

                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first and locks the page only once the user agrees; declining
        /// sends nothing.
        /// </summary>
        async Task DeleteFeed()
        {
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            if ( await Confirm("Delete"))
            {
                LockPage(true);

                RPCFeedDeleteRequest request = new RPCFeedDeleteRequest()
                {
                    UserId = user.UserId,
                    Session = session,
                    TickerId = ticker.TickerId,
                    FeedId = feed.FeedId
                };

                var res = await Post<RPCFeedDeleteResponse>(request);
                UnlockPage();
                if (res.Result != null)
                {
                    if (events != null)
                        events.Updated(res.Result);

                    await Navigation.PopAsync();
                }
            }
        }
    }

    internal class FeedCreatePage : FeedAddEditBasePage
    {
        public FeedCreatePage(RPCTickerEx ticker, TickerAdminEvents events) : base(ticker, events)
        {
            Title = T("CreateTitle");
        }

        protected override void Initalize()
        {
            base.Initalize();

            AddSubmitButton("Create", AddFeed);
			AddSpacer();
        }

        /// <summary>
        /// Builds a complete feed from the form controls and posts it as a create request.
        /// </summary>
        async Task AddFeed()
        {
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            RPCFeedEx feed = new RPCFeedEx()
            {
                Name = name.Text,
                Prefix = prefix.Text,
                Description = description.Text,
                MatureContent = mature != null && mature.IsToggled,
            };

            // Defaults to no bridge with empty config data, replaced below when a bridge was
            // chosen.
            feed.Bridge = BridgeType.None;
            feed.ConfigData = string.Empty;

            if (config != null)
            {
                feed.Bridge = config.BridgeType;
                // Serializes the config with ToJsonWriteablePropertiesOnly, as the edit page does
                // when saving.
                feed.ConfigData = config.ToJsonWriteablePropertiesOnly();
            }

            LockPage(true);

            RPCFeedCreateRequest request = new RPCFeedCreateRequest()
            {
                UserId = user.UserId,
                Session = session,
                TickerId = ticker.TickerId,
                Feed = feed
            };

            var res = await Post<RPCFeedCreateResponse>(request);
            UnlockPage();
            if (res.Result != null)
            {
                if (events != null)
                    events.Updated(res.Result);

                await Navigation.PopAsync();
            }

        }
    }
}
