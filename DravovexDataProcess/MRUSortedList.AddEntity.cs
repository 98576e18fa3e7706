using System;

namespace Dravovex.DataProcess
{
    public partial class MRUSortedList
    {
        /// <summary>
        /// Records an access to the path: the existing entry (found by its lower-cased path) gets
        /// the new access time and one more access, and is reported as added again; otherwise a
        /// new entry is made. When the list is full, the earliest entry makes room for the new one.
        /// </summary>
        /// <returns>the new or existing entity; null for an empty path</returns>
        public MRUEntity AddEntity(String strFilePath, DateTime accessTime, bool isApplication)
        {
            if (String.IsNullOrEmpty(strFilePath))
            {
                return null;
            }

            string strPath = strFilePath.ToLower();
            MRUEntity entity = pathToEntityMap[strPath] as MRUEntity;
            if (null != entity)
            {
                entity.AccessCount += 1;
                entity.LastAccessTime = accessTime;
                // Out and back in, so that views sorted by access time place it anew; base.Remove
                // keeps its cached image and its path, which this.Remove would drop.
                base.Remove(entity);
                Add(entity);
                if (entity.Equals(m_earliestEntity))
                {
                    FindEarliestEntity();
                }
            }
            else
            {
                entity = MRUEntity.CreateEntity(strFilePath);
                entity.CreateTime = accessTime;
                entity.LastAccessTime = accessTime;
                if (this.Count >= capacity && null != m_earliestEntity)
                {
                    Remove(m_earliestEntity);
                }
                pathToEntityMap.Add(strPath, entity);
                Add(entity);
            }

            m_bNeedtoSave = true;
            return entity;
        }
    }
}
