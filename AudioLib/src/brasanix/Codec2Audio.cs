using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace brasanix
{
    /// <summary>
    /// An audio clip sent as codec2 frames, decoded to an 8 kHz 16-bit mono WAV stream.
    /// </summary>
    public class Codec2Audio : ChunkedUploadable
    {
        /// <summary>
        /// The satellite's codec2 mode, CODEC2_MODE_1200: 6-byte frames of 40 ms, 31 to a chunk.
        /// </summary>
        public const int Mode = 5;
        const int SampleRate = 8000;

        public Codec2Audio(string cachePath, string name)
            : base(cachePath, name, ".c2")
        {
            LoadCache();
        }

        /// <summary>
        /// A complete RIFF/WAVE file, or null before anything decodes.
        /// </summary>
        public MemoryStream DecodedAudio { get; private set; }

        public bool Valid => DecodedAudio != null;

        public override bool isValid() => Valid;

        public override string getShortName() => "Audio " + GetId();

        public override BitmapImage GetDecodedBitmap() => null;

        protected override bool Accepts(ChunkBase chunk) => chunk.IsAudio();

        protected override void Decode()
        {
            short[] samples = codec2Lib.Library.Decode(Mode, Chunks.Select(c => c.Data));
            if (samples.Length == 0)
                return;
            var wav = new MemoryStream(44 + 2 * samples.Length);
            var writer = new BinaryWriter(wav);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + 2 * samples.Length);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(SampleRate);
            writer.Write(2 * SampleRate);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(2 * samples.Length);
            foreach (short sample in samples)
                writer.Write(sample);
            writer.Flush();
            wav.Position = 0;
            DecodedAudio = wav;
        }
    }
}
