using System;
using System.IO;

namespace MELMEVEX_AppCoreResources.Logging
{
    public enum LogType
    {
        Debug,
        Activity,
        Information,
        Error
    }

    /// <summary>
    /// Appends timestamped lines to the product's log file, one file a day, under
    /// LocalApplicationData\Melmevex\&lt;appName&gt;\Logs (the temp folder if that is not available).
    /// </summary>
    public class Logger
    {
        private static readonly object Sync = new object();

        public Logger(string appName)
        {
            AppName = string.IsNullOrWhiteSpace(appName) ? "Melmevex" : appName;
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
            string name = string.Join("_", AppName.Split(Path.GetInvalidFileNameChars()));
            LogFolder = Path.Combine(root, "Melmevex", name, "Logs");
        }

        public string AppName { get; }

        public string LogFolder { get; }

        public string LogFileName => Path.Combine(LogFolder, $"{string.Join("_", AppName.Split(Path.GetInvalidFileNameChars()))}_{DateTime.Now:yyyyMMdd}.log");

        /// <summary>Writes one entry; an exception adds its type, message and stack trace. A log that cannot be written is skipped.</summary>
        public void Log(LogType type, string source, string message, Exception exc = null)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{type}\t{source}\t{message}";
            if (exc != null) line += Environment.NewLine + "\t" + exc.GetType().FullName + ": " + exc.Message + Environment.NewLine + exc.StackTrace;
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(LogFileName, line + Environment.NewLine);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                System.Diagnostics.Debug.WriteLine(line);
            }
        }
    }
}
