// Stands in for the app's backend: the API, media and trend hosts, the password-reset mail, the push
// service (pushes queued per push id, fetched with GET push/fetch?id=PUSHID) and the ad service (no ads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.server
{
    /// <summary>
    /// Listens on one prefix; each POST /path is unpacked into that path's request class, checked with
    /// its HasError, worked on the backend's state and answered with the packed response class.
    /// </summary>
    public class Server
    {
        readonly Backend backend = new Backend();
        HttpListener listener;

        public void Start(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// The operators' part: marks the ticker with one identifier as replaced by the other's
        /// (typed as "replace OLD NEW" on the console).
        /// </summary>
        public bool Replace(string obsolete, string replacement)
        {
            return backend.Replace(obsolete, replacement);
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                string type = "application/octet-stream";
                byte[] body = context.Request.HttpMethod == "POST"
                    ? backend.Post(path, context.Request.InputStream)
                    : backend.Get(path, context.Request.QueryString["id"], out type);
                if (body == null)
                    response.StatusCode = type == null ? 204 : 404;
                else
                {
                    response.ContentType = type;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("server: " + e);
                response.StatusCode = 500;
            }
            response.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "proxy")
            {
                var proxy = Environment.GetEnvironmentVariable("TELVELIO_PROXY") ?? "http://*:5081/";
                new SiteProxy().Start(proxy, Environment.GetEnvironmentVariable("TELVELIO_SITES") ?? "sites");
                Console.WriteLine("telvelio site proxy listening on " + proxy);
                Thread.Sleep(Timeout.Infinite);
            }
            var prefix = Environment.GetEnvironmentVariable("TELVELIO_API");
            if (string.IsNullOrEmpty(prefix))
                prefix = "http://127.0.0.1:5080/";
            var server = new Server();
            server.Start(prefix);
            Console.WriteLine("telvelio server listening on " + prefix);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "replace")
                    Console.WriteLine(server.Replace(words[1], words[2]) ? "replaced" : "no such ticker");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// A refused request: answered with this error code.
    /// </summary>
    class Refused : Exception
    {
        public readonly string Code;

        public Refused(string code) : base(code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// The backend's state in memory and its handlers, one file per area.
    /// </summary>
    partial class Backend
    {
        readonly Dictionary<string, Func<Stream, byte[]>> routes = new Dictionary<string, Func<Stream, byte[]>>();

        public Backend()
        {
            RegisterUsers();
            RegisterTickers();
            RegisterTimeLine();
            RegisterCommunity();
        }

        public byte[] Post(string path, Stream body)
        {
            Func<Stream, byte[]> route;
            return routes.TryGetValue(path, out route) ? route(body) : null;
        }

        /// <summary>
        /// Registers the path of request class Q; work fills the response or throws Refused.
        /// </summary>
        void On<Q, R>(Action<Q, R> work) where Q : RPCRequest, new() where R : IRPCResponse, new()
        {
            routes[new Q().Path] = body =>
            {
                var response = new R();
                var request = Packable.UnPack<Q>(body);
                var error = request == null ? new RPCError(ErrorCode.BadRequest) : request.HasError();
                lock (this)
                {
                    if (error == null)
                    {
                        try
                        {
                            work(request, response);
                        }
                        catch (Refused refused)
                        {
                            error = new RPCError(refused.Code);
                        }
                    }
                    if (error != null)
                        response.SetError(error);
                    else
                        response.CurrentAnnoucementId = LatestAnnouncement(request.AnnoucementReceiver);
                    return Packable.Pack(response, RPCVersion.ApiVersion);
                }
            };
        }

        /// <summary>
        /// Trend and ad data files, uploaded media and queued pushes; null type with a null answer
        /// means nothing queued.
        /// </summary>
        public byte[] Get(string path, string id, out string type)
        {
            type = "application/octet-stream";
            lock (this)
            {
                if (path.StartsWith(PathInfo.TrendDataV2 + "/"))
                    return Packable.Pack(TrendData(path.Substring(PathInfo.TrendDataV2.Length + 1).Split('.')), RPCVersion.ApiVersion);
                if (path.StartsWith(PathInfo.AdDataV2 + "/"))
                    return Packable.Pack(new RPCAdvertisingDataResponse(), RPCVersion.ApiVersion);
                if (path == "push/fetch")
                {
                    foreach (var device in devices.Values.Where(d => d.Info.PushId == id && d.DoNotDisturbUntil < Now))
                    {
                        device.Held.ForEach(m => Push(device, m));
                        device.Held.Clear();
                    }
                    Queue<byte[]> queue;
                    if (id != null && pushes.TryGetValue(id, out queue) && queue.Count > 0)
                        return queue.Dequeue();
                    type = null;
                    return null;
                }
                byte[] data;
                if (!media.TryGetValue(path, out data))
                    return null;
                type = path.EndsWith(".png") ? "image/png" : "image/jpeg";
                return data;
            }
        }
    }
}
