/*
 * Checks how ChunkBase reads fixed-size chunks built by MakeChunk: their kind, id, index and data,
 * an index that fails its range check, and all-zero or random buffers that are not chunks at all.
 * The last test checks that the codec2 wrapper decodes only whole frames when given several
 * buffers, one of which ends in a part frame.
 */
using brasanix;
using System;
using Xunit;

namespace Dashboard.Tests
{
    public class ImageChunkTests
    {
        /// <summary>
        /// CODEC2_MODE_1200, the mode Codec2Audio uses.
        /// </summary>
        const int Mode1200 = 5;

        /// <summary>
        /// Lays out a chunk the way the tests expect ChunkBase to read it: 0x55 at byte 0, the type
        /// at 1, the id at 6, the index big-endian at 7 and 8 (0x0123 gives 0x01 then 0x23), and
        /// 0xA5 at 9, which is read back as Data[0].
        /// </summary>
        static byte[] MakeChunk(byte type, byte id, ushort index)
        {
            var chunk = new byte[ChunkBase.Size];
            chunk[0] = 0x55;
            chunk[1] = type;
            chunk[6] = id;
            chunk[7] = (byte)(index >> 8);
            chunk[8] = (byte)index;
            chunk[9] = 0xA5;
            return chunk;
        }

        /// <summary>
        /// Per these cases, types 0x66 and 0x67 count as image chunks and 0x6A as audio.
        /// </summary>
        [Theory]
        [InlineData(0x66, true)]
        [InlineData(0x67, true)]
        [InlineData(0x6A, false)]
        public void ChunkReadsKindIdIndexAndData(byte type, bool image)
        {
            var chunk = new ChunkBase(MakeChunk(type, 42, 0x0123));

            Assert.True(chunk.HasValidData());
            Assert.True(chunk.HasValidIndex());
            Assert.Equal(image, chunk.IsImage());
            Assert.Equal(!image, chunk.IsAudio());
            Assert.Equal(42, chunk.ImageId());
            Assert.Equal(0x0123, chunk.Index);
            Assert.Equal(0xA5, chunk.Data[0]);
        }

        [Fact]
        public void ChunkWithIndexOutOfRangeHasNoValidIndex()
        {
            // An index of 0xFFFF is expected to fail only the index check; the rest of the chunk
            // still counts as valid.
            var chunk = new ChunkBase(MakeChunk(0x66, 1, 0xFFFF));

            Assert.True(chunk.HasValidData());
            Assert.False(chunk.HasValidIndex());
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void BufferThatIsNoChunkIsRejected(int seed)
        {
            var buffer = new byte[ChunkBase.Size];
            // Seed 0 leaves the buffer all zeros; seeds 1 and 2 fill it with repeatable random
            // bytes.
            if (seed != 0)
                new Random(seed).NextBytes(buffer);
            var chunk = new ChunkBase(buffer);

            Assert.False(chunk.HasValidData());
            Assert.False(chunk.HasValidIndex());
        }

        [Fact]
        public void Codec2DecodesEachWholeFrame()
        {
            // A throwaway codec2 state supplies the frame sizes for this mode, so the test
            // hard-codes none; it is destroyed before Decode runs.
            IntPtr state = codec2Lib.Library.codec2_create(Mode1200);
            Assert.NotEqual(IntPtr.Zero, state);
            int bytesPerFrame = codec2Lib.Library.codec2_bytes_per_frame(state);
            int samplesPerFrame = codec2Lib.Library.codec2_samples_per_frame(state);
            codec2Lib.Library.codec2_destroy(state);
            const int frames = 5;
            // Two runs: 3 frames, then 2 frames and a part frame that is skipped.
            var first = new byte[3 * bytesPerFrame];
            var second = new byte[2 * bytesPerFrame + 1];
            new Random(7).NextBytes(first);
            new Random(8).NextBytes(second);

            short[] samples = codec2Lib.Library.Decode(Mode1200, new[] { first, second });

            // 5 whole frames give 5 × samplesPerFrame samples; the one extra byte of the second
            // buffer must add none.
            Assert.Equal(frames * samplesPerFrame, samples.Length);
            // A nonzero sample shows real decoded output rather than a zero-filled array of the
            // right length.
            Assert.Contains(samples, s => s != 0);
        }
    }
}
