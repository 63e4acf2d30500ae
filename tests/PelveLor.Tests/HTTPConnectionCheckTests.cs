/*
 * Starts a local HttpListener on a free loopback port that answers 200 only for /banner.html and
 * 404 for every other path. The test then checks that HTTPConnectionCheck.ConnectionAvailable is
 * true for that page and false for a missing one. It also records each request's remote endpoint
 * to show that all four checks reached the server from the same client port.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PelveLor.Tests
{
    public class HTTPConnectionCheckTests
    {
        [Fact]
        public void OnlyA200PageCountsAsAvailable()
        {
            // Port 0 makes the system choose a free port, which is read back and released so that
            // HttpListener can register it under its prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = "http://127.0.0.1:" + port + "/";
            HashSet<string> clients = new HashSet<string>();

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(root);
                listener.Start();
                Task.Run(() =>
                {
                    // The loop serves four requests, one for each check below, and then the task
                    // ends.
                    for (int i = 0; i < 4; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // A remote endpoint is address plus client port, so a new TCP connection
                        // would add a second entry to the set.
                        lock (clients) { clients.Add(context.Request.RemoteEndPoint.ToString()); }
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/banner.html" ? 200 : 404;
                        // Closing with willBlock false sends the body without waiting, and the
                        // loop moves on to the next GetContext.
                        context.Response.Close(Encoding.ASCII.GetBytes("page"), false);
                    }
                });

                Assert.True(HTTPConnectionCheck.ConnectionAvailable(root + "banner.html"));
                Assert.False(HTTPConnectionCheck.ConnectionAvailable(root + "missing.html"));
                Assert.False(HTTPConnectionCheck.ConnectionAvailable(root + "missing.html"));
                Assert.False(HTTPConnectionCheck.ConnectionAvailable(root + "missing.html"));
                // Every response is released, so the checks share one connection.
                lock (clients) { Assert.Single(clients); }
            }
        }
    }
}
