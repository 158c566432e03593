/*
 * Lists request paths as string constants in area/operation form, grouped by area. Request classes
 * pass one of these to their base constructor, so the string value identifies the call, not the
 * constant's name. Versioned entries sit next to the older ones rather than replacing them, so
 * both remain usable.
 */
namespace telvelio.shared.RPC
{
    internal class PathInfo
    {
        /// <summary>
        /// Ticker operations, including managing a ticker's users and issuing or revoking their
        /// tokens.
        /// </summary>
        public const string TickerCreate = "ticker/create";
        public const string TickerDelete = "ticker/delete";
        public const string TickerUpdate = "ticker/update";
        public const string TickerGet = "ticker/get";
        public const string TickerList = "ticker/list";
        public const string TickerUserAdd = "ticker/useradd";
        public const string TickerUserRemove = "ticker/userremove";
        public const string TickerUserUpdate = "ticker/userupdate";
        public const string TickerUserGenerateToken = "ticker/generatetoken";
        public const string TickerUserRevokeToken = "ticker/revoketoken";

        /// <summary>
        /// The feed requests in this namespace use these paths: create, update, update order,
        /// delete, post message, delete message and message reach. The post path's value is
        /// feed/pstmessage and must stay exactly as written.
        /// </summary>
        public const string FeedCreate = "feed/create";
        public const string FeedUpdate = "feed/update";
        public const string FeedUpdateOrder = "feed/updateorder";
        public const string FeedDelete = "feed/delete";
        public const string FeedPostMessage = "feed/pstmessage";
        public const string FeedDeleteMessage = "feed/deletemessage";
        public const string FeedMessageReach = "feed/messagereach";

        public const string FeedbackCreate = "feedback/create";
        public const string FeedbackDelete = "feedback/delete";
        public const string FeedbackUpdate = "feedback/update";
        public const string FeedbackReply = "feedback/reply";
        public const string FeedbackList = "feedback/list";

        public const string AnnouncementsCheck = "announcements/check";
        public const string AnnouncementsQuery = "announcements/query";
        public const string AnnouncementsList = "announcements/list";

        /// <summary>
        /// Device-level calls, such as hello, subscriptions, do-not-disturb, notification sound and
        /// crash dumps.
        /// </summary>
        public const string DeviceHello = "device/hello";
        public const string DeviceGetTicker = "device/getticker";
        public const string DeviceGetTickerList = "device/gettickerlist";
        public const string DeviceSubscribe = "device/subscribe";
        public const string DeviceUnsubscribe = "device/unsubscribe";
        public const string DeviceCrashDump = "device/crashdump";
        public const string DeviceSubscribedFeedIds = "device/subscribedfeedids";
        public const string DeviceCheckPush = "device/checkpush";
        public const string DeviceDoNotDisturb = "device/dnd";
        public const string DeviceNotificationSound = "device/notificationsound";
        public const string DeviceData = "device/data";
        public const string DeviceSubscription = "device/subscription";

        public const string CloudData = "cloud/data";
        public const string CloudEnable = "cloud/enable";
        public const string CloudDisable = "cloud/disable";
        public const string CloudSyncData = "cloud/syncdata";
        public const string CloudDeviceList = "cloud/devicelist";
        public const string CloudDeviceRename = "cloud/devicerename";

        public const string UserInsert = "user/insert";
        public const string UserLogin = "user/login";
        public const string UserLogout = "user/logout";
        public const string UserGenerateToken = "user/generatetoken";
        public const string UserCheckToken = "user/checktoken";
        public const string UserPasswordLost = "user/passwordlost";
        public const string UserPasswordReset = "user/passwordreset";
        public const string UserChangePassword = "user/changepassword";
        public const string UserChangeMail = "user/changemail";

        public const string UploadImage = "upload/image";
        public const string UploadRequestToken = "upload/requesttoken";
        public const string UploadMediaInternal = "upload/mediainternal";
        public const string UploadSaveImageInternal = "upload/saveimage";
        public const string UploadServerStatus = "upload/status";

        /// <summary>
        /// These paths carry their version, v1, inside the value itself.
        /// </summary>
        public const string PublicPostMessageV1 = "public/v1/postmessage";
        public const string PublicTickerStatusV1 = "public/v1/tickerstatus";

        public const string TimeLineGetMessages = "timeline/getmessages";
        public const string TimeLineGetMessage = "timeline/getmessage";
        public const string TimeLineGetFeedMessages = "timeline/getfeedmessages";
        public const string TimeLineFavouriteMessage = "timeline/favourite";
        /// <summary>
        /// Suffix casing differs between entries: V2 here and in searchtickerV2, but lowercase v2
        /// and v3 in the explore overview and list paths. Copy values exactly.
        /// </summary>
        public const string TimeLineFavouriteMessageV2 = "timeline/favouriteV2";

        public const string SyncData = "sync/data";
        public const string SyncCheck = "sync/check";
        public const string SyncPostMessages = "sync/postmessages";

        public const string ExploreSearchTicker = "explore/searchticker";
        public const string ExploreSearchTickerV2 = "explore/searchtickerV2";
        public const string ExploreOverview = "explore/overview";
        public const string ExploreOverviewV2 = "explore/overviewv2";
        public const string ExploreOverviewV3 = "explore/overviewv3";
        public const string ExploreList = "explore/list";
        public const string ExploreListV2 = "explore/listv2";
        public const string ExploreListV3 = "explore/listv3";

        public const string CommunitySync = "community/sync";

        public const string TrendFavorite = "trend/favorite";
        public const string TrendLink = "trend/link";
        public const string TrendDetail = "trend/detail";
        public const string TrendImage = "trend/image";
        public const string TrendCurrentTimeKey = "trend/currenttimekey";
        public const string TrendData = "trend/data";
        public const string TrendDataV2 = "trend/dataV2";

        public const string AdData = "advertising/data";
        public const string AdDataV2 = "advertising/dataV2";
    }
}
