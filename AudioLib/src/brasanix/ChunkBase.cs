using System;

namespace brasanix
{
    /// <summary>
    /// One 200-byte chunk of an image frame's payload, laid out as an SSDV packet header:
    /// byte 0 sync (0x55); 1 packet type (0x66 or 0x67 SSDV image, 0x6A codec2 audio); 2-5
    /// callsign; 6 image id; 7-8 packet index, big-endian; 9-199 data. An image chunk is a whole
    /// SSDV packet (its data holds the rest of the SSDV header, the JPEG data and the checksum);
    /// an audio chunk's data holds whole codec2 frames.
    /// </summary>
    public class ChunkBase
    {
        public const int Size = 200;
        const byte Sync = 0x55;
        const byte TypeImage = 0x66;
        const byte TypeImageNoFec = 0x67;
        const byte TypeAudio = 0x6A;
        const int DataOffset = 9;
        /// <summary>
        /// The most chunks one image or clip may have, less one.
        /// </summary>
        const int MaxIndex = 4095;

        readonly byte[] raw = new byte[Size];

        public ChunkBase(byte[] chunk)
        {
            Buffer.BlockCopy(chunk, 0, raw, 0, Math.Min(chunk.Length, Size));
        }

        /// <summary>
        /// The whole chunk, header included.
        /// </summary>
        public byte[] Raw => raw;

        public ushort Index => (ushort)(raw[7] << 8 | raw[8]);

        /// <summary>
        /// The bytes after the header.
        /// </summary>
        public byte[] Data
        {
            get
            {
                var data = new byte[Size - DataOffset];
                Buffer.BlockCopy(raw, DataOffset, data, 0, data.Length);
                return data;
            }
        }

        public bool IsImage() => raw[1] == TypeImage || raw[1] == TypeImageNoFec;

        public bool IsAudio() => raw[1] == TypeAudio;

        public ushort ImageId() => raw[6];

        public bool HasValidData() => raw[0] == Sync && (IsImage() || IsAudio());

        public bool HasValidIndex() => HasValidData() && Index <= MaxIndex;
    }
}
