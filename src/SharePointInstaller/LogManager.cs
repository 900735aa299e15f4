/*
 * Gives the whole process one shared file log in the temp folder, created on first use of the
 * class. Each call appends a timestamped line with its level and message. When an exception is
 * given, its text follows on the next line.
 */
using System;
using System.IO;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// Hands out the one log of the process, a file in the temp folder.
    /// </summary>
    public static class LogManager
    {
        private static readonly ILog log = new FileLog(Path.Combine(Path.GetTempPath(), "ElriFenSharePointInstaller.log"));

        public static ILog GetLogger()
        {
            return log;
        }

        private class FileLog : ILog
        {
            private readonly string path;

            internal FileLog(string path)
            {
                this.path = path;
            }

            private void Write(string level, object message, Exception t)
            {
                // The lock serialises appends from threads of this process only; other processes
                // writing the same file are not covered.
                lock (this)
                {
                    // The line is the local time as yyyy-MM-dd HH:mm:ss, then the level, then the
                    // message. For Info("Deploying") that gives the timestamp, " INFO Deploying",
                    // and a line break. An exception, when given, is placed after a line break
                    // between the message and the final line break.
                    File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}{4}", DateTime.Now, level, message,
                        t == null ? string.Empty : Environment.NewLine + t, Environment.NewLine));
                }
            }

            public void Info(object message) { Write("INFO", message, null); }
            public void Info(object message, Exception t) { Write("INFO", message, t); }
            public void Warn(object message) { Write("WARN", message, null); }
            public void Warn(object message, Exception t) { Write("WARN", message, t); }
            public void Error(object message) { Write("ERROR", message, null); }
            public void Error(object message, Exception t) { Write("ERROR", message, t); }
            public void Fatal(object message) { Write("FATAL", message, null); }
            public void Fatal(object message, Exception t) { Write("FATAL", message, t); }
        }
    }
}
