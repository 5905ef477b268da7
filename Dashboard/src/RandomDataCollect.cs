using System;
using System.Timers;

namespace Dashboard
{
    /// <summary>
    /// Makes up a frame of random bytes every second, walking through the frame ids of one cycle,
    /// so that every view can be tried without a receiver.
    /// </summary>
    public class RandomDataCollect : DataCollect
    {
        System.Timers.Timer injectData = new System.Timers.Timer(1000);
        Random random = new Random();
        int frameId = 0;

        public RandomDataCollect() : base()
        {
            injectData.Elapsed += _injectData_Elapsed;
        }

        public override bool Initialise()
        {
            injectData.Enabled = true;
            return base.Initialise();
        }

        public override bool Shutdown()
        {
            injectData.Enabled = false;
            return base.Shutdown();
        }

        private void _injectData_Elapsed(object sender, ElapsedEventArgs e)
        {
            byte[] packet = new byte[256];
            random.NextBytes(packet);
            // Byte 0 keeps its random satellite id in the top two bits and gets the frame id in
            // the low six.
            packet[0] = (byte)((packet[0] & 0xc0) | frameId);
            frameId = (frameId + 1) % 24;
            AddData(packet, 0.0f, 0);
        }
    }
}
