using System;
using System.Collections.Generic;
using telvelio.shared;

namespace telvelio
{
	/// <summary>
	/// Keeps which timeline messages were read: every message up to the one marked with "all as
	/// read", and each message marked by itself. Kept in a file that persists across restarts.
	/// </summary>
	internal static class MarkAsReadManager
	{
		private class ReadData : IPackable
		{
			public long AllReadUpTo;
			public HashSet<long> Read = new HashSet<long>();

			public ReadData() { }

			public void Pack(PackWriter writer)
			{
				writer.Write(AllReadUpTo);
				writer.Write(Read, PackWriter.Long);
			}

			public void UnPack(PackReader reader)
			{
				reader.Read(out AllReadUpTo);
				Read = reader.ReadHashSet(PackReader.Long);
			}
		}

		private static PackableFile<ReadData> storageFile;

		static MarkAsReadManager()
		{
			storageFile = new PackableFile<ReadData>("markasread.dat", 2, IO.Storage.DocumentStorage);
			storageFile.Load();
		}

		public static bool IsRead(long messageId)
		{
			return messageId <= storageFile.Item.AllReadUpTo || storageFile.Item.Read.Contains(messageId);
		}

		public static void MarkAsRead(long messageId)
		{
			if (storageFile.Item.Read.Add(messageId))
				storageFile.Save();
		}

		/// <summary>
		/// Message ids grow with time, so every message up to the latest one shown is read.
		/// </summary>
		public static void MarkAllAsRead(long latestMessageId)
		{
			storageFile.Item.AllReadUpTo = Math.Max(storageFile.Item.AllReadUpTo, latestMessageId);
			storageFile.Item.Read.RemoveWhere(id => id <= storageFile.Item.AllReadUpTo);
			storageFile.Save();
		}

		public static void Clear()
		{
			storageFile.Item = new ReadData();
			storageFile.Save();
		}
	}
}
