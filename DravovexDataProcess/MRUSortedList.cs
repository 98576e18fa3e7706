using System;
using System.Windows;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections;
using Dravovex.Common;
using System.Runtime.Serialization.Formatters.Binary;


namespace Dravovex.DataProcess
{
    /// <summary>
    /// MRUSortedList saves the recent access file log and application list.
    /// It will be able to save as a xml file format
    /// </summary>
	[Serializable]
	[System.Reflection.DefaultMember("Item")]
    public partial class MRUSortedList: ObservableCollection<MRUEntity>
    {
        #region : Private Field :
        private MRUEntity m_earliestEntity;
        private int capacity;
        private Hashtable pathToEntityMap;
        private DateTime lastUpdateTime;
        private bool m_bExsitGoodFile = true;
        private bool m_bSaveFileSuccessful = true;
        private bool m_bAlreadyBackup = false;
        private bool m_bNeedtoSave = false;

        private DateTime m_lastModifiedTime;
       
        #endregion

        #region : Static Field :
        static private string strFileLoggerPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime\\ReelTime_File.log");
        static private string strAppLoggerPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime\\ReelTime_App.log");
        #endregion

		public MRUSortedList() : base()
        {
            this.pathToEntityMap = new Hashtable();
            this.capacity = 5000;
        }

        /// <summary>
        /// New an entity to be saved in MRUSortedList.
        /// </summary>
        /// <param name="strFilePath">MRUEntity FullPath</param>
        /// <param name="isApplication">Indicates whether file path is application.</param> 
        /// <returns>a MRUEnetity object</returns>
        public MRUEntity AddEntity(String strFilePath, bool isApplication)
        {
            MRUEntity entity = null;
            DateTime dtAccessTime = DateTime.Now;
            entity = AddEntity(strFilePath, dtAccessTime, isApplication);
            return entity;
        }

        /// <summary>
        /// Save the recent record as a .xml format.
        /// </summary>
        /// <param name="filePath">target file path to be saved.</param>
        /// <returns>when the file is successfuly saved return true;otherwise return false</returns>
        public bool SaveToFile(string filePath)
        {
            FileStream fileStream = null;
            string strBackupFilePath = null;
            strBackupFilePath = filePath + ".bak";
            if (File.Exists(filePath) && File.Exists(strBackupFilePath))
            {
                File.Delete(strBackupFilePath);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(GetBackupFilePath(filePath)));

            String fileBackupPath = String.Empty;
            fileBackupPath = GetBackupFilePath(filePath);
            bool isModified = IsModify(filePath);
            if (File.Exists(filePath) && !isModified && m_bExsitGoodFile)
            {
                SaveBackupFile(fileBackupPath, filePath);
                m_bAlreadyBackup = true;
            }

            fileStream = new FileStream(filePath, FileMode.Create);
            BinaryFormatter formatter;
            Exception ex2 = null;
            try
            {
                formatter = new BinaryFormatter();
                formatter.Serialize(fileStream, this.Items);
                // Closed before the write time is read, as closing writes the rest of the data.
                fileStream.Close();
                m_bSaveFileSuccessful = true;
                DateTime dtLM = File.GetLastWriteTime(filePath);
                m_lastModifiedTime = dtLM;
            }
            catch (Exception exc)
            {
                ex2 = exc;
                m_bSaveFileSuccessful = false;
                Logger.WriteException(ex2);
            }

            if (null != fileStream)
            {
                fileStream.Close();
            }

            if (m_bSaveFileSuccessful && false == m_bAlreadyBackup)
            {
                SaveBackupFile(fileBackupPath, filePath);
            }

            m_bNeedtoSave = false;
            return m_bSaveFileSuccessful;
        }

        /// <summary>
        /// load the recent record from the target file path.
        /// </summary>
        /// <param name="filePath">target file path to be saved</param>
        /// <returns></returns>
        public bool LoadFromFile(string filePath, bool isPresetData)
        {
            bool isSuccessful = true;
            MRUEntity entity;
            XmlTextReader reader;
            bool flag;
            string strPath;
            string strBackupFilePath = null;
            reader = null;
            entity = null;
            strPath = null;
            Exception ex = null;
            strBackupFilePath = String.Empty;
            strBackupFilePath = GetBackupFilePath(filePath);

            if (false == isPresetData)
            {
                if (false == ReadFileFromPath(filePath))
                {
                    pathToEntityMap.Clear();
                    ReadFileFromPath(strBackupFilePath);
                }

                flag = m_bExsitGoodFile;
            }
            else
            {
                try
                {
                    reader = new XmlTextReader(filePath);
                    reader.ReadToFollowing("Entity");

                    while (this.Count < capacity)
                    {
                        entity = MRUEntity.Deserialize(reader);
                        if (null != entity)
                        {
                            if (isSuccessful == isPresetData)
                            {
                                entity.LastAccessTime = DateTime.Now;
                                entity.CreateTime = entity.LastAccessTime;
                                entity.EntityType = MRUEntityType.URL_TYPE;
                            }

                            strPath = entity.FullPath.ToLower();
                            if (!pathToEntityMap.Contains(strPath))
                            {
                                pathToEntityMap.Add(strPath, entity);
                            }

                            Add(entity);
                        }

                        if (!reader.ReadToNextSibling("Entity"))
                            break;
                    }

                    reader.Close();
                    lastUpdateTime = DateTime.Now;
                    DateTime dtLM = File.GetLastWriteTime(filePath);
                    m_lastModifiedTime = dtLM;
                }
                catch (Exception exc)
                {
                    ex = exc;
                    Logger.WriteException(ex);
                    Logger.WriteException("Read Preset Data Failed!");
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    return false;
                }
                m_bNeedtoSave = false;
                flag = true;
            }
            
            return flag;
        }

        /// <summary>
        /// Read the entity infomation from the target file path.
        /// </summary>
        /// <param name="filePath">target file path to be saved。</param>
        /// <returns>when the file is successfuly read,return true;otherwise, return false</returns>
        public bool ReadFileFromPath(String filePath)
        {
            MRUEntity entity;
            FileStream reader = null;
            string path;
            bool flag;
            Exception ex = null;

            if (!File.Exists(filePath))
            {
                flag = false;
            }
            else
            {
                reader = null;
                List<MRUEntity> entities = null;
                entity = null;
                path = null;
                BinaryFormatter formatter=null;
                try
                {
                    reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    formatter = new BinaryFormatter();
                    entities = (List<MRUEntity>)formatter.Deserialize(reader);

                        foreach (MRUEntity item in entities)
                        {
                            entity = item;
                            if (this.Count >= capacity)
                            {
                                break;
                            }

                            if (null != entity)
                            {
                                path = entity.FullPath.ToLower();
                                if (!pathToEntityMap.Contains(path))
                                {
                                    pathToEntityMap.Add(path, entity);
                                }

                                Add(entity);

                            }
                        }

                    lastUpdateTime = DateTime.Now;
                    DateTime dtLM = File.GetLastWriteTime(filePath);
                    m_lastModifiedTime = dtLM;
                    m_bExsitGoodFile = true;
                }
                catch (System.Exception exc)
                {
                    ex = exc;
                    m_bExsitGoodFile = false;
                    Logger.WriteException(ex);
                }

                if (reader != null)
                {
                    reader.Close();
                }

                m_bNeedtoSave = false;
                flag = m_bExsitGoodFile;
            }

            return flag;
        }

        /// <summary>
        /// to check MRU is modify by another user or not.
        /// </summary>
        /// <param name="filePath">FullPath of MRU.xml</param>
        /// <returns></returns>
        public bool IsModify(string filePath)
        {
            bool blIsModify;
            if (File.Exists(filePath))
            {
                int iCompareTime;
                DateTime dtLastWriteTime = File.GetLastWriteTime(filePath);
                iCompareTime = DateTime.Compare(dtLastWriteTime, m_lastModifiedTime);
                if (iCompareTime > 0)
                {
                    blIsModify = true;
                }
                else
                {
                    blIsModify = false;
                }
            }
            else
            {
                blIsModify = false;
            }
            return blIsModify;
        }

        /// <summary>
        /// to save the backup file of MRU.xml
        /// </summary>
        /// <param name="strBackupFilePath">FullPath of MRU.xml.bak</param>
        /// <param name="oldfilePath">FullPath of MRU.xml</param>
        public void SaveBackupFile(string strBackupFilePath, string oldfilePath)
        {
            Exception ex = null;

            if (!File.Exists(oldfilePath))
            {
            }
            else
            {
                try
                {
                    if (false == File.Exists(strBackupFilePath))
                    {
                        File.Copy(oldfilePath, strBackupFilePath);
                        
                    }
                    else
                    {
                        File.Delete(strBackupFilePath);
                        File.Copy(oldfilePath, strBackupFilePath);
                    }
                }
                catch (System.Exception exc)
                {
                    ex = exc;
                    Logger.WriteException(ex);
                }
                m_bNeedtoSave = false;
            }
        }

        /// <summary>
        /// to get the backupfile path of MRU.xml
        /// </summary>
        /// <param name="filePath">the original filePath of MRU.xml</param>
        /// <returns></returns>
        public string GetBackupFilePath(string filePath)
        {
            string strBackupFullPath = null;
            strBackupFullPath = String.Empty;

            strBackupFullPath = Path.Combine(Path.Combine(Path.GetDirectoryName(filePath), "Backup"), Path.GetFileName(filePath));
            
            return strBackupFullPath;
        }

        public void FindEarliesetEntity()
        {
            int index;
            MRUEntity item = null;
            m_earliestEntity = (this.Count > 0) ? this.Items[0] : null;

            for (index = 0; index < this.Count; index += 1)
            {
                item = this.Items[index];
                if (DateTime.Compare(item.LastAccessTime, m_earliestEntity.LastAccessTime) < 0)
                {
                    m_earliestEntity = item;
                }
            }
        }

        public virtual bool Remove(MRUEntity item)
        {
            bool isRemoved = false;
            m_bNeedtoSave = true;
            if (item != null)
            {
                
                if (item.Equals(m_earliestEntity))
                {
                    isRemoved = base.Remove(item);
                    FindEarliesetEntity();
                }
                else
                {
                     isRemoved = base.Remove(item);
                }

                try
                {
                    pathToEntityMap.Remove(item.FullPath.ToLower());
                    if (File.Exists(item.ImageFilePath))
                    {
                        File.Delete(item.ImageFilePath);
                    }
                }
                catch (System.Exception)
                {
                    
                }

            }
            return isRemoved;
        }

        public virtual void Add(MRUEntity item)
        {
            if (null == m_earliestEntity)
            {
                m_earliestEntity = item;
            }
            else
            {
                if (DateTime.Compare(item.LastAccessTime, m_earliestEntity.LastAccessTime) < 0)
                {
                    m_earliestEntity = item;
                }
            }

            base.Add(item);
            
        }

        public virtual void RemoveAt(int index)
        {
            Exception ex = null;
            m_bNeedtoSave = true;
            try
            {
                base.RemoveAt(index);
            }
            catch (System.Exception exc)
            {

                ex = exc;
                Logger.WriteException(ex);
            }
        }

        public DateTime LastUpdateTime
        {
            get
            {
                DateTime now = lastUpdateTime;
                return now;
            }
            set
            {
                lastUpdateTime = value;
            }
        }

        public int Capacity
        {
            get
            {
                return capacity;
            }
            set
            {
                if (value >= 0)
                {
                    capacity = value;
                    if (this.Count > capacity)
                    {                        
                        for (int i = this.Count - 1; i > capacity - 1; i--)
                        {
                            Remove(this.Items[i]);
                        }
                    }

                }
            }
        }

        public bool NeedToSave
        {
            get
            {
                return m_bNeedtoSave;
            }
            set
            {
                m_bNeedtoSave = value;
            }
        }

    }
}
