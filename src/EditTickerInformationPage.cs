/*
 * Edits a ticker's name, identifier, category, description, links and visibility, and sends only
 * the changed values to the server. The constructor builds one section per field, pre-filled from
 * the given ticker, and looks the controls up again by the same string keys in Save. Save compares
 * each control with the ticker, adds differing values to an update request, checks any changed
 * URL, and posts only if something changed. On a non-null result it passes the returned value to
 * the optional events object and closes the page.
 */
using System;
using System.Threading.Tasks;
using MR.Gestures;
using Xamarin.Forms;

using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
    class EditTickerInformationPage : StackPage
    {
        /// <summary>
        /// The ticker as loaded; Save compares every control against it to decide which values to
        /// send.
        /// </summary>
        private RPCTickerEx ticker;
        /// <summary>
        /// May be null; Save only notifies it when set.
        /// </summary>
        private TickerAdminEvents events;

        public EditTickerInformationPage(RPCTickerEx ticker, TickerAdminEvents events) : base("EditTickerInformationPage", true)
        {
            this.events = events;
            this.ticker = ticker;

            AddSpacer(App.SpacerHeight);

            var section = AddSection("NameLabel");
            AddEntry("Name").Text = ticker.Name;
            EndSection(section);

            section = AddSection("IdentifierLabel");
            var identifierEntry = AddEntry("Identifier");
            identifierEntry.Text = ticker.Identifier;
            // Each edit is replaced by what ToValidIdentifier returns for the new text, so the
            // entry holds only converted identifiers.
            identifierEntry.TextChanged += (sender, e) =>
            {
                identifierEntry.Text = RPCTickerCreateRequest.ToValidIdentifier(e.NewTextValue);
            };
            EndSection(section);

            section = AddSection("Category");
            var picker = AddPicker("Categories");
            // The picker selection is the enum name as a string, and Save converts it back with
            // StringToEnum.
            picker.SetSelection(EnumHelper.EnumToString(ticker.Category));
            EndSection(section);

            section = AddSection("DescriptionLabel");
            AddEditor("Description").Text = ticker.Description;
            EndSection(section);

            section = AddSection("UrlLabel");
            AddEntry("Url").Text = ticker.Url;
            EndSection(section);

            section = AddSection("ImprintUrlLabel");
            AddEntry("ImprintUrl").Text = ticker.Imprint;
            EndSection(section);

            section = AddSection("Visibility");
            AddInfoLabel("VisibilityInfo");
            var switchControl = AddSwitch("ShowInSearch").Switch;
            // A switch is on when its hide flag is absent, so the switches show visibility while
            // the ticker stores what is hidden.
            switchControl.IsToggled = (ticker.Visibility & RPCTickerVisibility.HideFromSearch) == 0;
            switchControl = AddSwitch("ShowInExplore").Switch;
            switchControl.IsToggled = (ticker.Visibility & RPCTickerVisibility.HideFromExplore) == 0;
            switchControl = AddSwitch("ShowInTrend").Switch;
            switchControl.IsToggled = (ticker.Visibility & RPCTickerVisibility.HideFromTrending) == 0;
            EndSection(section);

            AddSubmitButton("Save", Save);
        }

        /// <summary>
        /// Builds an update request with the user id and session from CoreInfo and the ticker id,
        /// then adds a named value only for fields whose text differs from the loaded ticker.
        /// </summary>
        private async Task Save()
        {
            RPCUser user = CoreInfo.GetUser();
            RPCSession session = CoreInfo.GetUserSession();

            RPCTickerUpdateRequest request = new RPCTickerUpdateRequest();
            request.UserId = user.UserId;
            request.Session = session;
            request.TickerId = ticker.TickerId;

            // collect only the values that were changed
            string name = GetView<Entry>("Name").Text;
            if(name != ticker.Name)
            {
                request.AddValue("Name", name);
            }

            string identifier = GetView<Entry>("Identifier").Text;
            if (identifier != ticker.Identifier)
            {
                request.AddValue("Identifier", identifier);
            }

            string description = GetView<Editor>("Description").Text;
            if(description != ticker.Description)
            {
                request.AddValue("Description", description);
            }

            // The URL is checked only when it changed; an invalid one raises an alert and returns
            // before anything is posted, even though the value was already added to the request.
            string url = GetView<Entry>("Url").Text;
            if(url != ticker.Url)
            {
                request.AddValue("Url", url);
                if(!App.CheckUrl(url))
                {
                    Alert("InvalidUrl");
                    return;
                }
            }

            string selectedCategory = GetView<ExtendedPicker>("Categories").GetSelection();
            // With no selection, or a string that is not a RPCTickerCategory name, the category is
            // left out of the request.
            if(selectedCategory != null)
            {
                if(EnumHelper.IsEnumName<RPCTickerCategory>(selectedCategory))
                {
                    RPCTickerCategory category = EnumHelper.StringToEnum(selectedCategory, RPCTickerCategory.Unknown);
                    if(category != ticker.Category)
                    {
                        // The category is sent as its integer value in string form.
                        request.AddValue("Category", ((int)category).ToString());
                    }
                }
            }

            string imprintUrl = GetView<Entry>("ImprintUrl").Text;
            if (imprintUrl != ticker.Imprint)
            {
                request.AddValue("ImprintUrl", imprintUrl);
                if (!App.CheckUrl(imprintUrl))
                {
                    Alert("InvalidUrl");
                    return;
                }
            }

            // Rebuilt from the switches: for example Search on, Explore off and Trend on gives
            // just HideFromExplore, which is sent as its integer if it differs from the stored
            // value.
            RPCTickerVisibility visibility = 0;
            ExtendedSwitch switchControl = GetView<ExtendedSwitch>("ShowInSearch");
            if (!switchControl.IsToggled)
            {
                visibility |= RPCTickerVisibility.HideFromSearch;
            }
            switchControl = GetView<ExtendedSwitch>("ShowInExplore");
            if (!switchControl.IsToggled)
            {
                visibility |= RPCTickerVisibility.HideFromExplore;
            }
            switchControl = GetView<ExtendedSwitch>("ShowInTrend");
            if (!switchControl.IsToggled)
            {
                visibility |= RPCTickerVisibility.HideFromTrending;
            }
            if(visibility != ticker.Visibility)
            {
                request.AddValue("Visibility", ((int)visibility).ToString());
            }

            // check if the value was updated
            if(request.Values.Count <= 0)
            {
                return;
            }

            // The page is locked only once there is something to post, and unlocked right after
            // the await, whether or not a result came back.
            LockPage(true);

            RPCTickerUpdateResponse response = await Post<RPCTickerUpdateResponse>(request, true);
            UnlockPage();
            // A null result leaves the page open with the user's edits intact.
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
