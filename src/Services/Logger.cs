/*
 * Appends one timestamped line per call to the log file, serializing writes from several threads
 * through a lock.
 */
using System;
using System.IO;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;

namespace LostAlphaConfigurator.Services
{
    /// <summary>
    /// Writes the configurator log to <see cref="PathHelper.LogFile"/>
    /// </summary>
    public class Logger
    {
        private readonly object m_lock = new object();

        public void Log(string message, LogLevel logLevel = LogLevel.Informative, string origin = "")
        {
            // An empty origin adds nothing, while "Init" becomes " [Init]", giving a line like
            // "<timestamp> [Warning] [Init] message".
            var l_origin = string.IsNullOrEmpty(origin) ? string.Empty : $" [{origin}]";

            lock (m_lock)
            {
                File.AppendAllText(PathHelper.LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}]{l_origin} {message}{Environment.NewLine}");
            }
        }
    }
}
