/*
 * Formats an event or an exception, with any properties appended, into one line and hands it to
 * Write. Write always prints the line to standard error. It then appends the line, with a UTC
 * timestamp, to one file per UTC day, but only when an ILocalLogService is registered and gives a
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FenbeVel.BaseFormsLibrary.Services;
using Xamarin.Forms;

namespace FenbeVel.BaseFormsLibrary.Utils
{
    // logs to the console (standard error) and, where a local log service is registered, to its daily log file
    public static class LogUtil
    {
        private static readonly object locker = new object();

        public static void LogEvent(string eventName, IDictionary<string, string> properties = null, bool crashlyticsOnly = false)
        {
            Write($"{eventName}{Describe(properties)}");
        }

        public static void LogException(string name, Exception exception, IDictionary<string, string> properties = null, bool crashlyticsOnly = false)
        {
            Write($"{name}{Describe(properties)}: {exception}");
        }

        /// <summary>
        /// Null or empty properties add nothing. Keys a and b with values 1 and 2 add a space, then
        /// a=1, b=2.
        /// </summary>
        private static string Describe(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0 ? string.Empty : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));

        private static void Write(string line)
        {
            Console.Error.WriteLine($"[log] {line}");
            var logFolder = DependencyService.Get<ILocalLogService>()?.GetLogFolder();
            if (logFolder == null)
            {
                return;
            }
            // The lock stops lines from concurrent calls in this process from interleaving or
            // colliding on the file.
            lock (locker)
            {
                File.AppendAllText(Path.Combine(logFolder, string.Format("Log_{0}.log", DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture))), $"{DateTime.UtcNow:o} {line}{Environment.NewLine}");
            }
        }
    }
}
