/*
 * Keeps the per-user lists of recently used applications and files for the timeline. It loads them
 * from disk, merges in what the monitor service has gathered over IPC, and writes them back. Start
 * loads the local cache first and then connects to the per-user remoting endpoint. Only when that
 * connection succeeds does it pull the monitor's data, hand the service a RemoteEventProxy for
 * live additions, start the auto-save timer and watch power events. The single instance is reached
 * through DataBinder, and End detaches from the service and forces a final save.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

using Dravovex.DataProcess;
using Dravovex.Common;
using System.IO;


namespace Dravovex.Timeline
{
    public class MRUDataBinder
    {
        /// <summary>
        /// The private constructor leaves this field as the only instance.
        /// </summary>
        public static MRUDataBinder DataBinder = new MRUDataBinder();

        /// <summary>
        /// Static and null until Start connects; every method that calls the service checks it
        /// first and logs a failing remote call instead of throwing.
        /// </summary>
        static IMRUDataService clientDataService = null;
        /// <summary>
        /// Set by RegisterMRUNotify and only kept afterwards; End detaches it on the server side by
        /// passing null.
        /// </summary>
        static RemoteEventProxy remoteEventProxy = null;
        /// <summary>
        /// Per-user IPC channel, registered in Start and unregistered in End; it carries calls to
        /// the server and also receives the server's callbacks.
        /// </summary>
        System.Runtime.Remoting.Channels.Ipc.IpcChannel clientChannel;

        /// <summary>
        /// Stays null when auto-save is disabled or could not be set up; the power handler checks
        /// for that.
        /// </summary>
        System.Windows.Threading.DispatcherTimer autoSaveTimer;

        /// <summary>
        /// Its capacity is taken from Setting in Start before anything is loaded; the app list gets
        /// no capacity here.
        /// </summary>
        MRUSortedList m_MRULocalFileCollection = new MRUSortedList();
        public MRUSortedList MRULocalFileCollection
        {
            get
            {
                return m_MRULocalFileCollection;
            }
        }

        MRUSortedList m_MRULocalAppCollection = new MRUSortedList();
        public MRUSortedList MRULocalAppCollection
        {
            get
            {
                return m_MRULocalAppCollection;
            }
        }

        /// <summary>
        /// Reads give false when not connected or when the remote call throws. Writes are dropped
        /// in the same cases, apart from logging the exception.
        /// </summary>
        public bool IsEnableMRUGathering
        {
            get
            {
                try
                {
                    if (null != clientDataService)
                    {
                        return clientDataService.IsTimelineMonitorEnable;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
               
                return false;
            }
            set
            {
                try
                {
                    if (null != clientDataService)
                    {
                        clientDataService.IsTimelineMonitorEnable = value;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }                
            }
        }

        private MRUDataBinder()
        {
        }

        public bool Start()
        {
            // Set before any data is loaded into the file list.
            m_MRULocalFileCollection.Capacity = Setting.MRUFileCollectionCapacity;

            // Local data is loaded first and stays loaded even if the connection below fails and
            // Start returns false.
            LoadLocalCachedData();

            try
            {
                if (APIHelper.RequestMonitorInitializeIPC())
                {
                    // The server-side provider lets the server call back into RemoteEventProxy
                    // over this same channel.
                    BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                    serverProvider.TypeFilterLevel = TypeFilterLevel.Low;  // .net remoting callback 只传递基本类型参数，不需要反序列化任意类型。

                    BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                    IDictionary props = new Hashtable();
                    // The port name includes the user name, so each logged-on user gets a separate
                    // client channel.
                    props["portName"] = System.Environment.UserName + "_TimelineDataClient";
                    clientChannel = new IpcChannel(props, clientProvider, serverProvider);
                    // The second argument turns on channel security for this registration.
                    ChannelServices.RegisterChannel(clientChannel, true);                                      

                    // The server endpoint is keyed by the same user name, pairing this client with
                    // that user's monitor. GetObject only builds a proxy, so a server that is not
                    // running shows up at the first remote call, which each caller wraps in
                    // try/catch.
                    string endpointAddress = "ipc://" + System.Environment.UserName + "_TimelineDataServer/MRUDataService.rem";

                    // 获取Server对象的引用。                  
                    clientDataService = Activator.GetObject(typeof(IMRUDataService), endpointAddress, null) as IMRUDataService;                    
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);

                return false;
            }

            // These three run only after a successful connection; each logs its own failures, so
            // none of them can make Start return false.
            LoadMonitorData();

            RegisterMRUNotify();

            RegisterAutoSave();

            // Lets the auto-save timer pause while the machine is suspended and resume afterwards.
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            return true;
        }

        void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // There is nothing to pause when auto-save was disabled or failed to start.
            if (null == autoSaveTimer)
            {
                return;
            }
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                autoSaveTimer.IsEnabled = false;
            }
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                autoSaveTimer.IsEnabled = true;
            }
        }

        private void RegisterAutoSave()
        {
            // Guards against creating a second timer if this is called again.
            if (null == autoSaveTimer)
            {
                string saveTimeInRegistry = string.Empty;
                try
                {
                    // Reads the optional AutoSavingTime override from the local machine key with
                    // read-only rights; a missing key or value keeps the Setting default.
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Setting.strReeltimeKey, Microsoft.Win32.RegistryKeyPermissionCheck.Default, System.Security.AccessControl.RegistryRights.ExecuteKey))
                    {
                        if (key != null)
                        {
                            object obj = key.GetValue("AutoSavingTime");
                            if (obj != null)
                            {
                                saveTimeInRegistry = obj.ToString();
                            }
                        }
                    }
                    TimeSpan tsAutoSave = Setting.AutoSaveTime;
                    if (!string.IsNullOrEmpty(saveTimeInRegistry))
                    {
                        int nMin = 0;
                        // A value that fails to parse leaves nMin at 0 and so also disables
                        // auto-save. For example, '15' gives a 15-minute interval, 'abc' or '0'
                        // gives no timer, and a negative number keeps the default interval.
                        Int32.TryParse(saveTimeInRegistry, out nMin);
                        if (0 == nMin)
                        {
                            return;     // 自动保存被禁用。
                        }
                        else if (nMin >= 1)
                        {
                            tsAutoSave = TimeSpan.FromMinutes(nMin);
                        }
                    }

                    // Created on the application's dispatcher, so Tick and the Save it calls run
                    // on the UI thread, the same thread RemoteEventProxy uses to add entries.
                    autoSaveTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Input, System.Windows.Application.Current.Dispatcher);
                    autoSaveTimer.Interval = tsAutoSave;
                    autoSaveTimer.Tick += new EventHandler(autoSaveTimer_Tick);
                    autoSaveTimer.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }
        }

        void autoSaveTimer_Tick(object sender, EventArgs e)
        {
            // Forced, so both lists are written every interval whether or not they changed.
            Save(true);
        }

        public void End()
        {
            // Remote cleanup only runs when Start connected; any failure is logged and the local
            // save below still happens.
            if (null != clientDataService)
            {
                try
                {
                    // The callback is cleared before the channel is unregistered, while the
                    // channel can still carry the call.
                    clientDataService.SetEventProxy(null);

                    clientDataService.DiscardCachedData();

                    ChannelServices.UnregisterChannel(clientChannel);
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }

            // Removing with a new delegate works because delegates for the same target and method
            // compare equal.
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            // Always forced, including when Start never connected.
            Save(true);
        }

        private void RegisterMRUNotify()
        {
            if (null != clientDataService)
            {
                try
                {
                    // The proxy keeps a reference back to this instance so server notifications
                    // reach the two collections.
                    remoteEventProxy = new RemoteEventProxy(this);
                    clientDataService.SetEventProxy(remoteEventProxy);
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }
        }

        private void LoadLocalCachedData()
        {
            // Loads the current store files, or else the backup files, or else the preset data.
            // Only the file list's store decides the first branch, and the preset feeds only the
            // file list, with LoadFromFile's second argument true.
            if (File.Exists(Setting.UserMRUFileDataStorePath))
            {
                try
                {
                    m_MRULocalAppCollection.LoadFromFile(Setting.UserMRUAppDataStorePath, false);
                    m_MRULocalFileCollection.LoadFromFile(Setting.UserMRUFileDataStorePath, false);                    
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }
            else
            {
                // 没有Version 1格式的MRU File列表库，尝试加载Version 1格式的永久列表
                if (File.Exists(Setting.UserBackupFileDataPath))
                {
                    // LoadFromFile logs a file that it cannot read instead of throwing.
                    m_MRULocalFileCollection.LoadFromFile(Setting.UserBackupFileDataPath, false);
                    // 有备份File列表则肯定有备份App列表
                    if (File.Exists(Setting.UserBackupAppDataPath))
                    {
                        m_MRULocalAppCollection.LoadFromFile(Setting.UserBackupAppDataPath, false);
                    }
                }
                else
                {
                    string presetDataPath = APIHelper.GetPresetDataPath();
                    if (File.Exists(presetDataPath))
                    {
                        try
                        {
                            m_MRULocalFileCollection.LoadFromFile(presetDataPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteException(ex);
                        }
                    }
                }
            }

            // Marked dirty whichever branch ran, so the first Save writes both lists even when
            // forceStore is false.
            m_MRULocalAppCollection.NeedToSave = true;
            m_MRULocalFileCollection.NeedToSave = true;
        }

        private void LoadMonitorData()
        {
            if (null != clientDataService)
            {
                try
                {
                    // Apps and files are merged in separate try blocks, so a failure fetching one
                    // list still lets the other load.
                    ArrayList appMRUList = clientDataService.GetMRUAppData();
                    if (null != appMRUList)
                    {                       
                        foreach (MRUInfo mruInfo in appMRUList)
                        {
                            // AddEntity may return null, which is skipped. Counts are added on top
                            // of the cached count while LastAccessTime is replaced: a cached count
                            // of 3 plus a monitored 2 gives 5.
                            MRUEntity entity = m_MRULocalAppCollection.AddEntity(mruInfo.FilePath, true);
                            if (null != entity)
                            {
                                entity.AccessCount += mruInfo.AccessCount;
                                entity.LastAccessTime = mruInfo.LastAccessTime;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }

                try
                {
                    // 载入FileMRU数据
                    ArrayList fileMRUList = clientDataService.GetMRUFileData();
                    if (null != fileMRUList)
                    {
                        foreach (MRUInfo mruInfo in fileMRUList)
                        {
                            // Same merge as the app list, with false as AddEntity's second
                            // argument.
                            MRUEntity entity = m_MRULocalFileCollection.AddEntity(mruInfo.FilePath, false);
                            if (null != entity)
                            {
                                entity.AccessCount += mruInfo.AccessCount;
                                entity.LastAccessTime = mruInfo.LastAccessTime;
                                // new DateTime(0) is the default value, meaning the entity never
                                // received a creation time, so the last access time is used.
                                if (entity.CreateTime == new DateTime(0))
                                {
                                    // 给过渡数据补充CreateTime参数。
                                   entity.CreateTime = entity.LastAccessTime;  
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }
        }

        public void Save(bool forceStore)
        {
            // Creates the user data directory if it is missing and does nothing when it exists.
            // Settings are saved on every call; each list is saved only when it is dirty or
            // forceStore is true.
            Directory.CreateDirectory(Setting.UserDataDir);

            Setting.Save();

            if (m_MRULocalAppCollection.NeedToSave || forceStore)
            {
                m_MRULocalAppCollection.SaveToFile(Setting.UserMRUAppDataStorePath);
            }

            if (m_MRULocalFileCollection.NeedToSave || forceStore)
            {
                m_MRULocalFileCollection.SaveToFile(Setting.UserMRUFileDataStorePath);
            }
        }
    }
}
