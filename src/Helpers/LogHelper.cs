/*
 * Static wrapper around a Serilog file logger that writes to a VallaLia folder in the user's
 * roaming application data. InitLogging must run before any Log method is called, because those
 * methods use the _log field it sets. Log files roll daily and at most 31 are kept.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace VallaLia.Helpers
{
    public static class LogHelper
    {
        public static string LogPath { get; set; }


        private static Logger _log;


        public static void InitLogging()
        {
            LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaLia");
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);

            // The daily rolling sink inserts the day into the file name after the dash. Because
            // rolling on size is off, events for a day are no longer written once that day's file
            // reaches the 1 GB limit.
            _log = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(LogPath, "log-.txt"),
                              rollingInterval: RollingInterval.Day,
                              retainedFileCountLimit: 31,
                              rollOnFileSizeLimit: false,
                              fileSizeLimitBytes: 1073741824, // 1 GB
                              outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                              shared: false,
                              restrictedToMinimumLevel: LogEventLevel.Verbose
                             )
                .CreateLogger();
        }

        public static void LogInfo(string str)
            => _log.Information(str);

        public static void LogWarn(string str)
           => _log.Warning(str);

        public static void LogError(string str)
          => _log.Error(str);

        /// <summary>
        /// Logs only the messages of the exception and its direct inner exception, without stack
        /// traces or deeper inner exceptions.
        /// </summary>
        public static void LogError(Exception ex)
        {
            _log.Error("Error Exception " + ex.Message);
            if (ex.InnerException != null)
            {
                _log.Error("Inner Exception " + ex.InnerException.Message);
            }
        }

    }
}
