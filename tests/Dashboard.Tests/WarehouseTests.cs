/*
 * Tests WarehouseManager against a WarehouseServer started in-process on a loopback port. The
 * constructor starts the server and points the process-wide Settings.Default at it, and Dispose
 * stops the manager's thread and the server, then restores the saved settings. Each test builds a
 * manager and queues packets with SendPacket. It then polls with WaitFor until the manager's
 * background submits reach the expected state, and checks the manager's counters and status
 * against what the server recorded in Received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dashboard.Properties;
using Warehouse;
using Xunit;

namespace Dashboard.Tests
{
    /// <summary>
    /// WarehouseManager against the warehouse stand-in, in-process on a free port. The cases change
    /// the process-wide Settings, so they stay in this one class, whose cases xunit runs in turn.
    /// </summary>
    public class WarehouseTests : IDisposable
    {
        private const string Site = "TESTSITE";
        private const string Code = "s3cret";

        private readonly WarehouseServer server;
        /// <summary>
        /// Holds the four settings the constructor overwrites, so that Dispose can put them back
        /// for any other code in the same process.
        /// </summary>
        private readonly (string Url, string Site, string Code, bool Stream) saved;
        /// <summary>
        /// Each test assigns this, and Dispose stops it only when it is not null.
        /// </summary>
        private WarehouseManager manager;

        public WarehouseTests()
        {
            // The server accepts the single site and code pair given here, and the last argument
            // is the revision text it reports, as GetNewestRevisionAsksTheServer checks.
            server = new WarehouseServer(FreePort(), new Dictionary<string, string> { { Site, Code } }, "1189");
            server.Start();

            Settings s = Settings.Default;
            saved = (s.JY1WarehouseUrl, s.WarehouseSiteId, s.WarehouseAuthCode, s.WarehouseStreamData);
            s.JY1WarehouseUrl = server.Url;
            s.WarehouseSiteId = Site;
            s.WarehouseAuthCode = Code;
            // With streaming on, the manager's thread submits queued frames on its passes.
            s.WarehouseStreamData = true;
        }

        public void Dispose()
        {
            // The manager's thread makes one more pass after StopThreadedSubmit: with streaming
            // off that pass sends nothing, and the wait outlasts its 500 ms sleep.
            Settings.Default.WarehouseStreamData = false;
            if (manager != null)
            {
                manager.StopThreadedSubmit();
                Thread.Sleep(1500);
            }
            server.Stop();

            Settings s = Settings.Default;
            s.JY1WarehouseUrl = saved.Url;
            s.WarehouseSiteId = saved.Site;
            s.WarehouseAuthCode = saved.Code;
            s.WarehouseStreamData = saved.Stream;
        }

        [Fact]
        public void UploadsFramesWithTheRightDigest()
        {
            manager = new WarehouseManager(null);
            byte[][] frames = { Frame(1), Frame(2) };
            foreach (byte[] raw in frames)
            {
                manager.SendPacket(new Packet(raw, 0f, 0, DateTime.Now));
            }

            // The manager's thread submits every 10 s.
            Assert.True(WaitFor(() => manager.TotalSubmitCount == 2), "frames not uploaded");
            Assert.Equal("OK", manager.SubmitOK);
            Assert.Equal(0, manager.SubmitWaitingCount);
            // Received is compared in order as pairs of site id and hex text, so both the upload
            // order and the hex format must match.
            Assert.Equal(frames.Select(raw => (Site, Hex(raw))), server.Received);
        }

        [Fact]
        public void WrongAuthCodeReportsTheErrorAndKeepsFramesWaiting()
        {
            Settings.Default.WarehouseAuthCode = "not-the-code";
            manager = new WarehouseManager(null);
            manager.SendPacket(new Packet(Frame(3), 0f, 0, DateTime.Now));
            manager.SendPacket(new Packet(Frame(4), 0f, 0, DateTime.Now));
            // The first submit pass has not run yet, so the status still reads "Ready".
            Assert.Equal("Ready", manager.SubmitOK);

            Assert.True(WaitFor(() => manager.SubmitOK == "Error"), "no refused upload seen");
            // Refused frames stay queued: both are still waiting and none is counted as submitted.
            Assert.Equal(2, manager.SubmitWaitingCount);
            Assert.Equal(0, manager.TotalSubmitCount);
            Assert.Empty(server.Received);
        }

        [Fact]
        public void GetNewestRevisionAsksTheServer()
        {
            manager = new WarehouseManager(null);
            Assert.Equal("1189", manager.GetNewestRevision());

            // Surrounding whitespace and a newline check that the manager trims the server's
            // answer.
            server.Revision = " 1200\n";
            Assert.Equal("1200", manager.GetNewestRevision());

            server.Stop();
            // Once the server is stopped, the manager gives null rather than throwing.
            Assert.Null(manager.GetNewestRevision());
        }

        /// <summary>
        /// A 256-byte frame of satellite 0, frame id seed, the rest depending on seed.
        /// </summary>
        private static byte[] Frame(int seed)
        {
            // Worked example: for seed 1 and i = 1, the byte is 7 + 31 = 38, and the cast keeps
            // only the low byte of larger values.
            return Enumerable.Range(0, 256).Select(i => (byte)(i == 0 ? seed : i * 7 + seed * 31)).ToArray();
        }

        /// <summary>
        /// Packet.AsHex's format: each byte as two uppercase hex digits and a space.
        /// </summary>
        private static string Hex(byte[] raw)
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte b in raw)
            {
                // For example, 38 becomes "26 ", and the last byte also keeps its trailing space.
                hex.Append(b.ToString("X2")).Append(' ');
            }
            return hex.ToString();
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // 35 seconds covers three 10-second submit cycles and then some, and the condition is
            // checked again after the deadline so that a late success still passes.
            DateTime end = DateTime.UtcNow.AddSeconds(35);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
            }
            return condition();
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the probe is stopped so the server can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
