using System;
using System.Collections;
using System.Drawing;
using Dravovex.Timeline;
using Xunit;

namespace Dravovex.Tests
{
    public class CommandProcessorTests
    {
        // The table is read as App.Main hands it to App.Process_Command: keys are boxed
        // AppStartupCommand values (internal to the app, so built here by name).
        private static object Key(string name)
        {
            return Enum.Parse(typeof(CommandProcessor).Assembly.GetType("Dravovex.Timeline.AppStartupCommand", true), name);
        }

        private static Hashtable Read(params string[] args)
        {
            Hashtable read = null;
            new CommandProcessor(ht => read = ht).CommandProcessorStart(args);
            Assert.NotNull(read);
            return read;
        }

        [Fact]
        public void HomeAndRect_AreReadIntoTheTableWithTheRectangleBoxed()
        {
            Hashtable ht = Read("/home", "/rect:-1920,0,1920,1040");

            Assert.Equal(2, ht.Count);
            Assert.True(ht.Contains(Key("HOME")));
            Assert.Equal(new Rectangle(-1920, 0, 1920, 1040), (Rectangle)ht[Key("RECT")]);
        }

        [Theory]
        [InlineData("/close", "CLOSE")]
        [InlineData("/Hide", "HIDE")]
        [InlineData("/SHOW", "SHOW")]
        public void Flags_AreReadWhateverTheCase(string arg, string key)
        {
            Hashtable ht = Read(arg);

            Assert.Equal(Key(key), Assert.Single(ht.Keys));
        }

        [Theory]
        [InlineData("/rect:0,0,800")]
        [InlineData("/rect:0,0,800,x")]
        [InlineData("home")]
        [InlineData("/c:fr-FR")]
        public void ArgumentsItDoesNotRead_LeaveTheTableEmptyAndStillCallBack(string arg)
        {
            Assert.Empty(Read(arg));
        }
    }
}
