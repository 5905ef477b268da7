// Stand-in for PortAudioSharp: a small working replacement with only the members this project calls.
using System;
using System.Runtime.InteropServices;

namespace PortAudioSharp
{
    /// <summary>
    /// Calls into the native PortAudio library (PortAudio.dll).
    /// </summary>
    public static class PortAudio
    {
        const string PortAudioDll = "PortAudio.dll";

        /// <summary>
        /// Host API kinds, with the values of PortAudio's C header.
        /// </summary>
        public enum PaHostApiTypeId
        {
            paDirectSound = 1,
            paMME = 2,
            paWASAPI = 13
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PaHostApiInfo
        {
            public int structVersion;
            public PaHostApiTypeId type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            public int deviceCount;
            public int defaultInputDevice;
            public int defaultOutputDevice;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PaDeviceInfo
        {
            public int structVersion;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            public int hostApi;
            public int maxInputChannels;
            public int maxOutputChannels;
            public double defaultLowInputLatency;
            public double defaultLowOutputLatency;
            public double defaultHighInputLatency;
            public double defaultHighOutputLatency;
            public double defaultSampleRate;
        }

        [DllImport(PortAudioDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Pa_GetVersion();

        /// <summary>
        /// Returns the host API index of a host API type, or a negative error code when it is not available.
        /// </summary>
        [DllImport(PortAudioDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Pa_HostApiTypeIdToHostApiIndex(PaHostApiTypeId type);

        [DllImport(PortAudioDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Pa_GetDeviceCount();

        [DllImport(PortAudioDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Pa_GetHostApiInfo")]
        static extern IntPtr GetHostApiInfo(int hostApi);

        [DllImport(PortAudioDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Pa_GetDeviceInfo")]
        static extern IntPtr GetDeviceInfo(int device);

        /// <summary>
        /// Returns the host API's information, or an empty one (no devices) for an invalid index.
        /// </summary>
        public static PaHostApiInfo Pa_GetHostApiInfo(int hostApi)
        {
            IntPtr info = GetHostApiInfo(hostApi);
            return info == IntPtr.Zero ? new PaHostApiInfo() : Marshal.PtrToStructure<PaHostApiInfo>(info);
        }

        /// <summary>
        /// Returns the device's information, or an empty one for an invalid index.
        /// </summary>
        public static PaDeviceInfo Pa_GetDeviceInfo(int device)
        {
            IntPtr info = GetDeviceInfo(device);
            return info == IntPtr.Zero ? new PaDeviceInfo() : Marshal.PtrToStructure<PaDeviceInfo>(info);
        }
    }
}
