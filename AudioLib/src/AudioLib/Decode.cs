/*
 * Wraps a native audio decoder in AudioLib.dll and turns its callback into managed events. Both
 * Start overloads register a delegate with the native library and then start decoding from a
 * device pair or a file. The native side calls that delegate with a data buffer, which is copied
 * and raised as OnDataReceived, or with an empty buffer, which is raised as OnDataStopped. Stop
 * halts decoding and then unregisters the callback.
 */
using System;
using System.Runtime.InteropServices;

namespace AudioLib
{
    public class Decode
    {
        /// <summary>
        /// 0x07 covers bits 0-2, 0x30 bits 4-5 and 0x40 bit 6, so the three fields never overlap
        /// and can be OR-ed into one int.
        /// </summary>
        public const int MASK_FFT_RANGE_LIMIT = 0x07;
        public const int MASK_FFT_TUNER = 0x00000030;
        public const int MASK_PREMIX_ENABLE = 0x00000040;

        [DllImport("AudioLib.dll", EntryPoint = "Decode_Initialize")]
        public static extern
        bool Initialize();

        [DllImport("AudioLib.dll", EntryPoint = "Decode_Shutdown")]
        public static extern
        bool Shutdown();

        [DllImport("AudioLib.dll", EntryPoint = "Decode_StartFile", CharSet = CharSet.Unicode)]
        private static extern
        bool Decode_StartFile(string fileName);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_StartByIndex")]
        private static extern
        bool Decode_StartByIndex(int inDevice, int outDevice, bool stereoIn, bool isFCDongle);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_Stop")]
        public static extern
        bool Decode_Stop();

        [DllImport("AudioLib.dll", EntryPoint = "Decode_SetOnDataCallback")]
        private static extern
        bool Decode_SetOnDataCallback([MarshalAs(UnmanagedType.FunctionPtr)] OnDecodeSuccessDelegate callbackFunc);

        /// <summary>
        /// Binds the same export as Decode_SetOnDataCallback but takes an IntPtr, so IntPtr.Zero
        /// can be passed to unregister the callback.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Decode_SetOnDataCallback")]
        private static extern
        bool Decode_ClearOnDataCallback(IntPtr nullFunc);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_GetCentreFrequency")]
        public static extern
        float GetCentreFrequency();

        [DllImport("AudioLib.dll", EntryPoint = "Decode_SetCentreFrequency")]
        public static extern
        void SetCentreFrequency(float frequency);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_SetAutoTuneFrequencyRange")]
        public static extern
        void SetAutoTuneFrequencyRange(float low, float high);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_EnableMonitorAudio")]
        public static extern
        void EnableMonitorAudio(bool enabled);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_RemoveDCOffset")]
        public static extern
        void RemoveDCOffset(bool remove);

        [DllImport("AudioLib.dll", EntryPoint = "Decode_RefreshAudioDevices")]
        public static extern
        bool RefreshAudioDevices();

        [DllImport("AudioLib.dll", EntryPoint = "Decode_IsStarted")]
        public static extern
        bool IsStarted();

        [DllImport("AudioLib.dll", EntryPoint = "Decode_SetTrackingParams")]
        public static extern
        bool SetTrackingParams(int param);

        /// <summary>
        /// buffer must not move during the call; bufferSize goes in as the capacity in floats and
        /// is passed by reference, so the native side may write a value back.
        /// </summary>
        [DllImport("AudioLib.dll", EntryPoint = "Decode_CollectFftOutputByRange")]
        private static extern
        bool Decode_CollectFftOutputByRange(float freqStart, float freqEnd, IntPtr buffer, ref uint bufferSize);

        public delegate void OnDataReceivedDelegate(byte[] decodeData, float frequency, int errorCount);
        public static event OnDataReceivedDelegate OnDataReceived;

        public delegate void OnDataStoppedDelegate(int reasonCode);
        public static event OnDataStoppedDelegate OnDataStopped;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void OnDecodeSuccessDelegate(IntPtr buffer, int bufferSize, float frequency, int errorCount);

        /// <summary>
        /// Kept in a static field so the delegate stays reachable while native code holds its
        /// function pointer; if nothing managed referenced it, it could be collected and a later
        /// callback would jump into freed code.
        /// </summary>
        private static OnDecodeSuccessDelegate decodeCallback;

        private static void SetCallback()
        {
            // The native buffer is only read during this call, so a positive size is copied into a
            // new array first, e.g. bufferSize 12 gives a 12-byte array. A size of 0 ends decoding
            // with errorCount as the reason code, and a negative size raises no event.
            decodeCallback = (buffer, bufferSize, frequency, errorCount) =>
            {
                if (bufferSize > 0)
                {
                    byte[] decodeData = new byte[bufferSize];
                    Marshal.Copy(buffer, decodeData, 0, bufferSize);
                    InvokeOnDataReceived(decodeData, frequency, errorCount);
                }
                else if (bufferSize == 0)
                {
                    InvokeOnDataStopped(errorCount);
                }
            };
            // Each Start builds a new delegate and registers it, replacing the previous one both
            // here and in the native library.
            Decode_SetOnDataCallback(decodeCallback);
        }

        private static void InvokeOnDataReceived(byte[] decodeData, float frequency, int errorCount)
        {
            // Reading the event into a local first means a handler unsubscribing on another thread
            // between the null check and the loop cannot cause a null reference.
            OnDataReceivedDelegate handlers = OnDataReceived;
            if (handlers != null)
            {
                // Each subscriber is started separately with BeginInvoke on a thread pool thread,
                // so this returns without waiting and one handler's exception does not stop the
                // others. All handlers get the same array instance. Delegate BeginInvoke works
                // only on .NET Framework.
                foreach (OnDataReceivedDelegate handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler.BeginInvoke(decodeData, frequency, errorCount,
                            (ar) =>
                            {
                                // EndInvoke rethrows any exception the handler raised; it is
                                // caught and written to the console because nothing else observes
                                // the call.
                                var result = ar as System.Runtime.Remoting.Messaging.AsyncResult;
                                OnDataReceivedDelegate d = result?.AsyncDelegate as OnDataReceivedDelegate;
                                try { d?.EndInvoke(ar); }
                                catch (Exception e) { Console.WriteLine("Exception in OnDataReceived Event handler: {0}", e.Message); }
                            },
                             null);
                    }
                    catch (Exception e) { Console.WriteLine("Exception Invoking OnDataReceived Event handler: {0}", e.Message); }
                }
            }
        }

        private static void InvokeOnDataStopped(int reasonCode)
        {
            OnDataStoppedDelegate handlers = OnDataStopped;
            if (handlers != null)
            {
                foreach (OnDataStoppedDelegate handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler.BeginInvoke(reasonCode,
                            (ar) =>
                            {
                                var result = ar as System.Runtime.Remoting.Messaging.AsyncResult;
                                OnDataStoppedDelegate d = result?.AsyncDelegate as OnDataStoppedDelegate;
                                try { d?.EndInvoke(ar); }
                                catch (Exception e) { Console.WriteLine("Exception in OnDataStopped Event handler: {0}", e.Message); }
                            },
                             null);
                    }
                    catch (Exception e) { Console.WriteLine("Exception Invoking OnDataStopped Event handler: {0}", e.Message); }
                }
            }
        }

        // https://docs.microsoft.com/en-us/dotnet/framework/interop/calling-unmanaged-code
        public static bool CollectFftOutput(float freqStart, float freqEnd, float[] buffer)
        {
            bool result = false;
            // A null buffer returns false without calling native code.
            if (buffer == null)
                return result;
            uint bufferSize = (uint)buffer.Length;
            // Pinning stops the garbage collector moving the array while native code writes into
            // it; finally frees the handle even if the call throws. Any size written back into
            // bufferSize is not read afterwards.
            GCHandle pinnedArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                result = Decode_CollectFftOutputByRange(freqStart, freqEnd, pinnedArray.AddrOfPinnedObject(), ref bufferSize);
            }
            finally
            {
                // You must explicitly free the handle.
                pinnedArray.Free();
            }
            return result;
        }

        public static bool Start(int inputDevice, int outputDevice, bool stereoInput, bool isFCDongle)
        {
            // The callback is registered before decoding starts, so the earliest data already has
            // a target.
            SetCallback();
            return Decode_StartByIndex(inputDevice, outputDevice, stereoInput, isFCDongle);
        }

        public static bool Start(string audioFileName)
        {
            SetCallback();
            return Decode_StartFile(audioFileName);
        }

        public static bool Stop()
        {
            bool result = Decode_Stop();
            // Cleared whether or not Decode_Stop reported success.
            Decode_ClearOnDataCallback(IntPtr.Zero);
            return result;
        }
    }
}
