/*
 * Builds a registration form with name, masked password and mail entries, a submit button, and a
 * terms-of-use link section, and focuses the name entry once initialization finishes. On submit it
 * sends the three values and device info as an encrypted create request. If the response holds
 * both a user and a session, it is recorded through App.Instance the same way as a login, and the
 * caller's callback runs. This page is then swapped in the navigation stack for a profile page;
 * otherwise the form simply stays open.
 */
using System;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio {
    class UserRegistrationPage : StackPage {
        Action registerSuccess;
        
        public UserRegistrationPage(Action registerSuccess) : base ("UserRegistrationPage", true) {
            this.registerSuccess = registerSuccess;

            TextButtonAutoHeight = true;

            ExtendedImage logo = new ExtendedImage ();
            logo.Source = ImageSource.FromFile ("logo.png");
            logo.HorizontalOptions = LayoutOptions.Center;
            logo.WidthRequest = 220;
            logo.HeightRequest = 70;

            Section nameSection = AddSection ("Name");
            // Each insert goes to index 0, so the final order is spacer, logo, spacer, followed by
            // the section's existing children.
            nameSection.Layout.Children.Insert (0, new Spacer (15));
            nameSection.Layout.Children.Insert (0, logo);
            nameSection.Layout.Children.Insert (0, new Spacer (15));
            AddEntry ("NameEntry");
            EndSection (nameSection);

            Section passwordSection = AddSection ("Password");
            Entry passwordEntry = AddEntry ("PasswordEntry");
            passwordEntry.IsPassword = true;
            EndSection (passwordSection);

            Section mailSection = AddSection ("Mail");
            AddLabel ("MailInfo");
            AddEntry ("MailEntry");
            EndSection (mailSection);

            AddSubmitButton ("Register", Register);

            // Added after the submit button, so the terms-of-use text and link appear below it
            // rather than among the input sections.
            Section termsOfUseSection = AddSection ("TermsOfUse");
            termsOfUseSection.HeaderText.FontSize = App.NormalTextSize;
            IconButton termsOfUseButton = AddLinkButton ("TermsOfUseAgree", "https://app.example/termsofuse");
            termsOfUseButton.Label.FontSize = App.SmallTextSize;
            EndSection (termsOfUseSection);
        }

        protected override void InitalizeDone() {
            base.InitalizeDone ();

            Device.BeginInvokeOnMainThread (() => {
                Entry nameEntry = GetView<Entry> ("NameEntry");

                nameEntry.Focus ();
            });
        }

        async Task Register() {
            // The page is locked only for the duration of the request; see the unlock right after
            // the await.
            LockPage (true);

            string name = GetView<Entry> ("NameEntry").Text;
            string password = GetView<Entry> ("PasswordEntry").Text;
            string mail = GetView<Entry> ("MailEntry").Text;
            RPCUser user = new RPCUser {
                Name = name,
                Password = password,
                Email = mail
            };
            RPCUserCreateRequest request = new RPCUserCreateRequest {
                Device = CoreInfo.GetDevice (),
                User = user
            };
            RPCUserCreateResponse response = await PostEncrypted<RPCUserCreateResponse> (request);
            // Unlike login, the page is unlocked as soon as the response arrives, before the
            // result is checked, so the form is usable again whether or not registration yields a
            // user and session.
            UnlockPage ();
            if (response.HasResult ()) {
                RPCUserResult result = response.Result;
                user = result.User;
                RPCSession session = result.Session;
                if (user != null && session != null) {
                    App.Instance.LoginSuccess (user, session, result.CurrentAnnouncementId);
                    registerSuccess?.Invoke ();

                    // Same stack swap as login: with [Home, Registration] the index is 0, so Home,
                    // and at least two pages are required. The profile page is pushed from Home
                    // after this page is popped. No ticker list refresh happens here.
                    Page previousPage = Navigation.NavigationStack [Navigation.NavigationStack.Count - 2];
                    await Navigation.PopAsync ();
                    await previousPage.Navigation.PushAsync (new UserProfilePage (registerSuccess, true));
                }
            }
        }
    }
}
