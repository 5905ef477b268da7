// Binds codec2, the open-source low-bit-rate speech codec (LGPL 2.1): codec2.dll on Windows,
// installed with the program; here Debian's libcodec2 (libcodec2.so from libcodec2-dev).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace codec2Lib
{
    public static class Library
    {
        const string Dll = "codec2";

        /// <summary>
        /// The version the library's FreeDV API reports.
        /// </summary>
        [DllImport(Dll, EntryPoint = "freedv_get_version", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVersion();

        /// <summary>
        /// A decoder state for a CODEC2_MODE_* value, or zero when the mode is not built in.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr codec2_create(int mode);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void codec2_destroy(IntPtr state);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int codec2_samples_per_frame(IntPtr state);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int codec2_bytes_per_frame(IntPtr state);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void codec2_decode(IntPtr state, [Out] short[] speech, byte[] bits);

        /// <summary>
        /// Decodes the whole frames of each run, in order, through one decoder; a run's trailing
        /// part frame is skipped.
        /// </summary>
        public static short[] Decode(int mode, IEnumerable<byte[]> runs)
        {
            IntPtr state = codec2_create(mode);
            if (state == IntPtr.Zero)
                throw new ArgumentException("codec2 mode not available: " + mode, nameof(mode));
            try
            {
                var frame = new byte[codec2_bytes_per_frame(state)];
                var speech = new short[codec2_samples_per_frame(state)];
                var samples = new List<short>();
                foreach (byte[] run in runs)
                {
                    for (int i = 0; i + frame.Length <= run.Length; i += frame.Length)
                    {
                        Buffer.BlockCopy(run, i, frame, 0, frame.Length);
                        codec2_decode(state, speech, frame);
                        samples.AddRange(speech);
                    }
                }
                return samples.ToArray();
            }
            finally
            {
                codec2_destroy(state);
            }
        }
    }
}
