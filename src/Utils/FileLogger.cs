/*
 * Writes log lines to a per-day, per-process text file in the user application directory without
 * making callers wait on disk I/O. Log overloads format a line into a shared StringBuilder under
 * its lock and signal an event. A background thread wakes on that event, takes the buffer's text
 * under the same lock and appends it to the file outside the lock. Level and file name come from
 * UserSettings when the single instance is first created, and Stop ends the writer thread after
 * one last pass.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MediaController.Utils
{
    public sealed class FileLogger : ILog
    {
        private const int InitialBufferSize = 2048;

        private LogLevel currentLevel = LogLevel.OFF;
        private string fileName = string.Empty;
        private StringBuilder localBuffer;
        private AutoResetEvent evtWrite = null;
        private Thread thread = null;

        public static FileLogger Instance
        {
            get
            {
                return instance;
            }
        }

        public string LogFile
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// The static initializer creates the instance the first time the class is used, which also
        /// starts the writer thread.
        /// </summary>
        static readonly FileLogger instance = new FileLogger();

        private bool run = true;

        private FileLogger()
        {
            // Parsing ignores case; a settings value that names no LogLevel makes Enum.Parse
            // throw, which fails the type's initialization.
            currentLevel = (LogLevel)Enum.Parse(typeof(LogLevel), UserSettings.Instance.LogLevel, true);
            fileName = System.IO.Path.Combine(UserSettings.Instance.UserApplicationDirectory,
                                              String.Format("MediaControllerLog_{0:yyyyMMdd}_{1}.txt",
                                                            DateTime.Now.Date,
                                                            Process.GetCurrentProcess().Id));
            localBuffer = new StringBuilder(InitialBufferSize);

            evtWrite = new AutoResetEvent(false);
            thread = new Thread(new ParameterizedThreadStart(ThreadFlushProc));
            // IsBackground lets the process exit without waiting for this thread.
            thread.IsBackground = true;
            thread.Start();
        }



        public LogLevel Level
        {
            get
            {
                return currentLevel;
            }
        }

        public void Stop()
        {
            run = false;
            // Setting the event wakes the thread so it makes one more pass, writing whatever is
            // buffered, before the loop test sees that run is false.
            evtWrite.Set();
        }

        private void ThreadFlushProc(object state)
        {
            while (run)
            {
                // AutoResetEvent collapses several Set calls made while a pass is running into one
                // wake-up; the buffer already holds all their lines, so none is skipped.
                evtWrite.WaitOne();
                string buf = string.Empty;

                lock (localBuffer)
                {
                    buf = localBuffer.ToString();
                    // Clearing inside the lock means each line is taken exactly once; the file
                    // write happens after the lock is released, so callers of Log are not held up
                    // by the disk.
                    localBuffer.Length = 0;
                }

                try
                {
                    using (StreamWriter sw = new StreamWriter(fileName, true))
                    {
                        // An empty pass, such as the final one from Stop with nothing queued,
                        // still opens the file, which creates it if absent.
                        if (buf.Length > 0)
                        {
                            sw.Write(buf);
                        }
                    }
                }
                catch
                {
                    // A locked file or a full disk loses this pass's text instead of ending the
                    // program.
                }
            }
        }

        private void WriteLog(LogLevel level, string message)
        {
            // A message is kept when its level's enum value is no greater than the configured
            // level's.
            if (level <= currentLevel)
            {
                lock (localBuffer)
                {
                    localBuffer.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} ", DateTime.Now);
                    localBuffer.AppendFormat("{0} ", level);
                    localBuffer.AppendFormat("{0}", message);
                    localBuffer.AppendFormat("\n");
                }

                evtWrite.Set();
            }
        }
        #region ILog

        public void Log(LogLevel level, string message)
        {
            WriteLog(level, message);
        }

        public void Log(LogLevel level, string format, params object[] args)
        {
            WriteLog(level, string.Format(format, args));
        }

        public void Log(LogLevel level, Exception e)
        {
            WriteLog(level, e.ToString());
        }

        public void Log(LogLevel level, string message, Exception e)
        {
            WriteLog(level, string.Format("{0} {1}", message, e.ToString()));
        }
        #endregion
    }
}
