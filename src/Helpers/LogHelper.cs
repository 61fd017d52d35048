using System;

namespace Shared.Helpers
{
    public enum ELogLevel
    {
        Info,
        Error
    }

    public static class LogHelper
    {
        /// <summary>
        /// Writes one line with the level and the formatted message to standard error.
        /// </summary>
        public static void Write(ELogLevel level, string format, params object[] args)
        {
            Console.Error.WriteLine("[{0}] {1}", level, string.Format(format, args));
        }
    }
}
