/*
 * Holds one recent-file record (path, access count, last access time) and round-trips it through
 * an XML "InfoEntity" element as three string attributes. Serialize writes the element; the static
 * Deserialize reads those attributes from the reader's current node and rebuilds an instance. The
 * time is stored as the Int64 from DateTime.ToBinary, so the DateTimeKind survives the round trip.
 */
using System;
using System.Xml;
using Dravovex.Common;

namespace Dravovex.DataProcess
{
    [Serializable]
    public class MRUInfo
    {
        #region : Private Field :
        private string m_strPath;
        private int m_accessCount;
        private DateTime m_lastAccessTime;
        #endregion  
     
        #region : Construct Methods :
        public MRUInfo(string strPath, int accessCount, DateTime lastAccessTime)
        {
            m_strPath = strPath;
            m_accessCount = accessCount;
            m_lastAccessTime = lastAccessTime;
            
        }

        /// <summary>
        /// The parameterless form starts a record as a first visit: empty path, count 1, stamped
        /// with the current local time.
        /// </summary>
        public MRUInfo()
        {
            m_strPath = string.Empty;
            m_accessCount = 1;
            m_lastAccessTime = DateTime.Now;
         }
        #endregion

        #region : Public/Private/Protected Methods : 
        public void Serialize(XmlTextWriter writer)
        {
            // A null writer is ignored silently and nothing is written.
            if (writer != null)
            {
                writer.WriteStartElement("InfoEntity");
                writer.WriteAttributeString("Path", m_strPath);
                writer.WriteAttributeString("AccessCount", m_accessCount.ToString());
                long timeValue = m_lastAccessTime.ToBinary();
                writer.WriteAttributeString("LastAccessTime", timeValue.ToString());

                writer.WriteEndElement();
            }
        }

        public static MRUInfo Deserialize(XmlTextReader reader)
        {
            string strAccessTime;
            string strAccessCount;
            string strPath;
            MRUInfo entity = null;

            // The reader must already sit on an InfoEntity element, because GetAttribute reads the
            // current node only. Nothing here advances the reader.
            if (null != reader)
            {
                strPath = reader.GetAttribute("Path");
                strAccessCount = reader.GetAttribute("AccessCount");
                strAccessTime = reader.GetAttribute("LastAccessTime");
                // If any of the three attributes is missing or empty, no record is built and null
                // is returned, so callers must check for null.
                if (!string.IsNullOrEmpty(strPath) && !string.IsNullOrEmpty(strAccessCount) && !string.IsNullOrEmpty(strAccessTime))
                {
                    int accessCount = 0;
                    DateTime accessTime = DateTime.Now;
                    long timeValue = 0;

                    if (!string.IsNullOrEmpty(strAccessCount))
                    {
                        // A count that fails to parse is left at 0 by TryParse and not rejected.
                        Int32.TryParse(strAccessCount, out accessCount);
                    }

                    if (!string.IsNullOrEmpty(strAccessTime))
                    {
                        // A time that fails to parse leaves timeValue at 0, so FromBinary gives
                        // DateTime.MinValue rather than an error.
                        Int64.TryParse(strAccessTime, out timeValue);
                        accessTime = DateTime.FromBinary(timeValue);
                    }

                    entity = new MRUInfo(strPath, accessCount, accessTime);
                }
            }
            return entity;
        }

        #endregion

        #region : Public/Private/Protected Property :
        public string FilePath
        {
            get 
            {
                return m_strPath; 
            }
            set
            {
                m_strPath = value;                
            }
        }

        public int AccessCount
        {
            get
            {
                return m_accessCount;
            }
            set
            {
                m_accessCount = value;
            }
        }
        public DateTime LastAccessTime
        {
            get
            {
                return m_lastAccessTime;
            }
            set
            {
                m_lastAccessTime = value;
            }
        }
        #endregion
    }
}
