/*
 * Checks Logging.Instance against the file it writes: lines above the debug level are dropped, and
 * lines written from many threads at once all arrive. Random GUIDs mark each run's lines, so
 * earlier content of the file does not matter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using eDownloadManager;
using Xunit;

namespace eDownloadManager.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LineIsWrittenAtOrBelowDebugLevel()
        {
            Logging log = Logging.Instance;
            string sWritten = Guid.NewGuid().ToString();
            string sSkipped = Guid.NewGuid().ToString();

            log.WriteLogging(sWritten, Logging.MessageType.Message, (Logging.MessageLevel)log.DebugLevel);
            // One level above DebugLevel is skipped.
            log.WriteLogging(sSkipped, Logging.MessageType.Message, (Logging.MessageLevel)(log.DebugLevel + 1));

            string sProtocol = File.ReadAllText(log.LogFileName);
            Assert.Contains(sWritten, sProtocol);
            Assert.DoesNotContain(sSkipped, sProtocol);
        }

        [Fact]
        public void WorkerThreadsWriteEveryLine()
        {
            string sSession = Guid.NewGuid().ToString();

            Parallel.For(0, 40, i => Logging.Instance.WriteLogging(String.Format("{0} {1}", sSession, i), Logging.MessageType.Message, Logging.MessageLevel.Important));

            // Each of the 40 lines must appear on a line of its own.
            Assert.Equal(40, File.ReadAllLines(Logging.Instance.LogFileName).Count(s => s.Contains(sSession)));
        }
    }
}
