/*
 * Shows one recently used application as a clickable icon in a filter strip and, when clicked,
 * applies that application's filter string through the owning FiltersList. The constructor copies
 * the path, name and access count from an MRUEntity. It restores the selected state when the path
 * matches the saved Setting.m_SelAppFilterPath, then builds the icon, a FilterToggleButton and a
 * dock-aware tooltip once. Selection is held both in the isSelected field and in the button's
 * IsSelected, and SetItemSelected keeps the two in step.
 */
using System;
using System.Windows.Controls;
using Dravovex.DataProcess;
using System.Windows.Input;
using Dravovex.Timeline.UICommon;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Dravovex.Timeline.UICommon
{
    public class ApplicationFilter : ContentControl
    {
        /// <summary>
        /// Starts at 1 but is replaced by the entity's AccessCount when the constructor gets both
        /// an entity and a list.
        /// </summary>
        private int accessCount = 1;
        /// <summary>
        /// Filter text passed to FiltersList.BeginFilter when this item is clicked; it stays empty
        /// until Filters is set.
        /// </summary>
        private string filter = string.Empty;
        private string appFileName = string.Empty;
        private string appFilePath = string.Empty;
        private string appDescription = string.Empty;
        private bool isSelected;
        private bool hasInitialized;

        private Image image = null;
        private FilterToggleButton button = null;

        private MRUEntity mruEntity;
        private FiltersList filtersList;

        public string Filters
        { 
            get{ return filter; }
            set{ filter = value; }
        }

        public Image AppImage
        {
            get{ return image; } 
        }

        public string AppFileName
        {
            get { return appFileName; }
        }

        public string AppFilePath
        {
            get { return appFilePath; }
            set { appFilePath = value; }
        }

        public string AppDescription
        {
            get {return appDescription;}
            // Relies on CreateControl having assigned a ToolTip; when the description is null or
            // empty, the tooltip shows the file name instead.
            set
            {
                appDescription = value;
                if (string.IsNullOrEmpty(appDescription))
                {
                    (this.ToolTip as ToolTip).Content = this.appFileName;
                }
                else
                {
                    (this.ToolTip as ToolTip).Content = this.appDescription;
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set{ isSelected = value;}
        }

        public int AppFilterAccessCount
        {
            get{return accessCount;}
            set
            {
                accessCount = value;
            }
        }

        public ApplicationFilter(MRUEntity mruEntity, FiltersList filtersList)
        {
            Focusable = false;
            // The button, image and tooltip are created only when both arguments are non-null;
            // otherwise the control stays empty and the button field stays null.
            if (mruEntity != null && filtersList != null)
            {
                appFilePath = mruEntity.FullPath;
                this.mruEntity = mruEntity;
                this.appFileName = mruEntity.FileName;
                this.accessCount = mruEntity.AccessCount;
                this.button = new FilterToggleButton();

                // Restores the selection saved by an earlier click; paths are compared
                // case-insensitively under the current culture.
                if (false == string.IsNullOrEmpty(Setting.m_SelAppFilterPath) && appFilePath.Equals(Setting.m_SelAppFilterPath, StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    this.isSelected = true;
                    this.button.IsSelected = true;
                }

                this.filtersList = filtersList;
                
                this.button.Click += new System.Windows.RoutedEventHandler(this.ApplicationFilterButton_Click);

                CreateControl();
            }
        }

        private void ApplicationFilterButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Dravovex.Timeline.UICommon.ToolTipWin.HideTooltip();
            Dravovex.Timeline.UICommon.PreviewWin.HidePreviewDirectly();
            Dravovex.Timeline.UICommon.TipsWindow.Hide();

            // Clicking an already selected item does not deselect it. Otherwise this item is
            // selected, the list clears the other filters and the combo box selection, records
            // this item and starts filtering. The path is then saved so that a rebuilt item comes
            // up selected.
            if (filtersList != null && this.IsSelected == false)
            {
                this.SetItemSelected(true);
                filtersList.SetFiltersUnSelected();
                filtersList.FilterComboBoxWin.SetSelected(false);
                filtersList.SelAppFilter = this;
                filtersList.BeginFilter(this.Filters, true);

                Setting.m_SelAppFilterPath = AppFilePath;
            }
        }

        public void SetItemSelected(bool isSelected)
        {
            this.isSelected = isSelected;
            this.button.IsSelected = isSelected;
        }

        public void SetItemStyle(Style style)
        {
            // A selected item keeps its current style, so restyling the whole list cannot
            // overwrite the selected look.
            if (!isSelected)
                this.button.Style = style;
        }

        public void SetToolTipPosition()
        {
            ToolTip toolTip = this.ToolTip as ToolTip;
            if (null != toolTip)
            {
                toolTip.Placement = Setting.DockDir == Dock.Bottom ? PlacementMode.Top : PlacementMode.Bottom;
                toolTip.VerticalOffset = Setting.DockDir == Dock.Bottom ? -2 : 2;
                toolTip.HorizontalOffset = 1;
            }
        }

        #region private methods

        private void CreateControl()
        {
            // Guarded so the visual tree is built at most once per instance.
            if (!hasInitialized)
            {
                this.image = new Image();
                this.image.Width = Setting.FilterImageWidthAndHeight;
                this.image.Height = Setting.FilterImageWidthAndHeight;
               
                ToolTip toolTip = new ToolTip();
                toolTip.Style = Setting.FilterItemImageTooltipStyle;

                toolTip.Placement = Setting.DockDir == Dock.Bottom ? PlacementMode.Top : PlacementMode.Bottom;
                toolTip.VerticalOffset = Setting.DockDir == Dock.Bottom ? -2 : 2;
                toolTip.HorizontalOffset = 1;
                this.ToolTip = toolTip;
                this.image.Source = Dravovex.Common.APIHelper.ExtractFileIcon(appFilePath, (int)Setting.FilterImageWidthAndHeight, (int)Setting.FilterImageWidthAndHeight);
                // Layout 1 gets a larger 50 by 45 cell; any other layout value gets 36 by 32.
                if (Setting.VegaLayout == 1)
                {
                    this.Width = 50;
                    this.Height = 45;
                }
                else
                {
                    this.Width = 36;
                    this.Height = 32;
                }
                this.button.Content = this.image;
                this.button.Style = Setting.FilterItemNormalStyle;
                this.Margin = new Thickness(4, 0, 4, 0);

                this.hasInitialized = true;
                this.Cursor = Cursors.Hand;

                Content = this.button;
            }
        }

        private void SetSelItemBackground()
        {
            if (isSelected)
            {
                button.Style = Setting.FilterItemSelectedStyle;
            }
            else
            {
                button.Style = Setting.FilterItemNormalStyle;
            }
        }

        #endregion
    }
}
