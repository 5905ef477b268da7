// Binds ssdv.dll, the SSDV (Slow Scan Digital Video) packet decoder by Philip Heron, built for
// Windows and provided by the program's installer; no package registry serves it. Bound are the
// decoder half of its public C API (ssdv.h, with the packet length given to ssdv_dec_init and
// ssdv_dec_is_packet) and the version export of the installer's build.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SsdvLib
{
    public static class Library
    {
        const string Dll = "ssdv.dll";
        /// <summary>
        /// Room for ssdv_t, a few kilobytes in ssdv.h, treated here as opaque.
        /// </summary>
        const int StateSize = 64 * 1024;
        const int JpegBufferSize = 4 * 1024 * 1024;
        const sbyte SSDV_OK = 0;
        const sbyte SSDV_FEED_ME = 1;

        [DllImport(Dll, EntryPoint = "ssdv_get_version", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVersion();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte ssdv_dec_init(IntPtr s, int pkt_size);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte ssdv_dec_set_buffer(IntPtr s, IntPtr buffer, UIntPtr length);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte ssdv_dec_feed(IntPtr s, byte[] packet);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte ssdv_dec_get_jpeg(IntPtr s, out IntPtr jpeg, out UIntPtr length);

        /// <summary>
        /// 0 when the packet is valid, after correcting it in place; -1 otherwise.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte ssdv_dec_is_packet(byte[] packet, int pkt_size, out int errors);

        /// <summary>
        /// Decodes the packets of one image, given in index order, to a JPEG; the parts of missing
        /// packets come out blank. Invalid packets are skipped; null when none is left.
        /// </summary>
        public static byte[] DecodeJpeg(IEnumerable<byte[]> packets, int packetSize)
        {
            IntPtr state = Marshal.AllocHGlobal(StateSize);
            IntPtr buffer = Marshal.AllocHGlobal(JpegBufferSize);
            try
            {
                if (ssdv_dec_init(state, packetSize) != SSDV_OK)
                    return null;
                ssdv_dec_set_buffer(state, buffer, (UIntPtr)JpegBufferSize);
                bool fed = false;
                foreach (byte[] packet in packets)
                {
                    var copy = (byte[])packet.Clone();
                    if (copy.Length != packetSize || ssdv_dec_is_packet(copy, packetSize, out _) != 0)
                        continue;
                    fed = true;
                    if (ssdv_dec_feed(state, copy) != SSDV_FEED_ME)
                        break;
                }
                if (!fed || ssdv_dec_get_jpeg(state, out IntPtr jpeg, out UIntPtr length) != SSDV_OK)
                    return null;
                var result = new byte[(int)length];
                Marshal.Copy(jpeg, result, 0, result.Length);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                Marshal.FreeHGlobal(state);
            }
        }
    }
}
