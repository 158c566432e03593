/*
 * Keeps per-message social data: favourites and ratings. Social holds each SocialInfo both in a
 * list, newest first, and in a dictionary keyed by message id; the two must always hold the same
 * objects. Only the list is packed; UnPack rebuilds the dictionary from it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	class RateInfo : IPackable
	{
		public int RateCount;
		public bool RateUp;

		public RateInfo()
		{
		}

		public void Pack(PackWriter writer)
		{
			// UnPack must read the fields in this same order.
			writer.Write(RateUp);
			writer.Write(RateCount);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out RateUp);
			reader.Read(out RateCount);
		}
	}

	class FavInfo : IPackable
	{
		public long FavId;

		public FavInfo()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(FavId);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out FavId);
		}
	}

	class SocialInfo : IPackable
	{
		public long MessageId;
		public long TickerId;

		public RateInfo RateInfo;
		public FavInfo FavInfo;

		public SocialInfo()
		{

		}

		public void Pack(PackWriter writer)
		{
			writer.Write(MessageId);
			writer.Write(TickerId);
			writer.WriteEx(this.RateInfo);
			writer.WriteEx(this.FavInfo);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out MessageId);
			reader.Read(out TickerId);
			reader.Read(out this.RateInfo);
			reader.Read(out this.FavInfo);
		}

		/// <summary>
		/// True only when social exists and has FavInfo set.
		/// </summary>
		public static bool IsFavourite(SocialInfo social)
		{
			bool fav = false;
			if (social != null && social.FavInfo != null) {
				fav = true;
			}
			return fav;
		}
	}

	class Social : IPackable
	{
		Dictionary<long, SocialInfo> socialByMessageId = new Dictionary<long, SocialInfo>();
		List<SocialInfo> socialItems = new List<SocialInfo>();

		List<long> removed = new List<long>();

		public Social()
		{
		}

		public List<long> RemovedItems {
			get {
				return removed;
			}
		}

		public IList<SocialInfo> SocialInfoList {
			get {
				return socialItems;
			}
		}

		SocialInfo AddItem(long tickerId, long messageid)
		{
			SocialInfo social = new SocialInfo() {
				MessageId = messageid,
				TickerId = tickerId
			};

			// AddFavourite calls this only when no entry for the message exists yet, so the list
			// gets no duplicates.
			socialByMessageId [messageid] = social;
			socialItems.Insert(0, social);

			return social;
		}

		void RemoveItem(SocialInfo social)
		{
			socialByMessageId.Remove(social.MessageId);
			socialItems.Remove(social);
		}

		public SocialInfo AddFavourite(long tickerId, long messageid, long favId)
		{
			SocialInfo social = GetSocialInfo(messageid);
			if (social == null) {
				social = AddItem(tickerId, messageid);
			}

			social.FavInfo = new FavInfo() {
				FavId = favId
			};

			return social;
		}

		public bool IsFavourite(long messageid)
		{
			SocialInfo social = GetSocialInfo(messageid);
			if (social != null) {
				return (social.FavInfo != null);
			}
			return false;
		}

		public SocialInfo RemoveFavourite(long messageid)
		{
			SocialInfo social = GetSocialInfo(messageid);
			if (social != null) {
				social.FavInfo = null;
				// An entry with neither favourite nor rating is dropped from both collections, and
				// null is returned; if a rating remains, the entry is kept and returned.
				if (social.FavInfo == null && social.RateInfo == null) {
					this.RemoveItem(social);
					return null;
				}
			}

			return social;
		}

		public SocialInfo GetSocialInfo(long messageid)
		{
			SocialInfo social = null;
			socialByMessageId.TryGetValue(messageid, out social);
			return social;
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(socialItems);
		}

		public void UnPack(PackReader reader)
		{
			// When the stored count is over 1000, no entry is kept: every message id goes to
			// RemovedItems. For example, 1200 stored entries leave SocialInfoList empty and
			// RemovedItems holding 1200 ids.
			var count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				SocialInfo si = reader.ReadObjectEx<SocialInfo>();
				if (count <= 1000) {
					socialItems.Add(si);
					socialByMessageId [si.MessageId] = si;
				} else {
					removed.Add(si.MessageId);
				}
			}
		}
	}
}
