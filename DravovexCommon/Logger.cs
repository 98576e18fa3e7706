using System;
using System.IO;

namespace Dravovex.Common
{
    /// <summary>
    /// Writes dated entries to the log file in the program's data folder under %AppData%, where
    /// its other data files live. Logging never throws into its caller.
    /// </summary>
    public static class Logger
    {
        private static readonly string logPath = Path.Combine(Path.Combine(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime"), "ReelTime.Log");
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Creates the log folder and marks the start of a session in the log.
        /// </summary>
        public static void Init()
        {
            Write("Log started by " + AppDomain.CurrentDomain.FriendlyName);
        }

        public static void WriteException(Exception ex)
        {
            if (ex != null)
            {
                Write(ex.ToString());
            }
        }

        public static void WriteException(string message)
        {
            Write(message);
        }

        private static void Write(string message)
        {
            try
            {
                lock (syncRoot)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
