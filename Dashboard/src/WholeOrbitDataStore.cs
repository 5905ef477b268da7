/*
 * Collects whole-orbit samples from frame packets, rebuilding each one from its 25-byte slot and
 * keeping the newest 120 in an observable list. For each packet, Add walks up to eight slots and
 * turns each into an absolute sample id from the sequence number. It finds or creates the matching
 * WholeOrbitSample through a hashtable keyed by that id and feeds it the slot's bytes. A sample
 * enters the list when it becomes complete, and its collect time is counted back one minute per id
 * from a start id and receive time. Live packets always move that start point; recorded packets
 * set it only while it is unset.
 */
using BKSystem.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dashboard
{
    public class WholeOrbitDataStore : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private uint startId;
        private DateTime startDateTime = DateTime.MinValue;
        /// <summary>
        /// Decoded once from a zero-length payload in the constructor and exposed as
        /// ReferenceSample.
        /// </summary>
        WholeOrbitSample reference = new WholeOrbitSample(0, DateTime.MinValue);

        public WholeOrbitSample ReferenceSample
        {
            get { return reference; }
            set { }
        }


        /// <summary>
        /// The last sample added to the list, or a new empty sample with id 0 stamped now when the
        /// list is empty.
        /// </summary>
        public WholeOrbitSample CurrentSample
        {
            get
            {
                if (Samples.Count > 0)
                {
                    return Samples[Samples.Count - 1];
                }
                else
                {
                    return new WholeOrbitSample(0, DateTime.UtcNow);
                }
            }
            set { }
        }


        private ObservableCollection<WholeOrbitSample> _samples = new ObservableCollection<WholeOrbitSample>();
        /// <summary>
        /// Maps absolute sample id to its sample, including ones not yet in the list, so later
        /// slots for the same id find it.
        /// </summary>
        private System.Collections.Hashtable _hashSamples = new System.Collections.Hashtable();
        

        public ObservableCollection<WholeOrbitSample> Samples
        {
            get { return _samples; }
            set { }
        }

        public WholeOrbitDataStore()
        {
            reference.Update(new BitStream(), 0, 0);
        }

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Resets the start time to unset, so the next packet, live or recorded, sets a new start
        /// point.
        /// </summary>
        public void Clear()
        {
            Samples.Clear();
            _hashSamples.Clear();
            startDateTime = DateTime.MinValue;
            NotifyPropertyChanged(String.Empty);
        }

        private bool IsOldStartDateTime()
        {
            // True when the start time is more than 20 minutes before the local clock.
            return (startDateTime < DateTime.Now.AddMinutes(-20));
        }

        /// <summary>
        /// Recomputes every listed sample's collect time from the current start id and time.
        /// </summary>
        private void UpdateAllTimes()
        {
            foreach (WholeOrbitSample sample in Samples)
            {
                sample.CalcCollectTime(startId, startDateTime);
            }
        }

        public void Add(Packet packet, bool fromRecording)
        {
            BitStream payloadStream = packet.Telemetry.Payload;
            payloadStream.Position = 0;
            var sequenceNumber = packet.Telemetry.SequenceNumber;

            if (!fromRecording || (DateTime.MinValue.Equals(startDateTime)))
            {
                startDateTime = packet.ReceiveTime;
                // Sequence 10 gives start id 116. The ids in that packet range from 20 to 115, so
                // each lies 1 to 96 minutes before its receive time.
                startId = sequenceNumber * 2 + 96;
            }  

            uint sampleId, offset, length;

            int frameSampleNumber = 0;
            while (GetSampleDetails(packet.FrameId, frameSampleNumber++, out sampleId, out offset, out length))
            {
                Console.WriteLine(string.Format("WOD {0} / {1} / {2} / {3}", packet.FrameId, frameSampleNumber-1, sampleId, sequenceNumber));
                // Equals sequence*2 + frameId*8 + slot: sequence 10, frame 1, slot 3 gives
                // sampleId 85 and id 31.
                var actualSampleId = sequenceNumber * 2 + 96 - sampleId;
                WholeOrbitSample sample;
                if (_hashSamples.ContainsKey(actualSampleId))
                {
                    sample = (WholeOrbitSample)_hashSamples[actualSampleId];
                }
                else
                {
                    DateTime newCollectTime = CalcCollectTime(actualSampleId, startId, startDateTime);
                    sample = new WholeOrbitSample(actualSampleId, newCollectTime);
                    _hashSamples.Add(actualSampleId, sample);

                }

                // A sample that is already complete is not decoded again; the stream is advanced
                // past its slot's bytes instead.
                if (!sample.IsComplete)
                {
                    sample.Update(payloadStream, offset, length);

                    // WholeOrbitSample.Update marks a sample complete on any call, so each new
                    // sample joins the list after its first slot.
                    if (sample.IsComplete)
                    {
                        _samples.Add(sample);
                    }
                }
                else
                {
                    payloadStream.Position += (long)length * 8;
                }

                // Past 120 samples, the oldest listed one is dropped from both the list and the
                // hashtable.
                if (_samples.Count > 120)
                {
                    _hashSamples.Remove(_samples[0].Id);
                    _samples.RemoveAt(0);
                }
                NotifyPropertyChanged(String.Empty);
            }
        }

        /// <summary>
        /// Takes in the DPU frame info and the index of the sample within the frame (ordered as
        /// they are transmitted in the frame) and returns the corresponding sampleId, offset and length
        /// </summary>
        private static bool GetSampleDetails(int frameId, int frameSampleNumber, out uint sampleNumber, out uint offset, out uint length)
        {
            offset = 0;
            length = 0;
            sampleNumber = 0;
            // Valid frames are 0 to 11 with slots 0 to 7; anything else ends the caller's loop.
            if ((frameId < 0) || (frameId > 11) || (frameSampleNumber < 0) || (frameSampleNumber > 7))
            {
                return false;
            }

            // Frame 0 slot 0 gives 96 and frame 11 slot 7 gives 1. Each slot is 25 bytes, so slot
            // 3 starts at byte 75.
            sampleNumber = (UInt32) (96 - frameId * 8 - frameSampleNumber);
            offset = (uint)frameSampleNumber * 25;
            length = 25;
            // Length is 25 here, so every in-range input returns true.
            if ((sampleNumber != 0) || (offset != 0) || (length != 0))
            {
                return true;
            }
            return false;
        }

        public DateTime CalcCollectTime(uint sampleId, uint startId, DateTime startDateTime)
        {
            // Minutes before the start time equal the id distance: startId 116 and sampleId 31
            // give 85 minutes earlier.
            Int64 distance = (Int64)startId - sampleId;
            return startDateTime.AddMinutes(-distance);
        }
    }
}
