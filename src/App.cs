/*
 * Runs the Xamarin.Forms application on Android: it builds the root navigation, a tab page on iOS
 * or a side-menu master-detail page on Android and Windows, and keeps device, user, settings and
 * ticker state in Application.Properties. OnStart loads those properties into CoreInfo before
 * OnResume and OnActivated send the device hello request that registers the device and its push
 * token. Post wraps server calls with cancellation, error toasts and cloud sync, then cancels and
 * replaces the shared token source behind Token, which OnSleep also cancels. Android intents serve
 * image picking, sharing, rating and incoming links, and unhandled exceptions go to a crash file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Android.Content;
using Android.Util;
using Android.Widget;
using ModernHttpClient;
using Newtonsoft.Json;
using telvelio.Droid;
using telvelio.IO;
using telvelio.shared;
using telvelio.shared.RPC;
using telvelio.system;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using ResultCode = Android.App.Result;
using File = System.IO.File;

namespace telvelio
{

    class App : Application
    {
		/// <summary>
		/// Set by PlatformInit: true on phones and every other non-tablet idiom, false on tablets.
		/// </summary>
		public static bool SkipPreviewImages;

		public const bool UseListViewRecycling = true;

        /// <summary>
        /// Request code passed with the picker intent; OnActivityResult uses it to route the result
        /// to HandleImagePicker, so both places must use the same value.
        /// </summary>
        public const int ImagePickerResultId = 1000;
        /// <summary>
        /// Results that arrive with this request code are read as a ringtone pick and published as
        /// an AndroidNotificationSoundPickedEvent.
        /// </summary>
        public const int NotificationSoundPickerResultId = 1336;

        /// <summary>
        /// Callback and options of the latest OpenImagePicker call, held here because the picker
        /// result arrives later through OnActivityResult; a second call before that result replaces
        /// them.
        /// </summary>
        private static Action<ImageInfo> imageInfoAction;
	    private static ImageOptions imageOptions;

        #region props
        /// <summary>
        /// Keys into Application.Properties; OnStartProps reads them at start, and the hello
        /// request, login, settings and ticker code write them.
        /// </summary>
        const string SESSIONPROPERTY = "SESSIONID";
        const string DEVICEIDPROPERTY = "DEVICEID";
        const string PUSHPROPERTY = "PUSHID";
        const string USERPROPERTY = "USER";
        const string USERSESSIONPROPERTY = "USERSESSION";
        const string PERSONALTICKERLISTPROPERTY = "PERSONALTICKERLIST";
        const string SUBSCRIPTIONSPROPERTY = "SUBSCRIPTIONS";

        const string PUSHRESENTDATEPROPERTY = "PUSHRESENT";
        const string FEATURELEVELPROPERTY = "FEATURELEVEL";

        /// <summary>
        /// Holds the Settings object serialized as JSON.
        /// </summary>
        const string SETTINGSPROPERTY = "SETTINGS";

        /// <summary>
        /// Guards every read and write of Properties in the SetProp, GetProp, GetJsonProp and
        /// HasProp helpers; SavePropertiesAsync runs on the main thread outside this lock.
        /// </summary>
        object PropertyLock = new object();
        int activityCount;
        #endregion

        /// <summary>
        /// The constructor sets at most one of these, depending on the platform; the navigation
        /// methods test them in turn to pick the stack to work on.
        /// </summary>
        private ExtendedTabbedPage MainTabbedPage;
        private ExtendedMasterDetailPage MainMasterDetailPage;
        private MainExtendedNavigationPage MainNavigationPage;

        /// <summary>
        /// Source behind the static Token. ResetolderCancellationTokens cancels and replaces it
        /// after each Post, OnSleep cancels it and leaves it null, and OnResume creates a fresh
        /// one.
        /// </summary>
        private System.Threading.CancellationTokenSource tokenSource;

        #region app start

        public App()
        {
            // Created first so that Token works for anything the rest of the constructor starts.
            tokenSource = new System.Threading.CancellationTokenSource();
            // Set early so code running during the rest of the constructor can reach the app
            // through App.Instance.
            Instance = this;
            // Needs MainActivity.Instance to exist, because it reads Android string resources.
            PlatformInit();
            
            PubSub.Subscribe<ThemeChangedEvent>(this, ThemeChanged);

            // Fills the static text and icon sizes from the device idiom.
            AdjustTextSizes();

            // The constructing thread is recorded as the main thread; IsMainThread and
            // EnsureMainThread compare against it.
            mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            // The package version code is sent as the RPC app version, cut to 16 bits by
            // GetAppVersionBuild.
            RPCVersion.AppVersion = GetAppVersionBuild();
            
            InitResolver();

            // Client builds its HttpClient through this factory, which uses ModernHttpClient's
            // native handler.
            Client.NewClient = NewClient;

            // Crashes are written to the crash dump file by UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;

            Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(1); // short delay to ensure app instance is has been set up completly
                    // On Android the stored crash dumps are not uploaded from here.
                    if (Device.OS != TargetPlatform.Android)
                        await CheckForUnhandledException().ConfigureAwait(false);
                });

            // Translations are loaded for the language PlatformInit chose, with English as the
            // fallback.
            Tr.Initalize(Language.GetLanguageString(LanguageCode, "en"), "en");

            // Pages derived from BaseContentPage get an OnPopped call when they leave the modal
            // stack; other modal pages are ignored.
            ModalPopped += (sender, e) =>
            {
                var modal = e.Modal as BaseContentPage;
                if (modal != null)
                    modal.OnPopped();
            };

            TickerManager.Load();

            // iOS gets five tabs, each with its own navigation stack; this order fixes the indexes
            // that SwitchToTimeLine (0), SwitchToTrending (1) and SwitchToTelvelio (4) select.
            if (Device.OS == TargetPlatform.iOS)
            {
                var messageListContainer = new ExtendedNavigationPage(new TimeLinePage()) { Title = Tr.Get("MessagesPage.Title"), Icon = new FileImageSource() { File = "icons/ic_tab_timeline.png" } };
                var trendPageContainer = new ExtendedNavigationPage(new TrendPage()) { Title = Tr.Get("TrendPage.Title"), Icon = new FileImageSource() { File = "icons/ic_trending.png" } };
                var explorerPageContainer = new ExtendedNavigationPage(new ExplorePage()) { Title = Tr.Get("ExplorePage.Title"), Icon = new FileImageSource() { File = "icons/ic_public_black.png" } };
                var favsPageContainer = new ExtendedNavigationPage(new FavouritesPage()) { Title = Tr.Get("FavouritesPage.Title"), Icon = new FileImageSource() { File = "icons/ic_tab_favs.png" } };
                var tickerPageContainer = new ExtendedNavigationPage(new TickersPage()) { Title = Tr.Get("TickersPage.Title"), Icon = new FileImageSource() { File = "icons/ic_tab_account.png" } };

                var tabbedPage = new ExtendedTabbedPage();

                tabbedPage.Children.Add(messageListContainer);
                tabbedPage.Children.Add(trendPageContainer);
                tabbedPage.Children.Add(explorerPageContainer);
                tabbedPage.Children.Add(favsPageContainer);
                tabbedPage.Children.Add(tickerPageContainer);

				// Re-selecting a tab: if the tab has pages pushed, it pops back to its root; at
				// the root it scrolls the timeline, favourites or trend page to the top, and does
				// nothing for the other two tabs.
				tabbedPage.PopToRoot = async (obj) =>
				{
					var page = tabbedPage.CurrentPage;

					if (page.Navigation.NavigationStack.Count > 1)
					{
						await page.Navigation.PopToRootAsync();
					}
					else
					{
						if (page == messageListContainer)
							TimeLinePage.Instance.ScrollToTop();
						else if (page == favsPageContainer)
							FavouritesPage.Instance.ScrollToTop();
						else if (page == trendPageContainer)
							TrendPage.Instance.ScrollToTop();
					}
				};

                MainPage = MainTabbedPage = tabbedPage;
            }
            else if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.Windows)
            {
                // Android and Windows use a master-detail layout: the side menu is the master, and
                // a navigation stack rooted at the timeline is the detail.
                var rootPage = new TimeLinePage();
                var navPage = new ExtendedNavigationPage(rootPage)
                {
                    Title = Tr.Get("MessagesPage.Title")
                };

                var detailContainer = new ExtendedMasterDetailPage();

                // The menu page type depends on the platform; both get the detail container and
                // the navigation page.
                MenuPage menuPage = null;
                if (Device.OS == TargetPlatform.Android)
                        menuPage = new AndroidMenuPage(detailContainer, navPage);
                    else if (Device.OS == TargetPlatform.Windows)
                        menuPage = new WindowsMenuPage(detailContainer, navPage);

                            detailContainer.Master = menuPage;
                            detailContainer.Detail = navPage;
								// Popover shows the menu over the detail instead of beside it.
								detailContainer.MasterBehavior = MasterBehavior.Popover;
                            // Each entry is a page type, a translation key for its title, an icon
                            // string and a number; the first entry matches the detail's root page.
                            menuPage.AddPage(typeof(TimeLinePage), "MessagesPage.Title", "\ue914", 16);
                            menuPage.AddPage(typeof(SubscribedTickersPage), "TickerListPage.MenuTitle", "\ue907", 13);
                            menuPage.AddPage(typeof(TrendPage), "TrendPage.Title", "\ue906", 13);
                            menuPage.AddPage(typeof(ExplorePage), "ExplorePage.Title", "\ue908", 13);
                            menuPage.AddPage(typeof(FavouritesPage), "FavouritesPage.Title", "\ue909", 13);
                            menuPage.AddPage(typeof(TickersPage), "TickersPage.Title", "\ue915", 13);

                        MainPage = MainMasterDetailPage = detailContainer;
                
            }
        }

		/// <summary>
		/// Both are set by PlatformInit from the app's resources and the device locale.
		/// </summary>
		public static CountryCodes CountryCode { get; private set; }
		public static LanguageCodes LanguageCode { get; private set; }

        private void PlatformInit()
        {
			ShowToolbarIcon = true;
			ShowToolbarText = true;
			SkipPreviewImages = Device.Idiom != TargetIdiom.Tablet;


			// Language and country come first from the app's string resources, which Android can
			// supply per resource configuration.
			var androidLang = MainActivity.Instance.Resources.GetString(Resource.String.LanguageCode);
			var androidCountry = MainActivity.Instance.Resources.GetString(Resource.String.CountryCode);

			var locale = Java.Util.Locale.Default;
			// The device locale's country, when Language recognizes it and it differs from the
			// resource country, replaces the resource country below.
			var countryCode = Language.GetCountryCode(locale.Country, CountryCodes.Unknown);

			// An unrecognized resource language falls back to English.
			LanguageCode = Language.GetLangaugeCode(androidLang, LanguageCodes.English);
			CountryCode = Language.GetCountryCode(androidCountry, CountryCodes.Unknown);

			if (countryCode != CountryCodes.Unknown && countryCode != CountryCode)
                CountryCode = countryCode;
        }


        public void EnableRemoteNotifications()
        {
            // Starts RegistrationIntentService only when the activity exists and
            // IsPlayServicesAvailable reports true; otherwise push registration is not attempted.
            if (MainActivity.Instance != null)
            {
                if (MainActivity.Instance.IsPlayServicesAvailable())
                {
                    
                    Intent intent = new Intent(MainActivity.Instance, typeof(RegistrationIntentService));
                    MainActivity.Instance.StartService(intent);
                }
            }
        }

        public static string GetOs()
        {
            // Fixed OS tag sent in device records and crash dumps.
            return "ANDR";
        }

        /// <summary>
        /// Cache for GetOsVersion; "-" marks a failed read, which is retried on the next call.
        /// </summary>
        private static string osVersion = string.Empty;

        public static string GetOsVersion()
        {
            if (string.IsNullOrEmpty(osVersion) || osVersion == "-")
            {
                try
                {
                    string version = Android.OS.Build.VERSION.Release;
                    string model = Android.OS.Build.Model;
                    string manufacturer = Android.OS.Build.Manufacturer;


                    // Produces manufacturer/model/release, three Build values joined with slashes.
                    osVersion = manufacturer + "/" + model + "/" + version;
                }
                catch
                {
                    osVersion = "-";
                }
            }
            return osVersion;
        }

        public static byte[] GetAppId()
        {
            // Returns a 16-byte MD5 digest: of the Android ID's UTF-8 bytes when it is readable,
            // else of the build serial, else of no data when both are null or reading throws. The
            // Base64 form of this value is the key for the stored user and session, so any change
            // here leaves earlier saved logins unreadable.
            var md = Java.Security.MessageDigest.GetInstance("MD5");

            try
            {
                string android_id = Android.Provider.Settings.Secure.GetString(MainActivity.Instance.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

                if (android_id != null)
                {

                    md.Update(Encoding.UTF8.GetBytes(android_id));
                    return md.Digest();
                }

                string serial = Android.OS.Build.Serial;

                if (serial != null)
                {
                    md.Update(Encoding.UTF8.GetBytes(serial));
                    return md.Digest();
                }
            }
            catch { }

            return md.Digest();
        }

        public ushort GetAppVersionBuild()
        {
            var context = MainActivity.Instance;
            // VersionCode is cast to ushort without a check, so codes above 65535 wrap: 70000
            // becomes 4464.
            return (ushort)context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
        }

        public string GetAppVersionString()
        {
            var context = MainActivity.Instance;
            // Human-readable version name, used by Version.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public static double ScreenWidth
        {
            get
            {
                DisplayMetrics metrics = MainActivity.Instance.Resources.DisplayMetrics;
                // Converts pixels to density-independent units: 1080 pixels at density 3.0 gives
                // 360.
                return metrics.WidthPixels / metrics.Density;
            }
        }

        public static double ScreenHeight
        {
            get
            {
                Android.Graphics.Rect visibleFrameBounds = new Android.Graphics.Rect();
                // Uses the visible display frame, so system bars covering the window are left out
                // of the height, unlike ScreenWidth, which uses the full display.
                MainActivity.Instance.Window.DecorView.GetWindowVisibleDisplayFrame(visibleFrameBounds);
                DisplayMetrics metrics = MainActivity.Instance.Resources.DisplayMetrics;
                return (visibleFrameBounds.Bottom - visibleFrameBounds.Top) / metrics.Density;
            }
        }

        public static double CalculateLabelHeight(Label label, double maxWidth)
        {
            // Asks the timeline page to measure the label; with no timeline page or a non-positive
            // measurement it returns a fixed 150.
            var page = TimeLinePage.Instance;
            if (page != null)
            {
                var h = page.MeasureLabelHeight(label, maxWidth);
                if (h > 0)
                    return h;
            }
            return 150;
        }

        private static void Share(string text)
        {
            // Opens the system share chooser with the text as a plain-text extra; ShareMessage and
            // ShareTicker build that text.
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);
            MainActivity.Instance.StartActivity(Intent.CreateChooser(intent, Tr.Get("Share.Share")));
        }

        public static void RateApp()
        {
            var activity = MainActivity.Instance;
            // Tries the store app's market URI first; if starting it throws, for example when no
            // activity handles that scheme, the store's web page is opened instead.
            var marketUri = Android.Net.Uri.Parse("market://details?id=" + activity.PackageName);
            var intent = new Intent(Intent.ActionView, marketUri);
            // The flags keep the store out of the app's back history and open it as a separate
            // task.
            intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);

            try
            {
                activity.StartActivity(intent);
            }
            catch
            {
                activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + activity.PackageName)));
            }
        }
        #endregion

        #region image picker

        public static void OpenImagePicker(Action<ImageInfo> action, ImageOptions options)
        {
            // The callback and options are stashed in statics for OnActivityResult, since the
            // result comes back through the activity.
            imageInfoAction = action;
            imageOptions = options;

            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            // The request code ties the result to the image branch of OnActivityResult.
            MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(intent, string.Empty), ImagePickerResultId);
        }
        
        private async Task HandleImagePicker(Android.Net.Uri uri, Action<ImageInfo> action, ImageOptions options)
        {
            // Decodes the picked image, writes it as a PNG into the image cache under
            // options.ImageCacheId, then writes a compressed JPEG and info files, and calls action
            // with the result. The action runs only when the first PNG compression succeeds; if
            // the JPEG write fails, the result still reaches action, but with a null Uri.
            Context context = MainActivity.Instance;
            Stream stream = context.ContentResolver.OpenInputStream(uri);

            // A content provider's stream need not be seekable; it is read from where it starts.
            if (stream.CanSeek)
                stream.Position = 0;

            Android.Graphics.Bitmap bitmap = await Android.Graphics.BitmapFactory.DecodeStreamAsync(stream);
            stream.Dispose();
            // The output scale is computed from the decoded size and the options before any file
            // is written.
            ImageScale scale = ImageProcessor.GetOutputBitmapScale(bitmap.Width, bitmap.Height, options);
            String rootPath, compPath;
            ImageProcessor.CreateImagePath(out rootPath, out compPath);
            string imagepixelPath = Path.Combine(compPath, options.ImageCacheId + ".image");
            FileStream fs = new FileStream(imagepixelPath, FileMode.OpenOrCreate);
            // The pixel file must be closed before it is read back below.
            if (await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Png, 50, fs))
            {
                fs.Close();
                var imageInfo = new ImageInfo();
                imageInfo.ProcessResult = ImageProcessResult.Ok;
                // Reads back the file just written.
                imageInfo.PreviewPixelArray = File.ReadAllBytes(imagepixelPath);
                imageInfo.Scale = scale;

                // The info file is written after a successful PNG write, and again after the JPEG
                // so that it carries the final Uri.
                if (await ImageProcessor.WritePngFileAsync(compPath, options.ImageCacheId, imageInfo.PreviewPixelArray))
                    ImageProcessor.WriteImageInfoFile(rootPath, imageInfo);

                if (options.ScaleOutputImage)
                    ImageProcessor.ScalePngFile(compPath, options.ImageCacheId, imageInfo.Scale);

                // A positive CompressionLevel selects the compressed image's URI; zero or less
                // selects the plain image URI.
                imageInfo.Uri = options.CompressionLevel > 0 ? 
                    ImageProcessor.GetCompressedUri(options.ImageCacheId) : ImageProcessor.GetImageUri(options.ImageCacheId);

                if (await ImageProcessor.WriteCompressedJpegFileAsync(compPath, options.ImageCacheId, options.CompressionLevel))
                    ImageProcessor.WriteImageInfoFile(rootPath, imageInfo);
                else imageInfo.Uri = null;

                imageInfo.ImageCacheId = options.ImageCacheId;

                action(imageInfo);
            }
            else
                fs.Close();
        }


        public void OnActivityResult(int requestCode, ResultCode resultCode, Intent data)
        {

            // Dispatches on requestCode and ignores cancelled results and results without data;
            // both branches finish their work on the main thread.
            if (requestCode == ImagePickerResultId)
            {
                if (resultCode == ResultCode.Ok && data != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The callback and options used here are the ones stored by the latest
                        // OpenImagePicker call.
                        await HandleImagePicker(data.Data, imageInfoAction, imageOptions);
                    });
                }
            }
            else if (requestCode == NotificationSoundPickerResultId)
            {
                if (resultCode == ResultCode.Ok && data != null)
                {
                    try
                    {
                        // A missing ringtone extra makes ToString throw, which the catch swallows,
                        // so no event is published.
                        var uri = data.GetParcelableExtra(Android.Media.RingtoneManager.ExtraRingtonePickedUri).ToString();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PubSub.PublishAsync(new AndroidNotificationSoundPickedEvent() {Uri = uri});
                        });
                    }
                    catch { }
                }
            }
        }

        public static void SaveImageToPhotoLibrary(byte[] imageData, string description)
        {
            try
            {
                // Saves only when external storage is mounted; any failure, such as a write or
                // permission error, is swallowed without notice.
                String state = Android.OS.Environment.ExternalStorageState;

                if (state == Android.OS.Environment.MediaMounted)
                {
                    // Ticks keep names apart across saves, giving names of the form
                    // IMG_TF_<ticks>_.jpg.
                    var filename = "IMG_TF_" + DateTime.Now.Ticks + "_.jpg";

                    // Files go into a folder named after the translated app name under the public
                    // Pictures directory; Create does nothing if that folder exists.
                    var folderPath = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(
                        Android.OS.Environment.DirectoryPictures).AbsolutePath, Tr.Get("Common.AppName"));

                    var dir = new System.IO.DirectoryInfo(folderPath);
                    dir.Create();


                    var imagePath = System.IO.Path.Combine(folderPath, filename);

                    System.IO.File.WriteAllBytes(imagePath, imageData);

                    // Registers the written file with MediaStore so gallery apps list it; the Data
                    // column holds the file path.
                    Android.Content.ContentValues cv = new Android.Content.ContentValues();
                    cv.Put(Android.Provider.MediaStore.Images.ImageColumns.Title, description);
                    cv.Put(Android.Provider.MediaStore.Images.ImageColumns.DateTaken, Java.Lang.JavaSystem.CurrentTimeMillis());
                    cv.Put(Android.Provider.MediaStore.Images.ImageColumns.Data, imagePath);
                    cv.Put(Android.Provider.MediaStore.Images.ImageColumns.BucketId, filename.GetHashCode());
                    cv.Put(Android.Provider.MediaStore.Images.ImageColumns.BucketDisplayName, filename);

                  
                    ContentResolver contentResolver = MainActivity.Instance.ContentResolver;
                    contentResolver.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, cv);
                }
            }
            catch
            {
            }
        }
#endregion

        #region props
        private void OnStartProps()
        {
            // Rebuilds the device record from stored properties, then the personal tickers, the
            // encrypted user and session, and the settings, and hands them to CoreInfo. OnStart
            // calls it before OnResume, which needs CoreInfo.Settings.
            var dev = CoreInfo.GetDeviceEx();
            // AppId, OS and OS version are recomputed at each start rather than read from storage.
            dev.AppId = GetAppId();
            dev.OS = GetOs();
            dev.OSVersion = GetOsVersion();
            // Missing or wrongly typed values give defaults: 0, null, or DateTime.MinValue for the
            // push date, which forces the first hello request.
            dev.DeviceId = GetProp<long>(DEVICEIDPROPERTY);
            currentPushId = dev.PushId = GetProp<string>(PUSHPROPERTY);
            dev.SessionId = GetProp<byte[]>(SESSIONPROPERTY);
            dev.LastPushIdSentDate = GetProp<DateTime>(PUSHRESENTDATEPROPERTY);
            dev.FeatureLevel = GetProp<long>(FEATURELEVELPROPERTY);


            CoreInfo.SetPersonalTickers(GetJsonProp<List<RPCTickerEx>>(PERSONALTICKERLISTPROPERTY));

            // Same key derivation as SaveUser; if the app id has changed, decryption or the JSON
            // parse fails and no user is restored.
            string key = Convert.ToBase64String(GetAppId());

            // Both entries must exist; a failure in either decryption or parse leaves CoreInfo
            // without a user.
            if(HasProp(USERPROPERTY) && HasProp(USERSESSIONPROPERTY))
            {
                 try
                {
                    string json = Encryption.DecryptAES(GetProp<string>(USERPROPERTY, string.Empty), key);
                    var user = JsonConvert.DeserializeObject<RPCUser>(json);
                    json = Encryption.DecryptAES(GetProp<string>(USERSESSIONPROPERTY, string.Empty), key);
                    var session = JsonConvert.DeserializeObject<RPCSession>(json);
                    CoreInfo.SetUser(user, session);
                }
                catch
                {
                }
            }

            Settings settings = new Settings();

            if(HasProp(SETTINGSPROPERTY))
            {
                 try
                {
                    string json = GetProp<string>(SETTINGSPROPERTY, string.Empty);
                    // A stored "null" deserializes to null, which the fallback below replaces.
                    settings = JsonConvert.DeserializeObject<Settings>(json);
                }
                catch
                {
                }
            }

            // Fallback
            if (settings == null)
                settings = new Settings();

            // Device and settings are handed to CoreInfo last, after the user.
            CoreInfo.SetDevice(dev);
            CoreInfo.SetSettings(settings);
        }

        public static void SaveSettings()
        {
            // Does nothing before the app instance exists; otherwise stores CoreInfo.Settings as
            // JSON and schedules a save.
            if (Instance != null)
            {
                Instance.SetProp(SETTINGSPROPERTY, JsonConvert.SerializeObject(CoreInfo.Settings));
                Instance.SaveProps();
            }
        }

        public void SetProp(string key, object value, bool save = false)
        {
            // Only the in-memory dictionary changes unless save is true; SaveProps then schedules
            // the write to disk.
            lock (PropertyLock)
                Properties[key] = value;

            if (save)
                SaveProps();
        }

        /// <summary>
        /// Returns def only when the key is absent, and null as def by default. TryGetValue
        /// overwrites v with null on a miss, so def is assigned to it again.
        /// </summary>
        public object GetProp(string key, object def = null)
        {
            object v = def;
            lock (PropertyLock)
                if (!Properties.TryGetValue(key, out v))
                    v = def;

            return v;
        }

        public T GetProp<T>(string key, T def = default(T))
        {
             // A value that is present but of another type gives def, because the cast throws: a
             // boxed int read as long, for example, returns def.
             object v = null;
            lock (PropertyLock)
            {
                if (Properties.TryGetValue(key, out v))
                {
                    try
                    {
                        return (T)v;
                    }
                    catch
                    {

                    }
                }
            }
            return def;
        }

        private T GetJsonProp<T>(string key, T def = default(T))
        {
            // Values are stored as JSON strings; a non-string entry or invalid JSON returns def.
            lock (PropertyLock)
            {
                object json;

                if (Properties.TryGetValue(key, out json))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<T>((string)json);
                    }
                    catch { }
                }
            }

            return def;
        }

        private bool HasProp(string key)
        {
            // Checks presence only; a key stored with a null value still counts.
            lock (PropertyLock)
            return  Properties.ContainsKey(key);
        }
        

        private void SaveProps()
        {
           // Persists Properties asynchronously on the main thread; the method returns before the
           // write finishes, and write errors are dropped.
           Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await SavePropertiesAsync();
                }
                catch
                {

                }
            });
        }

        public static void Toast(string text)
        {
            // Builds a long toast styled with theme colours, the normal text size and the default
            // font; if styling throws, the toast keeps the system look.
            var toast = Android.Widget.Toast.MakeText(MainActivity.Instance.BaseContext, text, ToastLength.Long);

			try
			{
				toast.View.SetBackgroundColor(Theme.BaseColor.ToAndroid());
				var textView = toast.View.FindViewById(Android.Resource.Id.Message) as TextView;
				textView.SetTextColor(Theme.DefaultNavigationColor.ToAndroid());

				textView.TextSize = (float)NormalTextSize;
				Android.Graphics.Typeface tf = ExtendedLabelRenderer.CacheTypeFace(DefaultFont(FontAttributes.None));
                textView.SetTypeface(tf, Android.Graphics.TypefaceStyle.Normal);
            }
            catch
            {
                
            }

            // Shown after a 350 ms delay; returning false stops the timer after one run.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(350), () =>
			{
				toast.Show();
				return false;
			});
        }

        #endregion

        #region properties
        /// <summary>
        /// Set in the constructor.
        /// </summary>
        public static App Instance { get; private set; }

        public static System.Threading.CancellationToken Token
        {
            get
            {
                // A token that never cancels is returned when there is no app instance, and also
                // when the source is null after OnSleep or already disposed, since the resulting
                // exception is caught.
                if (Instance == null)
                    return new System.Threading.CancellationToken();

                System.Threading.CancellationToken token = new System.Threading.CancellationToken();

                try
                {
                    token = Instance.tokenSource.Token;
                }
                catch
                {
                    
                }

                return token;
            }
        }

        public static CountryCodes RegionCode(bool mapUnknownToUnitedStates = false)
        {
            // With the flag set, Unknown becomes United States; otherwise
            // Language.GetRegionCountryCode decides, Unknown included.
            if (mapUnknownToUnitedStates && CountryCode == CountryCodes.Unknown)
                return CountryCodes.UnitedStates;

            return Language.GetRegionCountryCode(CountryCode);
        }
        #endregion

        #region post
        public async Task<T> Post<T>(RPCRequest request, bool showActivity = false, bool encrypt = false, bool showErrorToasts = true, System.Threading.CancellationToken token = new System.Threading.CancellationToken(), bool ignoreCancelToken = false) where T : IRPCResponse, new()
        {
            // Sends the request through a new Client and always returns a T: a cancelled request
            // returns a fresh T, and a null or empty response is replaced by a fresh T. It then
            // cancels the app-wide token source, so work holding an earlier App.Token is stopped
            // after each Post that completes or is cancelled.
            Client client = new Client(request, encrypt, showActivity, token);
            T result = new T();

            try
            {
                System.Threading.CancellationTokenRegistration ctr = new System.Threading.CancellationTokenRegistration();

                // Cancelling token cancels the client; ignoreCancelToken skips the registration,
                // so the caller's token then has no effect on this request.
                if(!ignoreCancelToken)
                    ctr = token.Register((x) => 
                    {
                        try
                        {
                            ((Client)x).Cancel();
                        }
                        catch
                        {
                            
                        }
                    }, client);

                result = await client.Post<T>();

                // The registration is disposed so that a later cancel of the caller's token no
                // longer reaches this finished client.
                if (!ignoreCancelToken)
                    ctr.Dispose();

                if (result != null)
                {
                    // StatusTime records when the response arrived, in UTC.
                    if (result is RPCResponse)
                    {
                        ((RPCResponse)(IRPCResponse)result).StatusTime = DateTime.UtcNow;
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // A cancelled request shows no toast and skips cloud sync; the result is the empty
                // T created above.
                ResetolderCancellationTokens<T>();
                return result;
            }

            // A null result means the request failed without a response; a generic network error
            // toast follows when showErrorToasts is set.
            if (result == null)
            {
                 result = new T();

                if(showErrorToasts)
                    App.Toast(Tr.Get("Network.StandardError", 200));
            }
            else
            {
                // A response object with no Result and no error is also replaced by a new T, so callers can
                // test HasResult/Result and need not check for null; one with an error keeps it for the page.
                if (result is RPCResponse)
                {
                    RPCResponse response = (RPCResponse)(IRPCResponse)result;
                    if (response.Result != null)
                    {
                        // A response with a result may still carry a status; its translated text
                        // is toasted when it is not blank.
                        var status = result.GetStatus();
                        if (status != null)
                        {
                            if (showErrorToasts)
                            {
                                string errorText = Tr.Get(status.Text);
                                if (!string.IsNullOrWhiteSpace(errorText))
                                    App.Toast(errorText);
                            }
                        }
                    }
                    else if (!response.HasError())
                    {
                        result = new T();

                        if(showErrorToasts)
                            App.Toast(Tr.Get("Network.StatusUnknown", 200));
                    }
                }
            }

            ResetolderCancellationTokens<T>();

            // Cloud sync items a response carries are handed to the cloud sync.
            var cloudSync = result as IRPCCloudSyncResponse;
            // Only responses that implement IRPCCloudSyncResponse and carry at least one item are
            // synced, after the token reset.
            if (cloudSync != null && cloudSync.CloudSyncData.Count > 0)
                await CloudManager.Sync(cloudSync);

            return result;
        }

        /// <summary>
        /// The try/catch covers a source that OnSleep has set to null.
        /// </summary>
        private void ResetolderCancellationTokens<T>() where T : IRPCResponse, new()
        {
            try
            {
                // Cancelling the shared source cancels every token handed out by App.Token so far;
                // the new source serves later calls.
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = new System.Threading.CancellationTokenSource();
            }
            catch
            {

            }
        }
        #endregion


        #region tickers
        /// <summary>
        /// On a failed server pull this returns null. Otherwise it returns CoreInfo's list, sorted
        /// by name.
        /// </summary>
        public async Task<List<RPCTickerEx>> GetPersonalTickerList(bool serverPull = false)
        {
            // The cached list is used unless it is empty or serverPull asks for a fresh one.
            var tickers = CoreInfo.GetPersonalTickerList();

            if ((tickers.Count == 0 || serverPull))
            {
                var lreq = new RPCTickerListRequest();
                lreq.UserId = CoreInfo.GetUserId(0);
                lreq.Session = CoreInfo.GetUserSession();

                // On success the fetched list replaces CoreInfo's copy and is stored as JSON in
                // the properties.
                var lres = await Post<RPCTickerListResponse>(lreq, false, false, true, new System.Threading.CancellationToken(), false);
                if(lres.HasResult())
                {
                    tickers = lres.Result.List;
                    CoreInfo.SetPersonalTickers(tickers);
                    SetProp(PERSONALTICKERLISTPROPERTY, JsonConvert.SerializeObject(tickers));
                    SaveProps();
                }
                else
                {
                    // Without serverPull, a failed fetch falls through to the cached list, which
                    // may be empty.
                    if(serverPull)
                        return null;
                }
            }

            if (tickers == null)
                tickers = new List<RPCTickerEx>();

            return CoreInfo.GetPersonalTickerList();
        }

        public async Task<RPCTickerEx> GetPersonalTicker(long tickerId, bool serverPull = false)
        {
            try
            {
                // The cached ticker is used only when it has both feed and user details;
                // otherwise, or with serverPull, it is fetched and added to the personal list. A
                // failed fetch or any exception returns null.
                var ticker = CoreInfo.GetPersonalTicker(tickerId);

                if (ticker == null || ticker.FeedsEx == null || ticker.UsersEx == null || serverPull)
                {
                    var req = new RPCTickerExGetRequest();
                    req.UserId = CoreInfo.GetUserId(0);
                    req.Session = CoreInfo.GetUserSession();
                    req.TickerId = tickerId;
                    var res = await Post<RPCTickerExGetResponse>(req, false, false, true, new System.Threading.CancellationToken(), false);

                    if(!res.HasResult())
                        return null;

                    ticker = res.Result;
                    AddPersonalTicker(ticker);
                }
                return ticker;
            }
            catch
            {
                return null;
            }
        }

        public void AddPersonalTicker(RPCTickerEx ticker)
        {
            CoreInfo.AddPersonalTicker(ticker);
            // The whole personal list is serialized again and saved after each change.
            SetProp(PERSONALTICKERLISTPROPERTY, JsonConvert.SerializeObject(CoreInfo.GetPersonalTickerList()), true);
        }

        public void RemovePersonalTicker(RPCTickerEx ticker)
        {
            // Removes by TickerId, then saves the list the same way as AddPersonalTicker.
            CoreInfo.RemovePersonalTicker(ticker.TickerId);
            SetProp(PERSONALTICKERLISTPROPERTY, JsonConvert.SerializeObject(CoreInfo.GetPersonalTickerList()), true);
        }

        #endregion


        #region helloRequest
        public async Task SendHelloRequest(int count, bool resend = true, bool force = false)
        {
			// Throws unless called on the main thread.
			App.EnsureMainThread();
            // count limits the retry chain: calls with 0 through 4 run and increment it, so one
            // chain makes at most five attempts, and a call with 5 returns at once.
            if (count > 4)
                return;

            count++;

            // A run already in progress makes this call return; sending is cleared when this run
            // finishes.
            if (sending)
                return;

            sending = true;

            var dev = CoreInfo.GetDeviceEx();

           // The push id is sent again at least every four hours: a last send at 10:00 forces any
           // run after 14:00, as does the MinValue default of a fresh install.
           DateTime pushResendDue = dev.LastPushIdSentDate.AddHours(4.0);

            if(DateTime.UtcNow > pushResendDue)
                force = true;


            // Without force, a registered device (non-zero DeviceId) whose stored push id equals
            // the current one needs no hello.
            if (!force && dev.DeviceId != 0 && currentPushId == dev.PushId)
            {
                sending = false;
                return;
            }

            dev.PushId = currentPushId;
            var req = new RPCDeviceHelloRequest();
            req.Device = dev;
            req.AnnoucementReceiver = CoreInfo.GetUserId();
			req.LanguageCode = Language.GetLanguageString(LanguageCode, "en");
			req.CountryCode = Language.GetCountryString(CountryCode, "--");


            // Sent encrypted, without error toasts, and ignoring the cancellation token.
            var hres = await Post<RPCDeviceHelloResponse>(req, false, true, false, new System.Threading.CancellationToken(), true);

            bool sendAgain = true;


            // A result updates the session, device id, push id, send time and feature level;
            // without one, the previous device values stay.
            if (hres.Result != null)
            {
                sendAgain = false;
                var localdev = CoreInfo.GetDeviceEx();
                localdev.SessionId = hres.Result.SessionId;
                localdev.DeviceId = hres.Result.DeviceId;
                localdev.PushId = hres.Result.PushId;
                localdev.LastPushIdSentDate = DateTime.UtcNow;
                localdev.FeatureLevel = hres.Result.FeatureLevel;
                CoreInfo.SetDevice(localdev);   
            }

            try
            {
                // The activity also keeps a copy of the device record; failures there are ignored.
                if (MainActivity.Instance != null)
                    MainActivity.Instance.SaveDevice(CoreInfo.GetDeviceEx());
            }
            catch
            {
            }

            // The device values are written back whether or not the request succeeded, and only
            // the last SetProp schedules the save.
            SetProp(SESSIONPROPERTY, CoreInfo.GetDevice().SessionId);
            SetProp(DEVICEIDPROPERTY, CoreInfo.GetDevice().DeviceId);
            SetProp(PUSHPROPERTY, CoreInfo.GetDeviceEx().PushId);
            SetProp(PUSHRESENTDATEPROPERTY, CoreInfo.GetDeviceEx().LastPushIdSentDate);
            SetProp(FEATURELEVELPROPERTY, CoreInfo.GetDeviceEx().FeatureLevel, true);

            sending = false;

            // After a success the next attempt waits 4500 ms times count, 4.5 s after the first
            // attempt and 9 s after the second; after a failure it waits 2 s. A later attempt ends
            // early at the check above once the device id is set and the stored push id equals the
            // current one.
            if (resend == true)
            {
                if (!sendAgain)
                {
                    // ok try to send the request again
                    await Task.Delay(4500 * count);
                    await SendHelloRequest(count, true, false);
                }
                else
                {
                    // try again fast, because unknown error
                    await Task.Delay(2000);
                    await SendHelloRequest(count, true, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// True while a hello request is running; see SendHelloRequest.
        /// </summary>
        bool sending;

        #region crash dumps
        public static bool CheckUrl(string url)
        {
            // Accepts only absolute http or https URLs; the first test rejects relative or
            // unparsable input, and the second narrows schemes that merely start with "http".
            Uri result = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out result) || !result.Scheme.StartsWith("http"))
                return false;

            if (result.Scheme != "http" && result.Scheme != "https")
                return false;

            return true;
        }

        public void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Collects the exception text and device details into a dump; a failure while filling
            // it keeps whatever fields were already set.
            var ex = e.ExceptionObject.ToString();

            RPCCrashDump dump = new RPCCrashDump();

            try
            {
                dump.Exception = ex;
                dump.TimeStamp = Helper.UnixTimeStampUtcNow;
                dump.Os = GetOs();
                dump.AppVersion = RPCVersion.AppVersion;
                dump.Language = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                dump.OsVersion = GetOsVersion();

                var dev = CoreInfo.GetDeviceEx();
                
                if(dev != null)
                    dump.DeviceId = dev.DeviceId;
            }
            catch
            {
                // ignore
            }

            try
            {

                // Dumps are kept as one JSON object per line with the newest first, since each new
                // dump is inserted at index 0 and the whole file is rewritten; errors here are
                // ignored.
                var storage = IO.Storage.CacheStorage;
                var path = Path.Combine(storage.RootPath, crashDumpFile);

                var list = new List<string>();
                if (File.Exists(path))
                {

                    list = new List<string>(File.ReadAllLines(path));
                }

                list.Insert(0, JsonConvert.SerializeObject(dump));

                File.WriteAllLines(path, list);
            }
            catch
            {
                // ignore
            }
        }

        private async Task CheckForUnhandledException()
        {
            // Reads every line of the crash file as a dump and uploads them in one request; the
            // file is deleted only when the server reports Success, so a failed upload leaves it
            // for a later start.
            var storage = IO.Storage.CacheStorage;
            var path =  Path.Combine(storage.RootPath, crashDumpFile);
            if (File.Exists(path))
            {
                var dumps = new List<RPCCrashDump>();

                var lines = File.ReadAllLines(path);

                foreach (var line in lines)
                {
                    dumps.Add(JsonConvert.DeserializeObject<RPCCrashDump>(line));
                }

                if (dumps.Count > 0)
                {
                    var crashreq = new RPCDeviceCrashDumpRequest();
                    crashreq.CrashDumps = dumps;

                    // ConfigureAwait(false) lets the file deletion run off the main thread.
                    var cres = await Post<RPCDeviceCrashDumpResponse>(crashreq, false, false, false, new System.Threading.CancellationToken(), false).ConfigureAwait(false);

                    if(cres.Success)
                        File.Delete(path);
                }
            }
        }

        public string Version
        {
            get
            {
                // The result is the version name, a newline, then the build code and device id
                // joined by a dot, and the language and country joined by a dash, in parentheses;
                // a missing device record gives device id 0.
                long deviceId = 0;
                var device = CoreInfo.GetDeviceEx();
                
                if(device != null)
                    deviceId = device.DeviceId;
                    return GetAppVersionString() + "\n(build " + GetAppVersionBuild() +"."+ deviceId + ", " + Language.GetLanguageString(LanguageCode, "unknown") + "-" + Language.GetCountryString(CountryCode, "unkown") + ")";
            }
            
        }

        public static string DefaultFont(FontAttributes fontAttributes = FontAttributes.None)
        {
            // Returns a font name in each platform's format: a file name on Android, a font name
            // on iOS, an asset path with family on Windows. Bold selects the Regular face, Italic
            // ExtraLight (Thin on Windows), and anything else Light; Bold wins when both flags are
            // set, and an unmatched platform gives an empty string.
            if ((fontAttributes & FontAttributes.Bold) != 0)
            {
                if (Device.OS == TargetPlatform.Android)
                    return "SourceSansPro-Regular.ttf";
                else if (Device.OS == TargetPlatform.iOS)
                    return "SourceSansPro-Regular";
                else if (Device.OS == TargetPlatform.Windows)
                    return "/Assets/Fonts/SourceSansPro-Regular.ttf#Source Sans Pro";
            }
            else if ((fontAttributes & FontAttributes.Italic) != 0)
            {
                if (Device.OS == TargetPlatform.Android)
                    return "SourceSansPro-ExtraLight.ttf";
                else if (Device.OS == TargetPlatform.iOS)
                    return "SourceSansPro-ExtraLight";
                else if (Device.OS == TargetPlatform.Windows)
                    return "/Assets/Fonts/SourceSansPro-Thin.ttf#Source Sans Pro";
            }

            if (Device.OS == TargetPlatform.Android)
                    return "SourceSansPro-Light.ttf";
                else if (Device.OS == TargetPlatform.iOS)
                    return "SourceSansPro-Light";
                else if (Device.OS == TargetPlatform.Windows)
                    return "/Assets/Fonts/SourceSansPro-Light.ttf#Source Sans Pro";

            return String.Empty;
        }

        public static void InitResolver()
        {
            // Activates a LiveResolver only when no resolver is current, so repeated calls do
            // nothing.
            if (Resolver.Current != null)
            {
                return;
            }

            LiveResolver resolver = new LiveResolver(false);
            resolver.Activate();

            return;
        }
        #endregion

        /// <summary>
        /// PlatformInit sets both to true again.
        /// </summary>
        public static bool ShowToolbarIcon = true;
        public static bool ShowToolbarText = true;

        /// <summary>
        /// File name of the crash log inside the CacheStorage root.
        /// </summary>
        private const string crashDumpFile = "crashdump.txt";

        #region factories
        public static HttpClient NewClient()
        {
            // Each call makes a new HttpClient over ModernHttpClient's native handler; the
            // constructor installs this as Client.NewClient.
            NativeMessageHandler handler = new NativeMessageHandler();
            return new HttpClient(handler);
        }

        public static HttpClientHandler NewClientHandler()
        {
            return new NativeMessageHandler();
        }
        #endregion

        #region navigation

        /// <summary>
        /// Wraps HttpUtility.ParseQueryString for link handling; Contains matches key names exactly
        /// and case-sensitively through the HashSet, while the indexer returns null for absent
        /// keys.
        /// </summary>
        private class QueryParser
        {
            HashSet<string> keys;
            private NameValueCollection nv;

            public QueryParser(string query)
            {
                // A leading question mark, as in Uri.Query, is accepted.
                nv = HttpUtility.ParseQueryString(query);
                keys = new HashSet<string>(nv.AllKeys);
            }

            public bool Contains(string name)
            {
                return keys.Contains(name);
            }

            public string Value(string name)
            {
                return nv[name];
            }

            public string this[string key]
            {
                get
                {
                    return Value(key);
                }
            }
        }


        private async Task PushPageEvent(PushPageEvent evt)
        {
            // Pages from a PushPageEvent go onto the navigation stack of the page currently shown;
            // a null page is ignored.
            if (evt.Page != null)
            {
                await CurrentPage.Navigation.PushAsync(evt.Page);
            }
        }

        protected override void OnStart()
        {
            // Properties must be loaded before OnResume, which reads CoreInfo.Settings.AppReady
            // and may send the hello request.
            OnStartProps();

            OnResume();

            // Until the app is marked ready, the welcome page is shown modally; otherwise the test
            // page is shown when its flag is set.
            if (!CoreInfo.Settings.AppReady)
                Device.BeginInvokeOnMainThread(async () => await PushModal(new WelcomePage()).ConfigureAwait(false));

            else if (TestPage.ShowTestPage)
                Device.BeginInvokeOnMainThread(async () => await PushModal(new TestPage()).ConfigureAwait(false));
            

            // Subscribed last, after the first modal push has been queued.
            PubSub.SubscribeTaskAsync<PushPageEvent>(this, PushPageEvent);
        }

        protected override void OnSleep()
        {
            // After the timeline is told, the token source is cancelled and left null, so Token
            // hands out non-cancellable tokens until OnResume; the timeline, image cache and
            // tickers are then saved.
            TimeLinePage.Instance.OnSleep();
            try
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = null;
            }
            catch
            {
                
            }
            OnDeactivated();
        }

        public void OnActivated()
        {
            // Resumes the cloud, ticker and ad managers; the hello request is sent only once the
            // app is ready, queued on the main thread as SendHelloRequest requires.
            CloudManager.OnActivated();
            TickerManager.UpdateDirtyTrackers();
            AdManager.Resume();

            if(CoreInfo.Settings.AppReady)
                Device.BeginInvokeOnMainThread(async () => { await SendHelloRequest(0).ConfigureAwait(false); });

        }

        public void OnDeactivated()
        {
            // Persists timeline state, the image file cache and the tickers.
            TimeLinePage.Instance.Save();
            ExtendedUriImageSource.SaveFileCache();
            TickerManager.Save();
        }

        protected override void OnResume()
        {
            // Push registration starts only after setup is complete.
            if (CoreInfo.Settings.AppReady)
                EnableRemoteNotifications();

            // OnResume also runs from OnStart while the constructor's source exists, so the old
            // source is disposed before a new one replaces it.
            try
            {
                if (tokenSource != null)
                    tokenSource.Dispose();
            }
            catch
            {
                
            }
            tokenSource = new System.Threading.CancellationTokenSource();

            TimeLinePage.Instance.OnResume();
            OnActivated();
        }

        // pops all modals on every possible page
        public async Task PopAllModal()
        {
            // Tab layout: pops the current tab's modals until none remain; an error stops the loop
            // silently.
            if (MainTabbedPage != null)
            {
                try
                {

                    while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                    {
                        await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                    }

                }
                catch
                {

                }
            }
            else if (MainMasterDetailPage != null)
            {
                // note: this only pops pages on the detail stack
                while (MainMasterDetailPage.Detail.Navigation.ModalStack.Count > 0)
                {
                    await MainMasterDetailPage.Detail.Navigation.PopModalAsync();
                }
            }
        }

        public async Task SwitchToTrending()
        {
            if (MainTabbedPage != null)
            {
                // Modals are cleared on the tab being left, and again on the trend tab at index 1,
                // so the tab shows its own page.
                while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                {
                    await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                }

                MainTabbedPage.CurrentPage = MainTabbedPage.GetPageByIndex(1);

                while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                {
                    await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                }
            }
            else if (MainMasterDetailPage != null)
            {
                await MainMasterDetailPage.MenuPage.ShowPage(typeof(TrendPage));
            }
            else if (MainNavigationPage != null)
            {
                await MainNavigationPage.ShowPage(typeof(TrendPage));
            }
        }

        public async Task SwitchToTelvelio()
        {
            if (MainTabbedPage != null)
            {
                while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                {
                    await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                }

                // Index 4 is the tickers tab in the constructor's tab order.
                MainTabbedPage.CurrentPage = MainTabbedPage.GetPageByIndex(4);

                while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                {
                    await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                }
            }
            else if (MainMasterDetailPage != null)
            {
                await MainMasterDetailPage.MenuPage.ShowPage(typeof(TickersPage));
            }
            else if (MainNavigationPage != null)
            {
                await MainNavigationPage.ShowPage(typeof(TickersPage));
            }
        }


        /// <summary>
        /// A help-page announcement puts the About page, with its contact and help links, into
        /// the side menu, once.
        /// </summary>
        public void AddHelpPage()
        {
            if (MainMasterDetailPage != null && !helpPageAdded)
            {
                helpPageAdded = true;
                MainMasterDetailPage.MenuPage.AddPage(typeof(AboutPage), "AboutPage.Title", "\ue915", 13);
            }
        }
        /// <summary>
        /// Keeps AddHelpPage from adding the About entry twice.
        /// </summary>
        private bool helpPageAdded;

        public async Task SwitchToTimeLine(bool popToRoot = true)
        {
            if (MainTabbedPage != null)
            {
                try
                {

                    while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                    {
                        await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                    }

                    MainTabbedPage.CurrentPage = MainTabbedPage.GetPageByIndex(0);

                    while (MainTabbedPage.CurrentPage.Navigation.ModalStack.Count > 0)
                    {
                        await MainTabbedPage.CurrentPage.Navigation.PopModalAsync();
                    }
                    // popToRoot also clears pushed pages so the timeline root is shown.
                    if (popToRoot)
                        await MainTabbedPage.CurrentPage.Navigation.PopToRootAsync();
                }
                catch
                {
                }
            }
            else if (MainMasterDetailPage != null)
            {
                // note: this only pops pages on the detail stack
                while (MainMasterDetailPage.Detail.Navigation.ModalStack.Count > 0)
                {
                    await MainMasterDetailPage.Detail.Navigation.PopModalAsync();
                }

                if (popToRoot)
                {
                    // Pops one page at a time down to the root, which is the timeline page of the
                    // detail stack.
                    while (MainMasterDetailPage.Detail.Navigation.NavigationStack.Count > 1)
                    {
                        await MainMasterDetailPage.Detail.Navigation.PopAsync();
                    }
                }
            }
            else if (MainNavigationPage != null)
            {
                if (popToRoot)
                {
                    while (MainNavigationPage.Navigation.NavigationStack.Count > 1)
                    {
                        await MainNavigationPage.Navigation.PopAsync();
                    }
                }
            }
        }

        public async Task PushModal(Page page, bool useNavPage = true, bool animated = true, bool SkipiOSInset = true)
        {
            // Except on Windows, the page is wrapped in a navigation page by default so it has its
            // own navigation stack.
            Page pageToPush = page;

            if (useNavPage && Device.OS != TargetPlatform.Windows)
                pageToPush = new ExtendedNavigationPage(page as BaseContentPage){ SkipiOSInset = SkipiOSInset };

            if (MainTabbedPage != null)
            {
                // On the tab layout the modal is pushed from the current tab.
                await MainTabbedPage.CurrentPage.Navigation.PushModalAsync(pageToPush, animated);
            }
            else if (MainMasterDetailPage != null)
            {
                // on Windows the detail page is pushed instead of shown modally
                if (Device.OS == TargetPlatform.Windows)
                    await MainMasterDetailPage.Detail.Navigation.PushAsync(pageToPush, animated);
                else
                    await MainMasterDetailPage.Detail.Navigation.PushModalAsync(pageToPush, animated);
            }
            else if (MainNavigationPage != null)
            {
                await MainNavigationPage.Navigation.PushAsync(pageToPush, animated);
            }
        }

        public async Task PopModal(Page self, int count = 1)
        {
            // On Windows, where PushModal pushes onto the detail stack, count pages are popped
            // from the navigation stacks; elsewhere self's modal is popped once and count has no
            // effect.
            if (Device.OS == TargetPlatform.Windows)
            {
                for (int i = 0; i < count; i++)
                {
                    if (MainNavigationPage != null)
                    {
                        await MainNavigationPage.Navigation.PopAsync();
                    }
                    if (MainMasterDetailPage != null)
                    {
                        await MainMasterDetailPage.Detail.Navigation.PopAsync();
                    }
                }
            }
            else
                await self.Navigation.PopModalAsync();
        }

        public BaseContentPage CurrentPage
        {
            get
            {
                // Returns the top of the visible navigation stack, ignoring modals; the result is
                // null if that page is not a BaseContentPage.
                if (MainTabbedPage != null)
                    return MainTabbedPage.CurrentPage.Navigation.NavigationStack[MainTabbedPage.CurrentPage.Navigation.NavigationStack.Count - 1] as BaseContentPage;
                if (MainMasterDetailPage != null)
                    return MainMasterDetailPage.Detail.Navigation.NavigationStack[MainMasterDetailPage.Detail.Navigation.NavigationStack.Count - 1] as BaseContentPage;
                if (MainNavigationPage != null)
                    return MainNavigationPage.Navigation.NavigationStack[MainNavigationPage.Navigation.NavigationStack.Count - 1] as BaseContentPage;
                return null;
            }
        }

        /// <summary>
        /// The push token last reported to RemoteNotifiactionTokenResult, which SendHelloRequest
        /// compares with the stored one.
        /// </summary>
        public string CurrentPushId { get { return currentPushId; } }

        public void RemoteNotifiactionTokenResult(string token)
        {
            // A null token is stored as well; the hello request queued below sends the new value
            // whenever it differs from the stored push id.
            if (token != null)
                Console.WriteLine("Push Token available");
            else
                Console.WriteLine("No Push Token available");

            currentPushId = token;
            Device.BeginInvokeOnMainThread(async () => { await SendHelloRequest(0).ConfigureAwait(false); });
        }

        string currentPushId;
        #endregion

        #region Launch Info
        /// <summary>
        /// Set by CheckBrowsingRequest for the timeline page to act on; QueryAndCheckLaunchInfo is
        /// called right away when that page exists.
        /// </summary>
        public static PushInfoEx LaunchPushInfo;
        public static SchemeInfo LaunchSchemeInfo;

        /// <summary>
        /// Handles http(s) links in the form /m/&lt;id&gt; or /t/&lt;identifier&gt;[?channelid=],
        /// and telvelio:/tickers: links with tickerid or messageid. A parse error such as a
        /// non-numeric id or a missing path part is caught, and the method returns false. Any other
        /// http(s) path still returns true, without setting launch info.
        /// </summary>
        public static bool CheckBrowsingRequest(string url)
        {
            try
            {
                Uri uri = new Uri(url);

                if (uri.Scheme == "http" || uri.Scheme == "https")
                {
                    // LocalPath /m/42 splits into an empty string, "m" and "42", so parts[1] is
                    // the link type and parts[2] its id; a path without a third part throws, and
                    // the method returns false.
                    var parts = uri.LocalPath.Split(new char[] { '/' });
                    var linkType = parts[1];

                    if (linkType == "m")
                    {
                        var id = long.Parse(parts[2]);

                        LaunchSchemeInfo = new SchemeInfo() { ExternalMessageId = id };
                    }
                    else if (linkType == "t")
                    {
                        var identifier = parts[2];

                        var query = new QueryParser(uri.Query);
                        var feedid = 0L;

                        // A channelid that does not parse leaves feedid at 0.
                        if (query.Contains("channelid"))
                            long.TryParse(query["channelid"], out feedid);

                        LaunchSchemeInfo = new SchemeInfo() { TickerIdentifier = identifier, FeedId = feedid };
                    }

                    var tl = TimeLinePage.Instance;
                    if (tl != null)
                        tl.QueryAndCheckLaunchInfo();

                    return true;
                }

                if (uri.Scheme == "telvelio" || uri.Scheme == "tickers")
                {
                    if (!string.IsNullOrWhiteSpace(uri.Query))
                    {
                        QueryParser query = new QueryParser(uri.Query);
                        if (query.Contains("tickerid"))
                        {

                            // A non-numeric tickerid throws, and the method returns false.
                            var tickerId = long.Parse(query["tickerid"]);
                            var feedid = 0L;

                            if (query.Contains("channelid"))
                                long.TryParse(query["channelid"], out feedid);

                            LaunchSchemeInfo = new SchemeInfo() { TickerId = tickerId, FeedId = feedid };

                            var tl = TimeLinePage.Instance;
                            if (tl != null)
                                tl.QueryAndCheckLaunchInfo();

                            return true;
                        }
                        else if (query.Contains("messageid"))
                        {
                            var messageId = long.Parse(query["messageid"]);
                            int timekey = 0;

                            if (query.Contains("timekey"))
                                int.TryParse(query["timekey"], out timekey);
                            
                            var feedid = 0L;

                            if (query.Contains("channelid"))
                                long.TryParse(query["channelid"], out feedid);

                            // Message links set ViewMessage; timekey and channelid default to 0
                            // when absent or invalid.
                            LaunchPushInfo = new PushInfoEx() { MessageId = messageId, FeedId = feedid, TimeKey = timekey, ViewMessage = true };

                            var tl = TimeLinePage.Instance;
                            if (tl != null)
                                tl.QueryAndCheckLaunchInfo();

                            return true;
                        }
                    }
                }
            }
            catch
            {

            }
            // Reached for other schemes, for app-scheme links without a query or with neither id,
            // and on any exception.
            return false;
        }

        #endregion

        #region enviroment

        public static bool PushEnabled
        {
            get
            {
                // True only when a device record exists and has a non-blank push id.
                var dev = CoreInfo.GetDeviceEx();
                if (dev != null) return !String.IsNullOrWhiteSpace(dev.PushId);
                return false;
            }
        }
        #endregion

        #region auth / account

        public void LoginSuccess(RPCUser user, RPCSession session, long currentAnnouncementId = 0)
        {
            // A null session clears the announcements; otherwise they start from
            // currentAnnouncementId. The user and session are saved in both cases.
            CoreInfo.SetUser(user, session);
            if(session == null)
            {
                AnnouncementManager.Clear();
            }
            else
            {
                AnnouncementManager.Init(currentAnnouncementId);
            }
            SaveUser(user, session);
        }

        /// <summary>
        /// Saves the user and session, encrypted, for the next start.
        /// </summary>
        public void SaveUser(RPCUser user, RPCSession session)
        {
            // The key is the Base64 form of GetAppId's 16-byte digest, 24 characters, and must
            // equal the one OnStartProps derives to read the data back.
            string key = Convert.ToBase64String(GetAppId());

            string json = JsonConvert.SerializeObject(user);
            string session_json = JsonConvert.SerializeObject(session);

            SetProp(USERPROPERTY, Encryption.EncryptAES(json, key));
            SetProp(USERSESSIONPROPERTY, Encryption.EncryptAES(session_json, key));
            SaveProps();
        }

        #endregion

        #region opener
        public static void OpenUrl(Uri uri)
        {
			// Opens the URI through Xamarin.Forms' Device.OpenUri.
			if (Device.OS == TargetPlatform.iOS)
				Device.OpenUri(uri);
			else
				Device.OpenUri(uri);
        }


        public static void ShareMessage(RPCMessage message, RPCTicker ticker)
        {
            // The welcome ticker is the demo ticker, which cannot be shared.
            if (ticker.TickerId == WelcomePage.WelcomeId)
            {
                App.Instance.CurrentPage.Alert("NotAvailableInDemo");
                return;
            }

            // The text is the title, or the message shortened with Helper.ShortenString when the
            // title is blank, then the ticker name, the message link by ExternalId and a
            // translated suffix, giving the form "Title - Name - <link> <suffix>".
            var s = message.Title;

            if (string.IsNullOrWhiteSpace(s))
                s = Helper.ShortenString(message.Message, 120, 140);

            s += " - " + ticker.Name + " -";
            s += " https://links.example/m/" + message.ExternalId;
            s += " " + Tr.Get("Share.Telvelio");
            Share(s);
        }

        public static void ShareTicker(RPCTicker ticker, long feedId = 0)
        {

            if (ticker.TickerId == WelcomePage.WelcomeId)
            {
                App.Instance.CurrentPage.Alert("NotAvailableInDemo");
                return;
            }

            // The text is the name, the description when present, the ticker link by Identifier
            // with ?channelid= only for a positive feedId, and the translated suffix; feedId 7
            // gives a link ending in ?channelid=7.
            var s = ticker.Name;

            if (!string.IsNullOrEmpty(ticker.Description))
            {
                s += " - ";
                s += ticker.Description;
            }

            s += " https://links.example/t/" + ticker.Identifier;

            if (feedId > 0)
                s += "?channelid=" + feedId;

            s += " " + Tr.Get("Share.Telvelio");

            Share(s);
        }
        #endregion


		#region text size
		/// <summary>
		/// Filled by AdjustTextSizes in the constructor.
		/// </summary>
		public static double LargeTextSize;
		public static double NormalTextSize;
		public static double SmallTextSize;
		public static double MicroTextSize;

		public static double TextButtonSize = 16;
		public static double TextButtonSpacing = 10;

		public static double RulerHeight = 0.5;
		public const double SpacerHeight = 0.5;

		public static double MessageIconSize = 17;
		public static double IconSIze = 18;

		public static int ButtonHeight = 50;

		private void AdjustTextSizes()
		{
			// Base sizes suit tablets; other idioms scale them by 1.2 and truncate to whole
			// numbers, so Large 22 becomes 26, Normal 18 becomes 21, Small 15 becomes 18, Micro 14
			// becomes 16 and the text button 16 becomes 19.
			LargeTextSize = 22;
			NormalTextSize = 18;
			SmallTextSize = 15;
			MicroTextSize = 14;

			var factor = 1.0;

			if (Device.Idiom != TargetIdiom.Tablet)
			{
				factor = 1.2;
				// Icons grow by 5 on non-tablets, 18 to 23 and 17 to 22; these add to the current
				// static values rather than assigning them.
				IconSIze += 5;
				MessageIconSize += 5;
			}

			LargeTextSize = (int)(LargeTextSize * factor);
			NormalTextSize = (int)(NormalTextSize * factor);
			SmallTextSize = (int)(SmallTextSize * factor);
			MicroTextSize = (int)(MicroTextSize * factor);

			TextButtonSize = (int)(TextButtonSize * factor);
		}



		public static string ShortenText(string text, int fontSize)
		{
			try
			{
				// Picks limits from the screen width in density-independent units: 360 falls in
				// the up-to-400 band and uses 35 and 40, and anything above 700 uses 65 and 70. If
				// measuring or shortening throws, the text is returned unchanged.
				var swidth = (int)ScreenWidth;

				if (swidth <= 320)
					return Helper.ShortenString(text, 30, 35);

				if (swidth <= 400)
					return Helper.ShortenString(text, 35, 40);

				if (swidth <= 500)
					return Helper.ShortenString(text, 40, 45);

				if (swidth <= 600)
					return Helper.ShortenString(text, 45, 50);

				if (swidth <= 700)
					return Helper.ShortenString(text, 55, 60);

				return Helper.ShortenString(text, 65, 70);

			}
			catch
			{

			}
			return text;
		}

		#endregion


		#region theme & languages

		void ThemeChanged(ThemeChangedEvent e)
		{
			(MainPage as IThemeable).ThemeChanged();
		}

		#endregion

		#region thread

		/// <summary>
		/// Zero until the constructor records the constructing thread.
		/// </summary>
		static int mainThreadId = 0;
		public static bool IsMainThread { get { return mainThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId; } }

		public static void EnsureMainThread()
		{
			// Throws a plain Exception instead of moving the call to the main thread; callers must
			// already be on it.
			if (!IsMainThread)
			{
				throw new Exception("Function must be called from main thread");
			}
		}
		#endregion
	}
}
