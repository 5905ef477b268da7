/*
 * Exposes a tone generator in the native AudioLib.dll to managed code. Dtmf declares one static
 * P/Invoke binding per native function, and DtmfStandardImpl implements DtmfBase by forwarding
 * each call to the matching Dtmf method unchanged. All settings (duration, mark/space ratio,
 * frequency offset, amplitude, output device) live in the native library, so every
 * DtmfStandardImpl instance reads and changes the same state. Initialise sets them all at once;
 * the getters and setters then read or change them one at a time.
 */
using System.Runtime.InteropServices;

namespace AudioLib
{
    /// <summary>
    /// Mirrors the native API member for member, so code can depend on this interface rather than
    /// on the static Dtmf class; the five Initialise arguments are the same values the paired
    /// getters and setters expose.
    /// </summary>
    public interface DtmfBase
    {
        bool Initialise(string outAudioDevice, float freqOffset, float amplitude, ushort duration, ushort markToSpace);

        bool Shutdown();

        ushort GetMarkSpaceRatio();

        void SetMarkSpaceRatio(ushort newVal);

        ushort GetDurationMs();

        void SetDurationMs(ushort newVal);

        float GetFrequencyOffsetPercent();

        void SetFrequencyOffsetPercent(float newVal);

        float GetAmplitude();

        void SetAmplitude(float newVal);

        long GetQueuedTonesCount();

        bool PlayTone(string keys);

        bool PlayFrequency(float frequency, float amplitude, ushort channel);

        bool SetAudioDevice(string outAudioDevice);
    }

    /// <summary>
    /// Static bindings to exports of AudioLib.dll, each naming its native function in EntryPoint.
    /// The DLL is located and loaded on first call, so a missing library or export surfaces as an
    /// exception at that call, not at startup.
    /// </summary>
    public class Dtmf
    {
        /// <summary>
        /// CharSet.Unicode marshals the device name as a UTF-16 string, so the native side receives
        /// wide characters; PlayTone and SetAudioDevice use the same setting.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_Initialise", CharSet = CharSet.Unicode)]
        public static extern
            bool Initialise(string outAudioDevice, float freqOffset, float amplitude, ushort duration, ushort markToSpace);

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_Shutdown")]
        public static extern
            bool Shutdown();

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_GetMarkSpaceRatio")]
        public static extern
            ushort GetMarkSpaceRatio();

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_SetMarkSpaceRatio")]
        public static extern
            void SetMarkSpaceRatio(ushort newVal);

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_GetDurationMs")]
        public static extern
            ushort GetDurationMs();

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_SetDurationMs")]
        public static extern
            void SetDurationMs(ushort newVal);

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_GetFrequencyOffsetPercent")]
        public static extern
            float GetFrequencyOffsetPercent();

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_SetFrequencyOffsetPercent")]
        public static extern
            void SetFrequencyOffsetPercent(float newVal);

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_GetAmplitude")]
        public static extern
            float GetAmplitude();

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_SetAmplitude")]
        public static extern
            void SetAmplitude(float newVal);

        /// <summary>
        /// C# long is always 64 bits, so the native function must return a 64-bit integer on every
        /// platform.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_GetQueuedTonesCount")]
        public static extern
            long GetQueuedTonesCount();

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_PlayTone", CharSet = CharSet.Unicode)]
        public static extern
            bool PlayTone(string keys);

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_PlayFrequency")]
        public static extern
            bool PlayFrequency(float frequency, float amplitude, ushort channel);

        [DllImport("AudioLib.dll", EntryPoint = "Dtmf_SetAudioDevice", CharSet = CharSet.Unicode)]
        public static extern
            bool SetAudioDevice(string outAudioDevice);
    }

    /// <summary>
    /// Holds no fields: each method passes its arguments straight to the Dtmf method of the same
    /// name and returns its result, so behaviour and failures are exactly those of the native call.
    /// </summary>
    public class DtmfStandardImpl : DtmfBase
    {
        public bool Initialise(string outAudioDevice, float freqOffset, float amplitude, ushort duration, ushort markToSpace)
        {
            return Dtmf.Initialise(outAudioDevice, freqOffset, amplitude, duration, markToSpace);
        }

        public bool Shutdown()
        {
            return Dtmf.Shutdown();
        }

        public ushort GetMarkSpaceRatio()
        {
            return Dtmf.GetMarkSpaceRatio();
        }

        public void SetMarkSpaceRatio(ushort newVal)
        {
            Dtmf.SetMarkSpaceRatio(newVal);
        }

        public ushort GetDurationMs()
        {
            return Dtmf.GetDurationMs();
        }

        public void SetDurationMs(ushort newVal)
        {
            Dtmf.SetDurationMs(newVal);
        }

        public float GetFrequencyOffsetPercent()
        {
            return Dtmf.GetFrequencyOffsetPercent();
        }

        public void SetFrequencyOffsetPercent(float newVal)
        {
            Dtmf.SetFrequencyOffsetPercent(newVal);
        }

        public float GetAmplitude()
        {
            return Dtmf.GetAmplitude();
        }
        public void SetAmplitude(float newVal)
        {
            Dtmf.SetAmplitude(newVal);
        }

        public long GetQueuedTonesCount()
        {
            return Dtmf.GetQueuedTonesCount();
        }

        public bool PlayTone(string keys)
        {
            return Dtmf.PlayTone(keys);
        }

        public bool PlayFrequency(float frequency, float amplitude, ushort channel)
        {
            return Dtmf.PlayFrequency(frequency, amplitude, channel);
        }

        public bool SetAudioDevice(string outAudioDevice)
        {
            return Dtmf.SetAudioDevice(outAudioDevice);
        }
    }
}
