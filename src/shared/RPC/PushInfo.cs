/*
 * Plain data for a push: message, ticker and feed ids, a time key, and a ViewMessage flag that
 * starts true. PushInfoEx adds an Action string that starts empty.
 */
using System;

namespace telvelio.shared.RPC
{
    internal class PushInfo
    {
        public long MessageId;
        public long TickerId;
        public long FeedId;
        public int TimeKey;
        public bool ViewMessage = true;
    }

    internal class PushInfoEx : PushInfo
    {
        public string Action = String.Empty;
    }
}
