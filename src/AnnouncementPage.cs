/*
 * Lists the user's announcements from the server, building one section for each feedback reply and
 * skipping every other type. Each section shows the reply text when the ticker is one of the
 * user's own, a localized publish time, and a button that opens the ticker.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	internal class AnnouncementPage : StackPage
	{
		public AnnouncementPage() :
			base("AnnouncementPage", true)
		{
		}

		private async Task ShowTicker(long tickerid)
		{
			// An own ticker opens in the admin page; any other is opened by id in the ordinary
			// ticker page.
			RPCTickerEx ticker = CoreInfo.GetPersonalTicker(tickerid);
			if (ticker != null)
				await Navigation.PushAsync(new TickerAdminPage(ticker, false));
			else
				await Navigation.PushAsync(new TickerPage(tickerid));
		}

		protected override async Task InitalizeAsync()
		{
			await base.InitalizeAsync();

			RPCAnnouncementsListRequest request = new RPCAnnouncementsListRequest();
			request.Device = CoreInfo.GetDevice();
			request.Session = CoreInfo.GetUserSession();
			request.UserId = CoreInfo.GetUserId();

			RPCAnnouncementsListResponse resp = await App.Instance.Post<RPCAnnouncementsListResponse>(request);

			// The empty frame appears only when the server returns no entries at all; a list
			// holding no feedback replies leaves the page blank.
			if (resp.List.Count == 0)
			{
				CenteredFrame cf = CreateCenteredFrame("Empty");
				cf.ShowCenteredFrame();
			}
			else
			{
				foreach (RPCAnnouncement a in resp.List)
				{
					if (a.Type == RPCAnnouncementType.FeedbackReply)
					{
						// For feedback replies the ticker id comes from ExternalId1.
						long tickerid = a.ExternalId1;

						Section section = AddSection("FeedbackSection");
						section.HeaderText.FontSize--;

						RPCTickerEx ticker = CoreInfo.GetPersonalTicker(tickerid);
						// When the ticker is not an own ticker the reply text is left out, and
						// only the time and the button are shown.
						if (ticker != null)
						{
							ExtendedLabel label = AddInfoLabel(String.Empty);
							label.Text = Tr.Get("AnnouncementPage.Views.Feedback", a.Payload, ticker.Name);
							label.FontSize = AppConstants.MessageTextSize + 1;
						}

						// The timestamp is turned into local time and shown as short date, a
						// space, then short time.
						DateTime dt = telvelio.shared.Helper.UnixTimeStampToDateTime(a.Timestamp).ToLocalTime();
						ExtendedLabel timestamp = AddInfoLabel(String.Empty);
						timestamp.Text = Tr.Get("MessagePage.Views.Published", dt.ToShortDateString() + " " + dt.ToShortTimeString());
						timestamp.TextColor = Theme.BaseColor;
						timestamp.FontSize = App.SmallTextSize;

						AddTextButton("ViewTicker", ShowTicker, tickerid);

						EndSection(section);
					}
				}
			}
		}
	}
}
