/*
 * Builds a page for choosing a bridge type and editing that bridge's settings, with one form
 * section per type that is rebuilt whenever the picker selection changes. Initalize fills a lookup
 * that maps each bridge type to delegates that build its section, load a config into it, read a
 * typed config back out of it, and test that config. The selection handler swaps sections through
 * this lookup and adds a shared test section. Test reads the form, runs the type's test, and
 * passes a config that passes to the events object. The per-type helpers share the currentSection
 * field and name their views by a lowercased type prefix.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.bridgeservice;
using telvelio.shared;
using Xamarin.Forms;

namespace telvelio
{
    class BridgeConfigPage : StackPage
    {
        /// <summary>
        /// One bridge type's handlers. Add builds its form and returns the section, Update copies a
        /// config into that form, Get builds a new config from the form, and Test returns the
        /// config on success or null on failure.
        /// </summary>
        class BridgeInfo
        {
            /// <summary>
            /// The section now on screen for this type, or null when another type is selected; the
            /// selection handler stores it so it can be removed by name later.
            /// </summary>
            public Section Section = null;
            public Func<Section> Add = null;
            public Action<BridgeConfig> Update = null;
            public Func<BridgeConfig> Get = null;
            public Func<BridgeConfig, Task<BridgeConfig>> Test = null;
        }

        /// <summary>
        /// Lookup entry for the bridge type now selected, or null when the selection has no entry.
        /// </summary>
        private BridgeInfo currentInfo;
        /// <summary>
        /// Filled once in Initalize; Dictionary.Add throws on a repeated key, so that registration
        /// must not run twice on the same instance.
        /// </summary>
        private Dictionary<BridgeType, BridgeInfo> bridgeLookup = new Dictionary<BridgeType, BridgeInfo>();

        /// <summary>
        /// May be null; every use is checked first.
        /// </summary>
        private BridgeConfigEvent events;
        /// <summary>
        /// The config given to the page. It is passed to the Update delegate on every selection
        /// change, so switching types and back reloads these values rather than the user's edits.
        /// </summary>
        private BridgeConfig config;

        /// <summary>
        /// Set by AddSection(BridgeType) and read by EndSection() and each Add*Section, so those
        /// calls must run in that order within one section build.
        /// </summary>
        private Section currentSection;

        public BridgeConfigPage(BridgeConfig config, BridgeConfigEvent events) : base("BridgeConfigPage", true)
        {
            this.events = events;
            this.config = config;
        }

        /// <summary>
        /// Tests what the user has typed, not the stored config, by handing info.Get() to the
        /// type's Test delegate.
        /// </summary>
        async Task Test(BridgeType bridgeType)
        {
            BridgeInfo info;

            // For a type with no lookup entry the method returns at once and shows no alert.
            if (bridgeLookup.TryGetValue(bridgeType, out info))
            {
                // The page is locked while the test runs and unlocked after it finishes.
                LockPage(true);
                var testResult = await info.Test(info.Get());
                UnlockPage();

                // A non-null result is the config that passed, which may differ from the form
                // values, for example in its Type for YouTube and Flickr. Only that result is
                // reported to the events object; a failed test reports nothing there.
                if (testResult != null)
                {
                    if (events != null)
                        events.Modified(testResult);

                    Alert("TestSuccess");
                }
                else
                {
                    Alert("TestFailure");
                }
            }
        }

        /// <summary>
        /// The section name "TestSection" is fixed because the selection handler removes it by that
        /// exact name before it may add a new one.
        /// </summary>
        void AddTestSection(BridgeType bridgeType)
        {
            var section = AddSection("TestSection");
            // The button calls Test with this bridgeType, so each rebuilt test section targets the
            // type selected when it was made.
            AddTextButton("Test", Test, bridgeType);
            AddInfoLabel("TestInfo");
            EndSection(section);
        }

        /// <summary>
        /// The picker handler is attached first, the lookup is filled next, and the starting
        /// selection is set last. Any handler run caused by SetSelection therefore finds every type
        /// already registered.
        /// </summary>
        protected override void Initalize()
        {
            AddSpacer(App.SpacerHeight);

            var mainSection = AddSection("Bridge");

            var bridge = AddPicker("BridgeList");

            // Tears down the old type's form and test section, clears the toolbar, then builds the
            // form for the new selection and loads the stored config into it.
            bridge.SelectedIndexChanged += (sender, e) =>
            {
                if (currentInfo != null && currentInfo.Section != null)
                {
                    // Removal uses the section's Name, which AddSection(BridgeType) builds as the
                    // lowercased type plus ".Section".
                    RemoveSection(currentInfo.Section.Name);
                    currentInfo.Section = null;
                }

                RemoveSection("TestSection");
                ToolbarItems.Clear();

                // A selection that does not parse as a BridgeType falls back to None.
                var bridgeType = EnumHelper.StringToEnum(bridge.GetSelection(), BridgeType.None);

                if (bridgeLookup.TryGetValue(bridgeType, out currentInfo))
                {
                    // Add must run before Update because Update looks up the views Add created,
                    // such as "reddit.Main".
                    currentInfo.Section = currentInfo.Add();
                    // Each Update casts the config with 'as'. When the stored config belongs to
                    // another type, the cast gives null and a fresh default config fills the form.
                    // For example, a stored RssConfig shown under Reddit yields an empty subreddit
                    // entry.
                    currentInfo.Update(config);
                }
                else
                {
                    currentInfo = null;
                }

                // Every type except None gets a test section, even one with no lookup entry; for
                // such a type Test then does nothing.
                if (bridgeType != BridgeType.None)
                {
                    AddTestSection(bridgeType);
                }
                else
                {
                    // Choosing None reports a null config, which is how the events object learns
                    // the bridge was cleared.
                    if (events != null)
                        events.Modified(null);
                }
            };

            EndSection(mainSection);

            // RSS
            bridgeLookup.Add(BridgeType.RSS, new BridgeInfo()
            {
                Add = AddRssSection,
                Update = UpdateRssSection,
                Get = GetRssConfig,
                Test = TestConfig
            });

            // Youtube
            bridgeLookup.Add(BridgeType.YouTube, new BridgeInfo()
            {
                Add = AddYoutubeSection,
                Update = UpdateYoutubeSection,
                Get = GetYoutubeConfig,
                Test = TestYoutubeConfig
            });

            // Instagram
            bridgeLookup.Add(BridgeType.Instagram, new BridgeInfo()
            {
                Add = AddInstagramSection,
                Update = UpdateInstagramSection,
                Get = GetInstagramConfig,
                Test = TestConfig
            });

            // Facebook
            bridgeLookup.Add(BridgeType.Facebook, new BridgeInfo()
            {
                Add = AddFacebookSection,
                Update = UpdateFacebookSection,
                Get = GetFacebookConfig,
                Test = TestConfig
            });

            // Reddit
            bridgeLookup.Add(BridgeType.Reddit, new BridgeInfo()
            {
                Add = AddRedditSection,
                Update = UpdateRedditSection,
                Get = GetRedditConfig,
                Test = TestConfig
            });

            // BuzzFeed
            bridgeLookup.Add(BridgeType.BuzzFeed, new BridgeInfo()
            {
                Add = AddBuzzFeedSection,
                Update = UpdateBuzzFeedSection,
                Get = GetBuzzFeedConfig,
                Test = TestConfig
            });

            // Tumblr
            bridgeLookup.Add(BridgeType.Tumblr, new BridgeInfo()
            {
                Add = AddTumblrSection,
                Update = UpdateTumblrSection,
                Get = GetTumblrConfig,
                Test = TestConfig
            });

            // Flickr
            bridgeLookup.Add(BridgeType.Flickr, new BridgeInfo()
            {
                Add = AddFlickrSection,
                Update = UpdateFlickrSection,
                Get = GetFlickrConfig,
                Test = TestFlickrConfig
            });

            // Pinterest
            bridgeLookup.Add(BridgeType.Pinterest, new BridgeInfo()
            {
                Add = AddPinterestSection,
                Update = UpdatePinterestSection,
                Get = GetPinterestConfig,
                Test = TestConfig
            });

            // DeviantArt
            bridgeLookup.Add(BridgeType.DeviantArt, new BridgeInfo()
            {
                Add = AddDeviantArtSection,
                Update = UpdateDeviantArtSection,
                Get = GetDeviantArtConfig,
                Test = TestConfig
            });

            // With no config the picker starts at None, which through the handler sends
            // Modified(null) if the handler runs.
            if (config == null)
            {
                bridge.SetSelection(EnumHelper.EnumToString(BridgeType.None));
            }
            else
            {
                bridge.SetSelection(EnumHelper.EnumToString(config.BridgeType));
            }
        }

        /// <summary>
        /// Like the other Add*Section methods, it returns currentSection only after EndSection so
        /// the caller holds the finished section.
        /// </summary>
        Section AddRedditSection()
        {
            AddSection(BridgeType.Reddit);

            AddMain(BridgeType.Reddit);

            AddIncImg(BridgeType.Reddit);

            EndSection();

            return currentSection;
        }

        /// <summary>
        /// The entry and switch names come from the lowercased "Reddit" prefix, so they must match
        /// the names AddMain and AddIncImg gave them.
        /// </summary>
        void UpdateRedditSection(BridgeConfig config)
        {
            var typedConfig = config as RedditConfig;

            if (typedConfig == null)
                typedConfig = new RedditConfig();

            SetMainValue(BridgeType.Reddit, typedConfig.Subreddit);
            SetIncImage(BridgeType.Reddit, typedConfig.IncludeImage);
        }

        /// <summary>
        /// Returns a new object each time, so later edits to the form do not change a config
        /// already handed out.
        /// </summary>
        RedditConfig GetRedditConfig()
        {
            RedditConfig config = new RedditConfig();

            config.Subreddit = MainValue(BridgeType.Reddit);
            config.IncludeImage = IncImage(BridgeType.Reddit);
            
            return config;
        }

        /// <summary>
        /// The prefix scheme makes, for example, "rss.Section" for RSS if EnumToString returns the
        /// enum name. Hard-coded names such as "rss.IgnoreLinkContent" rely on the same lowercase
        /// prefix.
        /// </summary>
        void AddSection(BridgeType bridgeType)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();

            currentSection = AddSection(prefix + ".Section");
        }

        void EndSection()
        {
            EndSection(currentSection);
        }

        /// <summary>
        /// Creates the "&lt;prefix&gt;.Main" entry that MainValue and SetMainValue later find by
        /// name; each type gives this one field its own meaning, such as URL, account or blog name.
        /// </summary>
        void AddMain(BridgeType bridgeType)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();

            AddEntry(prefix + ".Main");
            AddInfoLabel(prefix + ".MainDescription");
            AddSpacer(5);
        }

        /// <summary>
        /// Creates the "&lt;prefix&gt;.IncImage" switch that IncImage and SetIncImage find by name.
        /// Types whose section skips this call must not call those accessors.
        /// </summary>
        void AddIncImg(BridgeType bridgeType)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();

            AddSpacer(15);
            AddSwitch(prefix + ".IncImage");
            AddInfoLabel(prefix + ".IncImageDescription");
        }

        /// <summary>
        /// GetView looks the view up by name, so this works only while the type's section is built.
        /// </summary>
        string MainValue(BridgeType bridgeType)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();
            return GetView<Entry>(prefix + ".Main").Text;
        }

        void SetMainValue(BridgeType bridgeType, string value)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();
            GetView<Entry>(prefix + ".Main").Text = value;
        }

        bool IncImage(BridgeType bridgeType)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();
            return GetView<Switch>(prefix + ".IncImage").IsToggled;
        }

        void SetIncImage(BridgeType bridgeType, bool value)
        {
            string prefix = EnumHelper.EnumToString(bridgeType).ToLower();
            GetView<Switch>(prefix + ".IncImage").IsToggled = value;
        }

        Section AddRssSection()
        {
            AddSection(BridgeType.RSS);

            AddMain(BridgeType.RSS);

            AddIncImg(BridgeType.RSS);

            AddSpacer(15);
            // An RSS-only switch named without the shared helpers; UpdateRssSection and
            // GetRssConfig use the same literal name.
            AddSwitch("rss.IgnoreLinkContent");
            AddInfoLabel("rss.IgnoreLinkContentDescription");

            EndSection();

            return currentSection;
        }

        void UpdateRssSection(BridgeConfig config)
        {
            var typedConfig = config as RssConfig;

            if (typedConfig == null)
                typedConfig = new RssConfig();

            SetMainValue(BridgeType.RSS, typedConfig.Url);
            SetIncImage(BridgeType.RSS, typedConfig.IncludeImage);
            
            GetView<Switch>("rss.IgnoreLinkContent").IsToggled = typedConfig.IgnoreLinkContent;
        }

        RssConfig GetRssConfig()
        {
            RssConfig config = new RssConfig();

            config.Url = MainValue(BridgeType.RSS);
            config.IncludeImage = IncImage(BridgeType.RSS);
            config.IgnoreLinkContent = GetView<Switch>("rss.IgnoreLinkContent").IsToggled;

            return config;
        }

        /// <summary>
        /// Returns the same config on success and null on failure. That null is what Test treats as
        /// failure.
        /// </summary>
        async Task<BridgeConfig> TestConfig(BridgeConfig config)
        {
            return await config.TestConfig() ? config : null;
        }

        // Youtube
        Section AddYoutubeSection()
        {
            AddSection(BridgeType.YouTube);

            AddMain(BridgeType.YouTube);

            EndSection();

            return currentSection;
        }

        void UpdateYoutubeSection(BridgeConfig config)
        {
            var typedConfig = config as YouTubeConfig;

            if (typedConfig == null)
                typedConfig = new YouTubeConfig();

            SetMainValue(BridgeType.YouTube, typedConfig.Name);
        }

        YouTubeConfig GetYoutubeConfig()
        {
            YouTubeConfig config = new YouTubeConfig();

            config.Name = MainValue(BridgeType.YouTube);

            return config;
        }

        /// <summary>
        /// Changes the passed config in place, so the returned config keeps the source type that
        /// passed. If both tries fail, Type is left at UserName and null is returned.
        /// </summary>
        async Task<BridgeConfig> TestYoutubeConfig(BridgeConfig config)
        {
            var youtubeConfig = config as YouTubeConfig;

            // First attempt is with an 'id'
            youtubeConfig.Type = YouTubeConfig.SourceType.ChannelId;

            // The channel-id form is tried first. Only when it fails is the same text tried as a
            // user name, so a string valid as both is saved as ChannelId.
            if (await config.TestConfig())
                return config;

            // Second attempt is with 'user'
            youtubeConfig.Type = YouTubeConfig.SourceType.UserName;

            if (await config.TestConfig())
                return config;

            return null;
        }

        // BuzzFeed
        Section AddBuzzFeedSection()
        {
            AddSection(BridgeType.BuzzFeed);

            AddMain(BridgeType.BuzzFeed);

            AddIncImg(BridgeType.BuzzFeed);

            EndSection();

            return currentSection;
        }

        void UpdateBuzzFeedSection(BridgeConfig config)
        {
            var typedConfig = config as BuzzFeedConfig;

            if (typedConfig == null)
                typedConfig = new BuzzFeedConfig();

            SetMainValue(BridgeType.BuzzFeed, typedConfig.SectionName);
            SetIncImage(BridgeType.BuzzFeed, typedConfig.IncludeImage);
        }

        BuzzFeedConfig GetBuzzFeedConfig()
        {
            BuzzFeedConfig config = new BuzzFeedConfig();

            config.SectionName = MainValue(BridgeType.BuzzFeed);
            config.IncludeImage = IncImage(BridgeType.BuzzFeed);
            
            return config;
        }

        // Instagram
        Section AddInstagramSection()
        {
            AddSection(BridgeType.Instagram);

            AddMain(BridgeType.Instagram);

            // A red warning label sits between the account entry and the image switch. Nothing
            // reads it back.
            Label labelMainWarning = AddLabel("instagram.MainWarning");
            labelMainWarning.TextColor = Color.Red;

            AddIncImg(BridgeType.Instagram);

            EndSection();

            return currentSection;
        }

        void UpdateInstagramSection(BridgeConfig config)
        {
            var typedConfig = config as InstagramConfig;

            if (typedConfig == null)
                typedConfig = new InstagramConfig();

            SetMainValue(BridgeType.Instagram, typedConfig.Account);
            SetIncImage(BridgeType.Instagram, typedConfig.IncludeImage);
        }

        InstagramConfig GetInstagramConfig()
        {
            InstagramConfig config = new InstagramConfig();

            config.Account = MainValue(BridgeType.Instagram);
            config.IncludeImage = IncImage(BridgeType.Instagram);

            return config;
        }

        // Tumblr
        Section AddTumblrSection()
        {
            AddSection(BridgeType.Tumblr);

            AddMain(BridgeType.Tumblr);

            AddIncImg(BridgeType.Tumblr);

            EndSection();

            return currentSection;
        }

        void UpdateTumblrSection(BridgeConfig config)
        {
            var typedConfig = config as TumblrConfig;

            if (typedConfig == null)
                typedConfig = new TumblrConfig();

            SetMainValue(BridgeType.Tumblr, typedConfig.BlogName);
            SetIncImage(BridgeType.Tumblr, typedConfig.IncludeImage);
        }

        TumblrConfig GetTumblrConfig()
        {
            TumblrConfig config = new TumblrConfig();

            config.BlogName = MainValue(BridgeType.Tumblr);
            config.IncludeImage = IncImage(BridgeType.Tumblr);

            return config;
        }

        // Flickr
        Section AddFlickrSection()
        {
            AddSection(BridgeType.Flickr);

            AddMain(BridgeType.Flickr);

            AddIncImg(BridgeType.Flickr);

            AddSpacer(15);
            // A link button opening the address held in FlickrConfig.idConverter, shown below the
            // image switch.
            AddLinkButton("flickr.Conv", FlickrConfig.idConverter.AbsoluteUri);

            EndSection();

            return currentSection;
        }

        void UpdateFlickrSection(BridgeConfig config)
        {
            var typedConfig = config as FlickrConfig;

            if (typedConfig == null)
                typedConfig = new FlickrConfig();

            SetMainValue(BridgeType.Flickr, typedConfig.UserGroup);
            SetIncImage(BridgeType.Flickr, typedConfig.IncludeImage);
        }

        FlickrConfig GetFlickrConfig()
        {
            FlickrConfig config = new FlickrConfig();

            config.UserGroup = MainValue(BridgeType.Flickr);
            config.IncludeImage = IncImage(BridgeType.Flickr);

            return config;
        }

        /// <summary>
        /// Like the YouTube tester, it sets Type on the passed config and tries UserId before
        /// GroupId. The returned config carries whichever type passed.
        /// </summary>
        async Task<BridgeConfig> TestFlickrConfig(BridgeConfig config)
        {
            var flickrConfig = config as FlickrConfig;

            // First attempt is with an 'id'
            flickrConfig.Type = FlickrConfig.SourceType.UserId;

            if (await config.TestConfig())
                return config;

            // Second attempt is with 'group'
            flickrConfig.Type = FlickrConfig.SourceType.GroupId;

            if (await config.TestConfig())
                return config;

            return null;
        }

        // Pinterest
        Section AddPinterestSection()
        {
            AddSection(BridgeType.Pinterest);

            AddMain(BridgeType.Pinterest);

            AddSpacer(15);
            // The pinboard entry uses a literal name outside the Main helper; Update and Get read
            // it by the same name.
            AddEntry("pinterest.Pinboard");
            AddInfoLabel("pinterest.PinboardDescription");

            AddIncImg(BridgeType.Pinterest);

            EndSection();

            return currentSection;
        }

        void UpdatePinterestSection(BridgeConfig config)
        {
            var typedConfig = config as PinterestConfig;

            if (typedConfig == null)
                typedConfig = new PinterestConfig();

            SetMainValue(BridgeType.Pinterest, typedConfig.User);
            GetView<Entry>("pinterest.Pinboard").Text = typedConfig.Pinboard;
            SetIncImage(BridgeType.Pinterest, typedConfig.IncludeImage);
        }

        PinterestConfig GetPinterestConfig()
        {
            PinterestConfig config = new PinterestConfig();

            config.User = MainValue(BridgeType.Pinterest);
            config.IncludeImage = IncImage(BridgeType.Pinterest);
            config.Pinboard = GetView<Entry>("pinterest.Pinboard").Text;

            return config;
        }

        // DeviantArt
        Section AddDeviantArtSection()
        {
            AddSection(BridgeType.DeviantArt);

            // The source picker is preset to Gallery when built; UpdateDeviantArtSection then
            // replaces that choice with the loaded config's Type.
            ExtendedPicker sourceList = AddPicker("deviantart.Source");
            sourceList.SetSelection(EnumHelper.EnumToString(DeviantArtConfig.SourceType.Gallery));
            AddInfoLabel("deviantart.SourceDescription");

            AddSpacer(15);
            // The source picker comes before the main entry here, unlike the other types, where
            // the main entry is first.
            AddMain(BridgeType.DeviantArt);

            AddIncImg(BridgeType.DeviantArt);

            EndSection();

            return currentSection;
        }

        void UpdateDeviantArtSection(BridgeConfig config)
        {
            var typedConfig = config as DeviantArtConfig;

            if (typedConfig == null)
                typedConfig = new DeviantArtConfig();

            GetView<ExtendedPicker>("deviantart.Source").SetSelection(EnumHelper.EnumToString(typedConfig.Type));
            SetMainValue(BridgeType.DeviantArt, typedConfig.Name);
            SetIncImage(BridgeType.DeviantArt, typedConfig.IncludeImage);
        }

        DeviantArtConfig GetDeviantArtConfig()
        {
            DeviantArtConfig config = new DeviantArtConfig();

            config.Name = MainValue(BridgeType.DeviantArt);
            config.IncludeImage = IncImage(BridgeType.DeviantArt);

            string name = GetView<ExtendedPicker>("deviantart.Source").GetSelection();
            // A picker value that does not parse falls back to Gallery, matching the preset used
            // when the section is built.
            config.Type = EnumHelper.StringToEnum(name, DeviantArtConfig.SourceType.Gallery);

            return config;
        }

        // Facebook
        Section AddFacebookSection()
        {
            // Facebook has only the account entry and a red warning, with no image switch, so its
            // Update and Get touch only the main entry.
            AddSection(BridgeType.Facebook);

            AddMain(BridgeType.Facebook);

            Label labelMainWarning = AddLabel("facebook.MainWarning");
            labelMainWarning.TextColor = Color.Red;

            EndSection();

            return currentSection;
        }

        void UpdateFacebookSection(BridgeConfig config)
        {
            var typedConfig = config as FacebookConfig;

            if (typedConfig == null)
                typedConfig = new FacebookConfig();

            // An unmatched or null config leaves the account text at a new FacebookConfig's
            // default.
            SetMainValue(BridgeType.Facebook, typedConfig.Account);
        }

        FacebookConfig GetFacebookConfig()
        {
            FacebookConfig config = new FacebookConfig();

            // Only the account is read back; the warning label holds no setting.
            config.Account = MainValue(BridgeType.Facebook);

            return config;
        }

        // Twitter
        Section AddTwitterSection()
        {
            AddSection(BridgeType.Twitter);

            AddMain(BridgeType.Twitter);

            Label labelMainWarning = AddLabel("twitter.MainWarning");
            labelMainWarning.TextColor = Color.Red;

            EndSection();

            return currentSection;
        }

        void UpdateTwitterSection(BridgeConfig config)
        {
            var typedConfig = config as TwitterConfig;

            if (typedConfig == null)
                typedConfig = new TwitterConfig();

            SetMainValue(BridgeType.Twitter, typedConfig.Account);
        }

        TwitterConfig GetTwitterConfig()
        {
            TwitterConfig config = new TwitterConfig();

            config.Account = MainValue(BridgeType.Twitter);

            return config;
        }
    }
}
