using BKSystem.IO;
using System;
using System.Globalization;

namespace Dashboard
{
    /// <summary>
    /// One decoded reading: the raw number taken from the frame and the value it stands for.
    /// </summary>
    public abstract class TelemetryValue
    {
        protected TelemetryValue(long raw, Telemetry.DataIndex dataIndex)
        {
            AsRaw = raw;
            this.dataIndex = dataIndex;
        }

        public Telemetry.DataIndex dataIndex { get; private set; }

        public long AsRaw { get; private set; }

        public int AsInt
        {
            get { return (int)AsRaw; }
        }

        public uint AsUInt
        {
            get { return (uint)AsRaw; }
        }

        /// <summary>
        /// The reading in its display units; the raw number for kinds that do not convert.
        /// </summary>
        public virtual double AsDouble
        {
            get { return AsRaw; }
        }

        /// <summary>
        /// The converted value for display, with at most two decimals.
        /// </summary>
        public virtual string AsString
        {
            get { return AsDouble.ToString("0.##", CultureInfo.InvariantCulture); }
        }

        public string AsRawString
        {
            get { return AsRaw.ToString(CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// A reading shown as it was sent: counts, codes and raw sensor values.
    /// </summary>
    public class RawTelemetryValue : TelemetryValue
    {
        public RawTelemetryValue(long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
        }
    }

    /// <summary>
    /// A flag shown as "On" for any non-zero reading and "Off" for zero.
    /// </summary>
    public class BoolOnOffTelemetryValue : TelemetryValue
    {
        public BoolOnOffTelemetryValue(long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
        }

        public override string AsString
        {
            get { return AsRaw != 0 ? "On" : "Off"; }
        }
    }

    /// <summary>
    /// Value = raw × multiplier.
    /// </summary>
    public class MultiplierTelemetryValue : TelemetryValue
    {
        private readonly double multiplier;

        public MultiplierTelemetryValue(double multiplier, long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
            this.multiplier = multiplier;
        }

        public override double AsDouble
        {
            get { return AsRaw * multiplier; }
        }
    }

    /// <summary>
    /// Value = raw × multiplier + offset.
    /// </summary>
    public class MultiplierOffsetTelemetryValue : TelemetryValue
    {
        private readonly double multiplier;
        private readonly double offset;

        public MultiplierOffsetTelemetryValue(double multiplier, double offset, long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
            this.multiplier = multiplier;
            this.offset = offset;
        }

        public override double AsDouble
        {
            get { return AsRaw * multiplier + offset; }
        }
    }

    /// <summary>
    /// A microcontroller temperature sensor, read as a 12-bit number of tenths of a kelvin:
    /// °C = raw × 0.1 − 273.15, so 2981 reads 24.95 °C.
    /// </summary>
    public class McuTempTelemetryValue : TelemetryValue
    {
        public McuTempTelemetryValue(long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
        }

        public override double AsDouble
        {
            get { return AsRaw * 0.1 - 273.15; }
        }
    }

    /// <summary>
    /// The PA temperature sensor (10 mV per °C, 500 mV at 0 °C) read by a 10-bit converter with a
    /// 3.3 V reference: °C = raw × 330 / 1023 − 50, so 310 reads 50 °C.
    /// </summary>
    public class PaTemperatureTelemetryValue10Bit : TelemetryValue
    {
        public PaTemperatureTelemetryValue10Bit(long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
        }

        public override double AsDouble
        {
            get { return AsRaw * 330.0 / 1023.0 - 50.0; }
        }
    }

    /// <summary>
    /// The DTMF command count with the last command and whether it succeeded, shown as
    /// "count, last command, success". The raw value is the count.
    /// </summary>
    public class CommandCountTelemetryValue : TelemetryValue
    {
        private readonly long success;
        private readonly long lastCommand;

        public CommandCountTelemetryValue(long success, long lastCommand, long count, Telemetry.DataIndex dataIndex)
            : base(count, dataIndex)
        {
            this.success = success;
            this.lastCommand = lastCommand;
        }

        public override string AsString
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", AsRaw, lastCommand, success); }
        }
    }

    /// <summary>
    /// The frame id, shown as its FrameEnum name, or as the number for an id that has none.
    /// </summary>
    public class FrameIdTelemetryValue : TelemetryValue
    {
        public FrameIdTelemetryValue(long value, Telemetry.DataIndex dataIndex)
            : base(value, dataIndex)
        {
        }

        public override string AsString
        {
            get { return Enum.IsDefined(typeof(Telemetry.FrameEnum), AsInt) ? ((Telemetry.FrameEnum)AsInt).ToString() : AsRawString; }
        }
    }

    /// <summary>
    /// The frame payload as a bit stream; the raw value is its length in bytes.
    /// </summary>
    public class PayloadTelemetryValue : TelemetryValue
    {
        public PayloadTelemetryValue(BitStream payload, Telemetry.DataIndex dataIndex)
            : base(payload.Length / 8, dataIndex)
        {
            AsBitStream = payload;
        }

        public BitStream AsBitStream { get; private set; }
    }
}
