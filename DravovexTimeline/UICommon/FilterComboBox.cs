using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Drop-down for the programs that do not fit in the filter strip. The box shows one program,
    /// PreSelectedItem, which is hidden in the list. Choosing a program from the list, or clicking
    /// the shown one, filters the timeline to it as an ApplicationFilter click does.
    /// </summary>
    public class FilterComboBox : ComboBox
    {
        private FiltersList owner;
        private ComboBoxItem preSelectedItem;
        private bool isSelected;
        private bool hasDropDownItems;
        private DataTemplate iconTemplate;

        public ComboBoxItem PreSelectedItem
        {
            get { return preSelectedItem; }
            set { preSelectedItem = value; }
        }

        public FilterComboBox(FiltersList owner)
        {
            this.owner = owner;
            Focusable = false;
            Cursor = Cursors.Hand;

            // As large as a program icon of the strip, plus the drop-down arrow.
            Width = ((Setting.VegaLayout == 1) ? 50 : 36) + SystemParameters.VerticalScrollBarWidth;
            Height = (Setting.VegaLayout == 1) ? 45 : 32;
            Margin = new Thickness(4, 0, 4, 0);
            MaxDropDownHeight = Setting.AppFileItemWidthAndHeight * Setting.MaxNumberOfComboBoxItem;

            ToolTip toolTip = new ToolTip();
            toolTip.Style = Setting.FilterItemImageTooltipStyle;
            this.ToolTip = toolTip;

            // Each item holds its icon as data shown through this template, not as an Image
            // element, so the box can show the chosen item's icon while the item stays in the list.
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding());
            image.SetValue(FrameworkElement.WidthProperty, Setting.FilterImageWidthAndHeight);
            image.SetValue(FrameworkElement.HeightProperty, Setting.FilterImageWidthAndHeight);
            iconTemplate = new DataTemplate();
            iconTemplate.VisualTree = image;
            iconTemplate.Seal();

            SetSelected(false);
        }

        /// <summary>
        /// Adds the program at the end of the list when append is true, otherwise at the start.
        /// </summary>
        public void AddItem(ApplicationFilter filter, bool append)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = filter.AppImage.Source;
            item.ContentTemplate = iconTemplate;
            item.Tag = filter;
            item.Height = Setting.AppFileItemWidthAndHeight;
            item.HorizontalContentAlignment = HorizontalAlignment.Center;
            item.VerticalContentAlignment = VerticalAlignment.Center;

            ToolTip toolTip = new ToolTip();
            toolTip.Style = Setting.FilterItemImageTooltipStyle;
            toolTip.Content = GetFilterName(filter);
            item.ToolTip = toolTip;

            if (append)
            {
                Items.Add(item);
            }
            else
            {
                Items.Insert(0, item);
            }
        }

        public void ClearAllItems()
        {
            Items.Clear();
            preSelectedItem = null;
        }

        /// <summary>
        /// Index of the item whose program is the selected filter, or -1.
        /// </summary>
        public int GetSelectedItemIndex()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ComboBoxItem item = Items[i] as ComboBoxItem;
                ApplicationFilter filter = (item != null) ? item.Tag as ApplicationFilter : null;
                if ((filter != null) && filter.IsSelected)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The list opens away from the screen edge: upwards when docked at the bottom.
        /// </summary>
        public void ResetDropDownDirection()
        {
            Popup popup = GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
            {
                popup.Placement = (Setting.DockDir == Dock.Bottom) ? PlacementMode.Top : PlacementMode.Bottom;
            }
        }

        /// <summary>
        /// Marks the combo box as the selected filter or not.
        /// </summary>
        public void SetSelected(bool selected)
        {
            isSelected = selected;

            Brush brush = selected ? Setting.FilterItemExpanderSelectedBrush : Setting.FilterItemExpanderNormalBrush;
            if (brush != null)
            {
                Background = brush;
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }

        /// <summary>
        /// The tooltip names the shown program and opens on the side away from the screen edge.
        /// </summary>
        public void SetToolTipPosition()
        {
            ToolTip toolTip = this.ToolTip as ToolTip;
            if (null != toolTip)
            {
                toolTip.Content = (preSelectedItem != null) ? GetFilterName(preSelectedItem.Tag as ApplicationFilter) : String.Empty;
                toolTip.Placement = Setting.DockDir == Dock.Bottom ? PlacementMode.Top : PlacementMode.Bottom;
                toolTip.VerticalOffset = Setting.DockDir == Dock.Bottom ? -2 : 2;
                toolTip.HorizontalOffset = 1;
            }
        }

        /// <summary>
        /// The shown program is hidden in the list, so with a single program the list would be
        /// empty: the drop-down then stays closed.
        /// </summary>
        public void ShowHideComboBoxPopup()
        {
            hasDropDownItems = Items.Count > 1;
            if (!hasDropDownItems && IsDropDownOpen)
            {
                IsDropDownOpen = false;
            }
        }

        #region protected methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ResetDropDownDirection();
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            if (!hasDropDownItems)
            {
                IsDropDownOpen = false;
                return;
            }
            base.OnDropDownOpened(e);
        }

        /// <summary>
        /// While the combo box is not the selected filter, a press on the shown program, left of
        /// the drop-down arrow, selects it; the arrow opens the list.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!isSelected && !IsDropDownOpen && (preSelectedItem != null) &&
                (e.GetPosition(this).X < ActualWidth - SystemParameters.VerticalScrollBarWidth))
            {
                SelectFilter(preSelectedItem);
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Changes made by FiltersList while it refills the list are ignored
        /// (IsNeedProcSelIndexChanged); a program chosen by the user becomes the shown one.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            ComboBoxItem item = SelectedItem as ComboBoxItem;
            if (owner.IsNeedProcSelIndexChanged && (item != null) && (item != preSelectedItem))
            {
                if (preSelectedItem != null)
                {
                    preSelectedItem.Visibility = Visibility.Visible;
                }
                preSelectedItem = item;
                preSelectedItem.Visibility = Visibility.Collapsed;

                SelectFilter(item);
                SetToolTipPosition();
                ShowHideComboBoxPopup();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Does what an ApplicationFilter click does, for the item's program.
        /// </summary>
        private void SelectFilter(ComboBoxItem item)
        {
            ApplicationFilter filter = item.Tag as ApplicationFilter;
            if (filter != null && filter.IsSelected == false)
            {
                Dravovex.Timeline.UICommon.ToolTipWin.HideTooltip();
                Dravovex.Timeline.UICommon.PreviewWin.HidePreviewDirectly();
                Dravovex.Timeline.UICommon.TipsWindow.Hide();

                filter.SetItemSelected(true);
                owner.SetFiltersUnSelected();
                this.SetSelected(true);
                owner.SelAppFilter = filter;
                owner.BeginFilter(filter.Filters, true);

                Setting.m_SelAppFilterPath = filter.AppFilePath;
            }
        }

        private static string GetFilterName(ApplicationFilter filter)
        {
            if (filter == null)
                return String.Empty;
            return String.IsNullOrEmpty(filter.AppDescription) ? filter.AppFileName : filter.AppDescription;
        }

        #endregion
    }
}
