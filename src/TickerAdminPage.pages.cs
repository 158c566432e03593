 /*
  * Three pages that create, delete and restyle a ticker. Each one reads user input, locks the page
  * and posts an RPC request that carries the user id and session from CoreInfo, then unlocks the
  * page. Only when the server returns a result does a page update App's personal tickers, notify
  * the optional TickerAdminEvents listener and change the navigation stack. Saving a new logo
  * takes three calls in order: get an upload token, upload the picked image, then send the ticker
  * update with the returned media info.
  */
 using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using telvelio.shared;
using telvelio.system;
using telvelio.shared.RPC;

namespace telvelio
{
    class CreateTickerPage : StackPage
    {
        /// <summary>
        /// May be null; every use checks for null before calling Added.
        /// </summary>
        private TickerAdminEvents events;

        public CreateTickerPage(TickerAdminEvents events = null) : base("CreateTickerPage", true)
        {
            this.events = events;

            AddSpacer(App.SpacerHeight);

            Section section = AddSection("Title");
            var entTitle = AddEntry("TitleEntry");
            EndSection(section);

            section = AddSection("Identifier");
            var entId = AddEntry("IdentifierEntry");
            // Every title change overwrites the identifier entry with a valid identifier derived
            // from the new title, so manual edits to the identifier are lost whenever the title is
            // edited again.
            entTitle.TextChanged += (s, e) =>
            {
                entId.Text = RPCTickerCreateRequest.ToValidIdentifier(e.NewTextValue);
            };
            EndSection(section);

            AddSubmitButton("Create", Create);
        }

        private async Task Create()
        {
            LockPage(true);

            // Views are found by the names passed to AddEntry in the constructor, so those names
            // must match.
            string name = GetView<Entry>("TitleEntry").Text;
            string identifier = GetView<Entry>("IdentifierEntry").Text;
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            var ticker = new RPCTickerEx();
            {
                ticker.Name = name;
                ticker.Identifier = identifier;
            }

            var request = new RPCTickerCreateRequest();
            {
                request.UserId = user.UserId;
                request.Session = session;

                request.Ticker = ticker;
                // Set from a freshly created ticker, which has no id yet, so this sends 0.
                request.TickerId = ticker.TickerId;
            }
            var response = await Post<RPCTickerCreateResponse>(request,true,false);

            UnlockPage();

            // The assignment inside the condition replaces the local ticker with the server's
            // ticker, so App, the listener and the next page all get the server's copy with its
            // assigned id.
            if (response.HasResult() && (ticker = response.Result) != null)
            {
                App.Instance.AddPersonalTicker(ticker);

                if (events != null)
                    events.Added(ticker);

                // Needs at least two pages on the stack. The page below is captured before popping
                // so the admin page can be pushed onto it, which in effect replaces this page with
                // the new ticker's admin page.
                var back = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];

                await Navigation.PopAsync();
                await back.Navigation.PushAsync(new TickerAdminPage(ticker, false, events));
            }
        }
    }

    class DeleteTickerPage : StackPage
    {
        private RPCTickerEx ticker;
        private TickerAdminEvents events;

        public DeleteTickerPage(RPCTickerEx ticker, TickerAdminEvents events) : base("DeleteTickerPage", true)
        {
            this.ticker = ticker;
            this.events = events;

            AddSpacer(App.SpacerHeight);

            Section secInfo = AddSection("DeleteSection");
            AddLabel("Info");
            EndSection(secInfo);

            var submit = AddSubmitButton("Delete", Delete);
            // Border and background are both set red so the button reads as destructive.
            submit.Button.BorderColor = submit.Button.BackgroundColor = Color.Red;
        }

        private async Task Delete()
        {
            var user = CoreInfo.GetUser();
            var session = CoreInfo.GetUserSession();

            // Nothing is sent unless the user confirms; declining leaves the page as it was, and
            // it was never locked.
            if (await Confirm("Delete"))
            {
                LockPage(true);

                var request = new RPCTickerDeleteRequest();
                {
                    request.UserId = user.UserId;
                    request.Session = session;
                    request.TickerId = ticker.TickerId;
                }
                var response = await Post<RPCTickerDeleteResponse>(request,true,false);

                UnlockPage();

                // On success the ticker leaves App's personal list before the listener hears of
                // the removal.
                if (response.HasResult())
                {
                    App.Instance.RemovePersonalTicker(ticker);

                    if(events != null)
                        events.Removed(ticker);

                    // Two pages are popped, this one and the one beneath it, so the user lands two
                    // levels back; the stack must hold at least two pages.
                    var back = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];

                    await Navigation.PopAsync();
                    await back.Navigation.PopAsync();
                }
            }
        }
    }

    class EditTickerStylePage : StackPage
    {
        private TickerView tickerView;
        private RPCTickerEx ticker;
        private TickerAdminEvents events;
        /// <summary>
        /// Stays null until the user picks an image; Save uploads a logo only when it is set.
        /// </summary>
        private ImageInfo imageInfo;

        public EditTickerStylePage(RPCTickerEx ticker, TickerAdminEvents events) : base("EditTickerStylePage", true)
        {
            this.events = events;
            this.ticker = ticker;

            // This preview is shared with the picker callback, which refreshes its logo before
            // anything is saved.
            tickerView = new TickerView(ticker, false, true);
            AddView(tickerView);

            AddSpacer(App.SpacerHeight);

            var secLogo = AddSection("Logo");
            Xamarin.Forms.Image logo = new ExtendedImage();
            // With no existing logo the image stays empty on its white background until an image
            // is picked.
            if (ticker.Logo != null)
            {
                logo.Source = new ExtendedUriImageSource()
                {
                    Uri = Resolver.Resolve(ticker.Logo, RPCMediaOptions.NONE),
                    LifeTime = TimeSpan.FromDays(1)
                };
            }
            logo.Aspect = Aspect.AspectFit;
            logo.WidthRequest = logo.HeightRequest = 120;
            logo.BackgroundColor = Color.White;

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) =>
            {
                // The picker uses the same options as the upload, so the preview matches what will
                // be sent.
                App.OpenImagePicker(new Action<ImageInfo>((ImageInfo imageInfo) =>
                {
                    this.imageInfo = imageInfo;
                    logo.Source = new ExtendedFileImageSource()
                    {
                        File = imageInfo.Path
                    };

                    // Only the local preview changes here; the server sees the new logo after
                    // Save.
                    tickerView.UpdateLogo(logo.Source);

                }), GetImageOptions());
            };
            logo.GestureRecognizers.Add(tapGesture);

            ContentView border = new ContentView() { BackgroundColor = Color.Black, Padding = new Thickness(0.5) };
            border.Content = logo;

            var stackLogo = new StackLayout() { Orientation = StackOrientation.Vertical,HorizontalOptions = LayoutOptions.Center };
            stackLogo.Children.Add(border);

            AddView(stackLogo);
            EndSection(secLogo);

            AddSubmitButton("Save", Save);
        }

        /// <summary>
        /// Asks for a PNG resized to RPCMedia.TickerLogoSize without keeping the aspect ratio. Both
        /// the picker and the upload use it.
        /// </summary>
        private ImageOptions GetImageOptions()
        {
            return new ImageOptions() { AsPNG = true, ForceResize = true,MaxSize = RPCMedia.TickerLogoSize, KeepAspect = false };
        }

        private async Task Save()
        {
            LockPage(true);

            var user = CoreInfo.GetUser();
            var session = CoreInfo.GetUserSession();

            var request = new RPCTickerUpdateRequest();
            {
                request.UserId = user.UserId;
                request.Session = session;
                request.TickerId = ticker.TickerId;
            }

            // Without a picked image the update request carries only the user id, session and
            // ticker id.
            if (imageInfo != null)
            {
                RPCUploadTokenRequest tokenRequest = new RPCUploadTokenRequest()
                {
                    UserId = user.UserId,
                    TickerId = ticker.TickerId,
                    Session = session
                };
                // The token is requested through PostEncrypted. A null TokenData ends Save with an
                // alert and an unlocked page, and no update is sent.
                RPCUploadTokenResponse tokenResponse = await PostEncrypted<RPCUploadTokenResponse>(tokenRequest, false);
                byte[] tokenData = tokenResponse.TokenData;

                if (tokenData == null)
                {
                    Alert("MediaUploadFailed");
                    UnlockPage();
                    return;
                }

                RPCUploadImageRequest imageRequest = new RPCUploadImageRequest()
                {
                    TokenData = tokenData,
                    Options = GetImageOptions(),
                    TargetType = RPCMediaType.PNG,
                    TargetOptions = RPCMediaOptions.NONE
                };

                var info = new RPCFileInfo();
                {
                    info.LocalFile = imageInfo.Path;
                    info.FileName = System.IO.Path.GetFileName(imageInfo.Path);
                }
                // The upload names the file by the last part of the picked local path.
                imageRequest.AddFileInfo(info);
                RPCUploadImageResponse imageResponse = await Post<RPCUploadImageResponse>(imageRequest, false, true);

                if(!imageResponse.HasResult())
                {
                    Alert("MediaUploadFailed");
                    UnlockPage();
                    return;
                }

                // The uploaded media info bytes are sent base64-encoded under the "Image" key of
                // the update request.
                request.AddValue("Image", System.Convert.ToBase64String(imageResponse.Result.Info));
            }

            var response = await Post<RPCTickerUpdateResponse>(request,true,false);

            UnlockPage();

            // The listener receives the server's updated ticker, and the page closes only when a
            // result came back; otherwise it stays open and unlocked.
            if(response.Result != null)
            {
                if (events != null)
                    events.Updated(response.Result);

                await Navigation.PopAsync();
            }
        }
    }

}
