using System;
using System.Collections.Generic;

namespace Dashboard.Tests
{
    /// <summary>
    /// Builds frames and payloads bit by bit, most significant bit first.
    /// </summary>
    internal class FrameBuilder
    {
        private readonly List<bool> bits = new List<bool>();

        public int Count
        {
            get { return bits.Count; }
        }

        /// <summary>
        /// Appends the low count bits of value; a negative value gives its two's complement.
        /// </summary>
        public FrameBuilder Add(int count, long value)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                bits.Add(((value >> Math.Min(i, 63)) & 1) != 0);
            }
            return this;
        }

        public FrameBuilder Add(FrameBuilder other, int start, int count)
        {
            bits.AddRange(other.bits.GetRange(start, count));
            return this;
        }

        /// <summary>
        /// A frame header and real-time block laid out as Telemetry.RealTimeLayout says, each field
        /// taking its value from values, or 0; the payload follows from byte 56.
        /// </summary>
        public static FrameBuilder Frame(int frameId, int satelliteId = 1, IDictionary<Telemetry.DataIndex, long> values = null)
        {
            FrameBuilder frame = new FrameBuilder().Add(2, satelliteId).Add(6, frameId);
            foreach (Telemetry.Field field in Telemetry.RealTimeLayout)
            {
                long value = 0;
                if (values != null)
                {
                    values.TryGetValue(field.Index, out value);
                }
                frame.Add(field.Bits, value);
            }
            return frame;
        }

        /// <summary>
        /// The bits packed into bytes, padded with zeros to length bytes.
        /// </summary>
        public byte[] ToBytes(int length = 256)
        {
            byte[] bytes = new byte[Math.Max(length, (bits.Count + 7) / 8)];
            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i])
                {
                    bytes[i / 8] |= (byte)(0x80 >> (i % 8));
                }
            }
            return bytes;
        }

        /// <summary>
        /// A received packet with 3 decode errors at 436.5 Hz, by default received at noon on
        /// 1 January 2024.
        /// </summary>
        public Packet ToPacket(DateTime? receiveTime = null)
        {
            return new Packet(ToBytes(), 436.5f, 3, receiveTime ?? new DateTime(2024, 1, 1, 12, 0, 0));
        }
    }
}
