// Stand-in for the outside IEX.Utilities logging library: only the members the project calls.
// Each Write is one line on the console: time, level, category, message and exception.
using System;

namespace IEX.Utilities
{
    public static class Tracer
    {
        /// <summary>
        /// The trace levels; names of one meaning share one value.
        /// </summary>
        public enum TraceLevel
        {
            Critical = 0,
            Error = 1,
            ERR = Error,
            Warning = 2,
            Notice = 3,
            Informational = 4,
            Info = Informational,
            Information = Informational,
            Debug = 5,
            Verbose = 6
        }

        public static void Write(TraceLevel level, string message, string category)
        {
            Write(level, message, null, category);
        }

        public static void Write(TraceLevel level, string message, Exception exception, string category)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}", DateTime.Now, level, category, message, exception == null ? "" : " " + exception);
        }
    }
}
