/*
 * Decodes FITTER payloads from incoming telemetry packets into text messages and keeps them in an
 * observable list for data binding. Add maps the packet's frame to a packet number, copies 200
 * payload bytes and passes them with the sequence number to the Fitter constructor. That
 * constructor produces a printable message, an optional language and flow direction, and debug
 * data when the first byte is 0xff. The debug data of the latest debug packet replaces
 * DebugFitter. Add and Clear change the list and the debug data under a lock on the list, then
 * raise PropertyChanged with an empty name so bound views refresh every property.
 */
using BKSystem.IO;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;

namespace Dashboard
{
    public class FitterDataStore : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every decoded message in arrival order. It is also the lock object for Add and Clear, so
        /// changes to it and to debugFitter happen together.
        /// </summary>
        private ObservableCollection<Fitter> packets = new ObservableCollection<Fitter>();
        /// <summary>
        /// Debug data from the latest debug packet, or an empty FitterDebug before one arrives and
        /// after Clear.
        /// </summary>
        private FitterDebug debugFitter = new FitterDebug();


        public ObservableCollection<Fitter> Packets
        {
            get { return packets; }
            set { }
        }
        public FitterDebug DebugFitter
        {
            get { return debugFitter; }
            set { }
        }

        public FitterDataStore()
        {

        }


        /// <summary>
        /// Raises PropertyChanged only when something has subscribed; the store passes an empty
        /// name, which WPF binding treats as every property having changed.
        /// </summary>
        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Parses the FITTER data packets into a collection
        /// </summary>
        /// <param name="packet"></param>
        internal void Add(Packet packet)
        {
            // The payload is decoded from its start, so the position is reset in case the stream
            // was read before.
            BitStream payloadStream = ((PayloadTelemetryValue)packet.Telemetry.Get(Telemetry.DataIndex.Payload)).AsBitStream;
            payloadStream.Position = 0;

            byte[] rawBytes = new byte[200];
            // Stays -1 for any frame not listed below; FM1 to FM7 give 1 to 7 and the debug frame
            // gives 0, which feeds Fitter's receive time and PacketName.
            int packetNumber = -1;
            var frameId = (Telemetry.FrameEnum)packet.FrameId;
            switch (frameId)
            {
                case Telemetry.FrameEnum.FM1: packetNumber = 1; break;
                case Telemetry.FrameEnum.FM2: packetNumber = 2; break;
                case Telemetry.FrameEnum.FM3: packetNumber = 3; break;
                case Telemetry.FrameEnum.FM4: packetNumber = 4; break;
                case Telemetry.FrameEnum.FM5: packetNumber = 5; break;
                case Telemetry.FrameEnum.FM6: packetNumber = 6; break;
                case Telemetry.FrameEnum.FM7: packetNumber = 7; break;
                case Telemetry.FrameEnum.FMDBG: packetNumber = 0; break;
            }
            // The buffer is always 200 bytes long and Fitter decodes all of it.
            payloadStream.Read(rawBytes, 0, 200);

            lock (packets)
            {
                // The sequence number comes from the packet's telemetry, not from the payload
                // bytes.
                Fitter newData = new Fitter(rawBytes, packet.Telemetry.Get(Telemetry.DataIndex.SequenceNumber).AsInt, packetNumber);
                packets.Add(newData);
                // Only packets whose first byte is 0xff are debug packets; their parsed data
                // replaces DebugFitter.
                if (newData.IsDebug)
                {
                    debugFitter = newData.Debug;
                }
            }
            // Raised after the lock is released, so handlers run without it held.
            NotifyPropertyChanged(String.Empty);
        }

        internal void Clear()
        {
            lock (packets)
            {
                packets.Clear();
                // A fresh empty FitterDebug rather than null, so bindings to DebugFitter still
                // have an object to read.
                debugFitter = new FitterDebug();
            }
            NotifyPropertyChanged(String.Empty);
        }



    }

    /// <summary>
    /// Fitter class contains all the variables from the FITTER payload
    /// </summary>
    public class Fitter
    {
        private int sequenceNumber;
        private int packetNumber;
        private DateTime receiveTime;
        private bool isDebug;

        public bool IsDebug
        {
            get { return isDebug; }
        }

        FitterDebug debug = new FitterDebug();

        /// <summary>
        /// These defaults stay in place when the message carries no recognized culture tag.
        /// </summary>
        private System.Windows.Markup.XmlLanguage _language = System.Windows.Markup.XmlLanguage.GetLanguage("en-GB");

        private string _flowDirection = "LeftToRight";


        /// <summary>
        /// Builds the message as printable ASCII first. If the text opens with a culture tag such
        /// as ar-SA followed by a space, the message is replaced by the bytes after the tag decoded
        /// in that culture's ANSI code page, and Language and FlowDirection are set.
        /// </summary>
        public Fitter(byte[] rawBytes, int sequenceNumber, int packetNumber)
        {
            // Back-dates the receive time by 20 minus the packet number seconds: FM1 is 19 s
            // before now, FM7 13 s, the debug frame 20 s and an unmapped frame (-1) 21 s.
            receiveTime = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(20 - packetNumber));
            this.sequenceNumber = sequenceNumber;
            this.packetNumber = packetNumber;
            StringBuilder builder = new StringBuilder();
            for(int rawIndex=0; rawIndex<rawBytes.Length; rawIndex++)
            {
                // Bytes 32 to 126 are printable ASCII and kept; every other byte becomes a space,
                // so the message has one character per input byte.
                if ((rawBytes[rawIndex] > 31) && (rawBytes[rawIndex] < 127))
                {
                    builder.AppendFormat("{0}", System.Text.Encoding.ASCII.GetString(rawBytes, rawIndex, 1));
                }
                else
                {
                    builder.Append(" ");
                }
            }

            _message = builder.ToString();

            // A leading 0xff marks a debug packet; that byte is not printable, so the message
            // starts with a space and the language tag step below is skipped for it.
            if (rawBytes[0] == 0xff)
            {
                debug = new FitterDebug();
                debug.Initialise(rawBytes);
                isDebug = true;
            }

            // The tag is looked for only in the first 16 characters.
            string languageTag = _message.Substring(0, Math.Min(_message.Length, 16));

            var index = languageTag.IndexOf(" ");
            // Requires a space after at least one character. No space in the first 16 gives -1 and
            // a leading space gives 0, and both leave the defaults.
            if(index> 0)
            {
                // Counts the tag and its space: for "ar-SA text" the space is at 5, so decoding
                // starts at byte 6.
                var length = index + 1;
                languageTag = languageTag.Substring(0, index);
                // Text without a hyphen is not treated as a culture tag.
                if (languageTag.Contains("-"))
                {
                    try
                    {
                        var lang = System.Globalization.CultureInfo.GetCultureInfo(languageTag);
                        if (lang.TextInfo.IsRightToLeft)
                        {
                            _flowDirection = "RightToLeft";
                        }
                        _language = System.Windows.Markup.XmlLanguage.GetLanguage(lang.IetfLanguageTag);
                        int lengthToCopy = rawBytes.Length - length;
                        byte[] dest = new byte[lengthToCopy];
                        Array.Copy(rawBytes, length, dest, 0, lengthToCopy);
                        // The whole rest of the 200-byte buffer is decoded, including bytes that
                        // became spaces in the ASCII version.
                        _message = System.Text.Encoding.GetEncoding(lang.TextInfo.ANSICodePage).GetString(dest);
                    }
                    catch (System.Globalization.CultureNotFoundException)
                    {
                        //no matter
                    }
                }
            }



        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
        }

        public int SequenceNumber
        {
            get { return sequenceNumber; }
            set { }
        }

        public System.Windows.Markup.XmlLanguage Language
        {
            get
            {
                return _language;
            }
        }

        public string FlowDirection
        {
            get
            {
                return _flowDirection;
            }
        }



        public int PacketNumber
        {
            get { return packetNumber; }
            set { }
        }

        public string PacketName
        {
            // Built from the number, so the debug frame shows FM0 and an unmapped frame FM-1.
            get { return "FM" + packetNumber.ToString(); }
            set { }
        }

        public DateTime ReceiveTime
        {
            get { return receiveTime; }
        }

        public FitterDebug Debug
        {
            get { return debug; }
            set { }
        }
    }


}
