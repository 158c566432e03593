/*
 * Pairs the Twitter bridge type with a TwitterProcessor and sets ProcessDelay to one hour.
 */
using System;

namespace telvelio.bridgeservice
{
    class TwitterBridge : Bridge
    {
        public TwitterBridge(BridgeManager bridgeManager)
          : base(BridgeType.Twitter, bridgeManager, new TwitterProcessor(bridgeManager))
        {
            ProcessDelay = TimeSpan.FromMinutes(60);
        }
    }
}
