/*
 * Builds a login form with a logo, a name entry and a masked password entry, and focuses the name
 * entry once initialization finishes. On submit it sends the credentials and device info as an
 * encrypted login request. A response holding both a user and a session is passed to App.Instance,
 * the caller's callback runs and the personal ticker list is refreshed. This page is then replaced
 * in the navigation stack by a profile page; any other outcome just unlocks the form.
 */
using System;
using System.Threading.Tasks;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio {
    class UserLoginPage : StackPage {
        Action loginSuccess;


        public UserLoginPage(Action loginSuccess) : base ("UserLoginPage", true) {
            this.loginSuccess = loginSuccess;

            ExtendedImage logo = new ExtendedImage ();
            logo.Source = ImageSource.FromFile ("logo.png");
            logo.HorizontalOptions = LayoutOptions.Center;
            logo.WidthRequest = 220;
            logo.HeightRequest = 70;

            Section nameSection = AddSection ("Name");
            // Each insert goes to index 0, so the three calls end up reversed: spacer, logo,
            // spacer, ahead of whatever the section already held.
            nameSection.Layout.Children.Insert (0, new Spacer (15));
            nameSection.Layout.Children.Insert (0, logo);
            nameSection.Layout.Children.Insert (0, new Spacer (15));
            AddEntry ("NameEntry");
            EndSection (nameSection);

            Section passwordSection = AddSection ("Password");
            Entry passwordEntry = AddEntry ("PasswordEntry");
            passwordEntry.IsPassword = true;
            EndSection (passwordSection);

            AddSubmitButton ("Login", Login);
        }
        protected override void InitalizeDone() {
            base.InitalizeDone ();

            // Focus is queued on the main thread instead of called directly, so it runs after the
            // current initialization pass.
            Device.BeginInvokeOnMainThread (() => {
                Entry nameEntry = GetView<Entry> ("NameEntry");

                nameEntry.Focus ();
            });
        }

        async Task Login() {
            // The page stays locked through the request, the login bookkeeping and the ticker
            // refresh; every branch below ends by unlocking it.
            LockPage (true);

            string name = GetView<Entry> ("NameEntry").Text;
            string password = GetView<Entry> ("PasswordEntry").Text;
            RPCUser user = new RPCUser {
                Name = name,
                Password = password
            };
            RPCUserLoginRequest request = new RPCUserLoginRequest {
                Device = CoreInfo.GetDevice (),
                User = user
            };
            RPCUserLoginResponse response = await PostEncrypted<RPCUserLoginResponse> (request);
            // A missing result, user or session is handled the same way: the form is unlocked and
            // left open with the entries as typed.
            if (response.HasResult ()) {
                RPCUserResult result = response.Result;
                user = result.User;
                RPCSession session = result.Session;
                if (user != null && session != null) {
                    App.Instance.LoginSuccess (user, session, result.CurrentAnnouncementId);
                    loginSuccess?.Invoke ();

                    await App.Instance.GetPersonalTickerList (true);

                    UnlockPage ();

                    // Takes the page below this one; with a stack of [Home, Login] the index is 0,
                    // so Home, and at least two pages are required. The profile page is pushed
                    // through that page after this one is popped, so it takes this page's place.
                    Page previousPage = Navigation.NavigationStack [Navigation.NavigationStack.Count - 2];
                    await Navigation.PopAsync ();
                    await previousPage.Navigation.PushAsync (new UserProfilePage (loginSuccess, true));
                } else {
                    UnlockPage ();
                }
            } else {
                UnlockPage ();
            }
        }
    }
}
