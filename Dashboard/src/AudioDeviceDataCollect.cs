namespace Dashboard
{
    /// <summary>
    /// Feeds telemetry frames decoded from a soundcard or the receiver dongle into DataCollect.
    /// </summary>
    public class AudioDeviceDataCollect : DataCollect
    {
        private readonly bool isDongle;

        /// <summary>
        /// The dongle delivers stereo I/Q samples, so it starts the decoder with stereo input and
        /// the dongle flag set; a soundcard starts with neither.
        /// </summary>
        public AudioDeviceDataCollect(bool isDongle)
        {
            this.isDongle = isDongle;
        }

        /// <summary>
        /// Each step runs only if the one before it succeeded, and the first false result is
        /// returned. The frame handler is attached before decoding starts, so no frame is lost.
        /// </summary>
        public override bool Initialise(AudioDevice inputDevice, AudioDevice outputDevice)
        {
            bool flag = base.Initialise();

            if (flag)
            {
                flag = AudioLib.Decode.Initialize();
                if (flag)
                {
                    AudioLib.Decode.OnDataReceived -= DecodeDataReceived;
                    AudioLib.Decode.OnDataReceived += DecodeDataReceived;
                    flag = AudioLib.Decode.Start(inputDevice.Id, outputDevice.Id, isDongle, isDongle);
                }
            }

            return flag;
        }

        protected void DecodeDataReceived(byte[] decodeData, float frequency, int errorCount)
        {
            AddData(decodeData, frequency, errorCount);
        }

        public override bool Shutdown()
        {
            AudioLib.Decode.Stop();
            AudioLib.Decode.OnDataReceived -= DecodeDataReceived;
            return base.Shutdown();
        }
    }
}
