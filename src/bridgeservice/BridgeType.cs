/*
 * Source kinds a bridge can pull from; None is zero, so an unset BridgeType means no source.
 */
using telvelio.shared;
using telvelio.system;

namespace telvelio.bridgeservice
{
    enum BridgeType
    {
        None,
        RSS,
        YouTube,
        Reddit,
        Tumblr,
        BuzzFeed,
        Flickr,
        Pinterest,
        DeviantArt,
        Instagram,
        Facebook,
        Twitter,
        Ticker
    }
}
