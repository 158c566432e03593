/*
 * Enums and interfaces shared by RPC messages: media, advertising actions, cloud sync, ticker
 * visibility and categories, explore sections and trend sources.
 */
using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    enum RPCMediaType
    {
        NONE,
        PNG,
        JPG,
        
        /// <summary>
        /// COUNT is 3, the number of media types including NONE.
        /// </summary>
        COUNT
    }

    enum AdvertisingActionType
    {
        Link,
        Ticker,
        Message
    }

    /// <summary>
    /// Flags enum; SMALLPREVIEW is bit 1 and NONE zero.
    /// </summary>
    [Flags]
    enum RPCMediaOptions
    {
        NONE,
        SMALLPREVIEW = (1 << 0)
    }    

    enum RPCCloudSyncType
    {
        AddFeedSubscription,
        RemoveFeedSubscription,
        AddFeedNotification,
        RemoveFeedNotification,
        RemoveTicker,
        AddFavorite,
        RemoveFavorite
    }

    enum FeatureLevel
    {
        EnableMature = 1,
    }

    /// <summary>
    /// Bits combine, e.g. HideFromExplore with HideFromTrending is 5.
    /// </summary>
    [Flags]
    enum RPCTickerVisibility
    {
        HideFromExplore = 1 << 0,   
        HideFromSearch = 1 << 1,
        HideFromTrending = 1 << 2,

    }

    enum RPCTickerCategory
    {
        Unknown,
        /// <summary>
        /// None aliases Unknown, so both equal zero.
        /// </summary>
        None = Unknown,
        Adult,
        Arts,
        Business,
        Entertainment,
        Food,
        Gaming,
        Health,
        Home,
        KidsAndTeens,
        Lifestyle,
        News,
        Politics,
        Science,
        Shopping,
        Society,
        Sports,
        Style,
        Technology,
        Travel,
        World,
    }

    enum RPCExploreSectionType
   {
        /// <summary>
        /// None is -1, so Highlights is zero.
        /// </summary>
        None = -1,
        Highlights,
        New,
        NewAndPopular,
        Popular,
        Trending,
        BasedOnYourViews
    }

    enum RPCTendSource
    {
        /// <summary>
        /// Values start at 1, so zero is no named source.
        /// </summary>
        Link = 1,
        Favorite = 2,
        Image = 3,
        Detail = 4,
    }


    interface IRPCCloudSyncResponse
    {
        List<RPCCloudSyncData.RPCCloudSyncItem> CloudSyncData { get; }
        List<RPCMessage> Favourites { get; }
    }

    interface IRPCAnnoucmentsResponse
    {
        List<RPCAnnoucementQuery> Announcements { get; }
    }
}
