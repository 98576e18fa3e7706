/*
 * Keeps an observable list of MRUEntity records, capped by a capacity, with a lower-cased-path
 * lookup table and a cached earliest-accessed entry. The list is saved as a BinaryFormatter image
 * of the underlying List<MRUEntity>, with a copy kept in a "Backup" subfolder beside the main
 * file. Loading reads that binary file and falls back to the backup when the main file fails, or
 * reads preset entries from XML. The last-write time recorded on each load or save lets IsModify
 * notice when another writer has changed the file. The NeedToSave flag is raised by removals and
 * cleared after each load, save or backup.
 */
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
        /// <summary>
        /// Cached entry with the oldest LastAccessTime. Add, Remove and FindEarliestEntity maintain
        /// it; RemoveAt does not.
        /// </summary>
        private MRUEntity m_earliestEntity;
        private int capacity;
        /// <summary>
        /// Maps FullPath.ToLower() to its entity. When paths repeat, the first entity added keeps
        /// the key.
        /// </summary>
        private Hashtable pathToEntityMap;
        private DateTime lastUpdateTime;
        /// <summary>
        /// False once the last binary read threw. SaveToFile reads it to decide whether the file on
        /// disk is good enough to back up.
        /// </summary>
        private bool m_bExistGoodFile = true;
        private bool m_bSaveFileSuccessful = true;
        /// <summary>
        /// Set after a pre-write backup and never cleared in this class. Once set, later saves skip
        /// the post-write backup copy.
        /// </summary>
        private bool m_bAlreadyBackup = false;
        private bool m_bNeedtoSave = false;

        /// <summary>
        /// Last-write time of the file as last loaded or saved here. It starts at
        /// DateTime.MinValue, so IsModify counts any existing file as modified until the first load
        /// or save.
        /// </summary>
        private DateTime m_lastModifiedTime;
       
        #endregion

        #region : Static Field :
        /// <summary>
        /// Both paths point into a subfolder of the user's roaming application-data folder.
        /// </summary>
        static private string strFileLoggerPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime\\ReelTime_File.log");
        static private string strAppLoggerPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX"), "ReelTime\\ReelTime_App.log");
        #endregion

		public MRUSortedList() : base()
        {
            this.pathToEntityMap = new Hashtable();
            // Default cap of 5000 entries. The load methods stop adding once Count reaches it.
            this.capacity = 5000;
        }

        /// <summary>
        /// New an entity to be saved in MRUSortedList.
        /// </summary>
        /// <param name="strFilePath">MRUEntity FullPath</param>
        /// <param name="isApplication">Indicates whether file path is application.</param> 
        /// <returns>a MRUEntity object</returns>
        public MRUEntity AddEntity(String strFilePath, bool isApplication)
        {
            // Stamps the new entry with the current time and passes it to the overload that takes
            // a time.
            return AddEntity(strFilePath, DateTime.Now, isApplication);
        }

        /// <summary>
        /// Save the recent record as a .xml format.
        /// </summary>
        /// <param name="filePath">target file path to be saved.</param>
        /// <returns>when the file is successfuly saved return true;otherwise return false</returns>
        public bool SaveToFile(string filePath)
        {
            FileStream fileStream = null;
            string strBackupFilePath = filePath + ".bak";
            // A stray sibling file named with ".bak" is deleted only when the main file also
            // exists. The real backup lives in the Backup subfolder instead.
            if (File.Exists(filePath) && File.Exists(strBackupFilePath))
            {
                File.Delete(strBackupFilePath);
            }

            // The Backup folder must exist before SaveBackupFile can copy into it.
            Directory.CreateDirectory(Path.GetDirectoryName(GetBackupFilePath(filePath)));

            String fileBackupPath = GetBackupFilePath(filePath);
            bool isModified = IsModify(filePath);
            // The current file is copied to backup before it is overwritten only if nobody else
            // has written it since our last load or save and our last read of it succeeded. This
            // keeps a foreign or corrupt file from replacing the backup.
            if (File.Exists(filePath) && !isModified && m_bExistGoodFile)
            {
                SaveBackupFile(fileBackupPath, filePath);
                m_bAlreadyBackup = true;
            }

            // Created outside the try, so a failure to open the file propagates to the caller
            // rather than being logged.
            fileStream = new FileStream(filePath, FileMode.Create);
            BinaryFormatter formatter;
            try
            {
                formatter = new BinaryFormatter();
                // Items of a default-constructed ObservableCollection is a List<MRUEntity>, which
                // is the type ReadFileFromPath casts back to.
                formatter.Serialize(fileStream, this.Items);
                // Closed before the write time is read, as closing writes the rest of the data.
                fileStream.Close();
                m_bSaveFileSuccessful = true;
                m_lastModifiedTime = File.GetLastWriteTime(filePath);
            }
            catch (Exception exc)
            {
                m_bSaveFileSuccessful = false;
                Logger.WriteException(exc);
            }

            if (null != fileStream)
            {
                // Close after a successful Close has no effect; this call only matters when
                // Serialize threw.
                fileStream.Close();
            }

            // When no backup was taken before writing, the freshly written file becomes the
            // backup.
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
            MRUEntity entity;
            XmlTextReader reader = null;
            bool isLoaded;
            string strPath;
            string strBackupFilePath = GetBackupFilePath(filePath);

            // Normal loads read the binary file. If that read fails, the map is emptied and the
            // backup copy is read instead.
            if (false == isPresetData)
            {
                if (false == ReadFileFromPath(filePath))
                {
                    pathToEntityMap.Clear();
                    ReadFileFromPath(strBackupFilePath);
                }

                // Reflects the last attempted read. If neither file exists, neither read changes
                // the flag, so the result keeps the previous value, which starts as true, and an
                // empty list reports success.
                isLoaded = m_bExistGoodFile;
            }
            else
            {
                try
                {
                    reader = new XmlTextReader(filePath);
                    // Moves the reader to the first Entity element. The loop then walks its
                    // siblings until none remain or capacity is reached.
                    reader.ReadToFollowing("Entity");

                    // If Count already equals capacity, no preset entry is read at all.
                    while (this.Count < capacity)
                    {
                        entity = MRUEntity.Deserialize(reader);
                        if (null != entity)
                        {
                            if (isPresetData)
                            {
                                // Preset entries are stamped as freshly accessed and created now,
                                // and are typed as URL entries.
                                entity.LastAccessTime = DateTime.Now;
                                entity.CreateTime = entity.LastAccessTime;
                                entity.EntityType = MRUEntityType.URL_TYPE;
                            }

                            strPath = entity.FullPath.ToLower();
                            // Duplicate paths still enter the list, but only the first stays in
                            // the map.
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
                    m_lastModifiedTime = File.GetLastWriteTime(filePath);
                }
                catch (Exception exc)
                {
                    Logger.WriteException(exc);
                    Logger.WriteException("Read Preset Data Failed!");
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // On failure the reader is closed, NeedToSave is left unchanged, and false is
                    // returned.
                    return false;
                }
                m_bNeedtoSave = false;
                isLoaded = true;
            }
            
            return isLoaded;
        }

        /// <summary>
        /// Read the entity infomation from the target file path.
        /// </summary>
        /// <param name="filePath">target file path to be saved。</param>
        /// <returns>when the file is successfuly read,return true;otherwise, return false</returns>
        public bool ReadFileFromPath(String filePath)
        {
            FileStream reader = null;
            string path;
            bool isRead;

            if (!File.Exists(filePath))
            {
                isRead = false;
            }
            else
            {
                List<MRUEntity> entities = null;
                BinaryFormatter formatter=null;
                try
                {
                    // FileShare.Read lets other readers open the file while it is being
                    // deserialized.
                    reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    formatter = new BinaryFormatter();
                    // Entities are appended to whatever the list already holds; nothing is cleared
                    // first.
                    entities = (List<MRUEntity>)formatter.Deserialize(reader);

                        foreach (MRUEntity entity in entities)
                        {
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
                    m_lastModifiedTime = File.GetLastWriteTime(filePath);
                    m_bExistGoodFile = true;
                }
                catch (System.Exception exc)
                {
                    m_bExistGoodFile = false;
                    Logger.WriteException(exc);
                }

                if (reader != null)
                {
                    reader.Close();
                }

                // Cleared even when the read failed.
                m_bNeedtoSave = false;
                isRead = m_bExistGoodFile;
            }

            return isRead;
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
                // The file counts as modified only when its write time is strictly later than the
                // time recorded at our last load or save. A missing file counts as unmodified.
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
            if (File.Exists(oldfilePath))
            {
                try
                {
                    if (false == File.Exists(strBackupFilePath))
                    {
                        File.Copy(oldfilePath, strBackupFilePath);
                        
                    }
                    else
                    {
                        // An existing backup is deleted before the copy because File.Copy without
                        // overwrite fails when the target exists. Copy errors are logged and not
                        // rethrown.
                        File.Delete(strBackupFilePath);
                        File.Copy(oldfilePath, strBackupFilePath);
                    }
                }
                catch (System.Exception exc)
                {
                    Logger.WriteException(exc);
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
            // Example: "dir\MRU.log" gives "dir\Backup\MRU.log".
            return Path.Combine(Path.Combine(Path.GetDirectoryName(filePath), "Backup"), Path.GetFileName(filePath));
        }

        public void FindEarliestEntity()
        {
            int index;
            MRUEntity item = null;
            // An empty list leaves the cache null and the loop does not run. The strict comparison
            // keeps the lowest index among equal times.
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

        /// <summary>
        /// These members hide the non-virtual Collection&lt;T&gt; methods rather than override
        /// them. Calls made through an ObservableCollection, Collection or IList reference skip
        /// this bookkeeping.
        /// </summary>
        public virtual bool Remove(MRUEntity item)
        {
            bool isRemoved = false;
            // Set before the null check, so even Remove(null) marks the list as needing a save.
            m_bNeedtoSave = true;
            if (item != null)
            {
                
                if (item.Equals(m_earliestEntity))
                {
                    isRemoved = base.Remove(item);
                    // The earliest entry is rescanned only when the removed item was the cached
                    // one.
                    FindEarliestEntity();
                }
                else
                {
                     isRemoved = base.Remove(item);
                }

                try
                {
                    // Map removal and deletion of the entity's image file run even if base.Remove
                    // found nothing. Any exception here is swallowed.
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

        /// <summary>
        /// Updates only the earliest-entry cache. Callers must add to pathToEntityMap themselves
        /// and respect capacity, as the load methods do.
        /// </summary>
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

        /// <summary>
        /// An out-of-range index is logged instead of thrown. Neither the map nor the
        /// earliest-entry cache is updated here.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            m_bNeedtoSave = true;
            try
            {
                base.RemoveAt(index);
            }
            catch (System.Exception exc)
            {
                Logger.WriteException(exc);
            }
        }

        public DateTime LastUpdateTime
        {
            get
            {
                return lastUpdateTime;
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
                // Negative values are ignored.
                if (value >= 0)
                {
                    capacity = value;
                    if (this.Count > capacity)
                    {                        
                        // Shrinking removes entries from the end through Remove, which also drops
                        // each map key and image file. Example: with Count 7 and capacity 5,
                        // indices 6 and 5 are removed.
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
