/*
 * Writes each byte array it is given to a per-run log file as one line of uppercase hex digit
 * pairs, flushing after every line.
 */
using System;
using System.IO;
using System.Text;

namespace Dashboard
{
    public static class BinaryLog
    {
        /// <summary>
        /// The UTC tick count gives each run its own file name in the working directory, and false
        /// means the file is overwritten rather than appended to.
        /// </summary>
        private static StreamWriter _writer = new StreamWriter(string.Format(".\\Binary{0}.log", DateTime.UtcNow.Ticks), false);
        public static void WriteLine(byte[] raw)
        {
            StringBuilder output = new StringBuilder();
            for (int i = 0; i < raw.Length; i++)
            {
                output.AppendFormat("{0:X2}", raw[i]);
            }
            _writer.WriteLine(output.ToString());
            _writer.Flush();
        }
    }
}
