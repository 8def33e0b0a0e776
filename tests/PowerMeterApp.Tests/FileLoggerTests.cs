namespace PowerMeterApp.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Xunit;

    public class FileLoggerTests
    {
        // The program writes its log to its own folder, where it checks its age; under the test host
        // that folder is the host's, so the log is pointed at the tests' working folder.
        internal static void LogInWorkingFolder()
        {
            typeof(FileLogger).GetField("currPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Environment.CurrentDirectory);
        }

        // The age check runs at a process's first write, as at the program's start.
        [Theory]
        [InlineData(16, false)]
        [InlineData(15, true)]
        public void TheFirstWriteDeletesALogWhoseFirstSessionIsOverFifteenDaysOld(int days, bool kept)
        {
            LogInWorkingFolder();
            string log = Path.Combine(Environment.CurrentDirectory, "event.log");
            string oldSession = "# " + DateTime.Now.AddDays(-days) + "\tNEW_APPLICATION";
            File.WriteAllText(log, "\r\n=====================\r\n" + oldSession + "\r\n");
            typeof(FileLogger).GetField("LogFileUpToDate", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);

            FileLogger.LogStatement("NEW_APPLICATION", "");
            FileLogger.LogStatement("No Data Read\r\n", "10023456");

            string[] lines = File.ReadAllLines(log);
            Assert.Equal(kept, lines.Contains(oldSession));
            Assert.Matches("^# .*\tNEW_APPLICATION$", lines[lines.Length - 2]);
            Assert.EndsWith("\t10023456\tNo Data Read", lines.Last());
        }
    }
}
