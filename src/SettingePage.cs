/*
 * Builds a settings screen of sections holding switches, a picker and text buttons, each seeded
 * from CoreInfo.Settings or from AndroidSettings loaded off the main activity. Most edits stay in
 * the controls until OnDisappearing, which reads each control back by name, saves the Android
 * notification settings and the app settings, and resets the timeline or trend pages when certain
 * values changed. The theme switch and the LED color and sound choices take effect outside that
 * flow. The chosen sound comes back through a PubSub event subscribed in the constructor and
 * unsubscribed in OnPopped.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace telvelio
{
    class SettingePage : StackPage
    {
        static private EventHandler<ToggledEventArgs> toggledHandler;

        /// <summary>
        /// Holds the notification settings; the LED color and sound callbacks write into it
        /// directly, and OnDisappearing copies the switch values in and saves it.
        /// </summary>
        AndroidSettings androidSettings = new AndroidSettings();

        /// <summary>
        /// OnDisappearing finds controls with GetView using the same strings passed to AddSwitch
        /// and AddPicker here, so a name changed in one place must be changed in the other.
        /// </summary>
        public SettingePage() : base("SettingsPage", true)
        {
            AddSpacer();

            var sec = AddSection("ThemeSection");            
            var themeswitch = AddSwitch("ThemeEnable");
            themeswitch.Switch.IsToggled = Theme.DarkTheme;
            // Unlike the other switches, the theme one acts at once on each toggle instead of
            // being read when the page disappears.
            themeswitch.Switch.Toggled += async (sender, e) =>
            {
                await ThemeManager.SwitchTheme((sender as ExtendedSwitch).IsToggled);
            };
            AddTextButton("ThemeColors", ThemeColors);
            
            sec = AddSection("TimelineSection");
            var tls = AddSwitch("TLImages");
            // The switch shows TimeLineImagesDisabled as is, so on means timeline images are
            // disabled.
            tls.Switch.IsToggled = CoreInfo.Settings.TimeLineImagesDisabled;

            tls = AddSwitch("TLSendMessage");
            tls.Switch.IsToggled = CoreInfo.Settings.TimelineShowSendMessage;

            tls = AddSwitch("TimelineMarkAsRead");
            tls.Switch.IsToggled = CoreInfo.Settings.TimelineEnableMarkAsRead;



            AddSpacer(10);

            var label = AddInfoLabel("TrendRate");
            label.FontSize = App.TextButtonSize;
            label.FontFamily = App.DefaultFont(FontAttributes.Bold);

            var picker = AddPicker("TrendRateSelection");
            // The picker holds the rate as a string, and OnDisappearing turns it back into a
            // number with Int32.Parse.
            picker.SetSelection(CoreInfo.Settings.TimelineTrendingRate.ToString());


            EndSection(sec);

            sec = AddSection("TrendingSection");
            var tres = AddSwitch("TrendingFullView");
            tres.Switch.IsToggled = CoreInfo.Settings.TrendingShowFullMessage;
            EndSection(sec);

            sec = AddSection("InternalBrowserSection");
            var brs = AddSwitch("IBEnabled");
            brs.Switch.IsToggled = CoreInfo.Settings.UseInternalBrowser;
            brs = AddSwitch("IBDisableImages");
            brs.Switch.IsToggled = CoreInfo.Settings.BrowserDisableImages;
            AddTextButton("IBClearCache", ClearCache);
            EndSection(sec);

            sec = AddSection("ContentSection");
            var content = AddSwitch("AdultContent");
            content.Switch.IsToggled = CoreInfo.Settings.ShowAdultContent;
            EndSection(sec);

            sec = AddSection("NotificationSection");
            AddTextButton("NotificationSound", NotificationSound);
            // Paired with the Unsubscribe in OnPopped; the picked sound arrives later through
            // NotficiationSoundPicked.
            PubSub.Subscribe<AndroidNotificationSoundPickedEvent>(this, NotficiationSoundPicked);
            // Must run before the notification switches below read PlaySound, Vibrate, UseLed and
            // GroupNotifications.
            androidSettings.Load(telvelio.Droid.MainActivity.Instance);
            var nts = AddSwitch("NTPlaySound");
            nts.Switch.IsToggled = androidSettings.PlaySound;

            nts = AddSwitch("NTVibrate");
            nts.Switch.IsToggled = androidSettings.Vibrate;
            AddTextButton("NTColor", LedColor);
            nts = AddSwitch("UseLED");
            nts.Switch.IsToggled = androidSettings.UseLed;
            nts = AddSwitch("NTGroup");
            nts.Switch.IsToggled = androidSettings.GroupNotifications;
            AddTextButton("Push", CheckPush);

            EndSection(sec);
        }

        private async Task LedColor()
        {
            // The callback only stores the color in androidSettings; it is persisted when
            // OnDisappearing calls Save.
            await Navigation.PushAsync(new ColorPickerPage(androidSettings.LedColor, (Color newColor) =>
           {
               androidSettings.LedColor = newColor;
           }));
        }

        private async Task CheckPush()
        {
            await Navigation.PushAsync(new PushStatusPage());
        }

        async private Task ThemeColors()
        {
            await Navigation.PushAsync(new ThemePage());
        }

        private async Task ClearCache()
        {
            
            if (await Confirm("Sure"))
            {
                // A hidden web view is attached to the page's Absolute layout just for the cache
                // clear and is removed once it finishes.
                var webView = new ExtendedWebView();
                webView.IsVisible = false;
                Absolute.Children.Add(webView, new Rectangle(0, 0, 1, 1));

                await webView.ClearCache();

                Absolute.Children.Remove(webView);

            }

        }

        /// <summary>
        /// Starts the system ringtone picker on the main activity. The chosen sound is not returned
        /// here; it comes back through AndroidNotificationSoundPickedEvent, which App publishes for
        /// request code App.NotificationSoundPickerResultId.
        /// </summary>
        async private Task NotificationSound()
        {
            var intent = new Android.Content.Intent(Android.Media.RingtoneManager.ActionRingtonePicker);
            // Asks for notification and alarm sounds together, hides the silent entry and offers
            // the system default notification sound.
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneType, (int)(Android.Media.RingtoneType.Notification | Android.Media.RingtoneType.Alarm));
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneShowSilent, false);
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneShowDefault, true);
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneDefaultUri, Android.Provider.Settings.System.DefaultNotificationUri);
            var sound = androidSettings.SoundUri;
            // The current sound is preselected only when one is stored; otherwise the picker opens
            // with no existing choice.
            if (!String.IsNullOrEmpty(sound))
            {
                intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneExistingUri, Android.Net.Uri.Parse(sound));
            }

            telvelio.Droid.MainActivity.Instance.StartActivityForResult(intent, App.NotificationSoundPickerResultId);
        }
        private void NotficiationSoundPicked(AndroidNotificationSoundPickedEvent evt)
        {
            // A null or empty URI leaves the stored sound unchanged.
            if(!String.IsNullOrEmpty(evt.Uri))
            {
                androidSettings.SoundUri = evt.Uri;
            }
        }
     
        public override void OnPopped()
        {
            base.OnPopped();
            PubSub.Unsubscribe<AndroidNotificationSoundPickedEvent>(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The Android part sits in its own try with an empty catch, so a failure here still
            // lets the app settings below be written.
            try
            {                               
                androidSettings.GroupNotifications = GetView<ExtendedSwitch>("NTGroup").IsToggled;
                androidSettings.PlaySound = GetView<ExtendedSwitch>("NTPlaySound").IsToggled;
                androidSettings.Vibrate = GetView<ExtendedSwitch>("NTVibrate").IsToggled;
                androidSettings.UseLed = GetView<ExtendedSwitch>("UseLED").IsToggled;
                androidSettings.Save(telvelio.Droid.MainActivity.Instance);
                // After saving, the app's notification state is cleared and every notification
                // currently shown is cancelled.
                telvelio.Droid.NotificationHandler.NotificationCleared(telvelio.Droid.MainActivity.Instance);
                var notificationManager = telvelio.Droid.MainActivity.Instance.GetSystemService(Android.Content.Context.NotificationService) as Android.App.NotificationManager;
                notificationManager.CancelAll();
            }
            catch
            {
            }

            
            // Set when a value that affects the timeline changes; each check compares the old
            // setting with the switch before it is overwritten. Example: TimeLineImagesDisabled
            // false and the switch on gives true, then the setting becomes true.
            bool refreshtlp = false;
            var swtch = GetView<ExtendedSwitch>("TLImages");
            if (CoreInfo.Settings.TimeLineImagesDisabled != swtch.IsToggled) refreshtlp = true;
            CoreInfo.Settings.TimeLineImagesDisabled = swtch.IsToggled;

            swtch = GetView<ExtendedSwitch>("TLSendMessage");
            CoreInfo.Settings.TimelineShowSendMessage = swtch.IsToggled;

            swtch = GetView<ExtendedSwitch>("AdultContent");
            CoreInfo.Settings.ShowAdultContent = swtch.IsToggled;


            var trendRatePicker = GetView<ExtendedPicker>("TrendRateSelection");
            // A selection that Int32.Parse rejects throws and is swallowed, so the previous
            // trending rate stays.
            try
            {
                var sel = trendRatePicker.GetSelection();
                CoreInfo.Settings.TimelineTrendingRate = Int32.Parse(sel);
            }
            catch
            {

            }

             

            bool redofavoritestrending = false;
            swtch = GetView<ExtendedSwitch>("TrendingFullView");
            // A change here affects both pages, so it marks the trend page and the timeline for
            // reset.
            if (CoreInfo.Settings.TrendingShowFullMessage != swtch.IsToggled)
            {
                redofavoritestrending = true;
                refreshtlp = true;
            }
            CoreInfo.Settings.TrendingShowFullMessage = swtch.IsToggled;

            swtch = GetView<ExtendedSwitch>("TimelineMarkAsRead");
            if (CoreInfo.Settings.TimelineEnableMarkAsRead != swtch.IsToggled)
                refreshtlp = true;
            CoreInfo.Settings.TimelineEnableMarkAsRead = swtch.IsToggled;

            // Runs on every disappearance, not only on a change, so read marks are cleared each
            // time the feature is off.
            if (!CoreInfo.Settings.TimelineEnableMarkAsRead)
                MarkAsReadManager.Clear();
            

            swtch = GetView<ExtendedSwitch>("IBEnabled");
            CoreInfo.Settings.UseInternalBrowser = swtch.IsToggled;
            swtch = GetView<ExtendedSwitch>("IBDisableImages");
            // Only this switch is null-checked; the other GetView results are used directly.
            if(swtch!=null)
                CoreInfo.Settings.BrowserDisableImages = swtch.IsToggled;

            // Saved once after every value is written, and before the pages are reset.
            App.SaveSettings();

            if(refreshtlp)
            {
                TimeLinePage.Instance.Reset();
            }
            if(redofavoritestrending)
            {
                TrendPage.Reset();
            }
           
        }
    }
}
