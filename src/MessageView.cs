/*
 * Builds one timeline entry for a message as an absolute layout. The entry holds the ticker logo
 * and name, a relative date, formatted message text, an optional preview image with a credit
 * label, a row of action icons and an optional end ruler. The constructor creates every child and
 * stacks them with a running Y offset, then stores the total in CalculatedHeight and
 * HeightRequest. Update repeats that height calculation when a reused view is bound to another
 * message. Static tap handlers toggle favourites or open image, browser and detail pages, and post
 * trend requests. EnableTapEvents attaches those handlers to the children, and Appearing and
 * Disappearing load and release image sources for views shown in cells.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using telvelio.shared;
using telvelio.shared.RPC;
using System.Threading.Tasks;
using telvelio.system;

namespace telvelio {
    /// <summary>
    /// Children are placed at absolute coordinates computed from App.ScreenWidth and AppConstants,
    /// so the view works out and sets its own HeightRequest instead of relying on measurement.
    /// </summary>
    class MessageView : AbsoluteLayout, IThemeable {

        /// <summary>
        /// Both fields are replaced by Update. The share tap, UpdateTicker and ThemeChanged read
        /// them at the time they run.
        /// </summary>
        protected RPCTicker ticker;
        protected RPCFeed feed;

        public RPCFeed Feed { get { return feed; } }
        public RPCTicker Ticker { get { return ticker; } }
        /// <summary>
        /// Set by the constructor and replaced by Update. The tap lambdas read this property when a
        /// tap happens, so rebinding the view also changes which message the taps act on.
        /// </summary>
        public RPCMessage Message { get; private set; }

        /// <summary>
        /// Total height in layout units. It is at least TickerLogoTopOffset + TickerLogoSize + 5,
        /// so a one-line message still clears the logo.
        /// </summary>
        public double CalculatedHeight { get; private set; }

        ExtendedLabel tickerName;
        Image tickerLogo;
        ExtendedLabel messageText;
        Image messageImage;
        ExtendedLabel imageCredit;
        ExtendedLabel messageDate;
        BoxView background;

        tfIcon detailIcon;
        tfIcon favouriteIcon;
        ExtendedLabel favouriteText;
        tfIcon shareIcon;
        tfIcon markAsReadIcon;
        BoxView endRuler;

        /// <summary>
        /// Captured from AppConstants.MessageLeftMargin at construction. Update uses it as the x
        /// position of the image and credit when it resets their bounds.
        /// </summary>
        int originalMessageLeftMargin;

        /// <summary>
        /// Shows the mark-as-read icon and tints the background only when the options support it,
        /// the user setting is on and a message is bound. In every other case the icon is hidden
        /// and the default colours are restored. The method reads options, background and
        /// markAsReadIcon, so it can run only after the constructor has created them.
        /// </summary>
        public void MarkAsReadChanged(){

            var read = false;

            // When the feature is active, the read state comes from MarkAsReadManager, keyed by
            // message id.
            if (options.MarkAsReadSupport && CoreInfo.Settings.TimelineEnableMarkAsRead && Message != null) {
                read = MarkAsReadManager.IsRead(Message.MessageId);

                // Visibility is written only when it actually changes.
                if (!markAsReadIcon.IsVisible) {
                    markAsReadIcon.IsVisible = true;
                }

                // Read messages get the mark-as-read background and a base-coloured icon. Unread
                // messages keep the normal background and a social-coloured icon.
                if (read){
                    background.BackgroundColor = Theme.BackgroundColorMarkAsRead;
                    markAsReadIcon.TextColor = Theme.BaseColor.MultiplyAlpha(0.9);

                } else {
                    background.BackgroundColor = Theme.BackgroundColor;
                    markAsReadIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
                }
            } else {

                if (markAsReadIcon.IsVisible) {
                    markAsReadIcon.IsVisible = false;
                }

                background.BackgroundColor = Theme.BackgroundColor;
                markAsReadIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
            }
        }

        /// <summary>
        /// Refreshes the favourite count and icon from the bound message and FavouriteManager. It
        /// needs favouriteIcon and favouriteText to exist.
        /// </summary>
        public void UpdateFavourite() {

            // A count of zero or less shows no text rather than "0".
            if (Message.FavoriteCount > 0) {
                favouriteText.Text = Message.FavoriteCount.ToString();
            } else {
                favouriteText.Text = string.Empty;
            }

            // The favourite state selects one of two glyphs and tints both the icon and the count.
            // Favourites use BaseColor and others use SocialColor.
            if (FavouriteManager.IsFavourite(Message.MessageId)) {
                favouriteIcon.Text = "\ue90b";
                favouriteIcon.TextColor = Theme.BaseColor.MultiplyAlpha(0.9);
                favouriteText.TextColor = Theme.BaseColor;
            } else {
                favouriteIcon.Text = "\ue90c";
                favouriteIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
                favouriteText.TextColor = Theme.SocialColor;
            }
        }

        /// <summary>
        /// Toggles the favourite state of a message. When the message is already a favourite it is
        /// removed, otherwise it is added. The cloud flag passed to FavouriteManager decides
        /// whether the change also goes to the cloud. The caller in EnableTapEvents awaits this
        /// method and then calls UpdateFavourite to redraw the icon.
        /// </summary>
        public static async Task FavouriteTapped(RPCMessage message) {

            // The welcome ticker only shows an alert and changes nothing.
            if (message.TickerId == WelcomePage.WelcomeId) {
                App.Instance.CurrentPage.Alert("NotAvailableInDemo");
                return;
            }


            var remove = FavouriteManager.IsFavourite(message.MessageId);
            var setAsCloudFavourite = false;

            if (!remove) {
                if (CloudManager.IsCloudEnabled) {
                    // Because of the short-circuit, the confirmation dialog appears only when
                    // cloud is enabled and favourites are not synced automatically.
                    if (CloudManager.AutoSyncFavourites || await App.Instance.CurrentPage.Confirm("SyncFavourites")) {
                        setAsCloudFavourite = true;
                    }
                }
                
            } else {
                // On removal, the cloud copy is removed only when the message is already stored as
                // a cloud favourite.
                if (CloudManager.IsCloudFavourite(message.TickerId, message.MessageId)) {
                    setAsCloudFavourite = true;
                }
            }


            if (!remove) {
                await FavouriteManager.AddLocalFavourite(message, setAsCloudFavourite);
            } else {
                await FavouriteManager.RemoveLocalFavourite(message, setAsCloudFavourite);
            }
        }

        /// <summary>
        /// Opens the full image of a message in a modal ImagePage. The image is resolved with
        /// RPCMediaOptions.NONE and a one-day cache lifetime. If the resolver yields no Uri, the
        /// method does nothing.
        /// </summary>
        public static async Task ImageTapped(RPCMessage message) {

            var imageSource = new ExtendedUriImageSource() {
                Uri = system.Resolver.Resolve(message.Image, RPCMediaOptions.NONE),
                LifeTime = TimeSpan.FromDays(1)
            };
            if (imageSource.Uri != null) {
                var caption = message.Title;
                // With no title, the caption is the first line of the message text. For example,
                // "Hello\nWorld" gives "Hello". A text that starts with a newline has lineEnd 0,
                // so the whole text is kept.
                if (string.IsNullOrEmpty(caption)) {
                    caption = message.Message;
                    var lineEnd = caption.IndexOf('\n');
                    if (lineEnd > 0) {
                        caption = caption.Substring(0, lineEnd);
                    }
                }
                // The trend request is queued on the main thread and not awaited, so the modal
                // page opens without waiting for the network. Its response is discarded.
                Device.BeginInvokeOnMainThread(async () => {
                    var trendImageRequest = new RPCTrendImageRequest();
                    trendImageRequest.Device = CoreInfo.GetDevice();
                    trendImageRequest.MessageId = message.MessageId;
                    trendImageRequest.LanguageCode = App.LanguageCode;
                    trendImageRequest.CountryCode = App.RegionCode(false);

                    var client = new Client();
                    client.Verbose = false;

                    await client.SendRequest<RPCTrendResponse>(trendImageRequest).ConfigureAwait(false);
                });
                await App.Instance.PushModal(new ImagePage(imageSource, caption), false, true, true);
            }
        }

        /// <summary>
        /// Handles a tap on the message text. If the message has a URL, a trend link request is
        /// posted and the link opens in the internal BrowserPage or through App.OpenUrl. If there
        /// is no URL, the detail page opens instead. Any exception is swallowed by the outer catch,
        /// so a tap never throws to the gesture recognizer.
        /// </summary>
        public static void MessageTapped(RPCMessage message) {
            
            try {
                if (!string.IsNullOrEmpty(message.Url)) {
                    
                    Device.BeginInvokeOnMainThread(async () => {
                        var trendLinkRequest = new RPCTrendLinkRequest();
                        trendLinkRequest.Device = CoreInfo.GetDevice();
                        trendLinkRequest.MessageId = message.MessageId;
                        trendLinkRequest.CountryCode = App.RegionCode(false);
                        trendLinkRequest.LanguageCode = App.LanguageCode;

                        var client = new Client();
                        client.Verbose = false;

                        await client.SendRequest<RPCTrendResponse>(trendLinkRequest).ConfigureAwait(false);
                    });

                    if (CoreInfo.Settings.UseInternalBrowser) {
                        try {

                            // Non-http schemes are thrown on purpose so the inner catch hands them
                            // to App.OpenUrl. A URL that cannot be parsed throws again at that
                            // point and ends in the outer catch.
                            var uri = new Uri(message.Url);
                            // StartsWith("http") accepts both http and https.
                            if (uri.Scheme.StartsWith("http")) {

                                
                                Device.BeginInvokeOnMainThread(async () => {
                                    // On iOS the browser opens as a modal. On other platforms it
                                    // is pushed onto the current page's navigation stack.
                                    if (Device.OS == TargetPlatform.iOS) {
                                        await App.Instance.PushModal(new BrowserPage(uri), true, true, false);
                                    } else {
                                        await App.Instance.CurrentPage.Navigation.PushAsync(new BrowserPage(uri));
                                    }
                                });
                            } else {
                                throw new Exception("Invalid Scheme");
                            }

                        } catch {
                            App.OpenUrl(new Uri(message.Url));
                        }
                    } else {
                        App.OpenUrl(new Uri(message.Url));
                    }

                } else {
                    DetailTapped(message);
                }
            } catch {
                //nop
            }
        }

        /// <summary>
        /// Posts two separate items to the main thread: pushing a MessagePage and sending a trend
        /// detail request. The method returns before either runs, and neither result is observed.
        /// </summary>
        public static void DetailTapped(RPCMessage message) {

            Device.BeginInvokeOnMainThread(async() => {
                await App.Instance.CurrentPage.Navigation.PushAsync(new MessagePage(message));
            });

            Device.BeginInvokeOnMainThread(async () => {
                var trendDetailRequest = new RPCTrendDetailRequest();
                trendDetailRequest.Device = CoreInfo.GetDevice();
                trendDetailRequest.MessageId = message.MessageId;
                trendDetailRequest.LanguageCode = App.LanguageCode;
                trendDetailRequest.CountryCode = App.RegionCode(false);

                var client = new Client();
                client.Verbose = false;

                await client.SendRequest<RPCTrendResponse>(trendDetailRequest).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Each call adds one more recognizer. Calling EnableTapEvents twice without
        /// DisableTapEvents in between makes each tap run its action twice.
        /// </summary>
        void AddTap(View view, Action action) {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Command = new Command(action);
            view.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// These flags are read only inside EnableTapEvents. Changing one later does not affect
        /// recognizers that are already attached.
        /// </summary>
        public bool LinkTapEnabled = true;
        public bool ImageTapEnabled = true;
        public bool FavouriteTapEnabled = true;
        public bool LogoTapEnabled = true;
        public bool ShareTapEnabled = true;
        public bool MessageTapEnabled = true;
        public bool MarkAsReadTapEnabled = true;

        /// <summary>
        /// Attaches tap actions to each child that exists and whose flag allows it. LinkTapEnabled
        /// controls the detail icon, and LogoTapEnabled controls both the logo and the ticker name.
        /// Every lambda reads Message when tapped rather than when attached.
        /// </summary>
        public void EnableTapEvents() {

            if (detailIcon != null && LinkTapEnabled) {
                AddTap(detailIcon, () => {
                    DetailTapped(Message);
                });
            }


            if (markAsReadIcon != null && MarkAsReadTapEnabled) {
                AddTap(markAsReadIcon, () => {
                    // Marking as read is followed immediately by MarkAsReadChanged, so the
                    // background and icon colour update without waiting for other code.
                    MarkAsReadManager.MarkAsRead(Message.MessageId);
                    MarkAsReadChanged();
                });
            }

            if (favouriteIcon != null && FavouriteTapEnabled) {
                // The command runs this async lambda without awaiting it. UpdateFavourite runs
                // only after FavouriteTapped has finished adding or removing the favourite.
                AddTap(favouriteIcon, async () => {
                    await MessageView.FavouriteTapped(Message);
                    UpdateFavourite();
                });
            }

            if (messageImage != null && ImageTapEnabled) {
                AddTap(messageImage, async () => {
                    await ImageTapped(Message);
                });
            }

            if (tickerLogo != null && LogoTapEnabled) {
                AddTap(tickerLogo, async () => {
                    await TickerManager.OpenTickerPage(Message.TickerId, Message.TickerRevision);
                });
            }

            if (tickerName != null && LogoTapEnabled) {
                AddTap(tickerName, async () => {
                    await TickerManager.OpenTickerPage(Message.TickerId, Message.TickerRevision);
                });
            }

            if (messageText != null && MessageTapEnabled) {
                AddTap(messageText, () => {
                    MessageTapped(Message);                    
                });
            }

            if (shareIcon != null && ShareTapEnabled) {
                AddTap(shareIcon, () => {
                    App.ShareMessage(Message, ticker);
                });
            }
        }

        /// <summary>
        /// Clears every gesture recognizer on these children, including any added outside AddTap.
        /// </summary>
        public void DisableTapEvents() {

            if (detailIcon != null) {
                detailIcon.GestureRecognizers.Clear();
            }

            if (favouriteIcon != null) {
                favouriteIcon.GestureRecognizers.Clear();
            }

            if (messageImage != null) {
                messageImage.GestureRecognizers.Clear();
            }

            if (tickerLogo != null) {
                tickerLogo.GestureRecognizers.Clear();
            }

            if (tickerName != null) {
                tickerName.GestureRecognizers.Clear();
            }

            if (messageText != null) {
                messageText.GestureRecognizers.Clear();
            }

            if (shareIcon != null) {
                shareIcon.GestureRecognizers.Clear();
            }
        }

        /// <summary>
        /// Assigned first in the constructor, because UpdateMessage, MarkAsReadChanged and
        /// Appearing all read it.
        /// </summary>
        MessageViewOptions options;

        /// <summary>
        /// Builds the children from top to bottom. currentY tracks the bottom of the last placed
        /// element and ends as the view's height. The order matters: options before UpdateMessage,
        /// text measured before the image is placed, icons positioned at the final currentY, and
        /// MarkAsReadChanged last, after background and markAsReadIcon exist.
        /// </summary>
        public MessageView(RPCMessage message, RPCTicker ticker, RPCFeed feed, MessageViewOptions options) {

            this.options = options;

            background = new BoxView() {
                BackgroundColor = Theme.BackgroundColor
            };

            AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);
            // With proportional flags on all four values, the background spans the full width and
            // 1.01 of the view's height.
            AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0, 0, 1.0, 1.01));

            Children.Add(background);

            if (options.ShowTrendBorder) {

                var trendBorder = new BoxView() {
                    BackgroundColor = Theme.BaseColor
                };
                AbsoluteLayout.SetLayoutFlags(trendBorder, AbsoluteLayoutFlags.HeightProportional);
                // Only the height is proportional, so the trend border is a strip 5 units wide
                // down the left edge.
                AbsoluteLayout.SetLayoutBounds(trendBorder, new Rectangle(0, 0, 5, 1.01));


                Children.Add(trendBorder);

            }

            this.BackgroundColor = Theme.BackgroundColor;

            originalMessageLeftMargin = AppConstants.MessageLeftMargin;

            // Outside a cell, a negative left padding shifts the whole content left by
            // BorderMargin.
            if (!options.InCell)
                this.Padding = new Thickness(-AppConstants.BorderMargin, 0, 0, 0);
            
            Message = message;
            this.ticker = ticker;
            this.feed = feed;

            // The logo is square, with both sides set to TickerLogoSize.
            tickerLogo = TickerOptions.GetLogo(ticker.Logo);
            tickerLogo.HeightRequest = tickerLogo.WidthRequest = AppConstants.TickerLogoSize;
            

            // The welcome message uses a bundled logo file instead of the ticker's logo.
            if (message.MessageId == WelcomePage.WelcomeId) {
                tickerLogo.Source = ImageSource.FromFile("Images/welcomelogo.png");
            } 

            tickerName = new ExtendedLabel() {
                LineBreakMode = LineBreakMode.NoWrap
            };

            // UpdateTicker writes to tickerName and reads the ticker field, so both must be set
            // before this call.
            UpdateTicker(feed);

            Children.Add(tickerLogo, new Point(AppConstants.BorderMargin, AppConstants.TickerLogoTopOffset));
            Children.Add(tickerName, AppConstants.TickerNamePosition);



            messageDate = new ExtendedLabel();
            if (options.ShowDate) {
                messageDate.Text = TimeStampToMessageTime(message.TimeStamp);
            } else {
                messageDate.Text = string.Empty;
            }
            messageDate.HorizontalTextAlignment = TextAlignment.End;
            messageDate.VerticalTextAlignment = TextAlignment.Center;
            // The date label is two-thirds of the logo size, truncated by the int cast. A logo
            // size of 48 gives 31.
            messageDate.WidthRequest = (int)(AppConstants.TickerLogoSize * 0.66);
            messageDate.FontFamily = App.DefaultFont(FontAttributes.Italic);
            messageDate.TextColor = Theme.MessageTitleColor;
            messageDate.FontSize = App.SmallTextSize;

            // The date label is right-aligned: its x position is ScreenWidth minus its width minus
            // BorderMargin.
            Children.Add(messageDate, new Point(App.ScreenWidth - messageDate.WidthRequest - AppConstants.BorderMargin, AppConstants.MessageDateTopPadding));

           

            messageText = new ExtendedLabel();
            
            // The formatted text must be set before CalculateLabelHeight measures the label at the
            // next step.
            UpdateMessage(message);

            messageText.WidthRequest = App.ScreenWidth - AppConstants.MessageLeftMargin - AppConstants.BorderMargin;
            double messageHeight = App.CalculateLabelHeight(messageText, messageText.WidthRequest);

            Children.Add(messageText, new Point(AppConstants.MessageLeftMargin, AppConstants.TickerLogoTopOffset + AppConstants.MessageTopPadding));

            // Example: with TickerLogoTopOffset 10, a measured text height of 40 and
            // CalculatedMessageHeightOffset 5, the image row starts at Y 55.
            double currentY = AppConstants.TickerLogoTopOffset + messageHeight + AppConstants.CalculatedMessageHeightOffset;
         

            // The image view is always created with height 0, so it takes no space when there is
            // no picture. This keeps the field non-null for Update, Appearing and the tap wiring.
            messageImage = new ExtendedImage();
            messageImage.HeightRequest = 0;
            messageImage.WidthRequest = App.ScreenWidth - AppConstants.MessageLeftMargin - AppConstants.BorderMargin;
            messageImage.Aspect = Aspect.AspectFill;

            Children.Add(messageImage, new Point(AppConstants.MessageLeftMargin, currentY + AppConstants.Margin));

            imageCredit = new ExtendedLabel();
            imageCredit.BackgroundColor = Color.Black.MultiplyAlpha(0.8);
            imageCredit.TextColor = Color.White;
            imageCredit.FontSize = App.MicroTextSize;
            imageCredit.FontFamily = App.DefaultFont(FontAttributes.Bold);
            imageCredit.IsVisible = false;

            // The credit is placed MicroTextSize below the image's top edge, so it sits over the
            // image.
            Children.Add(imageCredit, new Point(AppConstants.MessageLeftMargin, currentY + App.MicroTextSize + AppConstants.Margin));

            if (message.Image != null) {
                if (options.ShowImage) {

                    // Images always show outside cells. Inside a cell they show only when timeline
                    // images are not disabled in the settings.
                    if (!options.InCell || !CoreInfo.Settings.TimeLineImagesDisabled) {
                        messageImage.Source = TickerOptions.GetImageSource(message.Image, RPCMediaOptions.SMALLPREVIEW);
                        // The height is a third of the width, capped at ImageMaxHeight. A width of
                        // 300 gives 99.9, or ImageMaxHeight if that is smaller.
                        messageImage.HeightRequest = Math.Min(messageImage.WidthRequest * 0.333, AppConstants.ImageMaxHeight);

                        if (!string.IsNullOrEmpty(message.ImageCopyright)) {
                            imageCredit.IsVisible = true;
                            imageCredit.Text = " " + message.ImageCopyright + " ";
                        }
                        currentY += messageImage.HeightRequest + AppConstants.Margin;
                    }
                }
            }

            // The icon row height is the icon size plus a margin above and below. An icon size of
            // 20 with a margin of 5 gives 30.
            int iconHeight = (int)(App.MessageIconSize + 2 * AppConstants.Margin);


            detailIcon = new tfIcon();
            detailIcon.Text = "\ue912";
            detailIcon.FontSize = App.MessageIconSize - 1;
            detailIcon.WidthRequest = App.MessageIconSize * 3;
            detailIcon.HeightRequest = iconHeight;
            detailIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
            detailIcon.HorizontalTextAlignment = detailIcon.VerticalTextAlignment = TextAlignment.Center;
            Children.Add(detailIcon);

            shareIcon = new tfIcon();
            shareIcon.Text = "\ue90e";
            shareIcon.FontSize = App.MessageIconSize + 1;
            shareIcon.WidthRequest = App.MessageIconSize * 3;
            shareIcon.HeightRequest = iconHeight;
            shareIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
            shareIcon.HorizontalTextAlignment = shareIcon.VerticalTextAlignment = TextAlignment.Center;
            Children.Add(shareIcon);

            favouriteIcon = new tfIcon();
            favouriteIcon.FontSize = App.MessageIconSize + 1;
            favouriteIcon.WidthRequest = App.MessageIconSize * 3;
            favouriteIcon.HeightRequest = iconHeight;
            favouriteIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
            favouriteIcon.HorizontalTextAlignment = favouriteIcon.VerticalTextAlignment = TextAlignment.Center;


            favouriteText = new ExtendedLabel();
            favouriteText.FontFamily = App.DefaultFont();
            favouriteText.FontSize = (int)(App.SmallTextSize);
            favouriteText.HeightRequest = iconHeight;
            favouriteText.VerticalTextAlignment = TextAlignment.Center;
            // Both favouriteIcon and favouriteText exist at this point. The favourite glyph is set
            // only by this call, because no Text was assigned to the icon above.
            UpdateFavourite();

            Children.Add(favouriteIcon);
            Children.Add(favouriteText);

            markAsReadIcon = new tfIcon();
            markAsReadIcon.Text = "\ue911";
            markAsReadIcon.FontSize = App.MessageIconSize;
            markAsReadIcon.WidthRequest = App.MessageIconSize * 3;
            markAsReadIcon.HeightRequest = iconHeight;
            markAsReadIcon.TextColor = Theme.SocialColor.MultiplyAlpha(0.9);
            markAsReadIcon.HorizontalTextAlignment = markAsReadIcon.VerticalTextAlignment = TextAlignment.Center;
            Children.Add(markAsReadIcon);

            // All icons are placed on one row at the current Y, below the text and any image.
            UpdateIcons(currentY);

            // Without buttons, the icons, count and date are removed from the layout but their
            // fields stay set. UpdateFavourite, UpdateIcons and MarkAsReadChanged keep writing to
            // the detached views.
            if (!options.ShowButtons) {
                Children.Remove(favouriteText);
                Children.Remove(detailIcon);
                Children.Remove(shareIcon);
                Children.Remove(favouriteIcon);
                Children.Remove(messageDate);
                Children.Remove(markAsReadIcon);
                currentY += AppConstants.Margin;
            } else {
                currentY += iconHeight;
            }



            // Example: with currentY 70, TickerLogoTopOffset 10 and TickerLogoSize 48, the minimum
            // is 63, so the height is 70.
            int newHeight = (int)Math.Max(currentY , AppConstants.TickerLogoTopOffset + AppConstants.TickerLogoSize + 5);

            if (options.ShowEnd) {

                endRuler = new BoxView() {
                    BackgroundColor = Theme.RulerColor
                };

                Children.Add(endRuler);
                AbsoluteLayout.SetLayoutBounds(endRuler, new Rectangle(AppConstants.BorderMargin, newHeight - 0.5, App.ScreenWidth - (2 * AppConstants.BorderMargin), 0.5));
            }

            // Views inside cells load their image and logo sources through Appearing, the same
            // path used when a cell comes back on screen.
            if (options.InCell) {
                this.Appearing();
            }

            MarkAsReadChanged();

            CalculatedHeight = newHeight;
            this.HeightRequest = newHeight;
        }

        /// <summary>
        /// Only applies to views inside cells. Any pending image and logo loads are cancelled and
        /// requested again. Cancel errors are ignored. The relative date is also recomputed, so a
        /// label such as "5m" stays current each time the cell reappears.
        /// </summary>
        public void Appearing() {
            if (options.InCell) {

                if (messageImage != null) {
                    try {
                        if (messageImage.Source != null) {
                            messageImage.Source.Cancel();
                        }
                    } catch {}

                    messageImage.Source = TickerOptions.GetImageSource(this.Message.Image, RPCMediaOptions.SMALLPREVIEW);
                }

                if (tickerLogo != null) {

                    try {
                        if (tickerLogo.Source != null) {
                            tickerLogo.Source.Cancel();
                        }
                    } catch {}

                    if (Message.MessageId == WelcomePage.WelcomeId) {
                        tickerLogo.Source = ImageSource.FromFile("Images/welcomelogo.png");
                    } else {
                        tickerLogo.Source = TickerOptions.GetLogoSource(this.ticker.Logo);
                    }
                }

                if (options.ShowDate) {
                    messageDate.Text = TimeStampToMessageTime(Message.TimeStamp);
                } else {
                    messageDate.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Releases the image and logo sources of a view in a cell when it leaves the screen,
        /// cancelling any pending load first. The welcome message keeps its logo because it is a
        /// bundled file.
        /// </summary>
        public void Disappearing() {
            if (options.InCell) {
                
                if (messageImage != null) {

                    try {
                        if (messageImage.Source != null) {
                            messageImage.Source.Cancel();
                        }
                    } catch {}

                    messageImage.Source = null;
                }


                if (Message.MessageId != WelcomePage.WelcomeId) {
                    if (tickerLogo != null) {

                        try {
                            if (tickerLogo.Source != null) {
                                tickerLogo.Source.Cancel();
                            }
                        } catch {}

                        tickerLogo.Source = null;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a Unix timestamp into an age label in whole units, truncated. The thresholds
        /// are strict, so an age of exactly one day falls through to hours. For example, 30 hours
        /// gives "1d", 90 minutes gives "1h" and 59 seconds gives "0m". A timestamp in the future
        /// gives a negative minute count.
        /// </summary>
        public static string TimeStampToMessageTime(long timestamp) {

            TimeSpan span = DateTime.UtcNow - Helper.UnixTimeStampToDateTime(timestamp);
            if (span.TotalDays > 1) {
                return (int)span.TotalDays + "d";
            } else {
                if (span.TotalHours > 1) {
                    return (int)span.TotalHours + "h";
                } else {
                    return (int)span.TotalMinutes + "m";
                }
            }
        }

        /// <summary>
        /// Local and Unspecified values are converted with ToUniversalTime, which treats
        /// Unspecified as local time, before going through the Unix overload.
        /// </summary>
        public static string TimeStampToMessageTime(DateTime dt) {
            if (dt.Kind == DateTimeKind.Utc) {
                return TimeStampToMessageTime(Helper.DateTimeToUnixTimeStamp(dt));
            } else {
                return TimeStampToMessageTime(Helper.DateTimeToUnixTimeStamp(dt.ToUniversalTime()));
            }
        }

        /// <summary>
        /// Has no effect when ShowEnd was off, because no ruler exists then.
        /// </summary>
        public void UpdateSeparatorLine(bool hide) {
            if (endRuler != null) {
                if (hide && endRuler.IsVisible) {
                    endRuler.IsVisible = false;
                }

                if (!hide && !endRuler.IsVisible) {
                    endRuler.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the name spans from the ticker field. A feed name follows after two spaces in
        /// BaseColor at the smaller size. When ticker.Replacement is positive, a red "* " span is
        /// inserted in front of everything else.
        /// </summary>
        void UpdateTicker(RPCFeed feed) {

            tickerName.FormattedText = new FormattedString {
                Spans =  {
                        new Span {
                            Text = ticker.Name ,
                            ForegroundColor = Theme.TickerNameColor,
                            FontSize = AppConstants.TickerNameTextSize,
                            FontFamily = App.DefaultFont()

                        }
                    }
            };

            if (feed != null) {

                tickerName.FormattedText.Spans.Add(new Span {
                    Text = "  " + feed.Name,
                    ForegroundColor = Theme.BaseColor,
                    FontSize = App.SmallTextSize,
                    FontFamily = App.DefaultFont()
                });
            }

            if (ticker.Replacement > 0) {
                tickerName.FormattedText.Spans.Insert(0,
                        new Span {
                            Text = "* ",
                            ForegroundColor = Color.Red,
                            FontSize = AppConstants.TickerNameTextSize,
                            FontFamily = App.DefaultFont()

                        });
            }
        }


        /// <summary>
        /// Puts every icon at Y currentY, with x positions derived from the icon size. The
        /// favourite icon starts one icon size left of the message margin and its count sits to the
        /// right of it. The share icon sits 3 icon sizes past the margin. Mark-as-read and detail
        /// sit 5 and 2 icon sizes left of the right border. With ScreenWidth 360, BorderMargin 10
        /// and icon size 20, they land at x 250 and 310.
        /// </summary>
        void UpdateIcons(double currentY) {



            AbsoluteLayout.SetLayoutBounds(favouriteIcon, new Rectangle(AppConstants.MessageLeftMargin - App.MessageIconSize, currentY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(favouriteText, new Rectangle(AppConstants.MessageLeftMargin + App.MessageIconSize + 10, currentY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(shareIcon, new Rectangle(AppConstants.MessageLeftMargin + (3 * App.MessageIconSize), currentY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(markAsReadIcon, new Rectangle((App.ScreenWidth - AppConstants.BorderMargin) - (5 * App.MessageIconSize), currentY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(detailIcon, new Rectangle((App.ScreenWidth - AppConstants.BorderMargin) - (2 * App.MessageIconSize), currentY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

        }

        /// <summary>
        /// Builds the message label's spans from the bound options. Excerpt mode shows the title,
        /// or the body when there is no title, passed through Helper.ShortenString with 60 and 80.
        /// Full mode shows an optional bold title followed by the body, which is shortened with 190
        /// and 230 only when options.ShortenString is set.
        /// </summary>
        void UpdateMessage(RPCMessage message) {

            var regular = App.DefaultFont();
            var bold = App.DefaultFont(FontAttributes.Bold);

            FormattedString formatted = new FormattedString();

            if (options.Excerpt) {
                string shrinked = message.Title;
                if (string.IsNullOrEmpty(shrinked)) {
                    shrinked = message.Message;
                }

                shrinked = Helper.ShortenString(shrinked, 60, 80);


                formatted.Spans.Add(new Span {
                    Text = shrinked,
                    ForegroundColor = Theme.TextColor,
                    FontSize = AppConstants.MessageTextSize,
                    FontFamily = regular
                });
            } else {

                string body = message.Message;
                if (options.ShortenString) {
                    body = Helper.ShortenString(body, 190, 230);
                }


                if (!string.IsNullOrEmpty(message.Title)) {

                    formatted.Spans.Add(new Span {
                        Text = message.Title + "\n",
                        ForegroundColor = Theme.MessageTitleColor,
                        FontSize = AppConstants.TitleTextSize,
                        FontFamily = bold
                    });

                    // Outside Windows, an extra newline span at MessageLineBreakSize adds a small
                    // gap between the title and the body.
                    if (Device.OS != TargetPlatform.Windows) {
                        formatted.Spans.Add(new Span {
                            Text = "\n",
                            FontSize = AppConstants.MessageLineBreakSize,
                            FontFamily = regular
                        });
                    }

                    formatted.Spans.Add(new Span {
                        Text = body,
                        ForegroundColor = Theme.TextColor,
                        FontSize = AppConstants.MessageTextSize,
                        FontFamily = regular
                    });

                } else {
                    formatted.Spans.Add(new Span {
                        Text = body,
                        ForegroundColor = Theme.TextColor,
                        FontSize = AppConstants.MessageTextSize,
                        FontFamily = regular

                    });
                }
            }

            messageText.FormattedText = formatted;
        }

        /// <summary>
        /// Binds an existing view to another message, as happens when cells are reused. It repeats
        /// the constructor's height calculation but moves existing children with SetLayoutBounds
        /// instead of adding new ones. Tap handlers are not attached again, because they read
        /// Message when tapped.
        /// </summary>
        public void Update(RPCMessage message, RPCTicker ticker, RPCFeed feed) {

            Message = message;
            this.ticker = ticker;
            this.feed = feed;

            try {
                if (tickerLogo.Source != null) {
                    tickerLogo.Source.Cancel();
                }
            }catch{
            }

            if (Message.MessageId != WelcomePage.WelcomeId)
                tickerLogo.Source = TickerOptions.GetLogoSource(ticker.Logo);
            else 
                tickerLogo.Source = ImageSource.FromFile("Images/welcomelogo.png");

            UpdateTicker(feed);


            UpdateMessage(message);
            
            if (options.ShowDate) {
                messageDate.Text = TimeStampToMessageTime(message.TimeStamp);
            } else {
                messageDate.Text = string.Empty;
            }

            messageText.WidthRequest = App.ScreenWidth - AppConstants.MessageLeftMargin - AppConstants.BorderMargin;

            double messageHeight = App.CalculateLabelHeight(messageText, messageText.WidthRequest);

            double currentY = AppConstants.TickerLogoTopOffset + messageHeight + AppConstants.CalculatedMessageHeightOffset;

            // The label's height is fixed to the measured value so it matches the Y offset used
            // for the rows below.
            this.messageText.HeightRequest = messageHeight;

            try {
                if (messageImage.Source != null) {
                    messageImage.Source.Cancel();
                }
            } catch {
            }

            messageImage.WidthRequest = App.ScreenWidth - AppConstants.MessageLeftMargin - AppConstants.BorderMargin;
            // The source is assigned before the visibility test. When the test fails, the image
            // keeps this source but is collapsed into a zero rectangle.
            messageImage.Source = TickerOptions.GetImageSource(message.Image, RPCMediaOptions.SMALLPREVIEW);

            if (messageImage.Source != null && options.ShowImage && !CoreInfo.Settings.TimeLineImagesDisabled) {

                messageImage.HeightRequest = Math.Min(messageImage.WidthRequest * 0.333, AppConstants.ImageMaxHeight);
                // Unlike in the constructor, the bounds here give an explicit width and height.
                AbsoluteLayout.SetLayoutBounds(messageImage, new Rectangle(originalMessageLeftMargin, currentY + AppConstants.Margin, messageImage.WidthRequest, messageImage.HeightRequest));

                if (!string.IsNullOrEmpty(message.ImageCopyright)) {

                    if (!imageCredit.IsVisible) {
                        imageCredit.IsVisible = true;
                    }

                    imageCredit.Text = " " + message.ImageCopyright + " ";
                    AbsoluteLayout.SetLayoutBounds(imageCredit, new Rectangle(originalMessageLeftMargin, currentY + App.MicroTextSize + AppConstants.Margin, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                } else {

                    if (imageCredit.IsVisible) {
                        imageCredit.IsVisible = false;
                    }

                }

                currentY += messageImage.HeightRequest + AppConstants.Margin;

            } else {

                if (imageCredit.IsVisible) {
                    imageCredit.IsVisible = false;
                }

                messageImage.HeightRequest = 0;
                // A zero rectangle makes the image take up no space.
                AbsoluteLayout.SetLayoutBounds(messageImage, new Rectangle(0, 0, 0, 0));
            }

            // Moves the icon row to the new Y position and redraws the favourite state for the new
            // message.
            UpdateIcons(currentY);
            UpdateFavourite();

            int iconHeight = (int)(App.MessageIconSize + 2 * AppConstants.Margin);
            if (!options.ShowButtons) {
                currentY += AppConstants.Margin;
            } else {
                currentY += iconHeight;
            }

            int newHeight = (int)Math.Max(currentY , AppConstants.TickerLogoTopOffset + AppConstants.TickerLogoSize + 5);

            // Moves the ruler to the new bottom edge, using the same line as in the constructor.
            if (endRuler != null)
                AbsoluteLayout.SetLayoutBounds(endRuler, new Rectangle(AppConstants.BorderMargin, newHeight - 0.5, App.ScreenWidth - (2 * AppConstants.BorderMargin), 0.5));

            MarkAsReadChanged();

            // CalculatedHeight and HeightRequest are kept equal, exactly as in the constructor.
            this.HeightRequest = CalculatedHeight = newHeight;

        }

        /// <summary>
        /// The span colours are fixed when the spans are built, so the ticker and message spans are
        /// rebuilt here to pick up the new Theme. Background, date colour and mark-as-read state
        /// are then refreshed.
        /// </summary>
        public void ThemeChanged() {
            this.UpdateTicker(this.Feed);
            this.UpdateMessage(this.Message);

            if (this.background != null) {
                this.background.BackgroundColor = Theme.BackgroundColor;
            }

            this.messageDate.TextColor = Theme.MessageTitleColor;

            this.MarkAsReadChanged();
        }

    }
}
