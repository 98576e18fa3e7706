using System;
using System.Collections;

namespace Dravovex.DataProcess
{
    /// <summary>
    /// The monitor service's contract, served over IPC by TimelineRemoteStorage.
    /// </summary>
    public interface IMRUDataService
    {
        bool IsTimelineMonitorEnable { get; set; }
        ArrayList GetMRUFileData();
        ArrayList GetMRUAppData();
        void SetEventProxy(IRemoteEventProxy proxy);
        bool DiscardCachedData();
        int IsContain(string strFilePath, bool isCheckFromAppList);
        bool AddFileToList(string strFilePath, DateTime accessTime, int accessCount);
        bool AddAppToList(string strFilePath, DateTime lastAccessTime, int accessCount);
    }

    /// <summary>
    /// The timeline app's callback, through which the monitor service tells it of new accesses.
    /// </summary>
    public interface IRemoteEventProxy
    {
        void MRUFileAdded(string filePath);
        void MRUAppAdded(string appPath);
        void RefreshContent();
    }
}
