/*
 * Lets the signed-in user set a new password after entering the current one. Save puts the current
 * password into the user object and sends it with the new password, the session and the device. On
 * success the page pops, and on failure it stays open; in both cases it is unlocked.
 */
using Xamarin.Forms;
using System;
using telvelio.shared.RPC;
using System.Threading.Tasks;

namespace telvelio
{
    class UserChangePasswordPage : StackPage
    {
        public UserChangePasswordPage() : base("UserChangePasswordPage", true)
        {
            Section sec = AddSection("NewPasswordSection");
            ExtendedEntry entry = AddEntry("NewPasswordEntry");
            entry.IsPassword = true;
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
            string newPassword = GetView<ExtendedEntry>("NewPasswordEntry").Text;
            // Only the current password is required; an empty new password is still sent.
            if (string.IsNullOrEmpty(currentPassword))
            {
                Alert("CurrentPasswordMissing");
            }
            else
            {
                RPCUser user = CoreInfo.GetUser();
                // The server receives the current password through the user object.
                user.Password = currentPassword;
                LockPage(true);

                RPCUserChangePasswordRequest request = new RPCUserChangePasswordRequest();
                request.NewPassword = newPassword;
                request.User = user;
                request.Session = CoreInfo.GetUserSession();
                request.Device = CoreInfo.GetDevice();
                RPCBoolResponse response = await Post<RPCBoolResponse>(request);
                // Unlike the mail page, nothing is stored locally and no callback runs on success.
                if (response.Success)
                {
                    await Navigation.PopAsync();
                }

                UnlockPage();
            }
        }
    }
}
