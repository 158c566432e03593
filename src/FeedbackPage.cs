/*
 * Lists the feedback entries of one ticker as a stack of sections, one per entry, each named by
 * its feedback id, and lets the user create, reply to or delete them. On initialization it fetches
 * the list with an encrypted request and adds a section for each entry, or shows a centered
 * "Empty" frame when there are none. A dictionary keeps the newest known copy of each feedback.
 * Child pages get a FeedbackEvents object whose Add or Update callback writes back into that
 * dictionary and into the matching section. Reply and Delete are static handlers on per-section
 * text buttons, and each gets its feedback and page through a ButtonData.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// Callbacks handed to child pages: the create page gets only Add, and the reply page gets only
    /// Update.
    /// </summary>
    class FeedbackEvents
    {
        public Action<RPCFeedback> Add;
        public Action<RPCFeedback> Update;
    }

    class FeedbackPage : StackPage
    {
        RPCTicker ticker;
        /// <summary>
        /// Keyed by FeedbackId and overwritten on every add or update, so Reply opens the newest
        /// copy rather than the one its button captured.
        /// </summary>
        Dictionary<long, RPCFeedback> feedbacks = new Dictionary<long, RPCFeedback>();
        CenteredFrame emptyFrame;

        public FeedbackPage(RPCTicker ticker) : base("FeedbackPage", true)
        {
            this.ticker = ticker;
            // When a toolbar setting is off, null is passed for that text or icon.
            string text = App.ShowToolbarText ? T("Views.Send") : null;
            string icon = App.ShowToolbarIcon ? "icons/ic_create.png" : null;

            var newFeedbackItem = new ToolbarItem(text, icon, async () => await Send(), ToolbarItemOrder.Primary, 0);
            ToolbarItems.Add(newFeedbackItem);
        }

        void AddFeedback(RPCFeedback feedback)
        {
            feedbacks[feedback.FeedbackId] = feedback;
            if (emptyFrame != null)
                emptyFrame.ShowCenteredFrame(false);
            // Index 0 puts a newly created entry first, while the initial load passes the default
            // -1.
            AddFeedbackSection(this, feedback, 0);
        }

        void UpdateFeedback(RPCFeedback feedback)
        {
            feedbacks[feedback.FeedbackId] = feedback;
            // Sections are named by the id's string form, the same name used when adding and
            // removing them; if no such section exists, only the dictionary is updated.
            FeedbackSection s = (FeedbackSection)GetSection(feedback.FeedbackId.ToString());
            if (s != null)
            {
                UpdateFeedbackSection(s, feedback);
            }
        }

        async Task Send()
        {
            await Navigation.PushAsync(new FeedbackCreatePage(ticker, new FeedbackEvents()
            {
                Add = AddFeedback
            }));
        }


        /// <summary>
        /// The feedback in buttonData was captured when the section was built and may be older than
        /// a later update, so the stored copy is used when there is one.
        /// </summary>
        static async Task Reply(ButtonData buttonData)
        {
            FeedbackPage page = buttonData.Page as FeedbackPage;
            RPCFeedback feedback = buttonData.Feedback;
            if (page != null)
            {
                if (page.feedbacks.ContainsKey(feedback.FeedbackId))
                {
                    feedback = page.feedbacks[feedback.FeedbackId];
                }

                await page.Navigation.PushAsync(new FeedbackReplyPage(feedback, new FeedbackEvents()
                {
                    Update = page.UpdateFeedback
                }));
            }
        }

        static async Task Delete(ButtonData buttonData)
        {
            FeedbackPage page = buttonData.Page as FeedbackPage;
            RPCFeedback feedback = buttonData.Feedback;

            // Nothing is sent unless the user confirms; on a failed response the section stays in
            // place.
            bool result = await page.Confirm("Sure");
            if(result)
            {
                page.LockPage(true);
                RPCFeedbackDeleteRequest request = new RPCFeedbackDeleteRequest()
                {
                    Device = CoreInfo.GetDevice(),
                    Session = CoreInfo.GetUserSession(),
                    UserId = CoreInfo.GetUserId(0),

                    TickerId = feedback.TickerId,
                    FeedbackId = feedback.FeedbackId
                };

                RPCFeedbackDeleteResponse response = await page.PostEncrypted<RPCFeedbackDeleteResponse>(request, true);
                page.UnlockPage();
                if (response.Success)
                {
                    page.RemoveSection(feedback.FeedbackId.ToString());
                }
            }
        }


        /// <summary>
        /// Keeps the labels made by AddFeedbackSection so UpdateFeedbackSection can refill them
        /// without rebuilding the section.
        /// </summary>
        public class FeedbackSection : Section
        {
            public Label Message;
            public Label MessageDate;
            public BoxView Spacer;

            public Label Reply;
            public Label ReplyDate;
            public Label ReplyMessage;
        }

        class ButtonData
        {
            public RPCFeedback Feedback;
            public StackPage Page;
        }

        public static void UpdateFeedbackSection(FeedbackSection section, RPCFeedback feedback)
        {
            section.HeaderText.Text = feedback.UserName;
            section.Message.Text = feedback.Message;

            // The timestamp is converted from Unix time to local time and shown as short date plus
            // short time inside the translated "Published" text.
            DateTime dt = Helper.UnixTimeStampToDateTime(feedback.MessageTimestamp).ToLocalTime();
            section.MessageDate.Text = Tr.Get("MessagePage.Views.Published", dt.ToShortDateString() + " " + dt.ToShortTimeString());

            // A ReplyTimestamp of 0 or less means there is no reply yet; the reply heading, text,
            // date and the spacer above them are shown or hidden together.
            if(feedback.ReplyTimestamp>0)
            {
                section.ReplyMessage.IsVisible = true;
                section.ReplyMessage.Text = feedback.Reply;

                section.Reply.IsVisible = true;
                section.ReplyDate.IsVisible = true;
                dt = Helper.UnixTimeStampToDateTime(feedback.ReplyTimestamp).ToLocalTime();
                section.ReplyDate.Text = Tr.Get("MessagePage.Views.Published", dt.ToShortDateString() + " " + dt.ToShortTimeString());
                section.Spacer.IsVisible = true;
            }
            else
            {
                section.ReplyMessage.IsVisible = false;

                section.Reply.IsVisible = false;
                section.ReplyDate.IsVisible = false;
                section.Spacer.IsVisible = false;
            }
        }

        /// <summary>
        /// Adds labels in a fixed order: message, message date, spacer, reply heading, reply text
        /// and reply date; the reply parts start hidden. Buttons are added only when page is a
        /// FeedbackPage, so on any other StackPage the section shows content only.
        /// </summary>
        public static void AddFeedbackSection(StackPage page, RPCFeedback feedback, int index = -1)
        {
            FeedbackSection section = (FeedbackSection)page.AddSection(feedback.FeedbackId.ToString(), new FeedbackSection(), index);
            section.HeaderText.FontSize--;

            // Labels are created empty and filled by UpdateFeedbackSection at the end.
            ExtendedLabel label = page.AddLabel(String.Empty);
            label.FontSize = AppConstants.MessageTextSize + 1;
            section.Message = label;

            label = page.AddInfoLabel(String.Empty);
            label.TextColor = Theme.BaseColor;
            label.FontSize = App.SmallTextSize;
            section.MessageDate = label;

            section.Spacer = page.AddSpacer(10);

            label = page.AddLabel("ReplyText");
            label.FontFamily = App.DefaultFont(FontAttributes.Bold);
            label.FontSize = AppConstants.MessageTextSize + 1;
            label.IsVisible = false;
            section.Reply = label;

            label = page.AddLabel(String.Empty);
            label.FontSize = AppConstants.MessageTextSize + 1;
            label.IsVisible = false;
            section.ReplyMessage = label;

            label = page.AddInfoLabel(String.Empty);
            label.TextColor = Theme.BaseColor;
            label.FontSize = App.SmallTextSize;
            label.IsVisible = false;
            section.ReplyDate = label;

            if(page is FeedbackPage)
            { 
                // The owner of a personal ticker may reply and delete, and the device that wrote
                // the entry may only delete. Anyone else gets a spacer and ruler instead of
                // buttons.
                if(CoreInfo.IsPersonalTicker(feedback.TickerId))
                {
                    page.AddTextButton("Reply", Reply, new ButtonData() { Feedback = feedback, Page = page });
                    page.AddTextButton("Delete", Delete, new ButtonData() { Feedback = feedback, Page = page });
                }
                else if (CoreInfo.GetDevice().DeviceId == feedback.DeviceId)
                {
                    page.AddTextButton("Delete", Delete, new ButtonData() { Feedback = feedback, Page = page });
                }
                else
                {
                    page.AddSpacer(10);
                    page.AddRuler();
                }
            }

            page.EndSection(section);
            // Filling runs after every label exists, through the same method that later refreshes
            // the section on a reply update.
            UpdateFeedbackSection(section, feedback);
        }

        protected override async Task InitalizeAsync()
        {
            await base.InitalizeAsync();
            RPCFeedbackListRequest request = new RPCFeedbackListRequest()
            {
                Device = CoreInfo.GetDevice(),
                Session = CoreInfo.GetUserSession(),
                UserId = CoreInfo.GetUserId(0),
                TickerId = ticker.TickerId
            };

            RPCFeedbackListResponse response = await PostEncrypted<RPCFeedbackListResponse>(request);
            List<RPCFeedback> list = response.List;
            // With entries, each one is recorded and appended in list order.
            if(list.Count>0)
            { 
                foreach (RPCFeedback feedback in list)
                {
                    feedbacks[feedback.FeedbackId] = feedback;
                    AddFeedbackSection(this, feedback);
                }
            }
            else
            {
                // The empty frame exists only when the first load returned nothing; otherwise
                // emptyFrame stays null, which is why AddFeedback checks it before hiding it.
                emptyFrame = CreateCenteredFrame("Empty");
                emptyFrame.ShowCenteredFrame(true);
            }
        }

    }
}
