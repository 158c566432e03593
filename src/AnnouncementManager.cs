/*
 * Keeps the highest announcement id seen on this device in a packed storage file, so the server is
 * asked only for newer announcements. The static constructor loads the file once, and Init, Clear
 * and CheckCurrentId each change that one stored value and then save it. CheckCurrentId sends the
 * stored id and the cloud sync id, raises the stored id to the largest id returned, adds a help
 * page for each help announcement, and pings tickers locally once if any feedback reply arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	internal static class AnnouncementManager
	{
		private class AnnouncementData : IPackable
		{
			public long LocalId;

			public AnnouncementData() { }

			public void Pack(PackWriter writer)
			{
				writer.Write(LocalId);
			}

			public void UnPack(PackReader reader)
			{
				reader.Read(out LocalId);
			}
		}

		private static PackableFile<AnnouncementData> storageFile;
		private static AnnouncementData data;

		private static bool checking;

		static AnnouncementManager()
		{
			storageFile = new PackableFile<AnnouncementData>("annoucements.dat", 2, IO.Storage.DocumentStorage);
			storageFile.Load();
			data = storageFile.Item;
		}

		public static void Init(long currentAnnoucementId)
		{
			// Init overwrites the stored id even when the new value is lower than the current one.
			data.LocalId = currentAnnoucementId;
			storageFile.Save();
		}

		public static void Clear()
		{
			data.LocalId = 0;
			storageFile.Save();
		}

		public static long LatestAnnoucementId
		{
			get { return data.LocalId; }
		}

		public static async Task Check()
		{
			// Only a signed-in user (id above zero) triggers a request; otherwise nothing is sent.
			if (CoreInfo.GetUserId() > 0)
				await CheckCurrentId(long.MaxValue, null);
		}

		public static async Task CheckCurrentId(long currentId, IRPCResponse r, bool background = false)
		{
			RPCAnnouncementsQueryRequest req = new RPCAnnouncementsQueryRequest();
			req.Device = CoreInfo.GetDevice();
			req.Session = CoreInfo.GetUserSession();
			req.UserId = CoreInfo.GetUserId();
			req.LocalAnnouncementId = LatestAnnoucementId;
			req.LatestSyncId = CloudManager.LatestSyncId;

			App app = App.Instance;
			RPCAnnouncementsResponse resp = await app.Post<RPCAnnouncementsResponse>(req, false, true, background);
			
			// With an empty list the stored id stays as it was and nothing is saved.
			if (resp.Announcements.Count > 0)
			{
				bool containsFeedbackReplyAnnouncement = false;

				foreach (RPCAnnoucementQuery annoucement in resp.Announcements)
				{
					// The latest id is kept, so the next check asks only for newer ones.
					if (annoucement.AnnouncementId > data.LocalId)
						data.LocalId = annoucement.AnnouncementId;

					if (annoucement.AnnouncementType == RPCAnnouncementType.FeedbackReply)
					{
						containsFeedbackReplyAnnouncement = true;
					}
					else if (annoucement.AnnouncementType == RPCAnnouncementType.HelpPage)
					{
						app.AddHelpPage();
					}
				}
				// The file is saved once after the whole list has been read, not once per
				// announcement.
				storageFile.Save();

				// The flag makes several feedback replies in one response lead to a single local
				// ping.
				if (containsFeedbackReplyAnnouncement)
				{
					TickerManager.PingLocal(true);
				}
			}
		}
	}
}
