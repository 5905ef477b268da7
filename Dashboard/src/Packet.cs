/*
 * Wraps one received frame: it keeps the raw bytes and receive time, builds a Telemetry from the
 * bytes, and exposes values from it as bindable properties. Update(byte[], ...) parses a new frame
 * and, for non-empty input, adds the decoder's error count and frequency as extra telemetry
 * entries. Update(Packet) merges another packet's telemetry into this one and takes over that
 * packet's time, frame id and bytes. Both raise PropertyChanged with an empty name, which tells
 * bindings that every property may have changed. HexDump and AsHex render the raw bytes as text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Net.Sockets;

namespace Dashboard
{
    public class Packet : INotifyPropertyChanged
    {
        public Packet(byte[] raw, float frequency, int errorCount, DateTime receiveTime)
        {
            Update(raw, frequency, errorCount, receiveTime);
        }

        /// <summary>
        /// The telemetry is merged with the flag true instead of being replaced, so this packet
        /// keeps its own Telemetry object while Raw switches to the other packet's bytes.
        /// </summary>
        public void Update(Packet updatePacket)
        {
            this.telemetry.Update(updatePacket.Telemetry, true);
            this.receiveTime = updatePacket.ReceiveTime;
            this.frameId = updatePacket.FrameId;
            this.raw = updatePacket.Raw;

            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Uses the same merge call as Update(Packet) but with the flag false; it changes no other
        /// field and raises no notification.
        /// </summary>
        public void AddMissingTelemetry(Packet srcPacket)
        {
            this.telemetry.Update(srcPacket.telemetry, false);
        }

        public void Update(byte[] raw, float frequency, int errorCount, DateTime receiveTime)
        {
            this.raw = raw;
            this.receiveTime = receiveTime;
            // A new Telemetry replaces the old one, so any values merged in earlier are dropped;
            // frameId is then read from the freshly parsed telemetry.
            this.telemetry = new Telemetry(raw);
            this.frameId = telemetry.FrameId;

            // Empty input gets no decoder entries. Convert.ToInt32 rounds the frequency to the
            // nearest whole number, with ties going to even, so 1200.6 is stored as 1201.
            if (raw.Length > 0)
            {
                telemetry.Add(new RawTelemetryValue(errorCount, Telemetry.DataIndex.DecodeErrorCount));
                telemetry.Add(new RawTelemetryValue(Convert.ToInt32(frequency), Telemetry.DataIndex.DecodeFrequency));
            }

            NotifyPropertyChanged(string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public string FrameName
        {
            get
            {
                return this.Telemetry.Get(Telemetry.DataIndex.FrameId).AsString;
            }
        }

        public string SatelliteName
        {
            get
            {
                return this.Telemetry.Get(Telemetry.DataIndex.SatelliteId).AsString;
            }
        }

        public int SatelliteId
        {
            get
            {
                return this.Telemetry.Get(Telemetry.DataIndex.SatelliteId).AsInt;
            }
        }

        public string ReceivedCommands
        {
            get
            {
                // Combines the command success, last command and command count values into a
                // single CommandCountTelemetryValue and returns its text form.
                return new CommandCountTelemetryValue(Telemetry.Get(Telemetry.DataIndex.DtmfCommandSuccess).AsUInt,
                    Telemetry.Get(Telemetry.DataIndex.DtmfLastCommand).AsUInt,
                    Telemetry.Get(Telemetry.DataIndex.DtmfCommandCount).AsRaw, Telemetry.DataIndex.DtmfCombined).AsString;
            }
        }

        public DateTime ReceiveTime
        {
            get
            {
                return this.receiveTime;
            }
        }
        public int FrameId
        {
            get
            {
                return this.frameId;
            }
        }

        public bool IsWholeOrbit
        {
            get
            {
                return this.Telemetry.IsWholeOrbit;
            }
        }

        public bool IsHighRes
        {
            get
            {
                return this.Telemetry.IsHighRes;
            }
        }

        public bool IsFitter
        {
            get
            {
                return this.Telemetry.IsFitter;
            }
        }

        public bool IsDebugFitter
        {
            get
            {
                return this.Telemetry.IsDebugFitter;
            }
        }

        public bool IsImage
        {
            get
            {
                return this.Telemetry.IsImage;
            }
        }


        public byte[] Raw
        {
            get
            {
                return this.raw;
            }
        }

        public Telemetry Telemetry
        {
            get
            {
                return this.telemetry;
            }
        }

        /// <summary>
        /// Each row shows the offset, then sixteen bytes in hex, with blanks for a short last row
        /// so the text column lines up, and then the same bytes as printable ASCII from 32 to 126,
        /// with other bytes shown as dots. Offsets use at least two hex digits, so the row at byte
        /// 16 starts with "10: " and the row at byte 256 starts with "100: ".
        /// </summary>
        public string HexDump
        {
            get
            {
                StringBuilder hex = new StringBuilder();
                for (int i = 0; i < raw.Length; i += 16)
                {
                    hex.AppendFormat("{0:X2}: ", i);
                    int j;
                    for (j = 0; j < 16; j++)
                    {
                        if (i + j < raw.Length)
                        {
                            hex.AppendFormat("{0:X2} ", raw[i + j]);
                        }
                        else
                        {
                            hex.Append("   ");
                        }
                    }
                    // Unlike the hex column, this column stops at the end of the data without
                    // padding.
                    for (j = 0; j < 16 && i + j < raw.Length; j++)
                    {
                        if (raw[i + j] > 31 && raw[i + j] < 127)
                        {
                            hex.AppendFormat("{0}", ASCIIEncoding.ASCII.GetString(raw, i + j, 1));
                        }
                        else
                        {
                            hex.Append(".");
                        }
                    }
                    hex.Append("\r\n");
                }

                return hex.ToString();
            }
        }


        private Telemetry telemetry;
        private byte[] raw;
        private int frameId;
        private DateTime receiveTime;
        Boolean _isArchived = false;
        public bool IsArchived
        {
            get { return _isArchived; }
            set { _isArchived = value; }
        }

        /// <summary>
        /// Every byte becomes two uppercase hex digits followed by a space, so the bytes 0x0A and
        /// 0xFF give "0A FF " with a trailing space.
        /// </summary>
        public string AsHex
        {
            get
            {
                StringBuilder ret = new StringBuilder();
                for (int i = 0; i < raw.Length; ++i)
                {
                    ret.AppendFormat("{0:X2} ", raw[i]);
                }
                return ret.ToString();
            }
        }
    }
}
