/*
 * Builds the app's main menu page with three sections. The account section's buttons depend on
 * whether a user is stored. The app section holds a do-not-disturb switch, settings, rating,
 * external links and about entries, and the help section follows. UpdateAccountInfo rebuilds only
 * the account section and is handed to the login, registration, profile and password pages so they
 * can refresh it. The do-not-disturb switch and the stored timeout timestamp are kept in step with
 * the server through RPC requests, and the switch's IgnoreToggle flag stops the toggle handler
 * from reacting while code changes the switch itself.
 */
using System;
using Xamarin.Forms;
using telvelio.shared;
using telvelio.shared.RPC;
using System.Threading.Tasks;

namespace telvelio
{
    class TickersPage : StackPage
    {
        /// <summary>
        /// True while the account section shows the logged-in buttons; OnAppearing compares it with
        /// IsLoggedIn to decide whether a rebuild is needed.
        /// </summary>
        private bool loginShowed = false;

        public TickersPage() : base("TickersPage", true)
        {
            AddSpacer();
            // The account section is created empty here so it keeps its place at the top;
            // UpdateAccountInfo at the end of the constructor fills it.
            var account = AddSection("AccountSection");
            EndSection(account);

            var appSection = AddSection("TelvelioSection");

            var dnd = AddSwitch<DndSwitch>("DoNotDisturb");
            dnd.Switch.IsToggled = false;
            dnd.Switch.Toggled += DndToggled;

            AddTextButton("Settings", Settings);

            var rate = AddIconButton("Rate", Rate);
            rate.Icon = "\uF005";
            rate.IconColor = Color.FromRgb(220, 220, 0);
            rate.IconSize = 28;

            var btn = AddLinkButton("Youtube", "https://newsapp.example/youtube");
            btn.Icon = "\uF16A";
            btn.IconColor = Color.Red;
            btn.IconSize = 26;

            btn = AddLinkButton("Twitter", "https://newsapp.example/twitter");
            btn.Icon = "\uF099";
            btn.IconColor = Color.FromRgb(29, 202, 255);
            btn.IconSize = 28;

            btn = AddLinkButton("Facebook", "https://newsapp.example/facebook");
            btn.Icon = "\uF230";
            btn.IconColor = Color.FromRgb(59, 89, 152);
            btn.IconSize = 28;

            btn = AddLinkButton("Reddit", "https://newsapp.example/reddit");
            btn.Icon = "\uF281";
            btn.IconColor = Color.FromRgb(255, 87, 0);
            btn.IconSize = 26;

            AddTextButton("About", About);

            AddLinkButton("News", "https://newsapp.example/news/");
            // The contact link is added only when the app language is German.
            if (App.LanguageCode == LanguageCodes.German)
            {
                btn = AddLinkButton("Contact", "https://newsapp.example/contact/");
                btn.Label.Text = Tr.Get("AboutPage.Views.Contact");
            }
            EndSection(appSection);

            var help = AddSection("HelpSection");
            AddLinkButton("CreateTickerHelp", "https://newsapp.example/building/tutorial");
            AddTextButton("WelcomeScreen", WelcomeScreen);
            AddTextButton("WelcomeMessage", WelcomeMessage);
            EndSection(help);

            UpdateAccountInfo();
        }

        class DndSwitch : ExtendedSwitch
        {
            /// <summary>
            /// Set by code just before it changes IsToggled, so DndToggled treats the resulting
            /// event as not coming from the user; the handler clears it again when it sees it.
            /// </summary>
            public bool IgnoreToggle;

            public DndSwitch() { }
        }

        private async Task Settings(Object data)
        {
            await Navigation.PushAsync(new SettingePage());
        }

        private async Task About(Object data)
        {
            await Navigation.PushAsync(new AboutPage());
        }

        private async Task Register(Object data)
        {
            await Navigation.PushAsync(new UserRegistrationPage(UpdateAccountInfo));
        }

        private async Task Login(Object data)
        {
            await Navigation.PushAsync(new UserLoginPage(UpdateAccountInfo));
        }

        private async Task Tickers(Object data)
        {
            if (IsLoggedIn())
                await Navigation.PushAsync(new TickerListAdminPage());
            else
                Alert("LoginRequired");
        }

        private async Task Create(Object data)
        {
            if (IsLoggedIn())
                await Navigation.PushAsync(new CreateTickerPage());
            else
                Alert("LoginRequired");
        }

        /// <summary>
        /// Needs a logged-in user and at least one personal ticker; a null or empty list shows a
        /// NoTickersFound alert instead of opening the message page.
        /// </summary>
        private async Task Write(Object data)
        {
            if (IsLoggedIn())
            {
                var tickers = await App.Instance.GetPersonalTickerList();
                if (tickers != null && tickers.Count > 0)
                    await Navigation.PushAsync(new SendMessagePage(tickers));
                else
                    Alert("NoTickersFound");
            }
            else
                Alert("LoginRequired");
        }

        private async Task Profile(Object data)
        {
            await Navigation.PushAsync(new UserProfilePage(UpdateAccountInfo));
        }

        private async Task PasswordReset()
        {
            await Navigation.PushAsync(new UserForogtPasswordPage(UpdateAccountInfo));
        }

        private async Task Rate()
        {
            await Task.Delay(0);
            App.RateApp();
        }

        private async Task WelcomeScreen()
        {
            await App.Instance.PushModal(new WelcomePage());
        }

        private async Task WelcomeMessage()
        {
            await Navigation.PushAsync(new MessagePage(WelcomePage.WelcomeMessage));
        }

        /// <summary>
        /// Rebuilds the account section in place by selecting it, emptying it, adding the buttons
        /// for the current login state, then closing it. When logged in, it adds Profile and a
        /// write-message toolbar item whose text and icon each appear only if the app setting
        /// allows. When logged out, it adds register, login and password-reset buttons and clears
        /// every toolbar item. The ticker, create and write buttons come last in both cases.
        /// </summary>
        void UpdateAccountInfo()
        {
            var section = SetSection("AccountSection");
            ClearSection("AccountSection");

            if (IsLoggedIn())
            {
                loginShowed = true;
                AddTextButton("Profile", Profile);

                var toolbarText = App.ShowToolbarText ? T("Views.WriteMessage") : null;
                var toolbarIcon = App.ShowToolbarIcon ? "icons/ic_create.png" : null;
                var toolbarItem = new ToolbarItem(toolbarText, toolbarIcon, async () => await Write(null));
                this.ToolbarItems.Add(toolbarItem);
            }
            else
            {
                loginShowed = false;
                AddTextButton("Register", Register);
                AddTextButton("Login", Login);
                AddTextButton("ForgotPassword", PasswordReset);
                this.ToolbarItems.Clear();
            }

            AddTextButton("Tickers", Tickers);
            AddTextButton("CreateTicker", Create);
            AddTextButton("WriteMessage", Write);
            EndSection(section);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilding only when the stored user and loginShowed disagree leaves the section
            // untouched on ordinary returns to the page.
            bool loggedIn = IsLoggedIn();
            if (loggedIn && !loginShowed)
                UpdateAccountInfo();
            else if (!loggedIn && loginShowed)
                UpdateAccountInfo();

            // The stored DoNotDisturb value is a Unix timestamp of when the quiet period ends;
            // zero or less means it is off and no server check is made.
            if (CoreInfo.Settings.DoNotDisturb > 0)
            {
                var swtch = GetView<DndSwitch>("DoNotDisturb");
                // A timestamp still in the future turns the switch on at once from local data,
                // before the server answer arrives.
                if (Helper.UnixTimeStampUtcNow < CoreInfo.Settings.DoNotDisturb)
                {
                    swtch.IgnoreToggle = true;
                    swtch.IsToggled = true;
                    swtch.IgnoreToggle = false;
                }
                Device.BeginInvokeOnMainThread(
                    async () =>
                    {
                        var request = new RPCDeviceDoNotDisturbRequest();
                        request.Device = CoreInfo.GetDevice();
                        request.OS = App.GetOs();
                        // Check asks the server for the current state without changing it; the
                        // returned timestamp replaces the stored one and sets the switch, so an
                        // expired or cleared period turns it off.
                        request.Check = true;

                        var result = await Post<RPCDeviceDoNotDisturbResponse>(request);
                        if(result.HasResult())
                        {
                            RPCDoNotDisturbResult info = result.Result;
                            CoreInfo.Settings.DoNotDisturb = info.TimeoutTimestamp;
                            App.SaveSettings();
                            swtch.IgnoreToggle = true;
                            swtch.IsToggled = info.TimeoutTimestamp > 0;
                            swtch.IgnoreToggle = false;
                        }
                    });
            }
        }

        public void DndToggled(object sender, ToggledEventArgs args)
        {
            var swtch = sender as DndSwitch;
            // A flagged event came from code, not the user, so the flag is cleared and no request
            // is sent.
            if (swtch.IgnoreToggle)
            {
                swtch.IgnoreToggle = false;
                return;
            }

            // Turning quiet mode on while push notifications are disabled is refused: the switch
            // is flipped back under the flag, this handler then swallows that event, and an alert
            // is shown.
            if (swtch.IsToggled && !App.PushEnabled)
            {
                swtch.IgnoreToggle = true;
                swtch.IsToggled = false;
                Alert("PushNotificationsDisabled");
            }
            else
            {
                Device.BeginInvokeOnMainThread(
                    async () =>
                    {
                        // The page stays locked for the whole request and is unlocked whatever the
                        // result.
                        LockPage(true);
                        var enabled = swtch.IsToggled;

                        var request = new RPCDeviceDoNotDisturbRequest();
                        request.Device = CoreInfo.GetDevice();
                        request.OS = App.GetOs();
                        if (enabled)
                            request.Enable = true;
                        else
                            request.Disable = true;

                        var result = await Post<RPCDeviceDoNotDisturbResponse>(request);
                        UnlockPage();
                        if (result.HasResult())
                        {
                            long timeout = result.Result.TimeoutTimestamp;
                            CoreInfo.Settings.DoNotDisturb = timeout;
                            App.SaveSettings();
                            if (enabled && timeout > 0)
                            {
                                // Remaining time is rounded to whole hours, at least one. With
                                // 5400 seconds left, 1.5 + 0.5 gives 2 hours; with 1000 seconds,
                                // 0.78 truncates to 0 and is raised to 1.
                                var hours = Math.Max(1, (int)(((timeout - Helper.UnixTimeStampUtcNow) / 3600.0) + 0.5));
                                AlertText(Tr.Get("Notifications.DoNotDisturb", hours));
                            }
                        }
                        else
                        {
                            // No result means the change was not applied, so the switch is put
                            // back to its previous state under the flag and no second request is
                            // sent.
                            swtch.IgnoreToggle = true;
                            swtch.IsToggled = !swtch.IsToggled;
                            swtch.IgnoreToggle = false;
                        }
                    });
            }
        }

        /// <summary>
        /// A user counts as logged in whenever CoreInfo holds a user object; nothing here checks
        /// that with the server.
        /// </summary>
        public static bool IsLoggedIn()
        {
            return CoreInfo.GetUser() != null;
        }
    }
}
