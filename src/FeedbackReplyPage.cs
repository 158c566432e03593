/*
 * Lets the user write a reply to a feedback entry: the feedback is shown, the editor is prefilled
 * with any earlier reply, and a switch set to public by default chooses visibility. Send posts the
 * reply encrypted and, on a result, passes it to the events object and closes the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	internal class FeedbackReplyPage : StackPage
	{
		private RPCFeedback feedback;
		private FeedbackEvents events;

		private ExtendedEditor editor;
		private ExtendedSwitch swtch;

		private StackPage.SubmitButton submit;

		public FeedbackReplyPage(RPCFeedback feedback, FeedbackEvents events)
			: base("FeedbackReplyPage", true)
		{
			this.feedback = feedback;
			this.events = events;

			FeedbackPage.AddFeedbackSection(this, feedback);

			StackPage.Section section = AddSection("Reply");

			editor = AddEditor(String.Empty);
			editor.HeightRequest = 150;
			editor.Text = feedback.Reply;
			editor.TextChanged += delegate
			{
				// Text changes that arrive before the submit button exists are ignored.
				if (submit != null)
				{
					// Both the page button and the toolbar button follow the same rule: enabled
					// only when the text has a non-whitespace character.
					bool enabled = !String.IsNullOrWhiteSpace(editor.Text);
					submit.Button.IsEnabled = enabled;
					submit.ToolbarButton.IsEnabled = enabled;
				}
			};

			swtch = AddSwitch("Public").Switch;
			swtch.IsToggled = true;
			EndSection(section);

			submit = AddSubmitButton("Send", Send, true);
			// Sending starts disabled even when an earlier reply is prefilled, so the text must be
			// edited first.
			submit.Button.IsEnabled = false;
			submit.ToolbarButton.IsEnabled = false;
		}

		private async Task Send()
		{
			LockPage(true);

			RPCFeedbackReplyRequest request = new RPCFeedbackReplyRequest();
			request.Device = CoreInfo.GetDevice();
			request.Session = CoreInfo.GetUserSession();
			request.UserId = CoreInfo.GetUserId();
			request.TickerId = feedback.TickerId;
			request.FeedbackId = feedback.FeedbackId;
			request.Reply = editor.Text;
			request.Visible = swtch.IsToggled;

			RPCFeedbackReplyResponse resp = await PostEncrypted<RPCFeedbackReplyResponse>(request);

			// The page is unlocked whether or not a result came back; without a result the page
			// stays open.
			UnlockPage();

			if (resp.HasResult())
			{
				events.Update(resp.Result);
				await Navigation.PopAsync();
			}
		}

		protected override void InitalizeDone()
		{
			base.InitalizeDone();

			Device.BeginInvokeOnMainThread(() =>
			{
				// Focus is deferred to the main thread.
				if (editor == null)
					return;
				editor.Focus();
			});
		}
	}
}
