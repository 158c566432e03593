/*
 * Builds a form for writing a feedback message about one ticker and posts it to the server. The
 * constructor adds a name entry prefilled with "anonymous" and a message editor, and both report
 * to one handler that turns the send buttons on or off. Send locks the page and posts an encrypted
 * create request. When the response has a result, it shows an alert, hands the new feedback to the
 * caller's Add callback and pops back to the previous page.
 */
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    class FeedbackCreatePage : StackPage
    {
        ExtendedEntry name;
        ExtendedEditor editor;
        RPCTicker ticker;
        FeedbackEvents events;

        SubmitButton submit;
        public FeedbackCreatePage(RPCTicker ticker, FeedbackEvents events) : base("FeedbackCreatePage", true)
        {
            this.ticker = ticker;
            this.events = events;

            Section section = AddSection("NameSection");
            name = AddEntry("Name");
            name.Text = "anonymous";
            name.TextChanged += TextChanged;
            EndSection(section);

            section = AddSection("MessageSection");
            editor = AddEditor("Message");
            editor.HeightRequest = 150;
            editor.TextChanged += TextChanged;
            AddSpacer(10);
            AddInfoLabel("Info");
            EndSection(section);

            AddSpacer(App.SpacerHeight);
            submit = AddSubmitButton("Send", Send);

            // The editor starts empty, so the send button and its toolbar twin begin disabled
            // until TextChanged turns them on.
            if (string.IsNullOrWhiteSpace(editor.Text))
            {
                submit.Button.IsEnabled = false;
                submit.ToolbarButton.IsEnabled = false; 
            }
        }


        private async Task Send()
        {
            LockPage(true);
            RPCFeedbackCreateRequest request = new RPCFeedbackCreateRequest()
            {
                Device = CoreInfo.GetDevice(),
                Session = CoreInfo.GetUserSession(),
                UserId = CoreInfo.GetUserId(0),

                TickerId = ticker.TickerId,
                Message = editor.Text,
                Name = name.Text
            };

            // If no result comes back, the page stays open and unlocked with the typed name and
            // message kept, so the user can try again.
            RPCFeedbackCreateResponse response = await PostEncrypted<RPCFeedbackCreateResponse>(request, true);
            UnlockPage();
            if (response.HasResult())
            {
                await AlertAsync("FeedbackSent");
                // The caller must set Add, because it is invoked here without a check;
                // FeedbackPage sets it to AddFeedback.
                events.Add(response.Result);

                await Navigation.PopAsync();
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire before submit is created at the end of the constructor, and
            // this guard skips those early calls.
            if (submit != null)
            {
                // The message needs non-whitespace text, but the name only needs to be non-empty,
                // so a name made only of spaces still enables sending.
                bool enabled = !string.IsNullOrWhiteSpace(editor.Text) && !string.IsNullOrEmpty(name.Text);
                submit.Button.IsEnabled = enabled;
                submit.ToolbarButton.IsEnabled = enabled; 
            }
        }

        protected override void InitalizeDone()
        {
            base.InitalizeDone();
            // Focus is queued on the main thread so the message editor gets the cursor once
            // initialization has finished.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (editor != null)
                {
                    editor.Focus();
                }
            });
        }

    }
}
