using System.Runtime.InteropServices;

namespace AudioLib
{
    /// <summary>
    /// Static bindings that report on the native decoder itself, used at start-up to check that
    /// the right AudioLib.dll and its FFT library are present.
    /// </summary>
    public class Library
    {
        /// <summary>
        /// Revision number of the native decoder.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Library_GetVersion")]
        public static extern
        ulong GetVersion();

        /// <summary>
        /// True when the FFT library the decoder depends on could be loaded.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Library_CheckFftwExists")]
        public static extern
        bool CheckFftwExists();
    }
}
