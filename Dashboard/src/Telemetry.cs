using BKSystem.IO;
using System;
using System.Collections.Generic;

namespace Dashboard
{
    /// <summary>
    /// The decoded values of one 256-byte frame, keyed by DataIndex. Byte 0 holds the satellite id
    /// (top 2 bits) and the frame id (low 6 bits), bytes 1-55 the real-time block and bytes 56-255
    /// the 200-byte payload, which the data stores decode according to the frame id.
    /// </summary>
    public class Telemetry
    {
        public enum DataIndex
        {
            nullvalue,
            // Frame header, payload and the ground-side values that Packet adds
            Payload, FrameId, SatelliteId, SequenceNumber, DecodeErrorCount, DecodeFrequency,
            DtmfCommandCount, DtmfLastCommand, DtmfCommandSuccess, DtmfCombined,
            // Real time
            DataValidAnts1, DataValidAnts2, DataValidEps, DataValidRf, DataValidPa, DataValidiMTQ, DataValidBob,
            AntTempA, AntTempB, AntDeploy1, AntDeploy2, AntDeploy3, AntDeploy4,
            InEclipse, InSafeMode, HardwareABF, SoftwareABF, DeployWait,
            AsibBusVolt3_3, AsibBusVolt5_0,
            iMTQ_mode, iMTQ_error, iMTQ_confset, iMTQ_MCUtemp, iMTQ_uptime,
            RfReceiverDoppler, RfReceiverRSSI, RfTemp, RfReceiveCurrent, RfTransmitCurrent3_3, RfTransmitCurrent5_0,
            BattVolt0, BattTemp0,
            PaForwardPower, PaReversePower, PaTemperature, PaCurrent,
            PanelVoltX, PanelCurrentX, AsibSunSensorXp, AsibSunSensorXm,
            PanelVoltY, PanelCurrentY, AsibSunSensorYp, AsibSunSensorYm,
            PanelVoltZ, PanelCurrentZ, AsibSunSensorZp, AsibSunSensorZm,
            SystemCurrentTotal, PanelCurrentTotal, EpsConvTemp1, EpsConvTemp2, EpsConvTemp3,
            RebootCount, ResetCause, ChannelCurrent5_0, LatchCount5_0, PptTrackingMode,
            // Whole orbit
            WoTempMcu, WoTempRf, WoTempPa,
            WoPanelTempXp, WoPanelTempXm, WoPanelTempYp, WoPanelTempYm, WoPanelTempZp, WoPanelTempZm,
            WoSunSensorXp, WoSunSensorXm, WoSunSensorYp, WoSunSensorYm, WoSunSensorZp, WoSunSensorZm,
            WoBatteryTemp, WoPanelCurrent, WoBatteryVoltage, WoSystemCurrent,
            // High resolution
            HrSunSensorXp, HrSunSensorXm, HrSunSensorYp, HrSunSensorYm, HrSunSensorZp, HrSunSensorZm,
            HrIMtqMagX, HrIMtqIVAX, HrIMtqCoilActive,
            HrIMtqMagY, HrIMtqIVAY, HrIMtqMagErrStartMeas,
            HrIMtqMagZ, HrIMtqIVAZ, HrIMtqMagErrRetrieveMeas,
        }

        public enum SubsystemIndex
        {
            RT_DATA_VALID, RT_ANTS, RT_DECODE, RT_SAT_MODE, RT_CCT_POWER, RT_IMTQ, RT_RF, RT_BATT, RT_PA,
            RT_X_PANEL, RT_Y_PANEL, RT_Z_PANEL, RT_EPS,
            WO_BOARD_TEMPS, WO_PANEL_TEMPS, WO_PANEL_SUN_SENSOR, WO_EPS,
            HR_PANEL_SUN_SENSOR, HR_IMTQ,
        }

        /// <summary>
        /// The frame ids: a cycle sends whole orbit frames 0-11, high resolution frames 12-16 and
        /// fitter message frames 17-23; the debug and image frames take ids of their own.
        /// </summary>
        public enum FrameEnum
        {
            WO1, WO2, WO3, WO4, WO5, WO6, WO7, WO8, WO9, WO10, WO11, WO12,
            HR1, HR2, HR3, HR4, HR5,
            FM1, FM2, FM3, FM4, FM5, FM6, FM7,
            FMDBG,
            IMAGE,
        }

        /// <summary>
        /// One field of the real-time block: its width in bits and how its raw reading becomes a
        /// value.
        /// </summary>
        internal class Field
        {
            public Field(DataIndex index, int bits, Func<long, DataIndex, TelemetryValue> create)
            {
                Index = index;
                Bits = bits;
                Create = create;
            }

            public DataIndex Index { get; private set; }
            public int Bits { get; private set; }
            public Func<long, DataIndex, TelemetryValue> Create { get; private set; }
        }

        private static readonly Func<long, DataIndex, TelemetryValue> Raw = (v, i) => new RawTelemetryValue(v, i);
        private static readonly Func<long, DataIndex, TelemetryValue> OnOff = (v, i) => new BoolOnOffTelemetryValue(v, i);
        private static readonly Func<long, DataIndex, TelemetryValue> McuTemp = (v, i) => new McuTempTelemetryValue(v, i);
        private static readonly Func<long, DataIndex, TelemetryValue> PaTemp = (v, i) => new PaTemperatureTelemetryValue10Bit(v, i);

        private static Func<long, DataIndex, TelemetryValue> Times(double multiplier)
        {
            return (v, i) => new MultiplierTelemetryValue(multiplier, v, i);
        }

        private static Func<long, DataIndex, TelemetryValue> Linear(double multiplier, double offset)
        {
            return (v, i) => new MultiplierOffsetTelemetryValue(multiplier, offset, v, i);
        }

        // The real-time block, bytes 1-55 (440 bits), in transmitted order, widths in bits:
        // sequence number 16, DTMF command count 6, last command 5, success 1; 7 data-valid flags
        // 1 each; antenna temperatures A, B 10 each, deployed 1-4 1 each; eclipse, safe mode,
        // hardware and software ABF, deploy wait 1 each; ASIB 3.3 V and 5 V buses 10 each; iMTQ
        // mode 2, error 8, config set 1, MCU temperature 12, up time 24; RF doppler 8, RSSI 8,
        // temperature, receive and two transmit currents 10 each; battery voltage and temperature
        // 10 each; PA forward and reverse power, temperature and current 10 each; for X, Y and Z
        // panel voltage, current, + and - sun sensors 10 each; EPS bus and panel currents 10 each,
        // converter temperatures 1-3 8 each, reboot count 8, reset cause 4, 5 V channel current 10,
        // 5 V latch count 5, power tracking mode 2. Times(m) gives raw × m, Linear(m, o) raw × m + o.
        internal static readonly Field[] RealTimeLayout =
        {
            new Field(DataIndex.SequenceNumber, 16, Raw),
            new Field(DataIndex.DtmfCommandCount, 6, Raw),
            new Field(DataIndex.DtmfLastCommand, 5, Raw),
            new Field(DataIndex.DtmfCommandSuccess, 1, Raw),

            new Field(DataIndex.DataValidAnts1, 1, OnOff),
            new Field(DataIndex.DataValidAnts2, 1, OnOff),
            new Field(DataIndex.DataValidEps, 1, OnOff),
            new Field(DataIndex.DataValidRf, 1, OnOff),
            new Field(DataIndex.DataValidPa, 1, OnOff),
            new Field(DataIndex.DataValidiMTQ, 1, OnOff),
            new Field(DataIndex.DataValidBob, 1, OnOff),

            new Field(DataIndex.AntTempA, 10, Linear(-0.208, 158.792)),
            new Field(DataIndex.AntTempB, 10, Linear(-0.208, 158.792)),
            new Field(DataIndex.AntDeploy1, 1, OnOff),
            new Field(DataIndex.AntDeploy2, 1, OnOff),
            new Field(DataIndex.AntDeploy3, 1, OnOff),
            new Field(DataIndex.AntDeploy4, 1, OnOff),

            new Field(DataIndex.InEclipse, 1, OnOff),
            new Field(DataIndex.InSafeMode, 1, OnOff),
            new Field(DataIndex.HardwareABF, 1, OnOff),
            new Field(DataIndex.SoftwareABF, 1, OnOff),
            new Field(DataIndex.DeployWait, 1, OnOff),

            new Field(DataIndex.AsibBusVolt3_3, 10, Times(4)),
            new Field(DataIndex.AsibBusVolt5_0, 10, Times(6)),

            new Field(DataIndex.iMTQ_mode, 2, Raw),
            new Field(DataIndex.iMTQ_error, 8, Raw),
            new Field(DataIndex.iMTQ_confset, 1, OnOff),
            new Field(DataIndex.iMTQ_MCUtemp, 12, McuTemp),
            new Field(DataIndex.iMTQ_uptime, 24, Raw),

            new Field(DataIndex.RfReceiverDoppler, 8, Linear(0.1, -12.8)),
            new Field(DataIndex.RfReceiverRSSI, 8, Linear(0.5, -150)),
            new Field(DataIndex.RfTemp, 10, Linear(-0.245, 234.58)),
            new Field(DataIndex.RfReceiveCurrent, 10, Times(0.1)),
            new Field(DataIndex.RfTransmitCurrent3_3, 10, Times(0.5)),
            new Field(DataIndex.RfTransmitCurrent5_0, 10, Times(0.5)),

            new Field(DataIndex.BattVolt0, 10, Times(8)),
            new Field(DataIndex.BattTemp0, 10, Linear(-0.208, 158.792)),

            new Field(DataIndex.PaForwardPower, 10, Times(2)),
            new Field(DataIndex.PaReversePower, 10, Times(2)),
            new Field(DataIndex.PaTemperature, 10, PaTemp),
            new Field(DataIndex.PaCurrent, 10, Times(0.5)),

            new Field(DataIndex.PanelVoltX, 10, Times(8)),
            new Field(DataIndex.PanelCurrentX, 10, Times(0.5)),
            new Field(DataIndex.AsibSunSensorXp, 10, Raw),
            new Field(DataIndex.AsibSunSensorXm, 10, Raw),
            new Field(DataIndex.PanelVoltY, 10, Times(8)),
            new Field(DataIndex.PanelCurrentY, 10, Times(0.5)),
            new Field(DataIndex.AsibSunSensorYp, 10, Raw),
            new Field(DataIndex.AsibSunSensorYm, 10, Raw),
            new Field(DataIndex.PanelVoltZ, 10, Times(8)),
            new Field(DataIndex.PanelCurrentZ, 10, Times(0.5)),
            new Field(DataIndex.AsibSunSensorZp, 10, Raw),
            new Field(DataIndex.AsibSunSensorZm, 10, Raw),

            new Field(DataIndex.SystemCurrentTotal, 10, Raw),
            new Field(DataIndex.PanelCurrentTotal, 10, Raw),
            new Field(DataIndex.EpsConvTemp1, 8, Linear(1, -40)),
            new Field(DataIndex.EpsConvTemp2, 8, Linear(1, -40)),
            new Field(DataIndex.EpsConvTemp3, 8, Linear(1, -40)),
            new Field(DataIndex.RebootCount, 8, Raw),
            new Field(DataIndex.ResetCause, 4, Raw),
            new Field(DataIndex.ChannelCurrent5_0, 10, Times(0.5)),
            new Field(DataIndex.LatchCount5_0, 5, Raw),
            new Field(DataIndex.PptTrackingMode, 2, Raw),
        };

        private const int PayloadStart = 56;
        private const int PayloadLength = 200;

        private Dictionary<DataIndex, TelemetryValue> telemetryValues = new Dictionary<DataIndex, TelemetryValue>();

        /// <summary>
        /// Decodes what raw holds: a short frame gives only the fields it covers, and an empty one
        /// gives no values at all.
        /// </summary>
        public Telemetry(byte[] raw)
        {
            if (raw == null || raw.Length == 0)
            {
                return;
            }

            BitStream bs = new BitStream();
            bs.Write(raw);
            bs.Position = 0;

            Add(new RawTelemetryValue(ReadBits(bs, 2), DataIndex.SatelliteId));
            Add(new FrameIdTelemetryValue(ReadBits(bs, 6), DataIndex.FrameId));
            foreach (Field field in RealTimeLayout)
            {
                if (bs.Position + field.Bits > bs.Length)
                {
                    break;
                }
                Add(field.Create(ReadBits(bs, field.Bits), field.Index));
            }

            if (raw.Length > PayloadStart)
            {
                BitStream payload = new BitStream();
                payload.Write(raw, PayloadStart, Math.Min(raw.Length - PayloadStart, PayloadLength));
                payload.Position = 0;
                Add(new PayloadTelemetryValue(payload, DataIndex.Payload));
            }
        }

        public Dictionary<DataIndex, TelemetryValue> TelemetryValues
        {
            get { return telemetryValues; }
        }

        /// <summary>
        /// -1 when the telemetry holds no frame id, as for an empty frame.
        /// </summary>
        public int FrameId
        {
            get { return telemetryValues.ContainsKey(DataIndex.FrameId) ? Get(DataIndex.FrameId).AsInt : -1; }
        }

        public uint SequenceNumber
        {
            get { return Get(DataIndex.SequenceNumber).AsUInt; }
        }

        /// <summary>
        /// The payload stream itself, shared with the PayloadTelemetryValue, or an empty stream
        /// when there is no payload.
        /// </summary>
        public BitStream Payload
        {
            get
            {
                PayloadTelemetryValue payload = Get(DataIndex.Payload) as PayloadTelemetryValue;
                return payload != null ? payload.AsBitStream : new BitStream();
            }
        }

        public bool IsWholeOrbit
        {
            get { return FrameId >= (int)FrameEnum.WO1 && FrameId <= (int)FrameEnum.WO12; }
        }

        public bool IsHighRes
        {
            get { return FrameId >= (int)FrameEnum.HR1 && FrameId <= (int)FrameEnum.HR5; }
        }

        public bool IsFitter
        {
            get { return FrameId >= (int)FrameEnum.FM1 && FrameId <= (int)FrameEnum.FM7; }
        }

        public bool IsDebugFitter
        {
            get { return FrameId == (int)FrameEnum.FMDBG; }
        }

        public bool IsImage
        {
            get { return FrameId == (int)FrameEnum.IMAGE; }
        }

        /// <summary>
        /// Never null: a missing value comes back as a raw 0 under the asked index.
        /// </summary>
        public TelemetryValue Get(DataIndex index)
        {
            TelemetryValue value;
            if (telemetryValues.TryGetValue(index, out value))
            {
                return value;
            }
            return new RawTelemetryValue(0, index);
        }

        /// <summary>
        /// Looks a value up by its DataIndex name; an unknown name gives a raw 0 under nullvalue.
        /// </summary>
        public TelemetryValue Get(string name)
        {
            if (name != null && Enum.IsDefined(typeof(DataIndex), name))
            {
                return Get((DataIndex)Enum.Parse(typeof(DataIndex), name));
            }
            return new RawTelemetryValue(0, DataIndex.nullvalue);
        }

        /// <summary>
        /// A value replaces any earlier one with the same index.
        /// </summary>
        public void Add(TelemetryValue value)
        {
            telemetryValues[value.dataIndex] = value;
        }

        /// <summary>
        /// Copies other's values in: all of them when overwrite is true, otherwise only those this
        /// telemetry lacks.
        /// </summary>
        public void Update(Telemetry other, bool overwrite)
        {
            foreach (KeyValuePair<DataIndex, TelemetryValue> pair in other.telemetryValues)
            {
                if (overwrite || !telemetryValues.ContainsKey(pair.Key))
                {
                    telemetryValues[pair.Key] = pair.Value;
                }
            }
        }

        private static uint ReadBits(BitStream bs, int count)
        {
            uint value;
            bs.Read(out value, 0, count);
            return value;
        }
    }
}
