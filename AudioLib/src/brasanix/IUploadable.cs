/*
 * Contract for an item with an id, slot and quality that is handed out as numbered byte chunks and
 * rebuilt from chunks into a decoded bitmap.
 */
using System;
using System.Windows.Media.Imaging;

namespace brasanix
{
    public interface IUploadable
    {
        ushort GetId();
        int getSlot();
        String getShortName();
        int getQuality();
        int getFrameCount();
        bool isValid();
        byte[] getChunk(int chunk);
        bool addChunkAndDecode(ChunkBase chunk);
        bool setSlotAndQuality(ushort slot, int quality);

        DateTime GetModifiedTime();

        BitmapImage GetDecodedBitmap();
    }
}
