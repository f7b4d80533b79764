// Stand-in for the licence server that Network/Validator posts to (not reachable from here): a
// small HTTP server on loopback that answers every activation and deactivation with a refusal in
// the form Entity/ResponseEntity parses (a "status" other than 0, no "data"). A run starts it on
// port 8443, where the LicenceServerUrl setting points by default (see the README); tests start it
// on a free port and point the setting at its Url.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlvoLio.Stubs
{
    public sealed class LicenceServer : IDisposable
    {
        private static readonly byte[] Refusal = Encoding.UTF8.GetBytes("{\"status\":1}");

        private readonly HttpListener listener = new HttpListener();

        private LicenceServer(int port)
        {
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The server's address, as the LicenceServerUrl setting takes it.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Starts a server on the given loopback port, or on a free one.
        /// </summary>
        public static LicenceServer Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new LicenceServer(port);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                var action = request.QueryString["action"];
                using (var response = context.Response)
                {
                    if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/activation") && (action == "activate" || action == "deactivate"))
                    {
                        response.ContentType = "application/json;charset=utf-8";
                        response.OutputStream.Write(Refusal, 0, Refusal.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
