/*
 * Writes log messages to a UTC-timestamped file and to the console while the LoggingEnabled
 * setting is on. Write and WriteLine call InitLog every time, so the file is opened on first use.
 * Both flush after each message. Close drops the writer, so the next write opens a new file with a
 * fresh timestamp.
 */
using System;
using System.IO;

namespace Dashboard
{
    public static class Log
    {
        static string logfilename;
        static StreamWriter _writer;

        static void InitLog()
        {
            // Skipped once a writer exists or when logging is disabled, so the file is created at
            // most once per open/close cycle.
            if (_writer == null && Properties.Settings.Default.LoggingEnabled)
            {
                if (!Directory.Exists(Properties.Settings.Default.JY1LoggingPath))
                {
                    // When the configured folder is missing, the setting is replaced in memory
                    // with a JY1Sat folder under local application data.
                    Properties.Settings.Default.JY1LoggingPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JY1Sat";
                    if (!Directory.Exists(Properties.Settings.Default.JY1LoggingPath))
                    {
                        try
                        {
                            // A failure to create the folder is ignored here. If the folder is
                            // still missing, opening the StreamWriter below throws
                            // DirectoryNotFoundException, which is caught.
                            Directory.CreateDirectory(Properties.Settings.Default.JY1LoggingPath);
                        }
                        catch (Exception) { }
                    }
                }

                // The file name carries the UTC time in yyyy-MM-dd_HH.mm.ss form, so two runs
                // started in the same second share a name.
                logfilename = String.Format(@"{0}\Dashboard_{1}.log", Properties.Settings.Default.JY1LoggingPath, DateTime.UtcNow.ToString("yyyy-MM-dd_HH.mm.ss"));
                try
                {
                    // The false argument means an existing file of the same name is overwritten
                    // rather than appended to.
                    _writer = new StreamWriter(logfilename, false);
                }
                catch (DirectoryNotFoundException)
                {
                    // The writer stays null, so later writes skip output and retry InitLog each
                    // time. Other exception types are not caught and reach the caller.
                    _writer = null;
                }
            }
        }

        public static void Write(string message)
        {
            InitLog();
            // The setting is checked again because logging can be switched off after the writer
            // was opened.
            if (_writer != null && Properties.Settings.Default.LoggingEnabled)
            {
                Console.Write(message);
                _writer.Write(message);
                _writer.Flush();
            }
        }

        public static void WriteLine(string message)
        {
            InitLog();
            if (_writer != null && Properties.Settings.Default.LoggingEnabled)
            {
                Console.WriteLine(message);
                _writer.WriteLine(message);
                _writer.Flush();
            }
        }

        public static void Close()
        {
            if (_writer != null)
                _writer.Close();
            // Resetting to null lets the next Write or WriteLine reopen a new log file.
            _writer = null;
        }
    }
}
