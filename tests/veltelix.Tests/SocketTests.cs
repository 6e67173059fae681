/*
 * Checks SocketHelper as a listener. Start returns an empty string on success and a non-empty
 * error when the port is taken, OnConnected reports each client's endpoint, and Stop frees the
 * port.
 */
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace veltelix.Tests
{
    public class SocketTests
    {
        [Fact]
        public void ListenerReportsEachClientAndATakenPortFailsToStart()
        {
            SocketHelper socket = new SocketHelper("127.0.0.1", 1120);
            string client = null;
            ManualResetEvent connected = new ManualResetEvent(false);
            socket.OnConnected += c => { client = c; connected.Set(); };
            Assert.Equal("", socket.Start());
            try
            {
                Assert.True(InvoiceUpload.PortInUse(1120));
                Assert.NotEqual("", new SocketHelper("127.0.0.1", 1120).Start());
                using (TcpClient tcp = new TcpClient("127.0.0.1", 1120))
                {
                    Assert.True(connected.WaitOne(5000));
                    // The reported client is its endpoint as seen by the listener, which is the
                    // client's local endpoint.
                    Assert.Equal(tcp.Client.LocalEndPoint.ToString(), client);
                }
            }
            finally
            {
                socket.Stop();
            }
            // A new listener succeeds on the same port after Stop.
            SocketHelper again = new SocketHelper("127.0.0.1", 1120);
            Assert.Equal("", again.Start());
            again.Stop();
        }
    }
}
