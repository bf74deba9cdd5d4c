using System;
using System.Collections.Generic;
using MELMEVEX_Resources.Interfaces;

namespace MELMEVEX_Logger
{
    /// <summary>
    /// In-memory trace of what a command did; every entry is also echoed to the debug output.
    /// </summary>
    public class Logger : ILogger
    {
        public Logger()
        {
            Current = new LogTrace();
        }

        /// <summary>The trace entries are added to.</summary>
        public LogTrace Current { get; }
    }

    /// <summary>The entries of one logger, oldest first.</summary>
    public class LogTrace : ILog, IEnumerable<LogData>
    {
        private readonly List<LogData> _entries = new List<LogData>();

        public IEnumerator<LogData> GetEnumerator() => _entries.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _entries.GetEnumerator();

        public void Add(LogData data)
        {
            if (data == null) return;
            _entries.Add(data);
            System.Diagnostics.Debug.WriteLine(data.ToString());
        }
    }

    /// <summary>One trace entry: a message and the member it came from.</summary>
    public class LogData
    {
        public LogData(string message, string caller)
        {
            Message = message;
            Caller = caller;
            Time = DateTime.Now;
        }

        public string Message { get; }
        public string Caller { get; }
        public DateTime Time { get; }

        public override string ToString() => $"{Time:yyyy-MM-dd HH:mm:ss.fff} [{Caller}] {Message}";
    }
}
