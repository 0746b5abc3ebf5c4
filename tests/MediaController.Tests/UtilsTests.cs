using System;
using System.IO;
using System.Threading;
using MediaController.Utils;
using Xunit;

namespace MediaController.Tests
{
    // The stand-in network's tests log the most, so this test, which holds the log file, runs
    // apart from them.
    [Collection("Stand-in network")]
    public class UtilsTests
    {
        private static string ReadLog(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        // Another program holds the log file while the logger flushes.
        [Fact]
        public void TheLogKeepsWritingAfterItsFileWasHeldByAnotherProgram()
        {
            FileLogger logger = FileLogger.Instance;
            string marker = "written after the file was released " + Guid.NewGuid();

            using (new FileStream(logger.LogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                logger.Log(LogLevel.CRITICAL, "written while the file is held");
                Thread.Sleep(500);
            }
            logger.Log(LogLevel.CRITICAL, marker);

            Assert.True(SpinWait.SpinUntil(() => ReadLog(logger.LogFile).Contains(marker), 5000));
        }
    }
}
