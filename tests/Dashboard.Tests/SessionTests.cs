/*
 * Writes three 256-byte frames (ids 0, 12 and 17, each with sequence number 7) and a 100-byte tail
 * to a temp session file. It replays the file through SessionFileDataCollect and routes each frame
 * as the handler shows, into the packet store and then into the whole-orbit or high-resolution
 * store. It then checks frame order, the current packet and the sample counts that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Dashboard.Tests
{
    /// <summary>
    /// Replays a saved session, 256 bytes a frame, into the stores as the dashboard routes it.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void SessionReplaysIntoThePacketsAndStoresInOrderAndDropsAShortTail()
        {
            var values = new Dictionary<Telemetry.DataIndex, long> { { Telemetry.DataIndex.SequenceNumber, 7 } };
            byte[][] frames = { FrameBuilder.Frame(0, values: values).ToBytes(), FrameBuilder.Frame(12, values: values).ToBytes(), FrameBuilder.Frame(17, values: values).ToBytes() };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".brasanixbin");
            File.WriteAllBytes(path, frames.SelectMany(f => f).Concat(new byte[100]).ToArray());

            var packets = new PacketDataStore();
            var wholeOrbit = new WholeOrbitDataStore();
            var hires = new HiresDataStore();
            var done = new ManualResetEventSlim();
            // Settings.Default is shared by the whole process, so this value stays set for any
            // test that runs later; it is set before Initialise.
            Properties.Settings.Default.RecPlaybackSpeed = 20;
            var session = new SessionFileDataCollect();
            session.OnDataReceived += (data, frequency, errorCount, time) =>
            {
                Packet packet = new Packet(data, frequency, errorCount, time);
                packets.Add(packet);
                if (packet.IsWholeOrbit)
                    wholeOrbit.Add(packet, true);
                else if (packet.IsHighRes)
                    hires.Add(packet, true);
                // Signals only when all three whole frames have arrived; the short tail can never
                // add a packet.
                if (packets.Packets.Count == frames.Length)
                    done.Set();
            };
            try
            {
                Assert.True(session.Initialise(path));
                Assert.True(done.Wait(10000));
                // The extra 300 ms gives a wrongly emitted packet from the tail time to arrive, so
                // the next comparison would catch it.
                Thread.Sleep(300);

                Assert.Equal(frames, packets.Packets.Select(p => p.Raw));
                Assert.Equal(17, packets.CurrentPacket.FrameId);
                // Frame 0 yields 8 whole-orbit samples. Frame 12 alone yields 12 high-resolution
                // samples, because frame 13, which carries the second half of sample 12, is never
                // sent.
                Assert.Equal(8, wholeOrbit.Samples.Count);
                Assert.Equal(12, hires.Samples.Count);
            }
            finally
            {
                session.Shutdown();
                File.Delete(path);
            }
        }
    }
}
