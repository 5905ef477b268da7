using System.Runtime.InteropServices;
using System.Text;

namespace AudioLib
{
    /// <summary>
    /// Static bindings to the receiver dongle that the native decoder drives.
    /// </summary>
    public class Dongle
    {
        [DllImport("AudioLib.dll", EntryPoint = "Dongle_Exists", CharSet = CharSet.Unicode)]
        private static extern
        bool Dongle_Exists(StringBuilder name, int capacity);

        /// <summary>
        /// Tunes the dongle; false when no dongle is present or it refused the frequency.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Dongle_SetFrequency")]
        public static extern
        bool SetFrequency(int frequencyInHz);

        /// <summary>
        /// The name of the dongle that is plugged in, or an empty string (never null) when there
        /// is none.
        /// </summary>
        public static string Exists()
        {
            StringBuilder name = new StringBuilder(256);
            return Dongle_Exists(name, name.Capacity) ? name.ToString() : string.Empty;
        }
    }
}
