/*
 * Holds one whole-orbit sample and decodes its 25-byte record into board, panel, sun sensor and
 * power telemetry values, grouped under four subsystems. Update copies the record from a byte
 * offset in the packet payload into a private buffer. It then decodes the buffer field by field in
 * transmitted order, replacing earlier values by data index. Any Update call marks the sample
 * complete. CalcCollectTime places the sample one minute per id step before a reference id and
 * time.
 */
using BKSystem.IO;
using System.Collections.Generic;
using System;

namespace Dashboard
{
    public class WholeOrbitSample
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
        /// Both flags are set together by Update, so this is false only before the first Update.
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

        /// <summary>
        /// Reused across Update calls; each call writes from position 0 and rewinds before
        /// decoding.
        /// </summary>
        BitStream _rawStream = new BitStream();

        /// <summary>
        /// One entry per decoded field, exposed through TelemetryValues.
        /// </summary>
        Dictionary<Telemetry.DataIndex, TelemetryValue> telemetryValues = new Dictionary<Telemetry.DataIndex, TelemetryValue>();
        /// <summary>
        /// Holds the four subsystems created in the constructor, exposed through their values.
        /// </summary>
        Dictionary<Telemetry.SubsystemIndex, Subsystem> subsystems = new Dictionary<Telemetry.SubsystemIndex, Subsystem>();

        public WholeOrbitSample(uint sampleId, DateTime collectTime)
        {
            _sampleId = sampleId;
            _collectTime = collectTime;
            _hasStartBytes = false;
            _hasEndBytes = false;

            // With each collect period we have one entry per subsystem
            AddSubsystem(Telemetry.SubsystemIndex.WO_BOARD_TEMPS, "WO Board Temperature", 1);
            AddSubsystem(Telemetry.SubsystemIndex.WO_PANEL_TEMPS, "WO Panel Temperature", 2);
            AddSubsystem(Telemetry.SubsystemIndex.WO_PANEL_SUN_SENSOR, "WO Panel Sun Sensor", 3);
            AddSubsystem(Telemetry.SubsystemIndex.WO_EPS, "WO Power Supply", 4);
        }
 
        /// <summary>
        /// Unlike the hi-res sample, offset and length here are in bytes and the record arrives in
        /// one piece.
        /// </summary>
        public void Update(BitStream payloadStream, uint offset, uint length)
        {
            _hasStartBytes = true;
            _hasEndBytes = true;

            // Sets the bit position from the byte offset, so reading starts at the slot wherever
            // the stream was left: offset 75 gives bit 600.
            payloadStream.Position = offset * 8;
            // Each call overwrites the buffer from its start.
            _rawStream.Position = 0;
            for (uint byteIndex = 0; byteIndex < length; byteIndex++)
            {
                _rawStream.WriteByte((byte)payloadStream.ReadByte());
            }

            _rawStream.Position = 0;

            Update(_rawStream);
        }

        /// <summary>
        /// Ids step one minute apart: startId 116 and Id 31 with a set start time give 85 minutes
        /// earlier. Otherwise the start time is used unchanged.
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
        /// Field order is the record layout and adds up to 200 bits, the 25 bytes Update copies.
        /// These are three 12-bit board values (36), six 10-bit panel temperatures (60), six 10-bit
        /// sun sensor values (60) and 8 + 10 + 14 + 12 power bits (44).
        /// </summary>
        private void Update(BitStream rawStream)
        {
            // Board temperatures
            Add(new McuTempTelemetryValue(Get12bitsAsUInt(rawStream), Telemetry.DataIndex.WoTempMcu));
            // Only the low 10 of the 12 bits are kept for the RF and PA temperatures, so 0xFFF
            // becomes 0x3FF (1023).
            Add(new MultiplierOffsetTelemetryValue(-0.245, 234.58, Get12bitsAsUInt(rawStream) & 0x3ff, Telemetry.DataIndex.WoTempRf));
            Add(new PaTemperatureTelemetryValue10Bit(Get12bitsAsUInt(rawStream) & 0x3ff, Telemetry.DataIndex.WoTempPa));

            // Panel temperatures
            Add(new MultiplierOffsetTelemetryValue(-0.208, 158.792, Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelTempXp));
            // All six panels share the same multiplier and offset constants.
            Add(new MultiplierOffsetTelemetryValue(-0.208, 158.792, Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelTempXm));
            Add(new MultiplierOffsetTelemetryValue(-0.208, 158.792, Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelTempYp));
            Add(new MultiplierOffsetTelemetryValue(-0.208, 158.792, Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelTempYm));
            Add(new MultiplierOffsetTelemetryValue(-0.208, 158.792, Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelTempZp));
            Add(new MultiplierOffsetTelemetryValue(-0.208, 158.792, Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelTempZm));

            // Sun sensors
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoSunSensorXp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoSunSensorXm));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoSunSensorYp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoSunSensorYm));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoSunSensorZp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoSunSensorZm));

            // Power supply
            Add(new RawTelemetryValue(Get8bitsAsInt(rawStream), Telemetry.DataIndex.WoBatteryTemp));
            Add(new RawTelemetryValue(Get10bitsAsUInt(rawStream), Telemetry.DataIndex.WoPanelCurrent));
            Add(new RawTelemetryValue(Get14bitsAsInt(rawStream), Telemetry.DataIndex.WoBatteryVoltage));
            Add(new RawTelemetryValue(Get12bitsAsInt(rawStream), Telemetry.DataIndex.WoSystemCurrent));

            // Looks up the MCU temperature added above, so the entry exists whenever the decode
            // reaches here.
            Console.WriteLine("WO ID={0} time={1}  mcu temp={2}", _sampleId, _collectTime.ToString(), telemetryValues[Telemetry.DataIndex.WoTempMcu].AsRawString);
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
            // Keyed by data index, so each new decode replaces the previous values rather than
            // adding to them.
            telemetryValues[tv.dataIndex] = tv;
        }

        /// <summary>
        /// Reads the next 8 bits into an sbyte, the type used for battery temperature.
        /// </summary>
        private sbyte Get8bitsAsInt(BitStream bs)
        {
            sbyte val;
            bs.Read(out val, 0, 8);
            return val;
        }

        private uint Get10bitsAsUInt(BitStream bs)
        {
            uint val;
            bs.Read(out val, 0, 10);
            return val;
        }

        /// <summary>
        /// Same width as Get12bitsAsUInt but read into an int; used for system current.
        /// </summary>
        private int Get12bitsAsInt(BitStream bs)
        {
            int val;
            bs.Read(out val, 0, 12);
            return val;
        }

        private uint Get12bitsAsUInt(BitStream bs)
        {
            uint val;
            bs.Read(out val, 0, 12);
            return val;
        }

        /// <summary>
        /// Used for the 14-bit battery voltage field.
        /// </summary>
        private int Get14bitsAsInt(BitStream bs)
        {
            int val;
            bs.Read(out val, 0, 14);
            return val;
        }
    }
}
