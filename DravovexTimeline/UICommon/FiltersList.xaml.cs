/*
 * Shows the timeline's filter bar: type filters in labelDockPanel and application filters in
 * imageDockPanel, with applications beyond Setting.MaxAppFilterCount placed in a FilterComboBox.
 * Applying a filter goes through BeginFilter, which replaces the global data source's filter with
 * a single extension-based MRUFilter. Each application filter's extension list comes from matching
 * recent files' extensions against their open-with lists, which are cached per extension.
 * AddFilters builds everything and then subscribes to the recent app and file collections, whose
 * Add events extend filters, refresh access counts and rebuild the application panel through
 * AddAppFilters. IsContains stores a matched description in strDescription, which callers read
 * right after it runs.
 */
#region using
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dravovex.Common;
using Dravovex.DataProcess;
#endregion

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Sorts by descending access count: Compare returns 1 when y's count is at least x's, placing
    /// x after y, and 0 when either argument is not an ApplicationFilter.
    /// </summary>
    public class FilterItemAppComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            ApplicationFilter appFilter1 = x as ApplicationFilter;
            ApplicationFilter appFilter2 = y as ApplicationFilter;
            int nCompareResult = 0;

            if ((appFilter1 != null) && (appFilter2 != null))
            {
                nCompareResult = (appFilter2.AppFilterAccessCount >= appFilter1.AppFilterAccessCount) ? 1 : -1;
            }

            return nCompareResult;
        }
    }

    /// <summary>
    /// FiltersList.xaml 的交互逻辑
    /// </summary>
    public partial class FiltersList : ContentControl
    {
        private TypeFilter selTypeFilter;
        private ApplicationFilter selAppFilter;
        private FilterComboBox filterComboBox;
        private DateTime lastUpdateTime = DateTime.Now;
        /// <summary>
        /// Open-with lists keyed by FileExt, shared by GetApplicationFilter and GetOpenWithList.
        /// </summary>
        private Hashtable hashExt2AssocAppListMap = new Hashtable();
        private MRUEntity newAddedEntity;
        private double horizontalWidth;
        /// <summary>
        /// False exactly while AddAppFilters clears the combo box, and while it sets the index when
        /// there was no earlier selection.
        /// </summary>
        public bool IsNeedProcSelIndexChanged = true;
        /// <summary>
        /// Extensions found not to open with the application being examined; cleared at the start
        /// of every GetApplicationFilter call.
        /// </summary>
        private ArrayList invalidExtToApp = new ArrayList();
        /// <summary>
        /// Description of the last application entry matched by IsContains.
        /// </summary>
        private String strDescription = String.Empty;
        public TypeFilter SelTypeFilter
        {
            get { return selTypeFilter; }
            set { selTypeFilter = value; }
        }

        public ApplicationFilter SelAppFilter
        {
            get { return selAppFilter; }
            set { selAppFilter = value; }
        }

        public FilterComboBox FilterComboBoxWin
        {
            get { return filterComboBox; }
        }

        public FiltersList()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FiltersList_Loaded);
            horizontalWidth = grid.Width;
            filterComboBox = new FilterComboBox(this);
        }

        public void AddFilters()
        {
            // Order matters: type filters are built first, then the application filter list is
            // computed, then it is displayed.
            AddTypeFilters();
            SetAppFiltersList();
            AddAppFilters();


            // With nothing selected by either step, the first type filter is selected and applied
            // without animation, and the combo box goes to its last item when docked at the
            // bottom, otherwise its first.
            if ((selAppFilter == null) && (selTypeFilter == null) && (Setting.g_TypeFilterList.Count > 0))
            {
                selTypeFilter = Setting.g_TypeFilterList[0] as TypeFilter;
                if (selTypeFilter != null)
                {
                    selTypeFilter.SetItemSelected(true);
                    BeginFilter(selTypeFilter.Filters, false);

                    Setting.m_SelAppFilterPath = String.Empty;
                    filterComboBox.SelectedIndex = (Setting.DockDir == System.Windows.Controls.Dock.Bottom) ? filterComboBox.Items.Count - 1 : 0;
                }
            }

            this.UpdateLayout();

            // Subscribed only after the lists are built, so the handlers act on a populated filter
            // bar.
            MRUDataController.GlobalDataSource.MRUAppCollection.CollectionChanged += MRUAppCollection_CollectionChanged;
            MRUDataController.GlobalDataSource.MRUFileCollection.CollectionChanged += MRUFileCollection_CollectionChanged;

        }

        public void AddDefTypeFilters()
        {
            // Drops any application selection, including the stored path; AddTypeFilters then
            // reselects whichever type filter is marked IsSelected.
            labelDockPanel.Children.Clear();

            if (selAppFilter != null)
            {
                selAppFilter.SetItemSelected(false);
                Setting.m_SelAppFilterPath = String.Empty;
                selAppFilter = null;
            }
            selTypeFilter = null;

            AddTypeFilters();
        }

        public void UpdateTimelineLayout()
        {
            if (selTypeFilter != null)
            {
                // Example: a filter at Index 2 with empty Filters applies Setting.m_InvalidFilter,
                // while the one at Index 0 with empty Filters applies an empty string.
                String strFilters = selTypeFilter.Filters.ToLower();
                if (selTypeFilter.Index != 0 && String.IsNullOrEmpty(selTypeFilter.Filters))
                {
                    strFilters = Setting.m_InvalidFilter;
                }
                MRUDataController.GlobalDataSource.ClearFilter();
                MRUDataController.GlobalDataSource.AddFilter(new MRUFilter(strFilters, MRUFilterType.BasedOnExtensions));
            }
        }

        public void ResetUI()
        {
            AddAppFilters();

            filterComboBox.ResetDropDownDirection();

            this.UpdateLayout();
        }

        public void SetFiltersUnSelected()
        {
            if (selAppFilter != null)
            {
                selAppFilter.SetItemSelected(false);
                selAppFilter = null;
            }
            if (selTypeFilter != null)
            {
                selTypeFilter.SetItemSelected(false);
                selTypeFilter = null;
            }
        }

        public void BeginFilter(String strFilters, bool isNeedAnimation)
        {
            // Cleared first so only this one filter is active; extensions are lowercased.
            MRUDataController.GlobalDataSource.ClearFilter();
            MRUDataController.GlobalDataSource.AddFilter(new MRUFilter(strFilters.ToLower(), MRUFilterType.BasedOnExtensions));

            TimelineMainWin timelineWin = Application.Current.MainWindow as TimelineMainWin;
            if ((timelineWin != null) && isNeedAnimation)
            {
                // The spread animation is queued at Input priority, but the panel's offset is set
                // to OffsetMax immediately, before the animation runs.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(() =>
                {
                    timelineWin.timelineBoard.StartSpreadAnimation(0.3, 0, Setting.TimelineFilterSpreadDuration);
                }));

                if (timelineWin.timelineBoard.ItemsPanel != null)
                    timelineWin.timelineBoard.ItemsPanel.ScaledOffset = timelineWin.timelineBoard.ItemsPanel.OffsetMax;
            }
        }

        #region Private Member Function
        private void FiltersList_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }

        protected String GetApplicationFilter(String strAppFileName)
        {
            ArrayList openWithList = null;
            String strFilter = String.Empty;

            invalidExtToApp.Clear();

            // Only names ending in .exe, in any case, get a filter; others return an empty string.
            // Each recent file's extension is appended as "ext;" when its open-with list matches
            // the application. Example: files with extensions x, x, y where only x's list matches
            // give "x;": the second x is skipped as already present and y goes into
            // invalidExtToApp.
            if ((strAppFileName != null) && strAppFileName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (MRUEntity entity in MRUDataController.GlobalDataSource.MRUFileCollection)
                {
                    openWithList = hashExt2AssocAppListMap[entity.FileExt] as ArrayList;
                    if (openWithList != null)
                    {
                        if (invalidExtToApp.Contains(entity.FileExt))
                            continue;

                        if (strFilter.ToLower().Contains(entity.FileExt+ ";"))
                            continue;

                        if (IsContains(openWithList, strAppFileName))
                            strFilter += entity.FileExt + ";";
                        else
                            invalidExtToApp.Add(entity.FileExt);
                    }
                    else
                    {
                        // Open-with lists are cached per extension for the lifetime of the
                        // control; a null list is not cached, so it is looked up again next time.
                        openWithList = APIHelper.GetOpenWithListByExt(entity.FileExt, true);
                        if (openWithList != null)
                            hashExt2AssocAppListMap.Add(entity.FileExt, openWithList);
                        if (IsContains(openWithList, strAppFileName))
                            strFilter += entity.FileExt + ";";
                        else
                            invalidExtToApp.Add(entity.FileExt);
                    }
                }
            }
            return strFilter;
        }

        protected int GetIndexOf(String strAppFilePath)
        {
            Int32 nIndex = 0;

            if ((strAppFilePath != null) && (strAppFilePath != String.Empty))
            {
                // The position follows the order of Keys, the same order
                // UpdateAppFilterAccessCount uses with GetKey and RemoveAt. The comparison ignores
                // case; null, empty or unknown paths give -1.
                foreach (ApplicationFilter oFilter in Setting.g_AppFilterList.Keys)
                {
                    if (oFilter.AppFilePath.Equals(strAppFilePath, StringComparison.CurrentCultureIgnoreCase))
                        return nIndex;

                    nIndex += 1;
                }
            }
            return -1;
        }

        protected bool IsContains(ArrayList openWithList, String strAppFileName)
        {
            // A match is a case-insensitive substring test of an entry's path against
            // strAppFileName. With Setting.IsAssocAppFilters any entry may match, otherwise only
            // the first. Example: an entry path ending in \Tool.EXE contains "tool.exe", so it
            // matches and its description goes into strDescription.
            if (openWithList != null)
            {
                if (Setting.IsAssocAppFilters)
                {
                    foreach (AssocApplication assocApp in openWithList)
                    {
                        if (assocApp.strAppFilePath.ToLower().Contains(strAppFileName.ToLower()))
                        {
                            strDescription = assocApp.strAppDescription;
                            return true;
                        }
                    }
                }
                else
                {
                    if ((openWithList.Count > 0) && ((openWithList[0] as AssocApplication).strAppFilePath.ToLower().Contains(strAppFileName.ToLower())))
                    {
                        strDescription = (openWithList[0] as AssocApplication).strAppDescription;
                        return true;
                    }
                }
            }
            return false;
        }

        protected bool IsContainsDescription(String strAppDescription)
        {
            // Application filters are kept unique by description, compared ignoring case; null or
            // empty input never matches.
            if ((strAppDescription != null) && (strAppDescription != String.Empty))
            {
                foreach (ApplicationFilter oFilter in Setting.g_AppFilterList.Keys)
                {
                    if (string.Compare(oFilter.AppDescription, strAppDescription, true) == 0)
                        return true;
                }
            }
            return false;
        }

        protected bool IsContainsFileName(String strApplicationFileName)
        {
            // The same check by file name, used to skip applications that already have a filter.
            if ((strApplicationFileName != null) && (strApplicationFileName != String.Empty))
            {
                foreach (ApplicationFilter oFilter in Setting.g_AppFilterList.Keys)
                {
                    if (string.Compare(oFilter.AppFileName, strApplicationFileName, true) == 0)
                        return true;
                }
            }
            return false;
        }

        protected void AddTypeFilters()
        {
            // Indexes follow list order. A selected filter is applied at once, and if several are
            // marked selected the last one ends up in selTypeFilter. An empty filter at Index 0 is
            // applied as an empty string, any other as Setting.m_InvalidFilter.
            labelDockPanel.Children.Clear();
            int nIndex = 0;

            foreach (TypeFilter filter in Setting.g_TypeFilterList)
            {
                filter.CreateControl();
                filter.Index = nIndex++;
                filter.ParentFilterList = this;
                if (filter.IsSelected)
                {
                    String strFilters = filter.Filters;
                    if ((filter.Index != 0) && (String.IsNullOrEmpty(filter.Filters)))
                    {
                        strFilters = Setting.m_InvalidFilter;
                    }
                    BeginFilter(strFilters, false);

                    selTypeFilter = filter;
                    Setting.m_SelAppFilterPath = String.Empty;
                }
                labelDockPanel.Children.Add(filter);
            }
        }
        
        protected void AddAppFilters()
        {
            // Rebuilds the application panel from scratch, applying any selected filter along the
            // way. The first Setting.MaxAppFilterCount filters become panel children; the rest go
            // into the combo box, whose AddItem flag is false only when docked at the bottom.
            imageDockPanel.Children.Clear();

            IsNeedProcSelIndexChanged = false;
            filterComboBox.ClearAllItems();
            IsNeedProcSelIndexChanged = true;

            int nIndex = 0;
            foreach (ApplicationFilter oFilter in Setting.g_AppFilterList.Keys)
            {
                if (oFilter.IsSelected)
                {
                    selAppFilter = oFilter;
                    oFilter.SetItemSelected(true);

                    BeginFilter(oFilter.Filters, false);
                }

                if (nIndex < Setting.MaxAppFilterCount)
                {
                    imageDockPanel.Children.Add(oFilter);
                    oFilter.SetToolTipPosition();
                }
                else
                {
                    filterComboBox.AddItem(oFilter, (Setting.DockDir == System.Windows.Controls.Dock.Bottom) ? false : true);
                }

                nIndex += 1;
            }

            if (filterComboBox.Items.Count > 0)
            {
                // With no earlier selection the combo box shows its last item when docked at the
                // bottom, otherwise its first, and is marked unselected; an earlier selection is
                // kept and marked selected. Either way the shown item is collapsed in the list,
                // and the combo box joins the panel only when it holds items.
                int nPreSelectedItemIndex = filterComboBox.GetSelectedItemIndex();

                if (nPreSelectedItemIndex < 0)
                {
                    IsNeedProcSelIndexChanged = false;
                    filterComboBox.SelectedIndex = (Setting.DockDir == System.Windows.Controls.Dock.Bottom) ? filterComboBox.Items.Count - 1 : 0;

                    filterComboBox.PreSelectedItem = (ComboBoxItem)filterComboBox.SelectedItem;
                    filterComboBox.PreSelectedItem.Visibility = Visibility.Collapsed;

                    IsNeedProcSelIndexChanged = true;

                    filterComboBox.SetSelected(false);
                }
                else
                {
                    filterComboBox.SelectedIndex = nPreSelectedItemIndex;

                    filterComboBox.PreSelectedItem = (ComboBoxItem)filterComboBox.SelectedItem;
                    filterComboBox.PreSelectedItem.Visibility = Visibility.Collapsed;
                    filterComboBox.SetSelected(true);
                }

                filterComboBox.SetToolTipPosition();

                filterComboBox.ShowHideComboBoxPopup();
                filterComboBox.UpdateLayout();
                imageDockPanel.Children.Add(filterComboBox);
            }

            this.UpdateLayout();
        }

        protected void SetAppFiltersList()
        {
            // Only recent applications still present on disk are considered; an exception is
            // logged, and the list keeps whatever was added before it.
            Setting.g_AppFilterList.Clear();
            try
            {
                String strFilter = String.Empty;
                ApplicationFilter appFilter;
                foreach (MRUEntity entity in MRUDataController.GlobalDataSource.MRUAppCollection)
                {
                    if (File.Exists(entity.FullPath))
                    {
                        // Paths containing "~" are normalized with Path.GetFullPath before the
                        // file name is used.
                        if (entity.FullPath.Contains("~"))
                        {
                            entity.FullPath = Path.GetFullPath(entity.FullPath);
                        }
                        strFilter = GetApplicationFilter(entity.FileName);
                        // Applications already marked valid are kept even when no recent file
                        // matches, with Setting.m_InvalidFilter and their own description. Others
                        // are added only when some extension matched, taking strDescription and
                        // becoming marked valid. Both need an icon source and a description not
                        // yet listed.
                        if (entity.IsValidAssocApp)
                        {
                            appFilter = new ApplicationFilter(entity, this);
                            appFilter.Filters = (String.IsNullOrEmpty(strFilter)) ? Setting.m_InvalidFilter : strFilter;
                            appFilter.AppDescription = entity.FileDescription;
                            if ((appFilter.AppImage.Source != null) && (!IsContainsDescription(appFilter.AppDescription)))
                                Setting.g_AppFilterList.Add(appFilter, appFilter.AppFilterAccessCount);
                        }
                        else if (strFilter != String.Empty)
                        {
                            appFilter = new ApplicationFilter(entity, this);
                            appFilter.Filters = strFilter;
                            appFilter.AppDescription = strDescription;
                            entity.FileDescription = strDescription;
                            if ((appFilter.AppImage.Source != null) && (!IsContainsDescription(appFilter.AppDescription)))
                            {
                                entity.IsValidAssocApp = true;
                                Setting.g_AppFilterList.Add(appFilter, appFilter.AppFilterAccessCount);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.WriteException(Ex);
            }
        }

        protected void AddAppToCollection(MRUEntity curNewEntity)
        {
            // Unlike SetAppFiltersList there is no icon check. Null entities, names already
            // listed, non-.exe names and applications no recent file opens with change nothing; an
            // added filter rebuilds the panel.
            if ((curNewEntity != null) && !IsContainsFileName(curNewEntity.FileName))
            {
                String strFilter = GetApplicationFilter(curNewEntity.FileName);
                if (strFilter != String.Empty)
                {
                    ApplicationFilter appFilter = new ApplicationFilter(curNewEntity, this);
                    appFilter.Filters = strFilter;
                    appFilter.AppDescription = strDescription;
                    curNewEntity.FileDescription = strDescription;
                    if (!IsContainsDescription(appFilter.AppDescription))
                    {
                        curNewEntity.IsValidAssocApp = true;
                        Setting.g_AppFilterList.Add(appFilter, appFilter.AppFilterAccessCount);
                        AddAppFilters();
                    }
                }
            }
        }

        protected void UpdateAppFilterAccessCount(int nIndex, MRUEntity curAppEntity)
        {
            // Out-of-range indexes and null entities are ignored. The entry is removed and
            // re-added with the entity's current AccessCount as its value, then the panel is
            // rebuilt.
            if ((curAppEntity != null) && (nIndex >= 0) && (nIndex < Setting.g_AppFilterList.Count))
            {
                ApplicationFilter appFilter = Setting.g_AppFilterList.GetKey(nIndex) as ApplicationFilter;
                appFilter.AppFilterAccessCount = curAppEntity.AccessCount;
                Setting.g_AppFilterList.RemoveAt(nIndex);
                Setting.g_AppFilterList.Add(appFilter, appFilter.AppFilterAccessCount);
                AddAppFilters();
            }
        }

        /// <summary>
        /// As in GetApplicationFilter, a null open-with list is not cached, so it is queried again
        /// next time.
        /// </summary>
        protected ArrayList GetOpenWithList(String strFileExt)
        {
            if (String.IsNullOrEmpty(strFileExt))
                return null;

            ArrayList arrOpenWithList = hashExt2AssocAppListMap[strFileExt] as ArrayList;
            if (arrOpenWithList == null)
            {
                arrOpenWithList = APIHelper.GetOpenWithListByExt(strFileExt, true);
                if (arrOpenWithList != null)
                    hashExt2AssocAppListMap.Add(strFileExt, arrOpenWithList);
            }
            return arrOpenWithList;

        }

        protected void MRUAppCollection_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are handled, and only the first new item is read. A known path gets
            // its access count refreshed; an unknown one is offered to AddAppToCollection.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                #region

                MRUEntity curNewEntity = e.NewItems[0] as MRUEntity;
                if (curNewEntity != null)
                {
                    newAddedEntity = curNewEntity;
                    int nIndex = GetIndexOf(curNewEntity.FullPath);
                    if (nIndex < 0)
                    {
                        AddAppToCollection(curNewEntity);
                        return;
                    }
                    UpdateAppFilterAccessCount(nIndex, curNewEntity);
                }
                #endregion
            }
        }

        protected void MRUFileCollection_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Every non-folder file is rechecked, not only the added one. For each, the first
                // recent application in its open-with list is offered to AddAppToCollection, which
                // ignores names already listed; without one, the first recommended application for
                // the extension is offered when its path is not yet listed.
                foreach (MRUEntity fileEntity in MRUDataController.GlobalDataSource.MRUFileCollection)
                {
                    if (fileEntity.EntityType != MRUEntityType.FOLDER_TYPE)
                    {
                        bool bNewAppFound = true;
                        ArrayList openWithList = GetOpenWithList(fileEntity.FileExt);

                        foreach (MRUEntity appEntity in MRUDataController.GlobalDataSource.MRUAppCollection)
                        {
                            // Here the associated path is tested for containing the application's
                            // full path.
                            if (IsContains(openWithList, appEntity.FullPath))
                            {
                                AddAppToCollection(appEntity);
                                bNewAppFound = false;
                                break;
                            }
                        }
                        if (bNewAppFound)
                        {
                            ArrayList arrApps = APIHelper.GetRecommendedAppByExt(fileEntity.FileExt);
                            if (arrApps.Count > 0)
                            {
                                String strFullPath = (arrApps[0] as AssocApplication).strAppFilePath;
                                MRUEntity tempMRUEntity = MRUEntity.CreateEntity(strFullPath);
                                if (GetIndexOf(strFullPath) < 0)
                                {
                                    AddAppToCollection(tempMRUEntity);
                                }
                            }
                        }
                    }
                }

                #region

                // The new file's extension is then appended to each filter whose application opens
                // it and which lacks it; a filter holding only Setting.m_InvalidFilter is replaced
                // by that extension.
                MRUEntity newEntity = e.NewItems[0] as MRUEntity;
                if (newEntity != null)
                {
                    ArrayList openWithList = GetOpenWithList(newEntity.FileExt);
                    foreach (ApplicationFilter appFilter in Setting.g_AppFilterList.Keys)
                    {
                        if (!appFilter.Filters.Contains(newEntity.FileExt + ";") && IsContains(openWithList, appFilter.AppFileName))
                        {
                            if (appFilter.Filters.Equals(Setting.m_InvalidFilter, StringComparison.CurrentCultureIgnoreCase))
                            {
                                appFilter.Filters = newEntity.FileExt + ";";
                            }
                            else
                            {
                                appFilter.Filters = appFilter.Filters + newEntity.FileExt + ";";
                            }
                        }
                    }
                }
                // Rebuilt on every Add, even when no filter changed.
                AddAppFilters();
                #endregion
            }
        }
        #endregion
    }
}
