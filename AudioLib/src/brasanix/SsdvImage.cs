/*
 * Rebuilds an image from image chunks: the base class files each accepted chunk by index and then
 * calls Decode, which passes all held chunks to the SSDV decoder and turns the JPEG into a frozen
 * bitmap. A failed decode keeps the earlier bitmap.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace brasanix
{
    /// <summary>
    /// An image sent as SSDV packets, decoded to a JPEG through the SSDV library.
    /// </summary>
    public class SsdvImage : ChunkedUploadable
    {
        BitmapImage bitmap;

        public SsdvImage(string cachePath, string name)
            : base(cachePath, name, ".ssdv")
        {
            LoadCache();
        }

        public override bool isValid() => bitmap != null;

        public override string getShortName() => "Image " + GetId();

        public override BitmapImage GetDecodedBitmap() => bitmap;

        protected override bool Accepts(ChunkBase chunk) => chunk.IsImage();

        protected override void Decode()
        {
            // Each raw 200-byte chunk is a whole SSDV packet, so the chunk size is the packet
            // size.
            byte[] jpeg = SsdvLib.Library.DecodeJpeg(Chunks.Select(c => c.Raw), ChunkBase.Size);
            if (jpeg == null)
                return;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit; Freeze then lets other threads use
                // the bitmap.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(jpeg);
                image.EndInit();
                image.Freeze();
                bitmap = image;
            }
            catch (NotSupportedException)
            {
            }
            catch (FileFormatException)
            {
            }
        }
    }
}
