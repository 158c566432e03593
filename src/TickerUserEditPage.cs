/*
 * Changes the role of an existing ticker member or removes the member. The constructor shows a
 * role picker set to the member's current role, a save button and a red delete button set apart by
 * spacers. UpdateUser and DeleteUser each send the current user's session, the ticker id and the
 * stored member, unlock the page after the post, and on a non-null result pass it to the optional
 * events object and close the page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using telvelio.shared.RPC;

namespace telvelio
{
    class TickerUserEditPage : StackPage
    {
        private RPCTickerEx ticker;
        /// <summary>
        /// The member being edited; both the update and the remove request carry this object.
        /// </summary>
        private RPCTickerUser tickerUser;
        private ExtendedPicker role;
        private TickerAdminEvents events;

        public TickerUserEditPage(RPCTickerUser user, RPCTickerEx ticker, TickerAdminEvents events) : base("TickerUserAddEditPage", true)
        {
            this.ticker = ticker;
            this.events = events;
            tickerUser = user;

            Title = T("EditTitle");

            AddSpacer(App.SpacerHeight);

            var section = AddSection("Role");
            role = AddPicker("Roles");
            role.SetSelection(user.Role);
            EndSection(section);

            AddSubmitButton("Save", UpdateUser);

            AddSpacer(App.SpacerHeight);
            AddSpacer(App.SpacerHeight);
            AddSpacer(App.SpacerHeight);

            var deleteSubmit = AddSubmitButton("Delete", DeleteUser);
            deleteSubmit.Button.BorderColor = deleteSubmit.Button.BackgroundColor = Color.Red;

            // Last() throws on an empty collection, so at least one toolbar item must exist at
            // this point.
            ToolbarItems.Remove(ToolbarItems.Last());

            AddSpacer(App.SpacerHeight);
        }

        /// <summary>
        /// The role is always sent, even when the picker still shows the member's current role.
        /// </summary>
        private async Task UpdateUser()
        {
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            // NewValues supplies the dictionary that the single Role entry is added to.
            Dictionary<string, string> values = RPCTickerUserUpdateRequest.NewValues();
            values.Add("Role", role.GetSelection());

            LockPage(true);
            RPCTickerUserUpdateRequest request = new RPCTickerUserUpdateRequest();
            request.UserId = user.UserId;
            request.Session = session;
            request.TickerId = ticker.TickerId;
            request.Values = values;
            request.TickerUser = tickerUser;

            RPCTickerUserUpdateResponse response = await Post<RPCTickerUserUpdateResponse>(request, true);
            UnlockPage();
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

        /// <summary>
        /// Nothing is locked or posted unless the user confirms; declining leaves the page as it
        /// is.
        /// </summary>
        private async Task DeleteUser()
        {
            bool confirmed = await Confirm("Delete");

            if(confirmed)
            {
                RPCUser user = CoreInfo.GetUser();
                RPCSession session = CoreInfo.GetUserSession();

                LockPage(true);
                RPCTickerUserRemoveRequest request = new RPCTickerUserRemoveRequest();
                request.UserId = user.UserId;
                request.Session = session;
                request.TickerId = ticker.TickerId;
                request.RemovedUser = tickerUser;

                RPCTickerUserRemoveResponse response = await Post<RPCTickerUserRemoveResponse>(request, true);
                UnlockPage();
                // On a null result the page stays open and the member is not reported as changed.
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
}
