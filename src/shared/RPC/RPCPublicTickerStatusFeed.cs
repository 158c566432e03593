/*
 * Holds a feed id and a name as an RPC type that implements the IPackable Pack and UnPack pair.
 */
using System;

namespace telvelio.shared.RPC
{
    class RPCPublicTickerStatusFeed : IPackable
    {
        public long feedid;
        /// <summary>
        /// Starts as an empty string instead of null, so callers can read name before it is set.
        /// </summary>
        public string name = String.Empty;

        public RPCPublicTickerStatusFeed()
        {
        }

        public void Pack(PackWriter writer)
        {
        }

        public void UnPack(PackReader reader)
        {
        }
    }
}
