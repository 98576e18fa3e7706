/*
 * Keeps two most-recently-used lists, one for files and one for applications, plus an enable flag,
 * and shares them with other processes of the same user by publishing a single instance over a
 * named IPC remoting channel. Callers create the instance with CreateInstance, then call
 * LoadStoredData, which falls back to a backup copy if the main file cannot be read, and
 * InitializeIPC so remote clients can reach it. Clients record usage through AddFileToList and
 * AddAppToList, which notify a registered event proxy. Save writes the flag and both lists back to
 * disk and keeps a second copy in a Backup subfolder.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Permissions;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

using Dravovex.Common;
using Dravovex.DataProcess;

using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc; 


namespace Dravovex.DataProcess
{
    /// <summary>
    /// Single shared store that remote processes reach by reference, so all clients see and change
    /// the same lists held in this process.
    /// </summary>
    public class TimelineRemoteStorage : MarshalByRefObject, IMRUDataService
    {
        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the published object stays
        /// reachable for the life of the app domain rather than timing out between client calls.
        /// </summary>
        override public object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// When false, both Add methods reject input and NeedRefreshContent skips the proxy; the
        /// value is saved as the first item of the data file and restored on load.
        /// </summary>
        public virtual bool IsTimelineMonitorEnable
        {
            get
            {
                return m_isEnabled;
            }
            
            set
            {
                m_isEnabled = value;
            }
        }

        public System.DateTime LastUpdateTime
        {
            get
            {
                return m_LastUpdateTime;
            }

            set
            {
                m_LastUpdateTime = value;
            }
        }

        /// <summary>
        /// Returns the list field itself, so changes made through it affect the stored data.
        /// </summary>
        public virtual System.Collections.ArrayList GetMRUFileData()
        {
            return m_mruFileList;
        }

        public virtual System.Collections.ArrayList GetMRUAppData()
        {
            return m_mruAppList;
        }

        public virtual void SetEventProxy(IRemoteEventProxy proxy)
        {
            m_remoteEventProxy = proxy;
        }

        /// <summary>
        /// Empties both lists and persists the empty state at once; the result is whatever Save
        /// returns.
        /// </summary>
        public virtual bool DiscardCachedData()
        {
            m_mruAppList.Clear();
            m_mruFileList.Clear();

            return Save();
        }

        /// <summary>
        /// Forwards a refresh request to the registered proxy only when one is set and monitoring
        /// is enabled; any exception from the remote call is swallowed, so a dead or failing client
        /// never breaks the caller.
        /// </summary>
        public void NeedRefreshContent()
        {
            if (null != m_remoteEventProxy)
            {
                if (m_isEnabled)
                {
                    try
                    {
                        m_remoteEventProxy.RefreshContent();
                    }
                    catch (System.Exception)
                    {

                    }
                }
                
            }
        }

        #region IMRUDataService implementation

        /// <summary>
        /// Looking for the file path in the file list or application list.
        /// If found, then return the index; 
        /// otherwise, return -1.
        /// </summary>
        /// <param name="strFilePath">the file path to look for</param>
        /// <param name="isCheckFromAppList">if check from application list</param>
        /// <returns></returns>
        public int IsContain(string strFilePath, bool isCheckFromAppList)
        {
            // A null argument never matches, since string.Equals with a null value returns false,
            // so the result is -1.
            int i = 0;
            MRUInfo foundItem = null;
            int index = -1;

            // The loop does not stop at the first match, so if the same path appears twice the
            // index of the last one is returned.
            if (isCheckFromAppList)
            {
                for (i = 0; i < m_mruAppList.Count; ++i)
                {
                    foundItem = (MRUInfo)m_mruAppList[i];
                    
                    // Null entries in the list are skipped instead of failing the cast or
                    // comparison.
                    if (null != foundItem)
                    {
                        if (foundItem.FilePath.Equals(strFilePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            index = i;
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < m_mruFileList.Count; ++i)
                {
                    foundItem = (MRUInfo)m_mruFileList[i];
                    
                    if (null != foundItem)
                    {
                        if (foundItem.FilePath.Equals(strFilePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            index = i;
                        }
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so the lookup and the following
        /// insert or update run as one step with respect to AddAppToList and other synchronized
        /// calls from remote clients.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool AddFileToList(string strFilePath, DateTime accessTime, int accessCount)
        {
            // Rejected calls return false without touching the list or notifying anyone.
            if (!m_isEnabled)
            {
                return false;
            }

            if (String.IsNullOrEmpty(strFilePath))
            {
                return false;
            }

            int index = IsContain(strFilePath, false);
            MRUInfo fileItem = null;

            // An existing entry adds to its count and takes the new access time; for example, a
            // stored count of 3 with accessCount 2 becomes 5.
            if (index >= 0)
            {
                //update the existing item
                ((MRUInfo)(m_mruFileList[index])).AccessCount += accessCount;
                ((MRUInfo)(m_mruFileList[index])).LastAccessTime = accessTime;                
            }
            else
            {
                //add new item                
                fileItem = new MRUInfo(strFilePath, accessCount, accessTime);
                m_mruFileList.Add(fileItem);
            }

            // The proxy is told only after the list has changed; a failure here is logged and the
            // method still returns true, because the in-memory update has already happened, though
            // nothing is written to disk until Save.
            try
            {
                if (null != m_remoteEventProxy)
                {
                    m_remoteEventProxy.MRUFileAdded(strFilePath);
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }

            return true;
        }

        /// <summary>
        /// Same flow as AddFileToList, applied to the application list and reported through
        /// MRUAppAdded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool AddAppToList(string strFilePath, DateTime lastAccessTime, int accessCount)
        {
            if (!m_isEnabled)
            {
                return false;
            }

            if (String.IsNullOrEmpty(strFilePath))
            {
                return false;
            }

            int index = IsContain(strFilePath, true);
            MRUInfo appItem = null;

            if (index >= 0)
            {
                //update the existing one
                ((MRUInfo)(m_mruAppList[index])).AccessCount += accessCount;
                ((MRUInfo)(m_mruAppList[index])).LastAccessTime = lastAccessTime;                
            }
            else
            {
                //add new item
                appItem = new MRUInfo(strFilePath, accessCount, lastAccessTime);
                m_mruAppList.Add(appItem);
            }
                

            try
            {
                if (null != m_remoteEventProxy)
                {
                    m_remoteEventProxy.MRUAppAdded(strFilePath);
                }
                
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }     
       
            return true;
        }

        #endregion    

        #region Creating instance and initialization

        public static bool Initialized
        {
            get { return m_Initialized; }
        }

        public static TimelineRemoteStorage Instance
        {
            get { return TimelineRemoteStorage.m_Instance; }
        }

        /// <summary>
        /// Lazily creates the one instance on first call and returns that same object on later
        /// calls; the private constructor makes this the only way to get one.
        /// </summary>
        public static TimelineRemoteStorage CreateInstance()
        {
            if (null == TimelineRemoteStorage.m_Instance)
            {
                TimelineRemoteStorage.m_Instance = new TimelineRemoteStorage();                
                return TimelineRemoteStorage.m_Instance;
            }
            else
            {
                return TimelineRemoteStorage.m_Instance;
            }
        }

        /// <summary>
        /// Starts enabled, with empty lists and the data file assumed valid, so a first Save is
        /// allowed to back up an existing file before overwriting it.
        /// </summary>
        private TimelineRemoteStorage() 
        {
            m_isEnabled = true;
            m_isDataFileValid = true;
            m_mruFileList = new ArrayList();
            m_mruAppList = new ArrayList();  
            m_hasInitializedIPC = false;
        }
        #endregion        

        #region Load and save
        /// <summary>
        /// Calling again after success returns true at once without registering a second channel.
        /// </summary>
        public bool InitializeIPC()
        {
            bool isSucceeded = false;

            if (m_hasInitializedIPC)
            {
                return true;
            }

            try
            {
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider(); 
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

                IDictionary dict = new Hashtable();

                String userName = System.Environment.UserName;
                // The port name carries the current user name, so each user gets a separate
                // endpoint; a user named U gets the port U_TimelineDataServer.
                dict["portName"] = userName + "_" + "TimelineDataServer";
                // The full filter level lets the app pass its event proxy, so only processes of
                // this user may connect to the port.
                dict["authorizedGroup"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                // The client provider lets this process also make outgoing calls, such as to the
                // event proxy, over the same channel.
                m_serverChannel = new IpcChannel(dict, clientProvider, serverProvider);

                ChannelServices.RegisterChannel(m_serverChannel, true);
                // Publishes this existing instance under the URI MRUDataService.rem, typed as
                // IMRUDataService, so every client connecting to the port talks to this object.
                RemotingServices.Marshal(this, "MRUDataService.rem", typeof(IMRUDataService));

                isSucceeded = true; 
                // Set only after both registration and marshaling succeed; if either throws, the
                // flag stays false and the failure is logged.
                m_hasInitializedIPC = true;
            }
            catch (System.Exception ex)
            {
                isSucceeded = false;
                Logger.WriteException(ex);
            }            

            return isSucceeded;
        }

        
        /// <summary>
        /// Returns true only when the main file was read; when it is missing or unreadable, the
        /// backup is tried, but its result does not change the return value.
        /// </summary>
        public bool LoadStoredData()
        {
            FileStream stream = null;
            bool isLoaded = false;
            BinaryFormatter formatter = null;

            try
            {
                if (!File.Exists(TimelineMonitorDataPath))
                {
                    isLoaded = false;
                }
                else
                {
                    stream = new FileStream(TimelineMonitorDataPath, FileMode.Open, FileAccess.Read);

                    // Records the write time of the file being read, which IsModified later
                    // compares against to detect writes by something else.
                    this.m_lastModifiedTime = File.GetLastWriteTime(TimelineMonitorDataPath);

                    formatter = new BinaryFormatter();
                    // The read order, flag then file list then app list, must match the write
                    // order in Save. If a later read throws, fields assigned earlier keep their
                    // new values until the backup load replaces them.
                    this.m_isEnabled = (bool)formatter.Deserialize(stream);
                    this.m_mruFileList = (ArrayList)formatter.Deserialize(stream);
                    this.m_mruAppList = (ArrayList)formatter.Deserialize(stream);
                    isLoaded = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                isLoaded = false;
                // A file that exists but fails to deserialize is marked invalid, so the next Save
                // will not copy it over the good backup before overwriting it.
                if (File.Exists(TimelineMonitorDataPath))
                {
                    m_isDataFileValid = false;
                }
            }
            if (stream != null)
            {
                stream.Close();
            }
            if (!isLoaded)
            {
                LoadBackupFiles();
            }
            return isLoaded;
        }

        public bool Save()
        {
            FileStream stream = null;
            bool isSaved = false;
            BinaryFormatter formatter = null;

            bool hasBackedupBefore = false;

            // IsModified runs first and may update the stored write time. When the file is
            // unchanged since this object last read or wrote it, is valid and exists, it is copied
            // to the backup before being replaced, so the backup holds the previous good version.
            if (!IsModified() && m_isDataFileValid && File.Exists(TimelineMonitorDataPath))
            {
                BackupFiles();
                hasBackedupBefore = true;
            }

            try
            {
                //create the directory
                System.IO.Directory.CreateDirectory(
                    System.IO.Path.GetDirectoryName(TimelineMonitorDataPath));

                // FileMode.Create truncates any existing file, which is why the backup copy has to
                // be made before this point.
                stream = new FileStream(TimelineMonitorDataPath, FileMode.Create, FileAccess.Write);

                formatter = new BinaryFormatter();
                formatter.Serialize(stream, m_isEnabled);
                formatter.Serialize(stream, m_mruFileList);
                formatter.Serialize(stream, m_mruAppList);                
                // Closed before the write time is read, as closing writes the rest of the data.
                stream.Close();
                // Marks the file valid again, which re-enables the pre-save backup after an
                // earlier load failure.
                isSaved = true;
                this.m_isDataFileValid = true;
                // Storing the new write time means the next IsModified call sees no outside
                // change.
                this.m_lastModifiedTime = File.GetLastWriteTime(TimelineMonitorDataPath);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                isSaved = false;
            }
            // Closes the stream when serialization threw before the close inside the try; closing
            // an already closed FileStream has no further effect.
            if (stream != null)
            {
                stream.Close();
            }

            // When no backup was taken beforehand, because the file was new, invalid or changed
            // elsewhere, the freshly written file becomes the backup, but only if the write
            // succeeded.
            if (isSaved && !hasBackedupBefore)
            {
                BackupFiles();
            }

            return isSaved;
        }

        /// <summary>
        /// Returns true when IPC was never set up. Otherwise it unregisters the channel and clears
        /// the flag, so InitializeIPC can register again later.
        /// </summary>
        public bool UninitializeIPC()
        {
            bool isSucceeded = false;

            if (!m_hasInitializedIPC)
            {
                return true;
            }

            try
            {
                if (null != m_serverChannel)
                {
                    ChannelServices.UnregisterChannel(m_serverChannel);
                    isSucceeded = true;
                    m_hasInitializedIPC = false;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }


            return isSucceeded;
        }

        #endregion

        #region Private methods
        private bool BackupFiles()
        {            
            // The folder is created outside the try block, so a failure to create it reaches the
            // caller instead of returning false.
            string strFolder = Path.GetDirectoryName(TimelineMonitorBackupDataPath);

            //create the directory
            System.IO.Directory.CreateDirectory(strFolder);

             try
            {                                    
                if (File.Exists(TimelineMonitorBackupDataPath))
                {
                    File.Delete(TimelineMonitorBackupDataPath);
                }

                // Copies the current main file over the backup; any failure, including a missing
                // main file, is logged and reported as false.
                File.Copy(TimelineMonitorDataPath, TimelineMonitorBackupDataPath, true);
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the backup in the same order as the main file. It does not update the stored write
        /// time or the valid flag, so those still describe the main file.
        /// </summary>
        private bool LoadBackupFiles()
        {
            FileStream stream = null;
            bool isLoaded = false;
            BinaryFormatter formatter = null;

            try
            {
                if (!File.Exists(TimelineMonitorBackupDataPath))
                {
                    isLoaded = false;
                }
                else
                {
                    stream = new FileStream(TimelineMonitorBackupDataPath, FileMode.Open, FileAccess.Read);
                    formatter = new BinaryFormatter();
                    this.m_isEnabled = (bool)formatter.Deserialize(stream);
                    this.m_mruFileList = (ArrayList)formatter.Deserialize(stream);
                    this.m_mruAppList = (ArrayList)formatter.Deserialize(stream);
                    isLoaded = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                isLoaded = false;
            }
            if (stream != null)
            {
                stream.Close();
            }
            return isLoaded;
        }

        /// <summary>
        /// Reports true only when the file's write time is later than the stored one, and stores
        /// the later time as a side effect, so a second call right after returns false. For a
        /// missing file, GetLastWriteTime returns a fixed early time, so the result is false.
        /// </summary>
        private bool IsModified()
        {
            DateTime lastWriteTime = File.GetLastWriteTime(TimelineMonitorDataPath);

            int result = DateTime.Compare(lastWriteTime, m_lastModifiedTime);                        

            if (result > 0)
            {
                m_lastModifiedTime = lastWriteTime;
                return true;
            }
            
            return false;
        }
        #endregion 

        private static bool m_Initialized;

        /// <summary>
        /// Share one instance of timeline remote storage in current app domain
        /// </summary>
        private static TimelineRemoteStorage m_Instance;

        private static UInt32 WM_SHELLHOOKAPP;

        /// <summary>
        /// Storing last update time to check if need update or not.
        /// </summary>
        private DateTime m_LastUpdateTime;

        
        private bool m_hasInitializedIPC;
        private bool m_isEnabled;
        /// <summary>
        /// False after an existing data file failed to load; set true again after a successful
        /// Save.
        /// </summary>
        private bool m_isDataFileValid;
        /// <summary>
        /// Write time of the data file as last read or written by this object.
        /// </summary>
        private DateTime m_lastModifiedTime;
        private ArrayList m_mruFileList;
        private ArrayList m_mruAppList;

        private IRemoteEventProxy m_remoteEventProxy;

        /// <summary>
        /// Main data file, placed in a fixed subfolder path under the current user's roaming
        /// application data folder.
        /// </summary>
        private static string TimelineMonitorDataPath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime"), "ReelTime.MonitorData.dat");
        /// <summary>
        /// Backup keeps the same file name in a Backup subfolder next to the main file.
        /// </summary>
        private static string TimelineMonitorBackupDataPath = Path.Combine(Path.Combine(Path.GetDirectoryName(TimelineMonitorDataPath), "Backup"), Path.GetFileName(TimelineMonitorDataPath));
        public static string TimelineMonitorLogPath;        

        /// <summary>
        /// Kept so UninitializeIPC can unregister the exact channel that InitializeIPC registered.
        /// </summary>
        IpcChannel m_serverChannel;

    }


}
