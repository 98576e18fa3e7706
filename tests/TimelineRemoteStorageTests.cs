using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Dravovex.DataProcess;
using Xunit;

namespace Dravovex.Tests
{
    [Collection("TimelineRemoteStorage")]
    public class TimelineRemoteStorageTests
    {
        private static readonly string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SOLVIMEX/ReelTime/ReelTime.MonitorData.dat");

        private readonly TimelineRemoteStorage storage = TimelineRemoteStorage.CreateInstance();

        private class RecordingProxy : IRemoteEventProxy
        {
            public List<string> Calls = new List<string>();
            public bool Throws;

            public void MRUFileAdded(string filePath) { Record("file " + filePath); }
            public void MRUAppAdded(string appPath) { Record("app " + appPath); }
            public void RefreshContent() { Record("refresh"); }

            private void Record(string call)
            {
                Calls.Add(call);
                if (Throws)
                {
                    throw new InvalidOperationException("the app is gone");
                }
            }
        }

        // The storage is one per process: each test starts from an enabled, empty one.
        public TimelineRemoteStorageTests()
        {
            storage.IsTimelineMonitorEnable = true;
            storage.SetEventProxy(null);
            storage.DiscardCachedData();
        }

        private bool Add(bool isApp, string path, DateTime time, int count)
        {
            return isApp ? storage.AddAppToList(path, time, count) : storage.AddFileToList(path, time, count);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Add_RecordsANewAccess_ThenAddsARepeatedOneToIt(bool isApp)
        {
            DateTime first = new DateTime(2026, 1, 2, 3, 4, 5);
            DateTime later = first.AddHours(1);

            Assert.True(Add(isApp, @"C:\docs\a.exe", first, 1));
            Assert.True(Add(isApp, @"C:\DOCS\A.EXE", later, 2));

            ArrayList list = isApp ? storage.GetMRUAppData() : storage.GetMRUFileData();
            ArrayList other = isApp ? storage.GetMRUFileData() : storage.GetMRUAppData();
            MRUInfo info = Assert.IsType<MRUInfo>(Assert.Single(list));
            Assert.Equal(@"C:\docs\a.exe", info.FilePath);
            Assert.Equal(3, info.AccessCount);
            Assert.Equal(later, info.LastAccessTime);
            Assert.Empty(other);
            Assert.Equal(0, storage.IsContain(@"c:\docs\a.exe", isApp));
            Assert.Equal(-1, storage.IsContain(@"c:\docs\a.exe", !isApp));
        }

        [Theory]
        [InlineData(false, @"C:\docs\a.txt")]
        [InlineData(true, "")]
        public void Add_RecordsNothing_WhileDisabledOrForAnEmptyPath(bool enabled, string path)
        {
            storage.IsTimelineMonitorEnable = enabled;

            Assert.False(storage.AddFileToList(path, DateTime.Now, 1));
            Assert.False(storage.AddAppToList(path, DateTime.Now, 1));

            Assert.Empty(storage.GetMRUFileData());
            Assert.Empty(storage.GetMRUAppData());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Add_TellsTheRegisteredProxyOfEachAddition_EvenWhenItFails(bool proxyThrows)
        {
            RecordingProxy proxy = new RecordingProxy();
            proxy.Throws = proxyThrows;
            storage.SetEventProxy(proxy);

            Assert.True(storage.AddFileToList(@"C:\docs\a.txt", DateTime.Now, 1));
            Assert.True(storage.AddFileToList(@"C:\docs\a.txt", DateTime.Now, 1));
            Assert.True(storage.AddAppToList(@"C:\apps\b.exe", DateTime.Now, 1));

            Assert.Equal(new[] { @"file C:\docs\a.txt", @"file C:\docs\a.txt", @"app C:\apps\b.exe" }, proxy.Calls);
            Assert.Equal(2, ((MRUInfo)storage.GetMRUFileData()[0]).AccessCount);
            Assert.Single(storage.GetMRUAppData());
        }

        [Fact]
        public void Save_ThenLoadStoredData_GivesTheListsBack()
        {
            DateTime when = new DateTime(2026, 5, 6, 7, 8, 9);
            storage.AddFileToList(@"C:\docs\a.txt", when, 2);
            storage.AddAppToList(@"C:\apps\b.exe", when, 3);
            Assert.True(storage.Save());
            storage.GetMRUFileData().Clear();
            storage.GetMRUAppData().Clear();

            Assert.True(storage.LoadStoredData());

            MRUInfo file = (MRUInfo)Assert.Single(storage.GetMRUFileData());
            MRUInfo app = (MRUInfo)Assert.Single(storage.GetMRUAppData());
            Assert.Equal(new object[] { @"C:\docs\a.txt", 2, when }, new object[] { file.FilePath, file.AccessCount, file.LastAccessTime });
            Assert.Equal(new object[] { @"C:\apps\b.exe", 3, when }, new object[] { app.FilePath, app.AccessCount, app.LastAccessTime });
        }

        [Fact]
        public void LoadStoredData_UsesTheBackup_WhenTheDataFileIsDamaged()
        {
            storage.AddFileToList(@"C:\docs\a.txt", DateTime.Now, 1);
            // A save backs up the file it replaces, so the second one leaves these lists in the backup.
            Assert.True(storage.Save());
            Assert.True(storage.Save());
            storage.GetMRUFileData().Clear();
            File.WriteAllBytes(dataPath, new byte[] { 1, 2, 3 });

            Assert.False(storage.LoadStoredData());

            Assert.Equal(@"C:\docs\a.txt", ((MRUInfo)Assert.Single(storage.GetMRUFileData())).FilePath);
        }
    }
}
