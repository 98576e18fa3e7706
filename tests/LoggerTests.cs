using System;
using System.IO;
using Dravovex.Common;
using Xunit;

namespace Dravovex.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WriteException_AppendsADatedEntryToTheLogInTheDataFolder()
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SOLVIMEX/ReelTime/ReelTime.Log");
            string marker = Guid.NewGuid().ToString();

            Logger.WriteException(new InvalidOperationException(marker));

            string entry = Array.Find(File.ReadAllLines(log), l => l.Contains(marker));
            Assert.NotNull(entry);
            Assert.Contains("InvalidOperationException", entry);
            Assert.True(DateTime.TryParse(entry.Substring(0, 19), out _));
        }
    }
}
