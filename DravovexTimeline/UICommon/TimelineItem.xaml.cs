using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Dravovex.Common;
using Dravovex.DataProcess;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// The visual of one MRUEntity on the timeline board, the root of the item templates
    /// DTBindedIcon / DTNotBindedIcon. Its DataContext is the entity.
    /// </summary>
    public partial class TimelineItem : UserControl
    {
        #region Properties

        /// <summary>
        /// Shown when the item has no picture of its own, and in place of the picture when the
        /// template does not bind it; it keeps the Image hit-testable for GetChildItemAtPos.
        /// </summary>
        private static readonly BitmapSource PlaceholderImage = CreatePlaceholderImage();

        /// <summary>
        /// Items currently in the visual tree, so HideAllDeleteButton reaches every one of them.
        /// </summary>
        private static readonly List<TimelineItem> loadedItems = new List<TimelineItem>();

        private BitmapSource defaultImage = null;
        private bool isSelected = false;
        private bool isIconBound = true;

        public MRUEntity Entity
        {
            get { return DataContext as MRUEntity; }
        }

        /// <summary>
        /// Set by the template: DTBindedIcon shows the entry's picture, DTNotBindedIcon (used when
        /// the board is scaled below Setting.TimelineItemGrayOutScaleRatio) a gray tile only, and
        /// extracts nothing.
        /// </summary>
        public bool IsIconBound
        {
            get { return isIconBound; }
            set { isIconBound = value; }
        }

        public Image ImgContent
        {
            get { return imgContent; }
        }

        public TextBlock LbDescription
        {
            get { return lbDescription; }
        }

        public Button BtnDelete
        {
            get { return btnDelete; }
        }

        public Visibility DescriptorVisible
        {
            set { lbDescription.Visibility = value; }
        }

        /// <summary>
        /// Marked for deletion; the mark shows as a frame, and Recolor dims the picture.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                bdSelected.Visibility = isSelected ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// True while DynaPreviewContentExtractor still has to render the entry's preview.
        /// </summary>
        public bool NeedExtract { get; set; }

        /// <summary>
        /// The entry's picture: the cached image, the shell's image or the extracted preview.
        /// </summary>
        public BitmapSource DefaultImage
        {
            get { return defaultImage; }
            set
            {
                defaultImage = value;
                if (isIconBound)
                {
                    imgContent.Source = (defaultImage != null) ? defaultImage : PlaceholderImage;
                }
            }
        }

        #endregion Properties

        #region Constructor

        public TimelineItem()
        {
            this.InitializeComponent();
            layoutRoot.Width = Setting.TimelineItemSize.Width;
            layoutRoot.Height = Setting.TimelineItemSize.Height;
            imgContent.Source = PlaceholderImage;

            DataContextChanged += TimelineItem_DataContextChanged;
            Loaded += TimelineItem_Loaded;
            Unloaded += TimelineItem_Unloaded;
            SizeChanged += TimelineItem_SizeChanged;
            MouseEnter += TimelineItem_MouseEnter;
            MouseLeave += TimelineItem_MouseLeave;
            MouseDoubleClick += TimelineItem_MouseDoubleClick;
            btnDelete.Click += BtnDelete_Click;
            itemMenu.Opened += ItemMenu_Opened;
            menuOpen.Click += MenuOpen_Click;
            menuDelete.Click += MenuDelete_Click;
        }

        #endregion Constructor

        #region Function

        /// <summary>
        /// Re-reads the caption and the picture: the image cached by ImageStorage when it is still
        /// current, else the shell's image while DynaPreviewContentExtractor renders a preview.
        /// </summary>
        public void RefreshContent()
        {
            MRUEntity entity = Entity;
            if (entity == null)
            {
                return;
            }

            // Captions follow the time the board is sorted by.
            DateTime time = Setting.IsCreationMode ? entity.CreateTime : entity.LastAccessTime;
            lbDescription.Text = Setting.GetTrimmedTimespanString(time) ?? string.Empty;

            if (isIconBound)
            {
                BitmapSource image = ImageStorage.FindImage(entity);
                if (image != null)
                {
                    NeedExtract = false;
                    DefaultImage = image;
                }
                else
                {
                    DefaultImage = entity.ExtractImage((int)Setting.TimelineItemSize.Width, (int)Setting.TimelineItemSize.Height);
                    if (entity.IsAccessible)
                    {
                        DynaPreviewContentExtractor.BeginExtract(this);
                    }
                }
            }

            Recolor();
        }

        /// <summary>
        /// Dims the picture while the entry is marked for deletion or its file is gone.
        /// </summary>
        public void Recolor()
        {
            MRUEntity entity = Entity;
            bool dimmed = isSelected || (entity != null && !entity.IsReallyAccessible);
            imgContent.Opacity = dimmed ? 0.4 : 1.0;
        }

        public static void HideAllDeleteButton()
        {
            foreach (TimelineItem item in loadedItems)
            {
                item.btnDelete.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Drags the file out of the board, e.g. onto the desktop or into a program. Called by the
        /// sliding animator when a press on this item leaves the window.
        /// </summary>
        public void PerformDragOperation()
        {
            MRUEntity entity = Entity;
            if (entity == null || !entity.IsAccessible || Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            DataObject data = new DataObject(DataFormats.FileDrop, new string[] { entity.FullPath });
            DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Link);
        }

        /// <summary>
        /// Opens the entry with the program the shell associates with it, after following a file
        /// that was moved (MRUEntity.Refresh).
        /// </summary>
        protected void OpenEntity()
        {
            MRUEntity entity = Entity;
            if (entity == null)
            {
                return;
            }

            ToolTipWin.HideTooltip();
            PreviewWin.HidePreviewDirectly();
            TipsWindow.Hide();

            if (!entity.Refresh() || !entity.IsReallyAccessible)
            {
                Recolor();
                TimelinePopupWin.ShowDialog(Application.Current.TryFindResource("strFileNotFound") as string, null, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            StartOpenAnimation();
            try
            {
                Process.Start(entity.FullPath);
            }
            catch (Exception exc)
            {
                Logger.WriteException(exc);
            }
        }

        /// <summary>
        /// The picture swells and fades for a moment, then returns to its place.
        /// </summary>
        protected void StartOpenAnimation()
        {
            DoubleAnimation scaleAnim = new DoubleAnimation(1.0, Setting.TimelineItemOpenAnimMaxScale, Setting.TimelineItemOpenAnimDuration);
            scaleAnim.FillBehavior = FillBehavior.Stop;
            DoubleAnimation alphaAnim = new DoubleAnimation(Setting.TimelineItemOpenAnimMinAlpha, Setting.TimelineItemOpenAnimDuration);
            alphaAnim.FillBehavior = FillBehavior.Stop;

            openAnimScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            openAnimScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
            imgContent.BeginAnimation(UIElement.OpacityProperty, alphaAnim);
        }

        /// <summary>
        /// Marks the entry in TimelineBoard.DeletingItems, the board's delete path: it asks for
        /// confirmation and removes the marked entries when Shift is released.
        /// </summary>
        protected void MarkForDeletion()
        {
            MRUEntity entity = Entity;
            if (entity != null && !TimelineBoard.DeletingItems.Contains(entity))
            {
                TimelineBoard.DeletingItems.Add(entity, entity);
            }
            btnDelete.Visibility = Visibility.Hidden;
            IsSelected = true;
            Recolor();
        }

        protected TimelineBoard FindBoard()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is TimelineBoard))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TimelineBoard;
        }

        private static BitmapSource CreatePlaceholderImage()
        {
            byte[] pixel = new byte[] { 0x80, 0x80, 0x80, 0x80 };
            BitmapSource image = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, pixel, 4);
            image.Freeze();
            return image;
        }

        #endregion Function

        #region Event

        protected void TimelineItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshContent();
        }

        protected void TimelineItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (!loadedItems.Contains(this))
            {
                loadedItems.Add(this);
            }

            // An item realized while Shift is held (Setting.CanShowDelBtn) joins the delete mode
            // the board put the others in.
            MRUEntity entity = Entity;
            if (entity != null)
            {
                bool isMarked = TimelineBoard.DeletingItems.Contains(entity);
                bool canDelete = Setting.CanShowDelBtn && entity.EntityType != MRUEntityType.MRUEntityTypeGromit;
                btnDelete.Visibility = (canDelete && !isMarked) ? Visibility.Visible : Visibility.Hidden;
                IsSelected = isMarked;
                Recolor();
            }
        }

        protected void TimelineItem_Unloaded(object sender, RoutedEventArgs e)
        {
            loadedItems.Remove(this);
        }

        /// <summary>
        /// The panel arranges the item at its scaled size; the content, laid out for
        /// Setting.TimelineItemSize, is scaled along so the caption shrinks with the picture.
        /// </summary>
        protected void TimelineItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double scale = Math.Min(ActualWidth / layoutRoot.Width, ActualHeight / layoutRoot.Height);
            if (scale > 0)
            {
                layoutRoot.LayoutTransform = new ScaleTransform(scale, scale);
            }
        }

        /// <summary>
        /// PreviewOperation 0 opens the full preview (TipsWindow) after a moment of hovering, any
        /// other value the thumbnail popup (PreviewWin); both show the tooltip first.
        /// </summary>
        protected void TimelineItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Setting.PreviewOperation == 0)
            {
                ToolTipWin.ShowTooltip(this);
                TipsWindow.RegisterAutoOpen();
                if (TipsWindow.CurrentItem == this)
                {
                    TipsWindow.CancelAutoClose();
                }
            }
            else
            {
                PreviewWin.ShowPreview(this);
            }
        }

        protected void TimelineItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Setting.PreviewOperation == 0)
            {
                TipsWindow.CancelAutoOpen();
                TipsWindow.RegisterAutoClose();
            }
            else
            {
                PreviewWin.HidePreview();
            }

            // Moving onto the tooltip keeps it open; it closes when the pointer leaves it.
            if (!ToolTipWin.Tooltip.IsMouseOver)
            {
                ToolTipWin.HideTooltip();
            }
        }

        protected void TimelineItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                OpenEntity();
            }
        }

        protected void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            MarkForDeletion();
        }

        protected void ItemMenu_Opened(object sender, RoutedEventArgs e)
        {
            ToolTipWin.HideTooltip();
            PreviewWin.HidePreviewDirectly();
            TipsWindow.CancelAutoOpen();
            TipsWindow.Hide();

            MRUEntity entity = Entity;
            if (entity != null)
            {
                Image icon = new Image();
                icon.Width = Setting.ContextMenuIconSize;
                icon.Height = Setting.ContextMenuIconSize;
                icon.Source = entity.ExtractIcons(Setting.ContextMenuIconSize, Setting.ContextMenuIconSize);
                menuOpen.Icon = icon;
                menuDelete.IsEnabled = entity.EntityType != MRUEntityType.MRUEntityTypeGromit;
            }
        }

        protected void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenEntity();
        }

        /// <summary>
        /// Marks the entry and ends the delete mode, so the board asks for confirmation and
        /// removes it the same way as after Shift is released.
        /// </summary>
        protected void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            TimelineBoard board = FindBoard();
            if (board != null)
            {
                MarkForDeletion();
                board.IsShiftKeyDown = false;
            }
        }

        #endregion Event
    }
}
