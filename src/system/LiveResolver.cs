/*
 * Maps requests, media, trend data and ad data to the production host names. The constructor sets
 * Schema to https, or to http with noSsl, and request, trend and ad URLs use it except for
 * community sync. Upload paths go to a static host numbered by MediaCluserId, timeline reads to a
 * query host, community sync to a community host, and every other request to the API host.
 */
using System;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.system
{
    internal class LiveResolver : Resolver
    {
        private const string Host = "newsapp.example";

        private string Schema;

        public LiveResolver (bool noSsl = false)
        {
            Schema = "https";

            if (noSsl)
                Schema = "http";
        }



        public override System.Uri ResolveMedia(shared.RPC.RPCMedia media, shared.RPC.RPCMediaOptions options = shared.RPC.RPCMediaOptions.NONE)
        {
            if (media == null || media.Info == null)
                return null;

            // An empty or all-zero Info counts as no media and gives null.
            var valid = false;
            foreach (var b in media.Info)
                if (b != 0)
                {
                    valid = true;
                    break;
                }

            if (!valid)
                return null;
            

            string path;
            // The preview path is used only when the media has a small preview and the caller asks
            // for one. Otherwise the full image path is used.
            if (media.HasSmallPreview() && (options & shared.RPC.RPCMediaOptions.SMALLPREVIEW) != 0)
                path = media.GetPreviewPath();
            else
                path = media.GetPath();


            if (string.IsNullOrWhiteSpace(path))
                return null;

            var cluster = media.GetCluster();

            try
            {
                return new Uri("https://static" + cluster + ".newsapp.example/" + cluster + "/" + path);
            }
            catch (Exception ex)
            {
                EH.Handle(ex, GetType());
                return null;
            }
        }


        public override String ResolveRequest (shared.RPC.RPCRequest request)
        {
            if (request.Path == PathInfo.UploadMediaInternal || 
                request.Path == PathInfo.UploadImage || 
                request.Path == PathInfo.UploadServerStatus  ||
                request.Path == PathInfo.UploadSaveImageInternal)
                return Schema + "://static" + MediaCluserId + ".newsapp.example/" + request.Path;

            if (request.Path == PathInfo.TimeLineGetMessages ||
                request.Path == PathInfo.TimeLineGetMessage ||
                request.Path == PathInfo.TimeLineGetFeedMessages)
                return Schema + "://query." + Host + "/" + request.Path;

            if (request.Path == PathInfo.CommunitySync)
                return "http://community." + Host + "/" + request.Path;
            

            return Schema + "://api." + Host + "/" + request.Path;
        }

        public override Uri ResolveTrendUri (shared.CountryCodes countryCode, int timeKey, bool excerpt)
        {
            // With Schema https, country 49, time key 7 and excerpt set, the file is
            // 49.7.{ApiVersion}.excerpt.class under TrendDataV2.
            var uri = string.Format("{0}://trend.newsapp.example/{1}/{2}.{3}.{4}{5}.class",
                Schema,                     // 0
                PathInfo.TrendDataV2,       // 1
                (int)countryCode,           // 2
                timeKey,                    // 3
                RPCVersion.ApiVersion,      // 4
                excerpt ? ".excerpt" : string.Empty // 5
            );

            return new Uri(uri);
        }

        public override Uri ResolveAdUri (shared.CountryCodes countryCode, int adId)
        {
            var uri = string.Format("{0}://ads.newsapp.example/{1}/{2}.{3}.{4}.class",
                Schema,                     // 0
                PathInfo.AdDataV2,          // 1
                (int)countryCode,           // 2
                adId,                       // 3
                RPCVersion.ApiVersion       // 4
            );

            return new Uri(uri);
        }

        public override TimeSpan ResolveTimeOut(RPCRequest request)
        {
            if (request != null)
            {
                // Image uploads get 60 seconds. Every other request, and a null one, gets 15
                // seconds.
                if (request.Path == PathInfo.UploadImage)
                    return TimeSpan.FromSeconds(60);
            }

            return TimeSpan.FromSeconds(15);
        }
    }
}
