/*
 * Adds a user to a ticker by name or email with a chosen role. The constructor builds an entry and
 * a role picker that starts on the writer role. AddUser posts both values with the current user's
 * session and, on a non-null result, notifies the optional events object and closes the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using telvelio.shared.RPC;

namespace telvelio
{
    class TickerUserAddPage : StackPage
    {
        private RPCTickerEx ticker;
        private Entry nameEmail;
        private ExtendedPicker role;
        private TickerAdminEvents events;

        public TickerUserAddPage(RPCTickerEx ticker, TickerAdminEvents events) : base("TickerUserAddEditPage", true)
        {
            this.ticker = ticker;
            this.events = events;

            Title = T("AddTitle");

            AddSpacer(App.SpacerHeight);

            var section = AddSection("NameEmail");
            nameEmail = AddEntry("NameMailEntry");
            EndSection(section);

            section = AddSection("Role");
            role = AddPicker("Roles");
            // Writer is the preselected role for new members.
            role.SetSelection(RPCTickerUser.WriterRole);
            EndSection(section);

            AddSubmitButton("AddUser", AddUser);
        }

        /// <summary>
        /// The page is locked before the request is built and unlocked after the post returns; the
        /// name or email text is sent exactly as typed.
        /// </summary>
        private async Task AddUser()
        {
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            LockPage(true);
            RPCTickerUserAddRequest request = new RPCTickerUserAddRequest();
            request.UserId = user.UserId;
            request.Session = session;
            request.TickerId = ticker.TickerId;
            request.NewUser = nameEmail.Text;
            request.Role = role.GetSelection();

            RPCTickerUserAddResponse response = await Post<RPCTickerUserAddResponse>(request, true);
            UnlockPage();
            // On a null result the page stays open, so the input can be corrected and sent again.
            if (response.Result == null)
            {
                return;
            }

            // check if event is set
            if (events != null)
            {
                events.Updated(response.Result);
            }

            await Navigation.PopAsync();
        }
    }
}
