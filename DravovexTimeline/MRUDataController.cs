using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

using Dravovex.DataProcess;
using Dravovex.Timeline.UICommon;

namespace Dravovex.Timeline
{
    /// <summary>
    ///  To manage(binding/filtering/sort) the StackPanel's children
    /// </summary>
    class MRUDataController
    {
        #region Private Fields

        // to manage the whole application' MRUEntities
        MRUSortedList m_MRUFileCollection = null;
        MRUSortedList m_MRUAppCollection = null;

        static private MRUDataController _instance;
        CollectionViewSource m_ViewSource = new CollectionViewSource();


        //
        // filter
        //
        MRUFilter m_PreviousFilter = new MRUFilter();
        MRUFilter m_DefaultFilter = null;
        List<MRUFilter> m_FilterList = new List<MRUFilter>();

        # endregion
        

        # region Public Fields

        public static MRUDataController GlobalDataSource
        {
            get 
            {
                return _instance;
            }
        }
        public ICollectionView ViewSource
        {
            get
            {
                return m_ViewSource.View;
            }
        }
        public MRUSortedList MRUFileCollection
        {
            get
            {
                if (m_MRUFileCollection == null)
                {
                    m_MRUFileCollection = new MRUSortedList();
                }
                return m_MRUFileCollection;
            }
        }
        public MRUSortedList MRUAppCollection
        {
            get
            {
                if (m_MRUAppCollection == null)
                {
                    m_MRUAppCollection = new MRUSortedList();
                }
                return m_MRUAppCollection;
            }
        }
        public MRUFilter DefaultFilter
        {
            set
            {
                m_DefaultFilter = value;
                this.m_FilterList.Clear();
            }
        }
        # endregion

        private MRUDataController()
        {  
        }


        //the code to initial this controller object is put here instead of moving to constructor.
        //this is to avoid to preview initial interviewSource while it is passing source value. since
        //it is static class.
        static MRUDataController()
        {
            if (_instance == null)
            {
                _instance = new MRUDataController();
            }           
        }

        #region Public Methods

        /// <summary>
        /// When click filter by type (except AllGardavanRecord), after we delete a filtered items,
        /// I use System.Windows.Data.CollectionViewSourceFilter() to do filter. So I need to
        /// iterate filtered items here to delete them from m_MRUFileCollection.
        /// 
        /// I haven't find better way.
        /// </summary>
        public void DeleteFilteredItems()
        {
            // Starts from the first visible item; removing the current item from the source moves
            // the view on, so the loop only advances itself when it keeps an item.
            m_ViewSource.View.MoveCurrentToFirst();

            // The loop ends once every visible item has been either removed or skipped; an empty
            // view ends it at once.
            while (!m_ViewSource.View.IsCurrentAfterLast)
            {
                MRUEntity e = (MRUEntity)m_ViewSource.View.CurrentItem;

                // When reach last Item in filtered list, don't move to next.
                // The reason to do is we need to set this Last filtered item to current item
                if (e != null && e.EntityType != MRUEntityType.AllGardavanRecord)
                {
                    m_MRUFileCollection.Remove(e);
                }
                else // move to next;
                {
                    m_ViewSource.View.MoveCurrentToNext();
                }

            }
        }
        public bool IsEmpty
        {
            get
            {
                bool bNotEmpty = false;

                // This getter moves the view's current item as a side effect, so callers that rely
                // on CurrentItem see it changed after reading IsEmpty.
                m_ViewSource.View.MoveCurrentToFirst();
                while (!m_ViewSource.View.IsCurrentAfterLast)
                {
                    MRUEntity e = (MRUEntity)m_ViewSource.View.CurrentItem;

                    // AllGardavanRecord entries do not count, so a view holding only those reports
                    // empty.
                    if (e != null && e.EntityType != MRUEntityType.AllGardavanRecord)
                    {
                        bNotEmpty = true;
                        break;
                    }
                    m_ViewSource.View.MoveCurrentToNext();
                }

                return !bNotEmpty;
            }

        }
        public void ClearFilter()
        {
            this.m_FilterList.Clear();
        }
        public void AddFilter(MRUFilter mruFilter)
        {

            // Filters add up: an item must pass every filter in the list, and nothing removes one
            // filter alone, only ClearFilter or setting DefaultFilter.
            m_FilterList.Add(mruFilter);

            if (m_ViewSource.View != null)
            {
                // View is null until SetData has given the view source a Source, so the refresh is
                // skipped before then.
                m_ViewSource.View.Refresh();
            }
            //this used to clear the wait queue to improve the performance during fast type
            DynaPreviewContentExtractor.ClearWaitQueue();

            m_PreviousFilter = mruFilter;
        }

        public void SortViewSource(string sortLimitation, ListSortDirection direction)
        {

            SortDescription sortName = new SortDescription();
            sortName.PropertyName = sortLimitation;
            sortName.Direction = direction;

            // Only one sort key is ever active; a new call replaces the previous one instead of
            // adding a secondary key.
            m_ViewSource.SortDescriptions.Clear();
            m_ViewSource.SortDescriptions.Add(sortName);
            if( m_ViewSource.View != null )
            {
                m_ViewSource.View.Refresh();
            }

            //It's used to clear the wait queue to improve the performance when doing sorting operation
            DynaPreviewContentExtractor.ClearWaitQueue();

        }

        public void SetData(MRUSortedList fileCollection, MRUSortedList appCollection)
        {
            m_MRUFileCollection = fileCollection;
            m_MRUAppCollection = appCollection;
            m_ViewSource.Source = m_MRUFileCollection;
            // The handler is added on every call, so calling SetData twice runs the filter twice
            // per item.
            m_ViewSource.Filter += new FilterEventHandler(CollectionViewSourceFilter);
        }
        # endregion

        #region Private Methods

        /// <summary>
        /// Accepts an item only when it passes every filter in order, stopping at the first that
        /// fails; with an empty list every item is accepted.
        /// </summary>
        private void CollectionViewSourceFilter(object sender, FilterEventArgs e)
        {
            MRUEntity entity = (MRUEntity)e.Item; 

            // A null item is left with the Accepted value the event arrived with.
            if (entity != null)
            {
                bool bMatchFilter = false;
                
                for (int i = 0; i < m_FilterList.Count; i++)
                {
                    bMatchFilter = m_FilterList[i].DoFilter(entity);
                    if( !bMatchFilter )
                    {
                        break;
                    }
                }
                
                if (bMatchFilter || ( m_FilterList.Count == 0 ))
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }

        # endregion
    }
}
