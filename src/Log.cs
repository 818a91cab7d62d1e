/*
 * Lazily creates one shared logger that writes through log4net to a file rolled by size under the
 * log folder. Every WriteLog overload ends in the version that takes a depth. That version stamps
 * the entry with the time and session id, appends up to five caller frames, and sends it to the
 * log4net level chosen by Verbosity. The constructor configures the root appender in Setup and
 * then fetches the named logger.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Layout = log4net.Layout;
using System.Diagnostics;
using log4net.Core;
using log4net.Appender;

namespace Britetec.Utilities
{
    public class Log
    {
        private static ILog _logger;
        private readonly string _path;
        private readonly int _sessionId;

        private static Log _instance;

        public string LastException { get; set; }

        public static Log Instance
        {
            get
            {
                // Created on first access, which also creates the log folder and configures
                // log4net.
                return _instance ?? (_instance = new Log());
            }
        }

        private Log()
        {
            _path = Strings.LogPath;
            var dirInfo = new DirectoryInfo(_path);

            // A log path with no parent directory is rejected before anything is created.
            if (dirInfo.Parent == null)
            {
                throw new Exception("Invalid install. Log path is invalid");
            }

            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }

            _sessionId = Process.GetCurrentProcess().SessionId;

            Setup();

            _logger = LogManager.GetLogger("MivoNoUpdater2");
        }

        private void Setup()
        {
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();

            var pl = new Layout.PatternLayout { ConversionPattern = "%-5level %logger - %message%newline" };
            
            pl.ActivateOptions();

            // The file name includes the session id and day of month, so session 1 on the 5th
            // writes a name ending 1-5Updater.log. Size rolling keeps up to 90 backups of 50MB
            // each. MinimalLock opens the file only for each write.
            var roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = string.Format("{0}\\Britetec{1}-{2}Updater.log", _path, _sessionId, DateTime.Now.Day),
                Layout = pl,
                MaxSizeRollBackups = 90,
                MaximumFileSize = "50MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock()
            };

            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);
            // Info is the root threshold, so Debug entries are dropped.
            hierarchy.Root.Level = Level.Info;

            hierarchy.Configured = true;
        }
        

        public static void WriteLog(string st)
        {
            Instance.WriteLog(st, Verbosity.Info);
        }

        public void WriteLog(string st, Verbosity verbosity)
        {
            // Depth 2 skips this method's frame and the one below it, so the trace starts at the
            // method that called this overload.
            WriteLog(st, 2, verbosity);
        }

        public void WriteLog(Exception ex, Verbosity verbosity = Verbosity.Info)
        {
            WriteLog(string.Format("Exception: {0}", ex.Message), 2, verbosity);
        }

        public void WriteLog(string st, int depth, Verbosity verbosity)
        {
            try
            {
                // Holds the latest message of any verbosity, not only errors.
                LastException = st;

                var stackTrace = new StackTrace();
                StackFrame[] stackFrames = stackTrace.GetFrames();

                var fullTrace = "";

                // With a valid depth, up to five frames are listed from that point, each as
                // declaring type and method. Otherwise five pairs of tabs keep the columns
                // aligned.
                if (depth >= 0 && stackFrames.Length > depth)
                {
                    fullTrace = "\tTrace (";
                    fullTrace += Thread.CurrentThread.ManagedThreadId.ToString();
                    fullTrace += "): ";
                    var i = 0;
                    for (var t = depth; t < stackFrames.Length && i < 5; t++)
                    {
                        var methodBase = stackFrames[t].GetMethod();
                        fullTrace = fullTrace + methodBase.DeclaringType.FullName + "\t" +
                                    methodBase + "\t";
                        i++;
                    }
                }
                else
                {
                    fullTrace = "";
                    for (var i = 0; i < 5; i++) fullTrace += "\t\t";
                }

                //the actual writing bit
                var entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + _sessionId.ToString() + "\t1\t" + st +
                            fullTrace;

                // Any value not listed, including Info, goes to Info.
                switch(verbosity)
                {
                    case Verbosity.Warn:
                        _logger.Warn(entry);
                        break;
                    case Verbosity.Debug:
                        _logger.Debug(entry);
                        break;
                    case Verbosity.Error:
                        _logger.Error(entry);
                        break;
                    case Verbosity.Fatal:
                        _logger.Fatal(entry);
                        break;
                    default:
                        _logger.Info(entry);
                        break;
                }
                
            }
            catch
            {
                // ignored
            }
        } 
    }
}
