using System;
using System.Globalization;
using System.IO;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.RUDP.Mnis
{
    /// <summary>
    /// The logger of a reliable-UDP connection through the MNIS gateway: its lines go to the trace
    /// like any logger's and, as set up, to a log file and the console.
    /// </summary>
    internal class CustomMnisLogger : Logger
    {
        /// <summary>
        /// The default log file.
        /// </summary>
        public static readonly string LogPath = Path.Combine(Path.GetTempPath(), "Pritatro", "MnisRudp.log");

        public CustomMnisLogger(bool logToFile, string logPath, bool appendToFile, bool logToConsole)
            : base("MnisRudp")
        {
            if (logToFile)
            {
                // The file appender creates the folder. It empties the file at construction unless
                // appendToFile is set.
                this.AddAppender(new FileAppender(logPath, appendToFile));
            }

            if (logToConsole)
            {
                this.AddAppender(new ConsoleAppender());
            }
        }

        private sealed class FileAppender : IAppender
        {
            private readonly string path;

            public FileAppender(string path, bool append)
            {
                this.path = path;
                // Creates the folder first so that the later File.AppendAllText calls do not fail
                // on a missing directory.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!append)
                {
                    File.WriteAllText(path, string.Empty);
                }
            }

            public void Append(string loggerName, LoggingLevel level, string message)
            {
                // Serialises writes from several threads. The file is opened and closed for every
                // line, so other processes can read it between lines.
                lock (this)
                {
                    File.AppendAllText(this.path, Line(loggerName, level, message) + Environment.NewLine);
                }
            }
        }

        private sealed class ConsoleAppender : IAppender
        {
            public void Append(string loggerName, LoggingLevel level, string message)
            {
                Console.WriteLine(Line(loggerName, level, message));
            }
        }

        private static string Line(string loggerName, LoggingLevel level, string message)
        {
            // Level comes before the logger name here. Unlike the trace line, it has no thread id.
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, loggerName, message);
        }
    }
}
