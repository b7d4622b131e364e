/*
 * Writes a log4net configuration with one file appender into ClientPaths' log configuration file,
 * then logs one message through LoggingService as start-up does, and finds that line in the log
 * file. The appender uses MinimalLock, which holds the file only during each write, so the test
 * can read it straight afterwards. The finally block resets log4net and deletes the configuration.
 */
using System;
using System.IO;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using Xunit;

namespace RALBETO.Tests.Common
{
    [Collection(ClientEnvironmentCollection.Name)]
    public class LoggingServiceTests
    {
        private readonly ClientEnvironment _env;

        public LoggingServiceTests(ClientEnvironment env)
        {
            _env = env;
        }

        [Fact]
        public void GetLogger_WritesThroughTheLog4netConfigurationAtLogConfigurationFile()
        {
            // The log goes under the fixture's temporary root, which the fixture deletes on
            // Dispose.
            var logFile = Path.Combine(_env.Root, "logs", "client.log");
            File.WriteAllText(ClientPaths.Instance.LogConfigurationFile,
                "<log4net>" +
                "<appender name='File' type='log4net.Appender.FileAppender'>" +
                $"<file value='{logFile}' /><appendToFile value='true' />" +
                "<lockingModel type='log4net.Appender.FileAppender+MinimalLock' />" +
                "<layout type='log4net.Layout.PatternLayout'><conversionPattern value='%level %logger - %message%newline' /></layout>" +
                "</appender>" +
                "<root><level value='INFO' /><appender-ref ref='File' /></root>" +
                "</log4net>");
            // The GUID makes the line unique, so a match cannot come from text appended earlier
            // (appendToFile is true).
            var marker = "Application has started " + Guid.NewGuid();

            try
            {
                // As the client does at start-up (App.OnStartup).
                LoggingService.Instance.GetLogger(typeof(LoggingServiceTests), ClientPaths.Instance.LogConfigurationFile).LogI(marker);

                // The expected text follows the pattern "%level %logger - %message": the level,
                // the logger's full type name, then the marker.
                Assert.Contains("INFO " + typeof(LoggingServiceTests).FullName + " - " + marker, File.ReadAllText(logFile));
            }
            finally
            {
                // Later log calls must not write into the temporary folder once it is gone.
                log4net.LogManager.ResetConfiguration();
                // Deleting the file means the next reader of LogConfigurationFile does not pick up
                // this test's appender.
                File.Delete(ClientPaths.Instance.LogConfigurationFile);
            }
        }
    }
}
