/*
 * Status fields for a ticker: name, identifier, username, userrole, a subscriber count and a feed
 * list, which starts out null.
 */
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    internal class RPCPublicTickerStatusResult : IPackable
    {
        public string name = string.Empty, identifier = string.Empty, username = string.Empty, userrole = string.Empty;
        public int subscribers;
        public List<RPCPublicTickerStatusFeed> feeds;


        public RPCPublicTickerStatusResult()
        { }


        public void Pack (PackWriter writer)
        {}

        public void UnPack (PackReader reader)
        {}
    }
}
