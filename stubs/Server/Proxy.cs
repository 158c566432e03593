// Stands in for the outside sites the channel connectors read (YouTube, Reddit, Tumblr, ...): a plain HTTP
// proxy, the app's HTTP_PROXY, that answers a request for a site with the file the user put at that host and
// path with its query, or else at the path alone, in the sites folder (TELVELIO_SITES), else 404.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace telvelio.server
{
    public class SiteProxy
    {
        HttpListener listener;
        string folder;

        public void Start(string prefix, string folder)
        {
            this.folder = Path.GetFullPath(folder);
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                    Serve(await listener.GetContextAsync());
            });
        }

        void Serve(HttpListenerContext context)
        {
            var url = context.Request.Url;
            var path = Path.Combine(folder, url.Host, url.AbsolutePath.TrimStart('/'));
            var file = Path.GetFullPath(File.Exists(path + url.Query) ? path + url.Query : path);
            if (file.StartsWith(folder) && File.Exists(file))
            {
                var body = File.ReadAllBytes(file);
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
                context.Response.StatusCode = 404;
            Console.WriteLine("proxy: " + url + " " + context.Response.StatusCode);
            context.Response.Close();
        }
    }
}
