/*
 * Lets the signed-in user change their email address, confirmed with the current password. The
 * constructor fills the field with the stored address, and Save sends the new address, the user
 * carrying that password, the session and the device in one request. On success the stored user
 * gets the new address and a cleared password and is saved through both CoreInfo and App. After
 * that the optional callback runs and the page is popped.
 */
using Xamarin.Forms;
using System;
using telvelio.shared.RPC;
using System.Threading.Tasks;

namespace telvelio
{
    class UserChangeMailPage : StackPage
    {
        /// <summary>
        /// Optional callback run after a successful change, before the page pops; null is allowed
        /// and skipped.
        /// </summary>
        Action successAction;
        public UserChangeMailPage(Action successAction) : base("UserChangeMailPage", true)
        {
            this.successAction = successAction;

            Section sec = AddSection("MailSection");
            ExtendedEntry entry = AddEntry("MailEntry");
            entry.Text = CoreInfo.GetUser().Email;
            EndSection(sec, false);
            sec = AddSection("PasswordSection");
            entry = AddEntry("PasswordEntry");
            entry.IsPassword = true;
            EndSection(sec, false);

            AddSubmitButton("Save", Save, true);
        }

        private async Task Save()
        {
            string currentPassword = GetView<ExtendedEntry>("PasswordEntry").Text;
            string newMail = GetView<ExtendedEntry>("MailEntry").Text;
            // Only the password is checked here; an empty or unchanged address is still sent to
            // the server.
            if (string.IsNullOrEmpty(currentPassword))
            {
                Alert("CurrentPasswordMissing");
            }
            else
            {
                RPCUser user = CoreInfo.GetUser();
                // The current password travels inside the user object for the server to check, and
                // is cleared again in the success branch before the user is stored.
                user.Password = currentPassword;
                // UnlockPage runs afterward whether or not the change succeeded.
                LockPage(true);

                RPCUserChangeMailRequest request = new RPCUserChangeMailRequest();
                request.NewMail = newMail;
                request.User = user;
                request.Session = CoreInfo.GetUserSession();
                request.Device = CoreInfo.GetDevice();
                RPCBoolResponse response = await Post<RPCBoolResponse>(request);
                if (response.Success)
                {
                    user.Email = newMail;
                    user.Password = null;
                    // Updates the in-memory user and the saved copy, keeping the existing session.
                    CoreInfo.SetUser(user, CoreInfo.GetUserSession());
                    App.Instance.SaveUser(user, CoreInfo.GetUserSession());

                    if (successAction != null)
                        successAction();

                    await Navigation.PopAsync();
                }

                UnlockPage();
            }
        }
    }
}
