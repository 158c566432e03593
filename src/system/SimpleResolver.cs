/*
 * Resolves requests and media against hosts set through ApiHost and MediaHost, with a configurable
 * timeout. Both setters add a trailing slash so paths can be appended directly. Both hosts need to
 * be set before any Resolve call.
 */
using System;
using telvelio.shared.RPC;

namespace telvelio.system
{
    internal class SimpleResolver : Resolver
    {
        private string apiHost;
        private string mediaHost;

        public TimeSpan TimeOut = TimeSpan.FromSeconds(10.0);


        public SimpleResolver()
        { }

        public string ApiHost
        {
            set {
                apiHost = value;

                // For example, "api" becomes "api/", and a value that already ends in a slash is
                // kept as it is.
                if (!apiHost.EndsWith("/"))
                    apiHost += "/";
            }
        }

        public string MediaHost
        {
            set {
                mediaHost = value;
                
                if (!mediaHost.EndsWith("/"))
                    mediaHost += "/";
            }
        }


        public override System.Uri ResolveMedia(shared.RPC.RPCMedia media, shared.RPC.RPCMediaOptions options = shared.RPC.RPCMediaOptions.NONE)
        {
            if (media == null || media.Info == null)
                return null;
            

            // Unlike the live resolver there is no all-zero check. The same preview rule applies,
            // and the cluster number is only the first path segment.
            string path;
            if (media.HasSmallPreview() && (options & shared.RPC.RPCMediaOptions.SMALLPREVIEW) != 0)
                path = media.GetPreviewPath();
            else
                path = media.GetPath();
            
            var cluster = media.GetCluster();

            return new Uri(mediaHost + cluster + "/" + path);
        }


        public override string ResolveRequest(shared.RPC.RPCRequest request)
        {
            // A null request gives null. Upload paths go to the media host; everything else,
            // including the upload status path, goes to the API host.
            if (request == null)
                return null;

            if (request.Path == PathInfo.UploadMediaInternal ||
                request.Path == PathInfo.UploadImage ||
                request.Path == PathInfo.UploadSaveImageInternal)
                return mediaHost + request.Path;

            return apiHost + request.Path;
        }

        public override TimeSpan ResolveTimeOut(shared.RPC.RPCRequest request)
        {
            if (request != null)
            {
                // Image uploads get 30 seconds. The rest use TimeOut, which is 10 seconds unless
                // changed.
                if (request.Path == PathInfo.UploadImage)
                    return TimeSpan.FromSeconds(30);
            }

            return this.TimeOut;
        }

        public override Uri ResolveTrendUri (shared.CountryCodes countryCode, int timeKey, bool excerpt)
        {
            // apiHost already ends in a slash, so the data path follows it directly.
            var uri = string.Format("{0}{1}/{2}.{3}.{4}{5}.class",
                apiHost,                    // 0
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
            var uri = string.Format("{0}{1}/{2}.{3}.{4}.class",
                apiHost,                    // 0
                PathInfo.AdDataV2,          // 1
                (int)countryCode,           // 2
                adId,                       // 3
                RPCVersion.ApiVersion       // 4
            );

            return new Uri(uri);
        }
    }
}
