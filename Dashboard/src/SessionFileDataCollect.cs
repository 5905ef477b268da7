/*
 * Replays a recorded session file as incoming data. Initialise opens the file and starts a timer,
 * and each tick reads the next 256-byte packet and passes it to AddData. The timer is off while a
 * tick runs and is turned back on only after a full packet, with its interval taken from
 * RecPlaybackSpeed. As a result, playback stops at the end of the file.
 */
using System.IO;
using System.Timers;


namespace Dashboard
{
    public class SessionFileDataCollect : DataCollect
    {
        BinaryReader reader;
        /// <summary>
        /// Only the first tick uses 500 ms; every later interval comes from the RecPlaybackSpeed
        /// setting.
        /// </summary>
        System.Timers.Timer injectData = new System.Timers.Timer(500);

        public SessionFileDataCollect() : base()
        {
            injectData.Elapsed += injectData_Elapsed;
        }

        public override bool Initialise(string fileName)
        {
            // File.OpenRead throws if the file cannot be opened, so the exception reaches the
            // caller before the timer is enabled.
            OpenInputFile(fileName);
            injectData.Enabled = true;

            return base.Initialise(fileName);
        }

        public override bool Shutdown()
        {
            // The lock waits for a tick that is reading, so no tick reads a closed reader or
            // turns the timer back on afterwards.
            lock (injectData)
            {
                injectData.Enabled = false;
                reader.Close();
                reader = null;
            }
            return base.Shutdown();
        }

        private bool OpenInputFile(string sourceName)
        {
            if (reader != null)
            {
                // Calling Initialise again closes the previous reader before opening the new file.
                reader.Close();
            }

            FileStream fs = File.OpenRead(sourceName);
            reader = new BinaryReader(fs);


            return reader != null;
        }


        private void injectData_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Turned off before taking the lock, so no further ticks fire while this one waits or
            // reads.
            injectData.Enabled = false;
            lock (injectData)
            {
                if (reader != null)
                {
                    byte[] packet;

                    try {
                        // Near the end of the file ReadBytes returns a shorter array; for example,
                        // 100 remaining bytes give length 100, which is handled below.
                        packet = reader.ReadBytes(256);
                    }
                    catch (EndOfStreamException)
                    {
                        injectData.Enabled = false;
                        return;
                    }

                    // A partial trailing packet is dropped and the timer stays off, which ends
                    // playback.
                    if (packet.Length != 256)
                    {
                        injectData.Enabled = false;
                        return;
                    }
                    AddData(packet, 0.0f, 0);
                    injectData.Enabled = true;
                    // The interval is read on every tick, so a change to the playback speed
                    // setting takes effect from the next packet.
                    injectData.Interval = Properties.Settings.Default.RecPlaybackSpeed;
                }
            }
        }

    }
}
