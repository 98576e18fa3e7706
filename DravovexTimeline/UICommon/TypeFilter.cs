using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Toggle label for one file type (Everything, Documents, Photos, Video); clicking it filters
    /// the timeline to that type's extensions.
    /// </summary>
    public class TypeFilter : ContentControl
    {
        private string filterUINameKey;
        private string filters;
        private string defaultFilters;
        private bool isSelected;
        private int index;
        private bool hasInitialized;

        private FilterToggleButton button = null;
        private Label label = null;

        private FiltersList parentFilterList;

        /// <summary>
        /// Key of the string resource that holds the label text, e.g. "strDocuments".
        /// </summary>
        public string FilterUINameKey
        {
            get { return filterUINameKey; }
        }

        /// <summary>
        /// ".ext;.ext;" list; empty means every file.
        /// </summary>
        public string Filters
        {
            get { return filters; }
            set { filters = value; }
        }

        public string DefaultFilters
        {
            get { return defaultFilters; }
            set { defaultFilters = value; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
        }

        /// <summary>
        /// Position in the filter strip; only index 0 may have an empty filter.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public FiltersList ParentFilterList
        {
            set { parentFilterList = value; }
        }

        public TypeFilter(Setting.TypeFilterItemData data)
        {
            Focusable = false;
            this.filterUINameKey = data.m_strTextKey;
            this.filters = data.m_strFilter;
            this.defaultFilters = data.m_strDefFilter;
            this.isSelected = data.m_isSelected;
        }

        public void SetItemSelected(bool isSelected)
        {
            this.isSelected = isSelected;
            if (this.button != null)
            {
                this.button.IsSelected = isSelected;
                if (isSelected && (Setting.FilterItemLabelSelectedBrush != null))
                {
                    this.label.Foreground = Setting.FilterItemLabelSelectedBrush;
                }
                else
                {
                    this.label.ClearValue(Control.ForegroundProperty);
                }
            }
        }

        /// <summary>
        /// Builds the button and label on the first call only.
        /// </summary>
        public void CreateControl()
        {
            if (!hasInitialized)
            {
                this.label = new Label();
                this.label.Style = Setting.FilterItemLabelStyle;
                // The text follows the string resource, so a change of language shows at once.
                this.label.SetResourceReference(ContentControl.ContentProperty, filterUINameKey);

                this.button = new FilterToggleButton();
                this.button.Content = this.label;
                this.button.Style = Setting.FilterItemNormalStyle;
                this.button.Click += new RoutedEventHandler(this.TypeFilterButton_Click);

                this.Height = (Setting.VegaLayout == 1) ? 45 : 32;
                this.Margin = new Thickness(4, 0, 4, 0);
                this.Cursor = Cursors.Hand;

                this.hasInitialized = true;

                Content = this.button;
                SetItemSelected(isSelected);
            }
        }

        private void TypeFilterButton_Click(object sender, RoutedEventArgs e)
        {
            Dravovex.Timeline.UICommon.ToolTipWin.HideTooltip();
            Dravovex.Timeline.UICommon.PreviewWin.HidePreviewDirectly();
            Dravovex.Timeline.UICommon.TipsWindow.Hide();

            // As with ApplicationFilter: clicking the selected filter does nothing; otherwise the
            // other filters and the combo box are cleared and the board is filtered.
            if (parentFilterList != null && this.IsSelected == false)
            {
                this.SetItemSelected(true);
                parentFilterList.SetFiltersUnSelected();
                parentFilterList.FilterComboBoxWin.SetSelected(false);
                parentFilterList.SelTypeFilter = this;

                // The same rule as FiltersList: an empty filter other than the first shows nothing.
                string strFilters = this.Filters;
                if ((this.Index != 0) && String.IsNullOrEmpty(this.Filters))
                {
                    strFilters = Setting.m_InvalidFilter;
                }
                parentFilterList.BeginFilter(strFilters, true);

                Setting.m_SelAppFilterPath = String.Empty;
            }
        }
    }
}
