// Stand-in for the logging framework (FendeVel.Framework.Logging): loggers write through
// System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace FendeVel.Framework.Logging
{
    public interface ILog
    {
        void Debug(string message);
        void Error(string message, Exception exception);
    }

    public static class LogManager
    {
        public static ILog GetLogger(string name)
        {
            return new TraceLog(name);
        }

        private class TraceLog : ILog
        {
            private readonly string mName;

            public TraceLog(string name)
            {
                mName = name;
            }

            public void Debug(string message)
            {
                Trace.WriteLine(message, mName);
            }

            public void Error(string message, Exception exception)
            {
                Trace.WriteLine(message + ": " + exception, mName);
            }
        }
    }
}
