/*
 * Completes a password reset with the numeric token entered for the account found by the
 * forgot-password page; the name comes prefilled. Login sends the id, name and token and waits two
 * seconds. If the reply holds both a session and a user, it logs in through App, runs the callback
 * and refreshes the personal ticker list. It then replaces this page with the profile page. A
 * result missing either value replaces it with the login page, and a null result just unlocks the
 * page.
 */
using System;
using System.Threading.Tasks;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    class UserResetPasswordPage : StackPage
    {
        Action loginSucess;
        /// <summary>
        /// Id from the forgot-password reply, sent with every reset request alongside the typed
        /// name.
        /// </summary>
        long userId;

        public UserResetPasswordPage(long userId, string userName, Action loginSucess) : base("UserResetPasswordPage", true)
        {
            this.loginSucess = loginSucess;
            this.userId = userId;

            Section sec = AddSection("ResetSection");
            AddInfoLabel("ResetInfo");
            EndSection(sec, false);
            sec = AddSection("NameSection");
            ExtendedEntry nameEntry = AddEntry("Name");
            nameEntry.Text = userName;
            EndSection(sec, false);
            sec = AddSection("TokenSection");
            AddEntry("Token");
            EndSection(sec, false);

            AddSubmitButton("Login", Login, true);
        }

        private async Task Login()
        {
            string userNameOrMail = GetView<ExtendedEntry>("Name").Text;
            string resetTokenText = GetView<ExtendedEntry>("Token").Text;
            long resetToken = 0;
            // The token must parse as a long: an empty field or "12a" fails and shows the same
            // Empty alert as a missing name.
            if (string.IsNullOrEmpty(userNameOrMail) || !long.TryParse(resetTokenText, out resetToken))
            {
                Alert("Empty");
            }
            else
            {
                LockPage(true);

                RPCUserPasswordResetRequest request = new RPCUserPasswordResetRequest();
                request.UserId = userId;
                request.Name = userNameOrMail;
                request.Token = resetToken;
                RPCUserLoginResponse response = await Post<RPCUserLoginResponse>(request);

                // Two-second pause after the reply, before its result is read.
                await Task.Delay(TimeSpan.FromSeconds(2));

                RPCUserResult result = response.Result;
                if (result != null)
                {
                    if (result.Session != null && result.User != null)
                    {
                        App.Instance.LoginSuccess(result.User, result.Session, result.CurrentAnnouncementId);
                        if (loginSucess != null)
                            loginSucess();

                        // Awaited before this page is left.
                        await App.Instance.GetPersonalTickerList(true);

                        // Here the page unlocks before navigating away, while the other branch
                        // unlocks after the push.
                        UnlockPage();
                        // Captured before popping so the profile page is pushed onto the page
                        // beneath this one; this needs at least two pages on the stack.
                        Page prePage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                        await Navigation.PopAsync();
                        await prePage.Navigation.PushAsync(new UserProfilePage(loginSucess, true));
                    }
                    else
                    {
                        // Same replace pattern, sending the user to the login page with the
                        // callback.
                        Page prePage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                        await Navigation.PopAsync();
                        await prePage.Navigation.PushAsync(new UserLoginPage(loginSucess));
                        UnlockPage();
                    }
                }
                else
                {
                    UnlockPage();
                }
            }
        }
    }
}
