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
    public class TimelineRemoteStorage : MarshalByRefObject, IMRUDataService
    {
        override public object InitializeLifetimeService()
        {
            object lease = null;
            return lease;
        }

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

        public virtual bool DiscardCachedData()
        {
            m_mruAppList.Clear();
            m_mruFileList.Clear();

            bool isSucceeded = Save();
            return isSucceeded;
        }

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
                    catch (System.Exception ex)
                    {

                    }
                }
                
            }
        }

        #region IMRUDataService implmentation

        /// <summary>
        /// Looking for the file path in the file list or application list.
        /// If found, then return the index; 
        /// otherwise, return -1.
        /// </summary>
        /// <param name="strFilePath">the file path to look for</param>
        /// <param name="isCheckFromAppList">if check from appliation list</param>
        /// <returns></returns>
        public int IsContain(string strFilePath, bool isCheckFromAppList)
        {
            int i = 0;
            MRUInfo foundItem = null;
            int index = -1;

            if (isCheckFromAppList)
            {
                for (i = 0; i < m_mruAppList.Count; ++i)
                {
                    foundItem = (MRUInfo)m_mruAppList[i];
                    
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool AddFileToList(string pszfilePath, DateTime accessTime, int accessCount)
        {
            if (!m_isEnabled)
            {
                return false;
            }

            if (true == String.IsNullOrEmpty(pszfilePath))
            {
                return false;
            }

            int index = IsContain(pszfilePath, false);
            MRUInfo fileItem = null;

            if (index >= 0)
            {
                //update the existing item
                ((MRUInfo)(m_mruFileList[index])).AccessCount += accessCount;
                ((MRUInfo)(m_mruFileList[index])).LastAccessTime = accessTime;                
            }
            else
            {
                //add new item                
                fileItem = new MRUInfo(pszfilePath, accessCount, accessTime);
                m_mruFileList.Add(fileItem);
            }

            try
            {
                if (null != m_remoteEventProxy)
                {
                    m_remoteEventProxy.MRUFileAdded(pszfilePath);
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool AddAppToList(string pszfilePath, DateTime lastAccessTime, int accessCount)
        {
            if (!m_isEnabled)
            {
                return false;
            }

            if (true == String.IsNullOrEmpty(pszfilePath))
            {
                return false;
            }

            int index = IsContain(pszfilePath, true);
            MRUInfo foundItem = null;

            if (index >= 0)
            {
                //update the existing one
                ((MRUInfo)(m_mruAppList[index])).AccessCount += accessCount;
                ((MRUInfo)(m_mruAppList[index])).LastAccessTime = lastAccessTime;                
            }
            else
            {
                //add new item
                foundItem = new MRUInfo(pszfilePath, accessCount, lastAccessTime);
                m_mruAppList.Add(foundItem);
            }
                

            try
            {
                if (null != m_remoteEventProxy)
                {
                    m_remoteEventProxy.MRUAppAdded(pszfilePath);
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

        private TimelineRemoteStorage() 
        {
            m_isEnabled = true;
            m_isDataFileValid = true;
            m_mruFileList = new ArrayList();
            m_mruAppList = new ArrayList();  
            m_hasInitializedIPC = false;
        }
        #endregion        

        #region Load and sava
        public bool InitializeIPC()
        {
            bool isSucceeded = false;

            if (m_hasInitializedIPC)
            {
                return true;
            }

            isSucceeded = false;

            try
            {
                BinaryServerFormatterSinkProvider provider1 = new BinaryServerFormatterSinkProvider(); 
                provider1.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

                IDictionary dict = new Hashtable();

                String userName = System.Environment.UserName;
                dict["portName"] = userName + "_" + "TimelineDataServer";
                // The full filter level lets the app pass its event proxy, so only processes of
                // this user may connect to the port.
                dict["authorizedGroup"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                m_serverChannel = new IpcChannel(dict, clientProvider, provider1);

                ChannelServices.RegisterChannel(m_serverChannel, true);
                RemotingServices.Marshal(this, "MRUDataService.rem", typeof(IMRUDataService));

                isSucceeded = true; 
                m_hasInitializedIPC = true;
            }
            catch (System.Exception ex)
            {
                isSucceeded = false;
                Logger.WriteException(ex);
            }            

            return isSucceeded;
        }

        
        public bool LoadStoredData()
        {
            FileStream stream1 = null;
            bool flag1 = false;
            BinaryFormatter formatter1 = null;
            Exception exception1 = null;

            flag1 = false;
            stream1 = null;

            try
            {
                if (!File.Exists(TimelineMonitorDataPath))
                {
                    flag1 = false;
                }
                else
                {
                    stream1 = new FileStream(TimelineMonitorDataPath, FileMode.Open, FileAccess.Read);

                    DateTime dt = File.GetLastWriteTime(TimelineMonitorDataPath);
                    this.m_lastModifiedTime = dt;

                    formatter1 = new BinaryFormatter();
                    this.m_isEnabled = (bool)formatter1.Deserialize(stream1);
                    this.m_mruFileList = (ArrayList)formatter1.Deserialize(stream1);
                    this.m_mruAppList = (ArrayList)formatter1.Deserialize(stream1);
                    flag1 = true;
                }
            }
            catch (Exception exception2)
            {
                exception1 = exception2;
                Logger.WriteException(exception1);
                flag1 = false;
                bool retBool = File.Exists(TimelineMonitorDataPath);
                if (retBool == true)
                {
                    m_isDataFileValid = false;
                }
            }
            if (stream1 != null)
            {
                stream1.Close();
            }
            if (!flag1)
            {
                LoadBackupFiles();
            }
            return flag1;
        }

        public bool Save()
        {
            FileStream stream1 = null;
            bool flag1 = false;
            BinaryFormatter formatter1 = null;
            Exception exception1 = null;
            flag1 = false;

            bool hasBackedupBefore = false;

            stream1 = null;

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

                stream1 = new FileStream(TimelineMonitorDataPath, FileMode.Create, FileAccess.Write);

                formatter1 = new BinaryFormatter();
                formatter1.Serialize(stream1, m_isEnabled);
                formatter1.Serialize(stream1, m_mruFileList);
                formatter1.Serialize(stream1, m_mruAppList);                
                // Closed before the write time is read, as closing writes the rest of the data.
                stream1.Close();
                flag1 = true;
                this.m_isDataFileValid = true;
                DateTime dt = File.GetLastWriteTime(TimelineMonitorDataPath);
                this.m_lastModifiedTime = dt;
            }
            catch (Exception exception2)
            {
                exception1 = exception2;

                Logger.WriteException(exception1);
                flag1 = false;
            }
            if (stream1 != null)
            {
                stream1.Close();
            }

            if (flag1 && !hasBackedupBefore)
            {
                BackupFiles();
            }

            return flag1;
        }

        public bool UninitializeIPC()
        {
            bool isSucceeded = false;

            if (!m_hasInitializedIPC)
            {
                return true;
            }

            isSucceeded = false;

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
            Exception ex = null;

            string strFolder = Path.GetDirectoryName(TimelineMonitorBackupDataPath);

            //create the directory
            System.IO.Directory.CreateDirectory(strFolder);

             try
            {                                    
                if (File.Exists(TimelineMonitorBackupDataPath))
                {
                    File.Delete(TimelineMonitorBackupDataPath);
                }

                File.Copy(TimelineMonitorDataPath, TimelineMonitorBackupDataPath, true);
            }
            catch (System.Exception exception)
            {
                ex = exception;
                Logger.WriteException(ex);
                return false;
            }

            return true;
        }

        private bool LoadBackupFiles()
        {
            FileStream stream1 = null;
            bool flag1 = false;
            BinaryFormatter formatter1 = null;
            Exception exception1 = null;

            flag1 = false;
            stream1 = null;

            try
            {
                if (!File.Exists(TimelineMonitorBackupDataPath))
                {
                    flag1 = false;
                }
                else
                {
                    stream1 = new FileStream(TimelineMonitorBackupDataPath, FileMode.Open, FileAccess.Read);
                    formatter1 = new BinaryFormatter();
                    this.m_isEnabled = (bool)formatter1.Deserialize(stream1);
                    this.m_mruFileList = (ArrayList)formatter1.Deserialize(stream1);
                    this.m_mruAppList = (ArrayList)formatter1.Deserialize(stream1);
                    flag1 = true;
                }
            }
            catch (Exception exception2)
            {
                exception1 = exception2;
                Logger.WriteException(exception1);
                flag1 = false;
            }
            if (stream1 != null)
            {
                stream1.Close();
            }
            return flag1;
        }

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
        private bool m_isDataFileValid;
        private DateTime m_lastModifiedTime;
        private ArrayList m_mruFileList;
        private ArrayList m_mruAppList;

        private IRemoteEventProxy m_remoteEventProxy;

        private static string TimelineMonitorDataPath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime"), "ReelTime.MonitorData.dat");
        private static string TimelineMonitorBackupDataPath = Path.Combine(Path.Combine(Path.GetDirectoryName(TimelineMonitorDataPath), "Backup"), Path.GetFileName(TimelineMonitorDataPath));
        public static string TimelineMonitorLogPath;        

        IpcChannel m_serverChannel;

    }


}
