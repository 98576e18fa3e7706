using System;
using System.Diagnostics;
using Dravovex.DataProcess;
using Dravovex.Monitor;
using Xunit;

namespace Dravovex.Tests
{
    /// <summary>
    /// The monitor's recording of program starts, from the process onwards: the shell hook and the
    /// Recent folder's shortcuts need Windows.
    /// </summary>
    [Collection("TimelineRemoteStorage")]
    public class AccessRecorderTests
    {
        private readonly TimelineRemoteStorage storage = TimelineRemoteStorage.CreateInstance();
        private readonly AccessRecorder recorder;

        public AccessRecorderTests()
        {
            storage.IsTimelineMonitorEnable = true;
            storage.SetEventProxy(null);
            storage.DiscardCachedData();
            recorder = new AccessRecorder(storage);
        }

        [Fact]
        public void RecordProgram_AddsTheProgramFileOfTheProcess()
        {
            string program = Process.GetCurrentProcess().MainModule.FileName;

            recorder.RecordProgram(Process.GetCurrentProcess().Id);

            Assert.Equal(program, ((MRUInfo)Assert.Single(storage.GetMRUAppData())).FilePath);
        }

        [Fact]
        public void RecordProgram_SkipsAProcessThatIsGone()
        {
            recorder.RecordProgram(int.MaxValue);

            Assert.Empty(storage.GetMRUAppData());
        }
    }
}
