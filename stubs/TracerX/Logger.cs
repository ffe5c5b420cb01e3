// Stand-in for the TracerX logging library (not served by any package registry): named loggers that
// inherit their levels from "Root", call blocks, formatted messages, a text log file, the console and
// the event log, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace TracerX
{
    /// <summary>Message levels, from the fewest messages (Off) to all of them (Verbose).</summary>
    public enum TraceLevel
    {
        Inherited = -1,
        Off = 0,
        Fatal,
        Error,
        Warn,
        Info,
        Message,
        Debug,
        Verbose
    }

    /// <summary>Returned by the *Call methods; logs the end of the call block when disposed.</summary>
    public sealed class CallEnder : IDisposable
    {
        private readonly Logger _logger;
        private readonly TraceLevel _level;
        private readonly string _name;
        private bool _done;

        internal CallEnder(Logger logger, TraceLevel level, string name)
        {
            _logger = logger;
            _level = level;
            _name = name;
            logger.Write(level, "{" + name + ": entered");
        }

        public void Dispose()
        {
            if (_done) return;
            _done = true;
            _logger.Write(_level, "} " + _name + ": exiting");
        }
    }

    public class Logger
    {
        private static readonly Dictionary<string, Logger> Loggers = new Dictionary<string, Logger>();
        private static readonly object WriteLock = new object();
        private static StreamWriter _file;

        private TraceLevel _fileLevel = TraceLevel.Inherited;
        private TraceLevel _consoleLevel = TraceLevel.Inherited;
        private TraceLevel _eventLogLevel = TraceLevel.Inherited;

        private Logger(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsDebugEnabled => FileTraceLevel >= TraceLevel.Debug || ConsoleTraceLevel >= TraceLevel.Debug;

        private static Logger Root => GetLogger("Root");

        public static Logger GetLogger(string name)
        {
            lock (Loggers)
            {
                if (!Loggers.TryGetValue(name, out Logger logger))
                {
                    logger = new Logger(name);
                    if (name == "Root")
                    {
                        logger._fileLevel = TraceLevel.Info;
                        logger._consoleLevel = TraceLevel.Off;
                        logger._eventLogLevel = TraceLevel.Error;
                    }
                    Loggers.Add(name, logger);
                }
                return logger;
            }
        }

        public TraceLevel FileTraceLevel
        {
            get => _fileLevel == TraceLevel.Inherited && this != Root ? Root.FileTraceLevel : _fileLevel;
            set => _fileLevel = value;
        }

        public TraceLevel ConsoleTraceLevel
        {
            get => _consoleLevel == TraceLevel.Inherited && this != Root ? Root.ConsoleTraceLevel : _consoleLevel;
            set => _consoleLevel = value;
        }

        public TraceLevel EventLogTraceLevel
        {
            get => _eventLogLevel == TraceLevel.Inherited && this != Root ? Root.EventLogTraceLevel : _eventLogLevel;
            set => _eventLogLevel = value;
        }

        public static class Xml
        {
            /// <summary>Reads the root levels from the appSettings TracerX.FileTraceLevel, TracerX.ConsoleTraceLevel and TracerX.EventLogTraceLevel, where set.</summary>
            public static bool Configure()
            {
                Root.FileTraceLevel = Read("TracerX.FileTraceLevel", Root.FileTraceLevel);
                Root.ConsoleTraceLevel = Read("TracerX.ConsoleTraceLevel", Root.ConsoleTraceLevel);
                Root.EventLogTraceLevel = Read("TracerX.EventLogTraceLevel", Root.EventLogTraceLevel);
                return true;
            }

            private static TraceLevel Read(string key, TraceLevel current)
            {
                // Only appSettings keys are read here, unlike TracerX, whose XML configuration
                // comes from its own TracerX section in the application config file.
                string value = ConfigurationManager.AppSettings[key];
                return value != null && Enum.TryParse(value, true, out TraceLevel level) ? level : current;
            }
        }

        public static class EventLogging
        {
            public static EventLog EventLog { get; set; }

            /// <summary>{msg}, {logger}, {level} and {thread} are replaced in each event log entry.</summary>
            public static string FormatString { get; set; } = "{logger}: {msg}";
        }

        public static class DefaultBinaryFile
        {
            /// <summary>File name without extension; the file is written to Directory with extension .log.</summary>
            public static string Name { get; set; } = "TracerX";

            public static string Directory { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

            /// <summary>
            /// The log is plain text lines in a .log file, opened for append by FileLogging.Open.
            /// TracerX writes a binary file (extension .tx1) that is read with its viewer.
            /// </summary>
            public static string FullPath => Path.Combine(Directory, Name + ".log");
        }

        public static class FileLogging
        {
            public static bool IsOpen => _file != null;

            public static bool Open()
            {
                lock (WriteLock)
                {
                    if (_file != null) return true;
                    try
                    {
                        System.IO.Directory.CreateDirectory(DefaultBinaryFile.Directory);
                        _file = new StreamWriter(DefaultBinaryFile.FullPath, true, Encoding.UTF8) { AutoFlush = true };
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        internal void Write(TraceLevel level, string message)
        {
            bool toFile = _file != null && level <= FileTraceLevel;
            bool toConsole = level <= ConsoleTraceLevel;
            bool toEventLog = EventLogging.EventLog != null && level <= EventLogTraceLevel;
            if (!toFile && !toConsole && !toEventLog) return;

            string thread = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString();
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-7} [{thread}] {Name}: {message}";
            lock (WriteLock)
            {
                if (toFile) _file.WriteLine(line);
                if (toConsole) Console.WriteLine(line);
            }
            if (toEventLog)
            {
                try
                {
                    string text = EventLogging.FormatString.Replace("{msg}", message).Replace("{logger}", Name)
                        .Replace("{level}", level.ToString()).Replace("{thread}", thread);
                    EventLogging.EventLog.WriteEntry(text, level <= TraceLevel.Error ? EventLogEntryType.Error : EventLogEntryType.Warning);
                }
                catch (Exception)
                {
                    // The event log is best effort; the file and the console already have the line.
                }
            }
        }

        private static string Join(object[] parts)
        {
            if (parts == null) return string.Empty;
            var sb = new StringBuilder();
            foreach (object part in parts)
            {
                if (part is Exception ex)
                {
                    sb.Append(Environment.NewLine).Append(ex);
                }
                else
                {
                    sb.Append(part);
                }
            }
            return sb.ToString();
        }

        private void Write(TraceLevel level, string format, object[] args)
        {
            Write(level, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public void Error(params object[] msgs) => Write(TraceLevel.Error, Join(msgs));
        public void Warn(params object[] msgs) => Write(TraceLevel.Warn, Join(msgs));
        public void Info(params object[] msgs) => Write(TraceLevel.Info, Join(msgs));
        public void Debug(params object[] msgs) => Write(TraceLevel.Debug, Join(msgs));

        public void ErrorFormat(string format, params object[] args) => Write(TraceLevel.Error, format, args);
        public void WarnFormat(string format, params object[] args) => Write(TraceLevel.Warn, format, args);
        public void InfoFormat(string format, params object[] args) => Write(TraceLevel.Info, format, args);
        public void DebugFormat(string format, params object[] args) => Write(TraceLevel.Debug, format, args);

        public CallEnder ErrorCall([CallerMemberName] string name = null) => new CallEnder(this, TraceLevel.Error, name);
        public CallEnder InfoCall([CallerMemberName] string name = null) => new CallEnder(this, TraceLevel.Info, name);
        public CallEnder DebugCall([CallerMemberName] string name = null) => new CallEnder(this, TraceLevel.Debug, name);
    }
}
