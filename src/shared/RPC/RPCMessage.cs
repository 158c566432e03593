/*
 * Holds one message and its packed form, plus helpers for time keys. A time key groups timestamps
 * into four-hour slots written as a decimal number of year, month, day and slot hour. Messages
 * compare by MessageId, and MessageIdSort orders lists by the same id in either direction. Packing
 * follows a fixed field order. For pack versions below 2, two extra zero ints sit before
 * TickerRevision; they are written and skipped in step so both sides stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Http;

namespace telvelio.shared.RPC
{
    internal class RPCMessage : IPackable, IComparable<RPCMessage>
    {
        public long MessageId;
        public long ExternalId;
        public long TickerId;
        public long FeedId;
        public int TimeKey;
        public string Title;
        public string Message;
        public long TimeStamp;
        public RPCMedia Image;
        public string ImageCopyright;
        public string Url;
        public int TickerRevision;
        public int FavoriteCount;

        /// <summary>
        /// Throws if message is null, because it reads message.MessageId.
        /// </summary>
        public int CompareTo(RPCMessage message)
        {
            return MessageId.CompareTo(message.MessageId);
        }

        /// <summary>
        /// Copies every field one by one. Image is assigned as it is, not cloned.
        /// </summary>
        public RPCMessage Clone()
        {
            return new RPCMessage() {
                MessageId = MessageId,
                ExternalId = ExternalId,
                TickerId = TickerId,
                FeedId = FeedId,
                TimeKey = TimeKey,
                Message = Message,
                Title = Title,
                TimeStamp = TimeStamp,
                Image = Image,
                ImageCopyright = ImageCopyright,
                Url = Url,
                FavoriteCount = FavoriteCount,
                TickerRevision = TickerRevision,
            };
        }

        public static int TimeKeyNow
        {
            get { return CalculateTimeKey(Helper.UnixTimeStampUtcNow); }
        }

        /// <summary>
        /// Slot width in hours; time keys step in units of this many hours.
        /// </summary>
        public const int TimeKeyMultiplier = 4;

        public static int CalculateTimeKey(long timestamp)
        {
            var time = Helper.UnixTimeStampToDateTime(timestamp);
            // Integer division floors the hour to the start of its slot. Hour 13 gives 13 / 4 * 4
            // = 12, and hour 3 gives 0. Slots start at hours 0, 4, 8, 12, 16 and 20.
            int hourSplit = time.Hour / TimeKeyMultiplier * TimeKeyMultiplier;
            // Month, day and slot hour each take two decimal digits below the year. For example,
            // month 7, day 9 and slot 12 make the key end in 070912.
            return time.Year * 1000000 + time.Month * 10000 + time.Day * 100 + hourSplit;
        }

        /// <summary>
        /// Reverses CalculateTimeKey by peeling off each decimal field, turning the last two digits
        /// into the hour and marking the result as UTC. A field that is out of range, such as month
        /// 13, makes the DateTime constructor throw.
        /// </summary>
        public static DateTime ParseTimeKey(int timeKey)
        {
            int year = timeKey / 1000000;
            timeKey = timeKey - year * 1000000;

            int month = timeKey / 10000;
            timeKey = timeKey - month * 10000;

            int day = timeKey / 100;
            timeKey = timeKey - day * 100;

            return new DateTime(year, month, day, timeKey, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Moves a key by offset slots using DateTime arithmetic, so one slot after slot 20 lands
        /// on hour 0 of the next day. A negative offset moves the key back.
        /// </summary>
        public static int ChangeTimeKey(int timekey, int offset = 1)
        {
            var newTime = RPCMessage.ParseTimeKey(timekey);
            newTime = newTime.AddHours(RPCMessage.TimeKeyMultiplier * offset);
            return RPCMessage.CalculateTimeKey(Helper.DateTimeToUnixTimeStamp(newTime));
        }

        /// <summary>
        /// Counts slots from timeKey1 to timeKey2. For example, slot 0 to slot 12 of the same day
        /// is 12 hours, giving 3. A later timeKey1 gives a negative count, and the cast drops any
        /// fraction of an hour before the division.
        /// </summary>
        public static int CalculateOffset(int timeKey1, int timeKey2)
        {
            var dateTime1 = RPCMessage.ParseTimeKey(timeKey1);
            var dateTime2 = RPCMessage.ParseTimeKey(timeKey2);
            var delta = new TimeSpan(dateTime2.Ticks - dateTime1.Ticks);

            return (int)delta.TotalHours / RPCMessage.TimeKeyMultiplier;
        }

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(MessageId);
            writer.Write(ExternalId);
            writer.Write(TickerId);
            writer.Write(FeedId);
            writer.Write(TimeKey);
            writer.Write(Title);
            writer.Write(Message);
            writer.Write(TimeStamp);
            writer.WriteEx(Image);
            writer.Write(ImageCopyright);
            writer.Write(Url);
            writer.Write(FavoriteCount);
            // For older pack versions two ints sit here, so zeros are written to keep the field
            // positions those readers expect.
            if (writer.PackVersion < 2)
            {
                writer.Write(0);
                writer.Write(0);
            }
            writer.Write(TickerRevision);
        }

        public virtual void UnPack(PackReader reader)
        {
            this.MessageId = reader.ReadInt64();
            this.ExternalId = reader.ReadInt64();
            this.TickerId = reader.ReadInt64();
            this.FeedId = reader.ReadInt64();
            this.TimeKey = reader.ReadInt32();
            this.Title = reader.ReadString();
            this.Message = reader.ReadString();
            this.TimeStamp = reader.ReadInt64();
            this.Image = reader.ReadObjectEx<RPCMedia>();
            this.ImageCopyright = reader.ReadString();
            this.Url = reader.ReadString();
            this.FavoriteCount = reader.ReadInt32();
            if (reader.PackVersion < 2)
            {
                // Both values are read only to move past them and are discarded.
                reader.ReadInt32();
                reader.ReadInt32();
            }
            this.TickerRevision = reader.ReadInt32();
        }
    }

    internal class MessageIdSort : IComparer<RPCMessage>
    {
        /// <summary>
        /// True sorts by rising MessageId, false by falling MessageId.
        /// </summary>
        bool asc;

        public MessageIdSort(bool asc)
        {
            this.asc = asc;
        }

        public int Compare(RPCMessage a, RPCMessage b)
        {
            if (asc)
                return a.MessageId.CompareTo(b.MessageId);
            else
                return b.MessageId.CompareTo(a.MessageId);
        }
    }
}
