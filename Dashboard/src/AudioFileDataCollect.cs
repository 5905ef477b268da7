/*
 * Feeds decoded data from an audio file into the shared DataCollect base: Initialise sets up the
 * base, then AudioLib's decoder, then starts it on the file, and each block the decoder reports
 * goes to AddData until Shutdown stops decoding and detaches.
 */
namespace Dashboard
{
    public class AudioFileDataCollect : DataCollect
    {
        public AudioFileDataCollect()
        {
            // These handlers are static events, attached once per instance and detached again by
            // Shutdown.
            AudioLib.Decode.OnDataReceived += DecodeDataReceived;
            AudioLib.Decode.OnDataStopped += DecodeDataStopped;
        }

        private void DecodeDataStopped(int reasonCode)
        {
            
        }

        /// <summary>
        /// Steps run in order and each runs only if the previous one returned true, so a failed
        /// base setup never starts the decoder.
        /// </summary>
        public override bool Initialise(string audioFileName)
        {
            bool result = base.Initialise();

            if (result)
            {
                result = AudioLib.Decode.Initialize();
                if (result)
                {
                    result = AudioLib.Decode.Start(audioFileName);
                }
            }

            return result;
        }

        protected void DecodeDataReceived(byte[] decodeData, float frequency, int errorCount)
        {
            AddData(decodeData, frequency, errorCount);
        }

        public override bool Shutdown()
        {
            AudioLib.Decode.Stop();
            AudioLib.Decode.OnDataReceived -= DecodeDataReceived;
            AudioLib.Decode.OnDataStopped -= DecodeDataStopped;
            return base.Shutdown();
        }
    }
}
