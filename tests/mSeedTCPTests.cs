/*
 * Runs xUnit tests that drive mSeedTCP end to end over loopback, each against a TcpListener on a
 * port the system chooses. They check the write and read path with zero padding, blocking and
 * event-driven scans, and the local address list. They also check how a connect to a closed port
 * ends, reconnection after the peer resets the link, and read timeouts both while the device is
 * silent and after it is gone.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SeedTCPlibv4.Tests
{
    public class mSeedTCPTests
    {
        // The device: a listener on loopback, on a port the system picks
        private static TcpListener Device()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static int ClosedPort()
        {
            // Binds a listener only to learn a port number, then stops it so that nothing listens
            // there.
            TcpListener listener = Device();
            int port = Port(listener);
            listener.Stop();
            return port;
        }

        private static mSeedTCP Client()
        {
            mSeedTCP m = new mSeedTCP();
            // Every test has a single slot, so all calls use index 0.
            Assert.Equal(0, m.Init(1));
            return m;
        }

        private static string Receive(TcpClient peer, int length)
        {
            byte[] buf = new byte[length];
            // Bounds the peer side's wait so that a missing write fails the test instead of
            // blocking it.
            peer.ReceiveTimeout = 5000;
            int n = peer.GetStream().Read(buf, 0, length);
            return Encoding.ASCII.GetString(buf, 0, n);
        }

        // Fails, rather than hangs, when ReadCommandResponse does not return
        private static int ReadWithin(mSeedTCP m, byte[] resp, int msTimeout)
        {
            Task<int> read = Task.Run(() => m.ReadCommandResponse(0, ref resp, msTimeout));
            Assert.True(read.Wait(10000), "ReadCommandResponse did not return");
            return read.Result;
        }

        [Fact]
        public void ConnectWriteReadDisconnect()
        {
            TcpListener device = Device();
            mSeedTCP m = Client();
            // Connect succeeds before AcceptTcpClient runs because the listener's backlog
            // completes the handshake.
            Assert.Equal(0, m.Connect(0, "127.0.0.1", Port(device), 2000));
            Assert.True(m.IsConnected(0));
            using (TcpClient peer = device.AcceptTcpClient())
            {
                byte[] cmd = Encoding.ASCII.GetBytes("*IDN?\n");
                Assert.Equal(0, m.WriteCommand(0, ref cmd));
                Assert.Equal("*IDN?\n", Receive(peer, cmd.Length));
                peer.GetStream().Write(Encoding.ASCII.GetBytes("SEED"), 0, 4);
                byte[] resp = new byte[4];
                Assert.Equal(0, m.ReadCommandResponse(0, ref resp, 2000));
                Assert.Equal("SEED", Encoding.ASCII.GetString(resp));
                peer.GetStream().Write(Encoding.ASCII.GetBytes("OK"), 0, 2);
                Assert.Equal(0, m.ReadCommandResponse(0, ref resp, 2000));
                // The shorter second reply overwrote the first two bytes, and the rest were
                // zeroed.
                Assert.Equal("OK\0\0", Encoding.ASCII.GetString(resp));
            }
            // the device closed the link: no response to report
            Assert.Equal(1, ReadWithin(m, new byte[4], 300));
            Assert.Equal(0, m.Disconnect(0));
            Assert.False(m.IsConnected(0));
            device.Stop();
        }

        [Fact]
        public void BlockingScanReturnsListeningHostsOnly()
        {
            TcpListener device = Device();
            mSeedTCP m = Client();
            string[] hosts = { "127.0.0.1", "127.0.0.2" };
            Assert.Equal(new[] { "127.0.0.1" }, m.Scan(ref hosts, Port(device), 500, true));
            device.Stop();

            string[] none = { "127.0.0.1" };
            // The ping succeeds but nothing accepts the connect, which gives the single empty
            // string.
            Assert.Equal(new[] { "" }, m.Scan(ref none, ClosedPort(), 300, true));
        }

        [Fact]
        public void NonBlockingScanRaisesScanResponse()
        {
            TcpListener device = Device();
            mSeedTCP m = Client();
            string[] found = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler runs on the scan thread and signals the test thread, which waits up to
            // 10 s.
            m.ScanResponse += (ref string[] HostFound) => { found = HostFound; done.Set(); };
            string[] hosts = { "127.0.0.1" };
            Assert.Equal(new[] { "SCAN_IN_PROGRESS" }, m.Scan(ref hosts, Port(device), 500, false));
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { "127.0.0.1" }, found);
            device.Stop();
        }

        [Fact]
        public void HostAddressesAreIPAddresses()
        {
            string[] addresses = Client().HostAddresses();
            Assert.NotEmpty(addresses);
            IPAddress parsed;
            Assert.All(addresses, a => Assert.True(IPAddress.TryParse(a, out parsed), a));
        }

        [Fact]
        public void ConnectWhereNothingListensTimesOut()
        {
            mSeedTCP m = Client();
            // A refused port is reported as 1, a timeout, not 2, because Connect only polls
            // Connected until 300 ms have passed.
            Assert.Equal(1, m.Connect(0, "127.0.0.1", ClosedPort(), 300));
            Assert.False(m.IsConnected(0));
        }

        [Fact]
        public void WriteCommandReconnectsAfterReset()
        {
            TcpListener device = Device();
            mSeedTCP m = Client();
            Assert.Equal(0, m.Connect(0, "127.0.0.1", Port(device), 2000));
            TcpClient first = device.AcceptTcpClient();
            // Linger on with a zero timeout makes Close send a reset instead of a normal close.
            first.LingerState = new LingerOption(true, 0);
            first.Close();
            // Lets the reset reach the client before the write.
            Thread.Sleep(200);
            byte[] cmd = Encoding.ASCII.GetBytes("RST?");
            Assert.Equal(0, m.WriteCommand(0, ref cmd));
            // Waits up to 5 s (5,000,000 µs) for a new pending connection, which only Reconnect
            // can create.
            Assert.True(device.Server.Poll(5000000, SelectMode.SelectRead));
            using (TcpClient second = device.AcceptTcpClient())
                Assert.Equal("RST?", Receive(second, cmd.Length));
            device.Stop();
        }

        [Fact]
        public void ReadCommandResponseFromSilentDeviceTimesOut()
        {
            TcpListener device = Device();
            mSeedTCP m = Client();
            Assert.Equal(0, m.Connect(0, "127.0.0.1", Port(device), 2000));
            // The listener never accepts or writes, so the read times out. Reconnect still
            // succeeds against the backlog, so IsConnected stays true.
            Assert.Equal(1, ReadWithin(m, new byte[4], 300));
            Assert.True(m.IsConnected(0));
            device.Stop();
            byte[] resp = new byte[4];
            // Whatever this read does, Reconnect then finds nothing listening, fails and clears
            // Connected, so 1 is returned.
            Assert.Equal(1, m.ReadCommandResponse(0, ref resp, 300));
            Assert.False(m.IsConnected(0));
        }
    }
}
