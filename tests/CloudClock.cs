using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlphaControlAgent.Tests
{
    /// <summary>
    /// Answers GET /utcnow, as the cloud does, on a free loopback port with this machine's UTC time moved by a set amount.
    /// </summary>
    sealed class CloudClock : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        internal string Address { get; } = ClosedAddress();

        internal CloudClock(TimeSpan ahead)
        {
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(DateTime.UtcNow.Add(ahead).ToString("o"));
                        if (context.Request.Url.AbsolutePath == "/utcnow")
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        else
                            context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }
                catch (Exception) { } // the listener was closed
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A loopback address on a port that nothing listens on.
        /// </summary>
        internal static string ClosedAddress()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        public void Dispose() => listener.Close();
    }
}
