using System;
using System.Collections.Generic;
using System.Windows;
using Dravovex.Common;
namespace Dravovex.DataProcess
{
    public class MRUFilter
    {
        #region : Public/Protected/Private Field :
        public string m_Filter;
        private MRUFilterType m_FilterType;
        private string[] m_SplitFilters; // is valid for BasedOnExtensions
        private DateTime m_DateBegin;  // is valid for BasedOnDateSpan
        private DateTime m_DateEnd;  // is valid for BasedOnDateSpan
        #endregion

        #region : Static Field :
        private static Dictionary<string, string> m_Application2Extension = new Dictionary<string, string>();
        #endregion

        #region : Constructs :
        public MRUFilter(DateTime dtBegin, DateTime dtEnd, MRUFilterType filterType)
        {
            this.m_DateBegin = dtBegin;
            this.m_DateEnd = dtEnd;
            this.m_FilterType = filterType;
        }

        public MRUFilter(string strFilter, MRUFilterType filterType)  // arg filterType must be BasedOnExtensions or BasedOnApplication
        {
            this.m_Filter = string.Empty;
            if (MRUFilterType.BasedOnExtensions == filterType)
            {
                if (null != strFilter && strFilter.Length > 0)
                {
                    this.m_Filter = strFilter;

                    if (strFilter[strFilter.Length - 1] == ';')
                    {
                        this.m_Filter = strFilter.Substring(0, strFilter.Length - 1);
                    }
                }
                m_SplitFilters = this.m_Filter.Split(';');
            }
            else if (MRUFilterType.BasedOnApplication == filterType)
            {
                this.m_Filter = strFilter;
            }   
            this.m_FilterType = filterType;
        }

        public MRUFilter()
        {
            this.m_Filter = string.Empty;
        }
        #endregion

        #region : Private/Protected/Public Methods :
        /// <summary>
        /// Used to filter all MRU entities 
        /// </summary>
        /// <param name="dateBegin">the begin date of access time</param>
        /// <param name="dateEnd">the end date of access time</param>
        /// <param name="entity">the MRU entity will be filtered by access time</param>
        /// <returns></returns>
        public bool Filter(DateTime dateBegin, DateTime dateEnd, MRUEntity entity)
        {
            bool isContained = false;
            if (entity.LastAccessTime > dateBegin && entity.LastAccessTime <= dateEnd)
            {
                isContained = true;
            }
            return isContained;
        }

        /// <summary>
        /// Used to filter all MRU entities extension
        /// </summary>
        /// <param name="strExt">use Pattern "xxx;xxx;..."</param>
        /// <param name="entity">the MRU entity will be filtered by access time</param>
        /// <returns></returns>
        public bool Filter(string[] strExts, MRUEntity entity)
        {
            int r = 0;
            bool isContained = false;
            for (r = 0; r < strExts.Length; r += 1)
            {
                if (strExts[r] == entity.FileExt)
                {
                    isContained = true;
                }
            }

            // If no loaded file will display
            if (1 == strExts.Length && "" == strExts[0])
            {
                isContained = true;
            }
            return isContained;
        }

        /// <summary>
        /// Used to filter all MRU entities application, to deal with filter by application
        /// </summary>
        /// <param name="strApp"></param>
        /// <param name="entity">the MRU entity will be filtered by access time</param>
        /// <returns></returns>
        public bool Filter(string strApp, MRUEntity entity)
        {
            string result = null;
            bool isContained = false;

            if (m_Application2Extension.ContainsKey(entity.FileExt))
            {
                if (m_Application2Extension[entity.FileExt].Equals(strApp))
                {
                    isContained = true;
                }
            }
            else
            {
                result = APIHelper.GetAssocApplicationByExt(entity.FileExt);
                m_Application2Extension.Add(entity.FileExt, result);
                if (result.Equals(strApp))
                {
                    isContained = true;
                }
            }
            return isContained;
        }
        public bool DoFilter(MRUEntity entity)
        {
            bool isContained = false;
            switch (m_FilterType)
            {
                case MRUFilterType.BasedOnExtensions: // filter extension list
                        isContained = Filter(m_SplitFilters, entity);                    
                    break;
                case MRUFilterType.BasedOnDateSpan:// filter date span
                        isContained = Filter(m_DateBegin, m_DateEnd, entity);
                    break;
                case MRUFilterType.BasedOnApplication:// filter application list
                    isContained = Filter(m_Filter, entity);
                    break;
                default:
                    break;
             }
            return isContained;
        }
        #endregion
    }
}
