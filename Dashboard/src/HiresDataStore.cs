/*
 * Reassembles high-resolution samples whose bits are spread over telemetry frames 12 to 16, and
 * publishes the completed ones for data binding. Add maps each frame to its fragments through a
 * fixed lookup table. It then finds or creates the sample each fragment belongs to, in a hashtable
 * keyed by sequence and sample number, and feeds that sample the fragment's bits. A sample joins
 * the observable Samples list only once it is complete, and the list is trimmed to its newest 600
 * entries. The current sequence number and its estimated start time persist between Add calls and
 * fix each new sample's collect time.
 */
using BKSystem.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Dashboard
{
    public class HiresDataStore : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private uint currentSequence = 0;
        private HiresSample reference = new HiresSample(0, DateTime.MinValue);
        private ObservableCollection<HiresSample> _samples = new ObservableCollection<HiresSample>();
        /// <summary>
        /// Holds every sample started so far, complete or not, while _samples holds only completed
        /// ones in the order they were completed.
        /// </summary>
        private Hashtable _hashSamples = new Hashtable();
        private DateTime currentSequenceStartTime = DateTime.MinValue;
        public HiresDataStore()
        {
            reference.Update(new BitStream(), 0, 0);
        }

        // sample number, offset, length
        static private uint[,,] _offsetLookup = {
            // frame 12
            {   {0,0,132},{1,0,132},{2,0,132},{3,0,132},{4,0,132},{5,0,132},{6,0,132},{7,0,132},{8,0,132},{9,0,132},{10,0,132},{11,0,132}, {12,0,16}
            },
            // frame 13
            {   {12,16,116},{13,0,132},{14,0,132},{15,0,132},{16,0,132},{17,0,132},{18,0,132},{19,0,132},{20,0,132},{21,0,132},{22,0,132},{23,0,132}, {24,0,32}
            },
            // frame 14
            {   {24,32,100},{25,0,132},{26,0,132},{27,0,132},{28,0,132},{29,0,132},{30,0,132},{31,0,132},{32,0,132},{33,0,132},{34,0,132},{35,0,132}, {36,0,48}
            },
            // frame 15
            {   {36,48,84},{37,0,132},{38,0,132},{39,0,132},{40,0,132},{41,0,132},{42,0,132},{43,0,132},{44,0,132},{45,0,132},{46,0,132},{47,0,132}, {48,0,64}
            },
            // frame 16
            {   {48,64,68},{49,0,132},{50,0,132},{51,0,132},{52,0,132},{53,0,132},{54,0,132},{55,0,132},{56,0,132},{57,0,132},{58,0,132},{59,0,132},{0,0,0}
            },
        };

        /// <summary>
        /// Reads one table entry for frame index 0 to 4 and slot 0 to 12. It returns false outside
        /// that range, or on the all-zero entry that ends frame 16's list, which is what stops
        /// Add's loop. For example, frame index 1, slot 0 gives sample 12, offset 16, length 116,
        /// finishing the 132 of sample 12 that began with 16 in frame 12's last slot.
        /// </summary>
        static private bool GetSampleDetails(int frameId, int frameSampleNumber, out uint sampleNumber, out uint offset, out uint length)
        {
            offset = 0;
            length = 0;
            sampleNumber = 0;
            if (frameId < 0 || frameId > 4 || frameSampleNumber < 0 || frameSampleNumber > 12)
            {
                return false;
            }
            sampleNumber = _offsetLookup[frameId, frameSampleNumber, 0];
            offset = _offsetLookup[frameId, frameSampleNumber, 1];
            length = _offsetLookup[frameId, frameSampleNumber, 2];
            if (sampleNumber == 0 && offset == 0 && length == 0)
            {
                return false;
            }

            return true;
        }

        #region Properties
        /// <summary>
        /// The setters here are empty, so assignments to these properties are ignored.
        /// </summary>
        public HiresSample ReferenceSample { get => reference; set { } }
        /// <summary>
        /// With no completed samples, a fresh sample stamped with the current UTC time is returned
        /// rather than null.
        /// </summary>
        public HiresSample CurrentSample { get => (Samples.Count > 0) ? Samples[Samples.Count - 1] : new HiresSample(0, DateTime.UtcNow); set { } }
        public ObservableCollection<HiresSample> Samples { get => _samples; set { } }
        #endregion

        #region INotifyPropertyChanged interface
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        public void Clear()
        {
            _samples.Clear();
            _hashSamples.Clear();
            // An empty property name tells WPF bindings that every property may have changed.
            NotifyPropertyChanged(string.Empty);
        }

        public void Add(Packet packet, bool fromRecording)
        {
            BitStream payload = packet.Telemetry.Payload;
            // Rewound to 0 because fragments are read or skipped in table order from the start of
            // the payload.
            payload.Position = 0;
            uint sequence = packet.Telemetry.SequenceNumber;

            int frameSampleNumber = 0;
            int frameId = packet.FrameId - 12;
            // frameSampleNumber is post-incremented, so each pass takes the next slot; a frame
            // outside 12 to 16 gives no passes and adds nothing.
            while (GetSampleDetails(frameId, frameSampleNumber++, out uint sampleNumber, out uint offset, out uint length))
            {
                if (currentSequence != sequence || currentSequenceStartTime == DateTime.MinValue)
                {
                    currentSequence = sequence;
                    // Frame 12 is taken to arrive 65 s after the sequence starts, and each later
                    // frame 5 s after the one before. For example, frame 14 gives ReceiveTime
                    // minus 75 s. The start time is set only by the first frame seen for a new
                    // sequence, or for the first sequence, whatever its number.
                    currentSequenceStartTime = packet.ReceiveTime.Subtract(TimeSpan.FromSeconds(frameId * 5 + 65));
                }
                // Each sequence holds 60 samples, so sequence 3, sample 12 gets id 192; this id
                // keys the hashtable and is passed as the sample's id.
                uint sequenceSampleNumber = sequence * 60 + sampleNumber;
                // frameSampleNumber has already been advanced by the loop test, hence the minus
                // one.
                Console.WriteLine(String.Format("HR {0} / {1} / {2} / {3} / {4}", packet.FrameId, frameSampleNumber - 1, sampleNumber, sequence, currentSequenceStartTime));

                HiresSample sample;
                if (_hashSamples.ContainsKey(sequenceSampleNumber))
                {
                    sample = (HiresSample)_hashSamples[sequenceSampleNumber];
                }
                else
                {
                    DateTime collectTime = CalcCollectTime(sampleNumber, currentSequenceStartTime);
                    sample = new HiresSample(sequenceSampleNumber, collectTime);
                    _hashSamples.Add(sequenceSampleNumber, sample);
                }

                // Update consumes a fragment only for an unfinished sample; the sample moves to
                // Samples on the call that completes it, so each sample is listed once.
                if (!sample.IsComplete)
                {
                    sample.Update(payload, offset, length);
                    if (sample.IsComplete)
                    {
                        _samples.Add(sample);
                    }
                }
                else
                {
                    // A fragment for an already complete sample is skipped by advancing Position,
                    // keeping later fragments aligned; if the payload is too short to hold it, the
                    // rest of the frame is abandoned.
                    if (payload.Position + length > payload.Length)
                    {
                        break;
                    }
                    payload.Position += length;
                }
                // Removing the oldest entry from both collections keeps Samples at 600 and drops
                // its hashtable entry too.
                if (_samples.Count > 600)
                {
                    _hashSamples.Remove(_samples[0].Id);
                    _samples.RemoveAt(0);
                }
                NotifyPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Samples are one second apart, so sample 30 of a sequence is dated 30 s after the
        /// sequence start.
        /// </summary>
        public DateTime CalcCollectTime(uint sampleNumber, DateTime firstOfSequenceDateTime)
        {
            return firstOfSequenceDateTime.AddSeconds(sampleNumber);
        }
    }
}
