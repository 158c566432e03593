/*
 * Starts a password reset for the name or email address typed below a logo. Send posts it, waits
 * two seconds and reads the result. When the result carries a user id above zero, this page is
 * replaced on the navigation stack by a reset page for that user. The reset page also receives the
 * login callback. Otherwise the page simply unlocks.
 */
using System;
using System.Threading.Tasks;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    class UserForogtPasswordPage : StackPage
    {
        /// <summary>
        /// Not called here; passed on to the reset page.
        /// </summary>
        Action loginSuccess;

        public UserForogtPasswordPage(Action loginSuccess) : base("UserForogtPasswordPage", true)
        {
            this.loginSuccess = loginSuccess;

            ExtendedImage image = new ExtendedImage();
            image.Source = ImageSource.FromFile("logo.png");
            image.HorizontalOptions = LayoutOptions.Center;
            image.WidthRequest = 220;
            image.HeightRequest = 70;


            Section sec = AddSection("NameSection");
            // Three inserts at index 0 go in reverse order, so the section shows spacer, logo,
            // spacer above its entry.
            sec.Layout.Children.Insert(0, new Spacer(15));
            sec.Layout.Children.Insert(0, image);
            sec.Layout.Children.Insert(0, new Spacer(15));
            AddEntry("Name");
            EndSection(sec, false);

            AddSubmitButton("Send", Send, true);
        }

        private async Task Send()
        {
            ExtendedEntry nameEntry = GetView<ExtendedEntry>("Name");
            string nameOrMail = nameEntry.Text;
            if (string.IsNullOrEmpty(nameOrMail))
            {
                Alert("Empty");
            }
            else
            {
                LockPage(true);

                RPCUserPasswordLostRequest request = new RPCUserPasswordLostRequest();
                request.NameOrMail = nameOrMail;
                RPCUSerPasswordLostResponse response = await Post<RPCUSerPasswordLostResponse>(request);

                // Waits two seconds after the reply arrives, whatever the outcome.
                await Task.Delay(TimeSpan.FromSeconds(2));

                RPCUserPasswordLostResult result = response.Result;
                // A null result or an id of zero or less leaves this page open for another try.
                if (result != null && result.UserId > 0)
                {
                    // Taken before popping, so the reset page is pushed onto the page that lay
                    // beneath this one; the stack must hold at least two pages.
                    Page page = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];

                    await Navigation.PopAsync();
                    await page.Navigation.PushAsync(new UserResetPasswordPage(result.UserId, result.UserName, loginSuccess));
                }

                UnlockPage();
            }
        }
    }
}
