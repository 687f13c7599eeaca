using System.Collections.Concurrent;

namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// Hands out the logger of a name; every call with the same name gets the same logger.
    /// </summary>
    public static class LogManager
    {
        public const string DefaultLoggerName = "Default";

        private static readonly ConcurrentDictionary<string, Logger> loggers = new ConcurrentDictionary<string, Logger>();

        public static Logger GetLogger(string name)
        {
            return loggers.GetOrAdd(name, n => new Logger(n));
        }
    }
}
