/*
 * Logs a unique marker through a uniquely named logger and finds its file in the Logs folder under
 * Paths.CfgPath. LogManager.Shutdown closes the appenders before the file is read. Assert.Single
 * requires exactly one file with that name prefix, and the file is deleted afterwards.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using Xunit;

namespace CommonResource.Tests
{
    public class LogUtilsTests
    {
        [Fact]
        public void LoggedLineLandsInTheLogsFolder()
        {
            var name = "test" + Guid.NewGuid().ToString("N");
            var marker = Guid.NewGuid().ToString();
            var logs = Path.Combine(Paths.CfgPath, "Logs");

            LogUtils.ConfigureLogger(name);
            LogManager.GetLogger(typeof(LogUtilsTests)).Info(marker);
            LogManager.Shutdown();

            var file = Assert.Single(Directory.GetFiles(logs, name + "*"));
            try
            {
                Assert.Contains(marker, File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
