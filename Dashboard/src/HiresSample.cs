/*
 * Reassembles one high-resolution sample from bit fragments spread over packets and decodes it
 * into sun sensor and magnetometer telemetry values. Update copies a fragment's bits into a
 * 132-bit buffer at its bit offset and pads the buffer. It then decodes the whole buffer again on
 * every call, replacing earlier values keyed by data index. The sample counts as complete once one
 * fragment has begun at bit 0 and one has ended at bit 132. CalcCollectTime places the sample in
 * time by stepping back one minute per id from a reference id and time.
 */
using BKSystem.IO;
using System.Collections.Generic;
using System;

namespace Dashboard
{
    public class HiresSample
    {
        private uint _sampleId; // 0-96. 96 - sampleId in the secondary header of the packet is sectionId
        private DateTime _collectTime;
        private bool _hasStartBytes = false;
        private bool _hasEndBytes = false;

        public Dictionary<Telemetry.DataIndex, TelemetryValue> TelemetryValues
        {
            get { return telemetryValues; }
            set { }
        }

        public Dictionary<Telemetry.SubsystemIndex, Subsystem>.ValueCollection Subsystems
        {
            get { return subsystems.Values; }
            set { }
        }

        /// <summary>
        /// Needs both ends seen, not every bit. A fragment at offset 0 and another ending at bit
        /// 132 make the sample complete even if bits between them never arrived and are still zero.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                if (_hasStartBytes && _hasEndBytes) 
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        BitStream _rawStream = new BitStream();

        Dictionary<Telemetry.DataIndex, TelemetryValue> telemetryValues = new Dictionary<Telemetry.DataIndex, TelemetryValue>();
        Dictionary<Telemetry.SubsystemIndex, Subsystem> subsystems = new Dictionary<Telemetry.SubsystemIndex, Subsystem>();

        public HiresSample(uint sampleId, DateTime collectTime)
        {
            _sampleId = sampleId;
            _collectTime = collectTime;
            _hasStartBytes = false;
            _hasEndBytes = false;

            // With each collect period we have one entry per subsystem
            AddSubsystem(Telemetry.SubsystemIndex.HR_PANEL_SUN_SENSOR, "HR Panel Sun Sensor", 1);
            AddSubsystem(Telemetry.SubsystemIndex.HR_IMTQ, "HR iMTQ Magnetometer", 2);
        }
 
        /// <summary>
        /// Offset and length are in bits, matching the one-bit reads below.
        /// </summary>
        public void Update(BitStream payloadStream, uint offset, uint length)
        {
            // A zero-length fragment at offset 0 does not count as the start.
            if (offset == 0 && length > 0)
            {
                _hasStartBytes = true;
            }

            // 132 bits is the full sample: six 10-bit sun sensor values (60) plus three
            // magnetometer groups of 22 + 1 + 1 bits (72).
            if (offset + length == 132)
            {
                _hasEndBytes = true;
            }

            // Zero bits fill any gap up to the offset, so a fragment can land beyond what has
            // arrived so far.
            while (_rawStream.Length < offset)
            {
                _rawStream.Write(false);
            }

            _rawStream.Position = offset;
            bool val = false;
            // Copies the fragment one bit at a time, advancing payloadStream by exactly length
            // bits.
            for (uint ii = 0; ii < length; ii++)
            {
                payloadStream.Read(out val);
                _rawStream.Write(val);
            }

            // Padding to 132 lets the decoder read a full sample from a partial buffer; fields in
            // the padded region decode as zero.
            while (_rawStream.Length < 132)
            {
                _rawStream.Write(false);
            }

            _rawStream.Position = 0;

            // Decodes on every fragment, so values are available before the sample is complete and
            // are overwritten as more bits arrive.
            Update(_rawStream);
        }

        /// <summary>
        /// With startId 200, Id 195 and a start time that is set, the collect time is 5 minutes
        /// before the start. An Id at or above startId, or a start time still at DateTime.MinValue,
        /// takes the start time unchanged.
        /// </summary>
        public void CalcCollectTime(uint startId, DateTime startDateTime)
        {
            if (startId > Id)
            {
                if (!DateTime.MinValue.Equals(startDateTime))
                {
                    _collectTime = startDateTime.AddMinutes(-(startId - Id));
                }
                else
                {
                    _collectTime = startDateTime;
                }
            }
            else
            {
                _collectTime = startDateTime;
            }
        }

        public uint Id
        {
            get { return _sampleId; }
            set { }
        }
        public DateTime CollectTime
        {
            get { return _collectTime; }
            set { _collectTime = value; }
        }

        /// <summary>
        /// Reads fields in transmitted order from bit 0. The order of these calls is the bit
        /// layout, so inserting or moving one shifts every later field.
        /// </summary>
        private void Update(BitStream rawStream)
        {

            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.HrSunSensorXp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.HrSunSensorXm));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.HrSunSensorYp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.HrSunSensorYm));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.HrSunSensorZp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.HrSunSensorZm));

            // iMTQ
            Add(new MultiplierTelemetryValue(4, Get22bitsAsIntAndSignExtend(rawStream), Telemetry.DataIndex.HrIMtqMagX));
            Add(new RawTelemetryValue(Get1bitsAsInt(rawStream), Telemetry.DataIndex.HrIMtqIVAX));
            Add(new RawTelemetryValue(Get1bitsAsInt(rawStream), Telemetry.DataIndex.HrIMtqCoilActive));

            // Each axis is a signed 22-bit reading passed with a multiplier of 4, followed by two
            // single-bit flags.
            Add(new MultiplierTelemetryValue(4, Get22bitsAsIntAndSignExtend(rawStream), Telemetry.DataIndex.HrIMtqMagY));
            Add(new RawTelemetryValue(Get1bitsAsInt(rawStream), Telemetry.DataIndex.HrIMtqIVAY));
            Add(new RawTelemetryValue(Get1bitsAsInt(rawStream), Telemetry.DataIndex.HrIMtqMagErrStartMeas));

            Add(new MultiplierTelemetryValue(4, Get22bitsAsIntAndSignExtend(rawStream), Telemetry.DataIndex.HrIMtqMagZ));
            Add(new RawTelemetryValue(Get1bitsAsInt(rawStream), Telemetry.DataIndex.HrIMtqIVAZ));
            Add(new RawTelemetryValue(Get1bitsAsInt(rawStream), Telemetry.DataIndex.HrIMtqMagErrRetrieveMeas));

            Console.WriteLine("HR ID={0} time={1}  sun sensor xp={2}", _sampleId, _collectTime.ToString(), telemetryValues[Telemetry.DataIndex.HrSunSensorXp].AsRawString);
        }

        private void AddSubsystem(Telemetry.SubsystemIndex subsystemIndex, string description, int order)
        {
            subsystems[subsystemIndex] = new Subsystem(subsystemIndex, description, order);
        }

        /// <summary>
        /// Add a telemetry value to the appropriate subsystem
        /// </summary>
        /// <param name="tv"></param>
        public void Add(TelemetryValue tv)
        {
            // Replaces any earlier value for the same data index, so repeated decodes keep one
            // entry per field.
            telemetryValues[tv.dataIndex] = tv;
        }

        /// <summary>
        /// Returns a single bit as 0 or 1.
        /// </summary>
        private int Get1bitsAsInt(BitStream bs)
        {
            int val;
            bs.Read(out val, 0, 1);

            return val;
        }

        private int Get10bitsAsUInt(BitStream bs)
        {
            int val;
            bs.Read(out val, 0, 10);
            return val;
        }

        /// <summary>
        /// Get 22 bit integer with a sign extend for negative numbers
        /// </summary>
        /// <param name="bs"></param>
        /// <returns></returns>
        private int Get22bitsAsIntAndSignExtend(BitStream bs)
        {
            uint val;
            bs.Read(out val, 0, 22);

            // If the MSB is set (negative) then sign extend
            if ((val & 0x00200000) == 0x00200000)
            {
                // Bit 21 is the sign; setting the top 10 bits makes a 32-bit negative. For
                // example, raw 0x3FFFFF becomes 0xFFFFFFFF, which is -1, and 0x200000 becomes
                // -2097152.
                val |= 0xFFC00000;
            }
            return (int) val;
        }
    }
}
