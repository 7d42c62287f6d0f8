using System;
using System.IO;
using System.Linq;
using Lorralor.Core.Logging;
using log4net.Appender;
using Xunit;

namespace Lorralor.Tests.Core
{
    // Every first use of a Log<T> loads the configuration again, which drops the appenders for a
    // moment; this test runs alone so that no other test's logging does that meanwhile.
    [CollectionDefinition("Log", DisableParallelization = true)]
    public class LogCollection { }

    [Collection("Log")]
    public class LogTests
    {
        [Fact]
        public void LoggedLineReachesTheConfiguredFileAppender()
        {
            // The tests' App.config takes in 014's log4net.config, as a program's does.
            string line = "log test " + Guid.NewGuid().ToString("N");
            Log.Initialize("Lorralor.Tests");
            Log.Info(line);

            var appender = log4net.LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>().Single();
            appender.Flush(1000);
            using (var reader = new StreamReader(new FileStream(appender.File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains(line, reader.ReadToEnd());
        }
    }
}
