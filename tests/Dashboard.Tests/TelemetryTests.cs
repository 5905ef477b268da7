/*
 * Builds frames bit by bit with FrameBuilder, turns them into packets received at a fixed time,
 * and checks what Packet, Telemetry, the data stores and FitterDebug read from them. Covered are
 * raw and converted real-time values, frame names and kinds by id, sample ids and collect times in
 * whole-orbit frames, and a high-resolution sample split over two frames. Also covered are debug
 * fields and trace lines, how PacketDataStore keeps one current packet, and that every layout item
 * gets a value. Fields a test does not set are 0 in the built frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Dashboard.Telemetry;

namespace Dashboard.Tests
{
    /// <summary>
    /// Decodes frames built by FrameBuilder through Packet, the data stores and FitterDebug.
    /// </summary>
    public class TelemetryTests
    {
        private static Dictionary<DataIndex, long> Sequence(long sequence)
        {
            return new Dictionary<DataIndex, long> { { DataIndex.SequenceNumber, sequence } };
        }

        [Fact]
        public void RealTimeFrameGivesRawAndConvertedValues()
        {
            var values = new Dictionary<DataIndex, long>
            {
                { DataIndex.SequenceNumber, 1234 }, { DataIndex.DtmfCommandCount, 12 },
                { DataIndex.DtmfLastCommand, 5 }, { DataIndex.DtmfCommandSuccess, 1 },
                { DataIndex.InEclipse, 1 }, { DataIndex.BattVolt0, 500 }, { DataIndex.RfReceiverRSSI, 100 },
                { DataIndex.PaTemperature, 310 }, { DataIndex.iMTQ_MCUtemp, 2981 }, { DataIndex.PptTrackingMode, 3 },
            };
            // Frame id 17 and satellite id 2; ToPacket supplies 3 decode errors at 436.5 Hz, which
            // come back as DecodeErrorCount 3 and, as an int, DecodeFrequency 436.
            Packet packet = FrameBuilder.Frame(17, 2, values).ToPacket();
            Telemetry telemetry = packet.Telemetry;

            Assert.Equal("FM1", packet.FrameName);
            Assert.Equal(2, packet.SatelliteId);
            Assert.Equal(1234u, telemetry.SequenceNumber);
            // The command count, last command and success flag (12, 5 and 1) are expected joined
            // with commas.
            Assert.Equal("12, 5, 1", packet.ReceivedCommands);
            Assert.Equal("On", telemetry.Get(DataIndex.InEclipse).AsString);
            // DataValidEps is never set, so its 0 reads as Off.
            Assert.Equal("Off", telemetry.Get(DataIndex.DataValidEps).AsString);
            Assert.Equal(500, telemetry.Get(DataIndex.BattVolt0).AsRaw);
            // Each pair of raw value and expected result here pins one conversion, so a change of
            // scale or offset in any of them fails this test.
            Assert.Equal(4000, telemetry.Get(DataIndex.BattVolt0).AsDouble);
            Assert.Equal(-100, telemetry.Get(DataIndex.RfReceiverRSSI).AsDouble);
            Assert.Equal("50", telemetry.Get(DataIndex.PaTemperature).AsString);
            Assert.Equal("24.95", telemetry.Get(DataIndex.iMTQ_MCUtemp).AsString);
            Assert.Equal(3, telemetry.Get(DataIndex.PptTrackingMode).AsInt);
            Assert.Equal(3, telemetry.Get(DataIndex.DecodeErrorCount).AsInt);
            Assert.Equal(436, telemetry.Get(DataIndex.DecodeFrequency).AsInt);
            // The 8 id bits and 440 layout bits make a 56-byte header, so a 256-byte frame leaves
            // 200 payload bytes; Payload.Length counts bits, hence the division by 8.
            Assert.Equal(200, telemetry.Payload.Length / 8);
        }

        /// <summary>
        /// The cases check the ends of each id range: 0 to 11 are WO1 to WO12, 12 to 16 HR1 to HR5,
        /// 17 to 23 FM1 to FM7, 24 FMDBG and 25 IMAGE. Id 63 has no name and is shown as its
        /// number, with no kind.
        /// </summary>
        [Theory]
        [InlineData(0, "WO1", "WO")]
        [InlineData(11, "WO12", "WO")]
        [InlineData(12, "HR1", "HR")]
        [InlineData(16, "HR5", "HR")]
        [InlineData(17, "FM1", "FM")]
        [InlineData(23, "FM7", "FM")]
        [InlineData(24, "FMDBG", "DBG")]
        [InlineData(25, "IMAGE", "IMG")]
        [InlineData(63, "63", "")]
        public void FrameIdGivesTheFrameNameAndKind(int frameId, string name, string kind)
        {
            Packet packet = FrameBuilder.Frame(frameId).ToPacket();

            Assert.Equal(frameId, packet.FrameId);
            Assert.Equal(name, packet.FrameName);
            // Joining the tag of every set flag also shows that only one kind is set; two flags
            // would give a string such as "WOHR" that no case expects.
            Assert.Equal(kind, (packet.IsWholeOrbit ? "WO" : "") + (packet.IsHighRes ? "HR" : "") +
                (packet.IsFitter ? "FM" : "") + (packet.IsDebugFitter ? "DBG" : "") + (packet.IsImage ? "IMG" : ""));
        }

        [Fact]
        public void WholeOrbitFrameGivesEightSamplesWithTheirOwnValuesAndTimes()
        {
            FrameBuilder frame = FrameBuilder.Frame(1, values: Sequence(10));
            // Each sample is 12+24+60+50+10+8+10+14+12 = 200 bits, so 8 samples fill the 200-byte
            // payload exactly.
            for (int n = 0; n < 8; n++)
            {
                // MCU temperature, RF and PA temperatures, six panel temperatures, five sun sensors,
                // sun sensor Z-, battery temperature, panel current, battery voltage, system current.
                frame.Add(12, 2900 + n).Add(24, 0).Add(60, 0).Add(50, 0).Add(10, 100 + n)
                    .Add(8, 0).Add(10, 0).Add(14, 0).Add(12, 500 + n);
            }
            DateTime received = new DateTime(2024, 1, 1, 12, 0, 0);
            WholeOrbitDataStore store = new WholeOrbitDataStore();

            store.Add(frame.ToPacket(received), false);

            Assert.Equal(8, store.Samples.Count);
            for (int n = 0; n < 8; n++)
            {
                // Frame 1 carries sample numbers 88 down to 81: sequence 10 gives ids 28 to 35, taken
                // 88 down to 81 minutes before the packet.
                WholeOrbitSample sample = store.Samples[n];
                Assert.Equal((uint)(28 + n), sample.Id);
                Assert.Equal(received.AddMinutes(n - 88), sample.CollectTime);
                Assert.Equal(2900 + n, sample.TelemetryValues[DataIndex.WoTempMcu].AsRaw);
                Assert.Equal(100 + n, sample.TelemetryValues[DataIndex.WoSunSensorZm].AsRaw);
                Assert.Equal(500 + n, sample.TelemetryValues[DataIndex.WoSystemCurrent].AsRaw);
            }

            // After Clear, a recording is timed from its own first packet.
            store.Clear();
            store.Add(frame.ToPacket(received.AddDays(1)), true);
            Assert.Equal(received.AddDays(1).AddMinutes(-88), store.Samples[0].CollectTime);
        }

        /// <summary>
        /// A 132-bit high-resolution sample: sun sensor X+ is 300 + k, magnetometer X is -k and Z is
        /// k, and the last bit is set.
        /// </summary>
        private static FrameBuilder HiresSampleBits(int k)
        {
            // The fields add up to 132 bits. The 22-bit magnetometer X field holds -k in two's
            // complement, so it only comes back negative when the decoder reads that field as
            // signed.
            return new FrameBuilder().Add(10, 300 + k).Add(50, 0)
                .Add(22, -k).Add(2, 0).Add(22, 0).Add(2, 0).Add(22, k).Add(1, 0).Add(1, 1);
        }

        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 3)]
        public void HighResolutionSampleSplitOverTwoFramesIsPutTogether(int timesFrame12Comes, uint sequence)
        {
            // Frame 12 holds samples 0-11 and the first 16 bits of sample 12, frame 13 the rest.
            FrameBuilder frame12 = FrameBuilder.Frame(12, values: Sequence(sequence));
            // 12 × 132 = 1584 bits plus the 16 of sample 12 make 1600 bits, exactly the 200-byte
            // payload; frame 13's payload starts with the other 116 bits of sample 12.
            for (int k = 0; k < 12; k++)
            {
                frame12.Add(HiresSampleBits(k), 0, 132);
            }
            frame12.Add(HiresSampleBits(12), 0, 16);
            FrameBuilder frame13 = FrameBuilder.Frame(13, values: Sequence(sequence)).Add(HiresSampleBits(12), 16, 116);
            HiresDataStore store = new HiresDataStore();
            DateTime received = new DateTime(2024, 1, 1, 12, 0, 0);

            // The second case sends frame 12 twice, checking that a repeated frame neither adds
            // samples nor spoils the join with frame 13.
            for (int i = 0; i < timesFrame12Comes; i++)
            {
                store.Add(frame12.ToPacket(received), false);
            }
            store.Add(frame13.ToPacket(received), false);

            // 24 samples: 12 from frame 12, the joined sample 12, and 11 whole samples in the 1600
            // - 116 = 1484 bits left in frame 13, which are zeros apart from that sample.
            Assert.Equal(24, store.Samples.Count);
            // Frame 12 comes 65 s after its sequence starts, and sample 5 is taken 5 s after the start.
            HiresSample fifth = store.Samples.Single(s => s.Id == sequence * 60 + 5);
            Assert.Equal(305, fifth.TelemetryValues[DataIndex.HrSunSensorXp].AsRaw);
            Assert.Equal(received.AddSeconds(-60), fifth.CollectTime);
            Dictionary<DataIndex, TelemetryValue> split = store.Samples.Single(s => s.Id == sequence * 60 + 12).TelemetryValues;
            Assert.Equal(312, split[DataIndex.HrSunSensorXp].AsRaw);
            // Magnetometer X is checked as a converted value, with raw -12 expected as -48; Z is
            // checked raw, with its 12 unchanged.
            Assert.Equal(-48, split[DataIndex.HrIMtqMagX].AsDouble);
            Assert.Equal(12, split[DataIndex.HrIMtqMagZ].AsRaw);
            // The set last bit of each sample, added by HiresSampleBits, is expected to land in
            // this error flag.
            Assert.Equal(1, split[DataIndex.HrIMtqMagErrRetrieveMeas].AsRaw);
        }

        [Fact]
        public void DebugFrameGivesItsFieldsAndTraceLines()
        {
            // Header 0xFF, rejected tone count, deploy count 0, then zeros up to the first safe-mode
            // temperature at bit 296, the antenna flags at bit 512 (A3 S first) and the iMTQ checksum,
            // the last byte of the 96-byte fixed part. The trace text follows, newest byte last.
            FrameBuilder frame = FrameBuilder.Frame((int)FrameEnum.FMDBG)
                .Add(8, 0xFF).Add(16, 1234).Add(8, 7).Add(264, 0)
                .Add(16, -5).Add(200, 0)
                .Add(1, 1).Add(247, 0).Add(8, 0x5A);
            // Each character becomes one byte of trace text, placed right after the 96-byte fixed
            // part.
            foreach (char c in "F1bA0m")
            {
                frame.Add(8, c);
            }
            Packet packet = frame.ToPacket();
            // Only the 200 payload bytes after the 56-byte header are copied out, and FitterDebug
            // decodes from that copy alone.
            byte[] payload = new byte[200];
            packet.Telemetry.Payload.Read(payload, 0, 200);
            FitterDebug debug = new FitterDebug();

            debug.Initialise(payload);

            Assert.True(packet.IsDebugFitter);
            Assert.Equal(1234, debug.DtmfRejectedToneCount.AsRaw);
            Assert.Equal(7, debug.DeployCount0.AsRaw);
            Assert.Equal(-5, debug.SafeEpsTemp0.AsRaw);
            Assert.Equal("On", debug.AntsA3S.AsString);
            Assert.Equal("Off", debug.AntsA3T.AsString);
            Assert.Equal(0x5A, debug.IMtqCksum.AsRaw);
            // Entries with FileLine 0 are filtered out, so only the trace lines that decode to a
            // file and line are compared.
            Assert.Equal(new[] { "main.c:10", "bit_output.c:31" },
                debug.TraceLines.Where(l => l.FileLine != 0).Select(l => l.FileName + ":" + l.FileLine));
        }

        [Fact]
        public void PacketStoreKeepsOneCurrentPacketWithTheLatestValueOfEachIndex()
        {
            PacketDataStore store = new PacketDataStore();
            // The current packet exists before anything is added, and the later assertions expect
            // the same object throughout, updated in place.
            Packet current = store.CurrentPacket;
            Assert.Empty(current.Telemetry.TelemetryValues);
            Assert.False(current.IsWholeOrbit);

            // The second frame stops one byte short, so it lacks the last real-time field.
            DataIndex last = Telemetry.RealTimeLayout.Last().Index;
            var firstValues = new Dictionary<DataIndex, long> { { DataIndex.SequenceNumber, 1 }, { last, 2 } };
            store.Add(FrameBuilder.Frame(0, values: firstValues).ToPacket());
            // 55 bytes end one byte short of the 56-byte header, so the last real-time field is
            // missing. The assertions expect the 2 from frame 0 for it, both in the current packet
            // and in the stored short packet.
            byte[] shortFrame = FrameBuilder.Frame(17, values: Sequence(2)).ToBytes().Take(55).ToArray();
            store.Add(new Packet(shortFrame, 0, 0, DateTime.UtcNow));

            Assert.Same(current, store.CurrentPacket);
            Assert.Equal("FM1", current.FrameName);
            Assert.Equal(2u, current.Telemetry.SequenceNumber);
            Assert.Equal(2, current.Telemetry.Get(last).AsRaw);
            Assert.Equal(2, store.Packets.Count);
            Assert.Equal(2, store.Packets[1].Telemetry.Get(last).AsRaw);

            // Clear is expected to empty the list and the current packet's values while keeping
            // the same current object, which views may still hold.
            store.Clear();

            Assert.Empty(store.Packets);
            Assert.Same(current, store.CurrentPacket);
            Assert.Empty(current.Telemetry.TelemetryValues);
        }

        [Fact]
        public void EveryLayoutItemHasAValueOnceItsFrameIsDecoded()
        {
            // Pins the layout's total width, so a field added to or resized in RealTimeLayout
            // fails here before it shifts the start of every payload.
            Assert.Equal(440, Telemetry.RealTimeLayout.Sum(f => f.Bits));
            Packet realTime = FrameBuilder.Frame(17).ToPacket();
            WholeOrbitDataStore wholeOrbit = new WholeOrbitDataStore();
            // All-zero frames are enough, because the check is only that each layout item gets a
            // key, not what its value is.
            wholeOrbit.Add(FrameBuilder.Frame(0).ToPacket(), false);
            HiresDataStore hires = new HiresDataStore();
            hires.Add(FrameBuilder.Frame(12).ToPacket(), false);

            // Each layout's items must all appear among the values decoded from its frame kind:
            // real-time, whole-orbit and high-resolution.
            Assert.All(new LayoutRealTime().TelemetryItems.Keys, i => Assert.Contains(i, realTime.Telemetry.TelemetryValues.Keys));
            Assert.All(new LayoutWholeOrbit().TelemetryItems.Keys, i => Assert.Contains(i, wholeOrbit.CurrentSample.TelemetryValues.Keys));
            Assert.All(new LayoutHires().TelemetryItems.Keys, i => Assert.Contains(i, hires.CurrentSample.TelemetryValues.Keys));
        }
    }
}
