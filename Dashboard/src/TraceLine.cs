/*
 * Parses a compact trace code into a source file name and a line number. The first character
 * selects the file name, and the remaining characters are read as a hexadecimal line number.
 */
using System;

namespace Dashboard
{
    public class TraceLine
    {
        public string FileName { get; set; }
        public long FileLine { get; set; }

        public TraceLine(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                // Null or empty input gives this placeholder name, and FileLine keeps its default
                // of 0.
                FileName = "---";
                return;
            }

            switch (raw[0])
            {
                case 'b': FileName = "bit_output.c"; break;
                case 'c': FileName = "data_collect.c"; break;
                case 'd': FileName = "dtmf_commands.c"; break;
                case 'e': FileName = "data_collect_eps.c"; break;
                case 'f': FileName = "fitter.c"; break;
                case 'i': FileName = "command_idle.c"; break;
                case 'm': FileName = "main.c"; break;
                case 'p': FileName = "pptracking.c"; break;
                case 'q': FileName = "imtq.c"; break;
                case 't': FileName = "data_collect_imtq.c"; break;
                case 'g': FileName = "image_mode.c"; break;
                case 'v': FileName = "events.c"; break;
                case 'r': FileName = "crc8.c"; break;

                // An unknown letter still gets its line number parsed below; only the name falls
                // back to the placeholder.
                default: FileName = "---------"; break;
            }

            // correct to even number of digits for hex parsing
            string hex = "";
            if (raw.Length % 2 == 0) hex = "0";
            hex += raw.Substring(1);

            UInt32 result = 0;
            // If parsing fails, for example on a one-character code, result stays 0, and PopupEdit
            // treats FileLine 0 as having no line to highlight.
            UInt32.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out result);
            FileLine = result;
        }
    }
}
