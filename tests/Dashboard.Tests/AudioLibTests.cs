/*
 * Exercises the managed AudioLib types through two tests. The first writes a minimal PCM WAV file
 * to a temporary path and feeds it through AudioFileDataCollect; it then checks that exactly the
 * three whole 256-byte frames arrive, in order, and that decoding no longer reports started once
 * OnDataStopped fires. The second initialises DtmfStandardImpl with chosen settings, queues four
 * keys, reads every setting back and checks that Shutdown empties the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AudioLib;
using Xunit;

namespace Dashboard.Tests
{
    /// <summary>
    /// Runs the managed AudioLib and its callers against the native stand-in, libAudioLib.so.
    /// </summary>
    public class AudioLibTests
    {
        [Fact]
        public void AudioFileDeliversItsFramesInOrderAndStopsAtTheEnd()
        {
            // Three frames of 256 distinct bytes, frame k holding j + k at byte j, and a short tail.
            byte[] data = new byte[3 * 256 + 100];
            // i / 256 is the frame number, so byte j of frame k holds (j + k) mod 256; for example
            // i = 259 (frame 1, byte 3) stores 4. No two frames are alike, so a dropped, repeated
            // or shifted frame fails the comparison.
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i + i / 256);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // BinaryWriter writes little-endian ints and the chars as ASCII bytes; the RIFF
                // size 36 + data length counts "WAVE", the 24-byte fmt chunk and the 8-byte data
                // header. The fmt chunk describes PCM (1) mono at 48000 Hz, a byte rate of 96000 =
                // 48000 × 2, 2-byte blocks and 16 bits.
                w.Write("RIFF".ToCharArray()); w.Write(36 + data.Length); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(48000); w.Write(96000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(data.Length); w.Write(data);
            }

            var frames = new List<byte[]>();
            var stopped = new ManualResetEventSlim();
            bool startedAtStop = true;
            // startedAtStop records IsStarted as seen inside the stop callback; it starts true so
            // the later assertion also fails if the callback never ran.
            Decode.OnDataStoppedDelegate onStopped = reason => { startedAtStop = Decode.IsStarted(); stopped.Set(); };
            Decode.OnDataStopped += onStopped;
            var collect = new AudioFileDataCollect();
            collect.OnDataReceived += (frame, frequency, errorCount, time) => { lock (frames) frames.Add(frame); };
            try
            {
                Assert.True(collect.Initialise(path));
                Assert.True(stopped.Wait(10000));
                // The stop event is not taken to mean every frame has been handed over, so this
                // waits up to 100 × 50 ms for three frames and then 200 ms more, so that an extra
                // fourth frame would also show.
                for (int i = 0; i < 100 && frames.Count < 3; i++)
                    Thread.Sleep(50);
                Thread.Sleep(200);

                Assert.False(startedAtStop);
                Assert.False(Decode.IsStarted());
                lock (frames)
                {
                    // The 100-byte tail is shorter than one frame, so exactly three frames are
                    // expected.
                    Assert.Equal(3, frames.Count);
                    for (int k = 0; k < 3; k++)
                        Assert.Equal(new ArraySegment<byte>(data, k * 256, 256), frames[k]);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the static OnDataStopped handler and the
                // temp file do not leak into other tests.
                collect.Shutdown();
                Decode.OnDataStopped -= onStopped;
                File.Delete(path);
            }
        }

        [Fact]
        public void DtmfQueuesItsKeysWithTheSettingsItWasGiven()
        {
            var dtmf = new DtmfStandardImpl();
            Assert.True(dtmf.Initialise("Speakers", 1.5f, 0.25f, 120, 3));
            Assert.True(dtmf.PlayTone("12A#"));

            // Each of the four characters of "12A#" is expected to be queued as one tone.
            Assert.Equal(4, dtmf.GetQueuedTonesCount());
            Assert.Equal(1.5f, dtmf.GetFrequencyOffsetPercent());
            Assert.Equal(0.25f, dtmf.GetAmplitude());
            Assert.Equal(120, dtmf.GetDurationMs());
            Assert.Equal(3, dtmf.GetMarkSpaceRatio());
            Assert.True(dtmf.Shutdown());
            Assert.Equal(0, dtmf.GetQueuedTonesCount());
        }
    }
}
