/*
 * Gathers the image and audio data carried by packets into upload objects, and keeps those objects
 * in an observable list. Add reads one chunk from an image packet's payload. It first tries the
 * current object, then each object in the list, using CanAddChunkToImage. If none fits, it creates
 * a new object named after the chunk's image id and passes the chunk on for decoding. The list and
 * the current object are shared state, and both Add and Clear change them only under a lock on the
 * list.
 */
using BKSystem.IO;
using Dashboard;
using Dashboard.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace brasanix
{
    public class ImageDataStore : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        ObservableCollection<IUploadable> images;
        /// <summary>
        /// This is the list cap. When an addition brings the count to 101, the entry at index 0
        /// (the oldest) is removed, leaving 100.
        /// </summary>
        const int maximages_local = 100;
        /// <summary>
        /// This holds the object that last took a chunk. It is checked before the list is scanned,
        /// so a run of chunks for one image skips the search. It is null before the first chunk and
        /// after Clear.
        /// </summary>
        IUploadable current;

        public ImageDataStore()
        {
            images = new ObservableCollection<IUploadable>();
        }

        public ObservableCollection<IUploadable> Images
        {
            get { return this.images; }
            set
            {
            }
        }

        /// <summary>
        /// The event is raised only when there are subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public IUploadable CurrentImage
        {
            get
            {
                return this.current;
            }
            set
            {
            }
        }

        /// <summary>
        /// Clear takes the same lock as Add, so a chunk can't be added while the list is being
        /// emptied. It then raises a notice for both properties.
        /// </summary>
        internal void Clear()
        {
            lock (this.images)
            {
                this.images.Clear();
                this.current = null;
                this.NotifyPropertyChanged("Images");
                this.NotifyPropertyChanged("CurrentImage");
            }
        }

        internal void Add(Packet packet)
        {
            if (!packet.IsImage) return;

            Stream payload = ((PayloadTelemetryValue)packet.Telemetry.Get(Telemetry.DataIndex.Payload)).AsBitStream;
            // The position is reset so that exactly ChunkBase.Size bytes are read from the start
            // of the payload, wherever the stream was left.
            payload.Position = 0;
            var buffer = new byte[ChunkBase.Size];
            payload.Read(buffer, 0, ChunkBase.Size);
            var addedNew = false;
            var chunk = new ChunkBase(buffer);
            if (chunk.HasValidData() && chunk.HasValidIndex())
            {
                lock (this.images)
                {
                    if (!this.CanAddChunkToImage(chunk, this.current))
                    {
                        bool foundImage = false;

                        foreach (var img in this.Images)
                        {
                            if (this.CanAddChunkToImage(chunk, img))
                            {
                                foundImage = true;
                                this.current = img;
                                break;
                            }
                        }

                        if (!foundImage && chunk.HasValidIndex() && chunk.HasValidData())
                        {
                            // When cache loading is off, a new GUID is appended, so a repeated
                            // image id still gets a distinctly named new object.
                            var name = chunk.ImageId().ToString();

                            if ( !Settings.Default.ImageCacheLoad)
                            {
                                name += "-" + Guid.NewGuid().ToString();
                            }

                            if ( chunk.IsAudio())
                            {
                                this.current = new Codec2Audio(Settings.Default.ImageCachePath, "PelnoMexAudioId" + name);
                                this.images.Add(this.current);
                            }
                            else
                            {
                                if (chunk.IsImage())
                                {
                                    this.current = new SsdvImage(Settings.Default.ImageCachePath, "PelnoMexAudioId" + name);
                                    this.images.Add(this.current);
                                }
                            }
                            

                            if (this.images.Count > maximages_local)
                                this.images.RemoveAt(0);
                        }
                    }

                    if (this.current != null)
                    {
                        addedNew = this.current.addChunkAndDecode(chunk);
                    }
                    // Removing and re-adding the object moves it to the end of the list, so the
                    // most recently updated entry is always last.
                    if (addedNew)
                    {
                        this.images.Remove(this.current);
                        this.NotifyPropertyChanged("Images");
                        this.images.Add(this.current);
                        this.NotifyPropertyChanged("Images");
                    }
                }
            }
        }

        /// <summary>
        /// An object with no frames yet accepts any image id. When cache loading is off, an object
        /// that has frames and was modified more than 15 minutes ago is refused. For example, one
        /// modified at 10:00 is refused at 10:16, which makes Add create a new object.
        /// </summary>
        private bool CanAddChunkToImage(ChunkBase chunk, IUploadable image)
        {
            if (image == null)
                return false;
            if (image.GetId() != chunk.ImageId() && image.getFrameCount() > 0)
                return false;
            if (!Settings.Default.ImageCacheLoad)
            {
                if (image.GetModifiedTime().AddMinutes(15) < System.DateTime.Now  && image.getFrameCount() > 0 )
                    // Don't use old images.
                    return false;
            }
            return true;
        }
    }
}
