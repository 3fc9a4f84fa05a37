// Stand-in for the vendor's licensing service (the address in LicenseKey.LicenseServiceUrl, also
// used by 011 NotificationManager). It runs on this machine's loopback address and always refuses:
// every serial validation comes back as an error, every trial key request as unsuccessful, there
// are no notifications, and usage reports are acknowledged with nothing in them.
// Register(url) points every request for that address at it through WebRequest.RegisterPrefix, so
// nothing reaches the address the code names. A host without code of its own can do the same with
// a <system.net><webRequestModules> entry naming LoopbackWebRequestCreate.
namespace Stubs.LicensingServer
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public static class LicensingServerStandIn
    {
        public const string RefusalMessage = "This product key was refused by the licensing service.";

        private static readonly object SyncRoot = new object();

        private static HttpListener _listener;

        private static string _prefix;

        /// <summary>
        /// The loopback address the stand-in listens on; starts it on first use.
        /// </summary>
        public static Uri BaseAddress
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_listener == null)
                    {
                        Start();
                    }

                    return new Uri(_prefix);
                }
            }
        }

        /// <summary>
        /// Sends every later request for serviceUrl to the stand-in.
        /// </summary>
        public static void Register(string serviceUrl)
        {
            WebRequest.RegisterPrefix(serviceUrl, new LoopbackWebRequestCreate());
        }

        private static void Start()
        {
            var portProbe = new TcpListener(IPAddress.Loopback, 0);
            portProbe.Start();
            int port = ((IPEndPoint)portProbe.LocalEndpoint).Port;
            portProbe.Stop();

            _prefix = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();

            var thread = new Thread(Serve) { IsBackground = true, Name = "Licensing server stand-in" };
            thread.Start();
        }

        private static void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // A client that went away gets no answer.
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string json;

            if (path.StartsWith("/Validate/", StringComparison.OrdinalIgnoreCase))
            {
                long milliseconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                json = "{\"HasError\":true,\"HasWarning\":false,\"LicenseCode\":null,\"Message\":\"" + RefusalMessage
                       + "\",\"PopupMessage\":null,\"ServerDateTime\":\"\\/Date(" + milliseconds.ToString(CultureInfo.InvariantCulture) + ")\\/\"}";
            }
            else if (path.StartsWith("/Trial/", StringComparison.OrdinalIgnoreCase))
            {
                json = "{\"Success\":false}";
            }
            else if (path.StartsWith("/Notifications/", StringComparison.OrdinalIgnoreCase))
            {
                json = "[]";
            }
            else if (path.StartsWith("/Usage/", StringComparison.OrdinalIgnoreCase))
            {
                json = "{}";
            }
            else
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            var body = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            using (Stream output = context.Response.OutputStream)
            {
                output.Write(body, 0, body.Length);
            }
        }
    }

    /// <summary>
    /// Turns a request for the licensing service into the same request to the stand-in.
    /// </summary>
    public class LoopbackWebRequestCreate : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            var request = WebRequest.CreateHttp(new Uri(LicensingServerStandIn.BaseAddress, uri.PathAndQuery));

            // A loopback request never goes through a proxy.
            request.Proxy = null;
            return request;
        }
    }
}
