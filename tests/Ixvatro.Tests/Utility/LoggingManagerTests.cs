/*
 * Tests LoggingManager in three setups. In list mode, a started entry is paired with its end, and
 * a command's start entry hides the connection password. In file mode, entries are written to a
 * bare file name. Nothing is recorded while logging is disabled. Each test enables logging
 * explicitly, because a new manager records nothing until IsEnabled is set, as the last test
 * shows.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Ixvatro.Utility.Logging;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class LoggingManagerTests
    {
        [Fact]
        public void LogToListPairsEndWithItsStart()
        {
            var loggingManager = new LoggingManager(LoggingMode.List) { IsEnabled = true };

            // LogStart returns the start entry itself, and calling LogEnd on that entry appends
            // the matching end entry to the same manager's list.
            var start = loggingManager.LogStart(false, "Build", "project.xml");
            loggingManager.Log("Build", "compiling");
            start.LogEnd();

            // The plain Log call between start and end is recorded with LogType.None, so the
            // expected order is Start, None, End.
            Assert.Equal(new[] { LogType.Start, LogType.None, LogType.End }, loggingManager.LogEvents.Select(logEvent => logEvent.LogType).ToArray());
            // Pairing is by Guid: the end entry, at index 2, must carry its start's Guid and a
            // measured elapsed time.
            Assert.Equal(start.Guid, loggingManager.LogEvents[2].Guid);
            Assert.NotNull(loggingManager.LogEvents[2].ElapsedTime);
        }

        [Fact]
        public void LogStartForACommandMasksThePassword()
        {
            var loggingManager = new LoggingManager(LoggingMode.List) { IsEnabled = true };
            // The connection string carries a password so the test can check that it never reaches
            // the logged messages.
            var command = new SqlCommand("SELECT 1", new SqlConnection("Data Source=db;User ID=u;Password=secret"));

            // With CommandBehavior.SchemaOnly, the expected category is "Query Schema".
            // Messages[0] describes the connection and Messages[1] is the command text unchanged.
            var start = loggingManager.LogStart(command, CommandBehavior.SchemaOnly);

            Assert.Equal("Query Schema", start.Category);
            Assert.DoesNotContain("secret", start.Messages[0]);
            Assert.Equal("SELECT 1", start.Messages[1]);
        }

        [Fact]
        public void LogToFileWritesAFileNamedWithoutAFolder()
        {
            // A random name with no directory makes the manager resolve the path against the
            // current directory. The finally block removes the file even when the assertion fails.
            string fileName = Path.GetRandomFileName() + ".log";
            var loggingManager = new LoggingManager(LoggingMode.File) { IsEnabled = true, LogFilePath = fileName };
            try
            {
                loggingManager.Log("Build", "compiling");

                Assert.Contains("compiling", File.ReadAllText(fileName));
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void NothingIsLoggedUntilEnabled()
        {
            // IsEnabled is left at its default here, so the Log call below must leave LogEvents
            // empty.
            var loggingManager = new LoggingManager(LoggingMode.List);

            loggingManager.Log("Build", "compiling");

            Assert.Empty(loggingManager.LogEvents);
        }
    }
}
