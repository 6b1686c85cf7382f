using System;
using System.IO;

namespace MessageLoggerNS
{
    /// <summary>
    /// The process-wide log. Each line goes to the standard error stream with its time, level,
    /// type, code and exception.
    /// </summary>
    public class MessageLogger
    {
        private static readonly MessageLogger INSTANCE = new MessageLogger();

        private readonly object writeLock = new object();

        private MessageLogger()
        {
            Output = Console.Error;
        }

        public static MessageLogger getInstance()
        {
            return INSTANCE;
        }

        /// <summary>
        /// Where the lines go; the standard error stream by default.
        /// </summary>
        public TextWriter Output { get; set; }

        public void logLine(string message)
        {
            logLine(message, ErrorLevel.INFO, MessageType.INFO, null);
        }

        public void logLine(string message, ErrorLevel level, MessageType type, Exception exception, int code = 0)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + level + "\t" + type
                + (code != 0 ? "\t" + code : "") + "\t" + message
                + (exception != null ? Environment.NewLine + exception : "");
            lock (writeLock)
            {
                Output.WriteLine(line);
                Output.Flush();
            }
        }
    }
}
