using Dashboard.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace brasanix
{
    /// <summary>
    /// An image or audio clip rebuilt from chunks of one kind and one id, held by index and kept,
    /// as the chunks arrive, in a file of the image cache folder.
    /// </summary>
    public abstract class ChunkedUploadable : IUploadable
    {
        readonly SortedList<ushort, ChunkBase> chunks = new SortedList<ushort, ChunkBase>();
        readonly string cacheFile;
        ushort id;
        int slot;
        int quality;
        DateTime modified;

        protected ChunkedUploadable(string cachePath, string name, string extension)
        {
            Name = name;
            if (!string.IsNullOrEmpty(cachePath))
                cacheFile = Path.Combine(cachePath, name + extension);
        }

        public string Name { get; }

        public BitmapImage Bitmap => GetDecodedBitmap();

        /// <summary>
        /// The chunks held, in index order.
        /// </summary>
        protected IList<ChunkBase> Chunks => chunks.Values;

        protected abstract bool Accepts(ChunkBase chunk);

        /// <summary>
        /// Decodes the chunks held.
        /// </summary>
        protected abstract void Decode();

        public abstract bool isValid();
        public abstract string getShortName();
        public abstract BitmapImage GetDecodedBitmap();

        public ushort GetId() => id;
        public int getSlot() => slot;
        public int getQuality() => quality;
        public int getFrameCount() => chunks.Count;
        public byte[] getChunk(int chunk) => chunks.Values[chunk].Raw;
        public DateTime GetModifiedTime() => modified;

        public bool setSlotAndQuality(ushort slot, int quality)
        {
            this.slot = slot;
            this.quality = quality;
            return true;
        }

        public bool addChunkAndDecode(ChunkBase chunk)
        {
            if (!Add(chunk))
                return false;
            Store(chunk);
            Decode();
            return true;
        }

        /// <summary>
        /// Takes back the chunks of the cache file, when the settings ask for it.
        /// </summary>
        protected void LoadCache()
        {
            if (cacheFile == null || !Settings.Default.ImageCacheLoad || !File.Exists(cacheFile))
                return;
            byte[] data = File.ReadAllBytes(cacheFile);
            bool added = false;
            for (int i = 0; i + ChunkBase.Size <= data.Length; i += ChunkBase.Size)
            {
                var chunk = new byte[ChunkBase.Size];
                Buffer.BlockCopy(data, i, chunk, 0, chunk.Length);
                added |= Add(new ChunkBase(chunk));
            }
            if (added)
                Decode();
        }

        bool Add(ChunkBase chunk)
        {
            if (!Accepts(chunk) || !chunk.HasValidIndex() || chunks.ContainsKey(chunk.Index))
                return false;
            if (chunks.Count > 0 && chunk.ImageId() != id)
                return false;
            id = chunk.ImageId();
            chunks.Add(chunk.Index, chunk);
            modified = DateTime.Now;
            return true;
        }

        void Store(ChunkBase chunk)
        {
            if (cacheFile == null)
                return;
            // A cache that cannot be written costs only the reload.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                using (var file = new FileStream(cacheFile, FileMode.Append))
                {
                    file.Write(chunk.Raw, 0, chunk.Raw.Length);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
