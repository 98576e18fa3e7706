/*
 * Hosts the timeline as a WPF user control whose ItemsControl lays items out in a
 * VirtualizingTimelinePanel, which is only found after Loaded by walking the visual tree. Once
 * that panel is found, the board builds its sliding, scaling, scrolling and spread animators
 * around it; until then ItemsPanel and the animators are null, so most methods check for the panel
 * first. ResetUI and AdjustChildSize place and size the background, canvases and slider controls
 * for each Setting.DockDir value. Setting IsShiftKeyDown true shows per-item delete buttons;
 * setting it false asks the user to confirm removal of the entities queued in the static
 * DeletingItems table and then clears that table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using Dravovex.Timeline.UIProcessor;
using Dravovex.DataProcess;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// TimelineBoard
    /// </summary>
    public partial class TimelineBoard : UserControl
    {
        #region Properties
        public const double SLIDER_FARSLIDER_SPACE = 10;
        /// <summary>
        /// Thickness and length of the far sliders in the Left and Right docks; ResetUI assigns the
        /// HEIGHT constant to Width and the WIDTH constant to Height, giving a slider 128 wide and
        /// 10 tall.
        /// </summary>
        private const double V_FAR_SLIDER_WIDTH = 10;
        private const double V_FAR_SLIDER_HEIGHT = 128;
        bool isShiftKeyDown = false;
        /// <summary>
        /// Setting.CanShowDelBtn is written only when the value changes, but ChangeDelBtnVisibility
        /// runs on every assignment. So setting false twice prompts at most once, because the first
        /// call empties DeletingItems, and the second call just hides the buttons again.
        /// </summary>
        public bool IsShiftKeyDown
        {
            get { return isShiftKeyDown; }
            set
            {
                if (isShiftKeyDown != value)
                {
                    isShiftKeyDown = value;
                    Setting.CanShowDelBtn = isShiftKeyDown;
                }
                
                ChangeDelBtnVisibility();
            }
        }

        /// <summary>
        /// Collection of timeline items.
        /// </summary>
        public IEnumerable ItemsSource
        {
            // Passes straight through to itemsCtl, so the collection feeds the panel that
            // TimelineBoard_Loaded later finds.
            get { return itemsCtl.ItemsSource as IEnumerable; }
            set { itemsCtl.ItemsSource = value; }
        }

        /// <summary>
        /// Stays null until TimelineBoard_Loaded finds the panel inside itemsCtl's template.
        /// </summary>
        private VirtualizingTimelinePanel itemsPanel;
        public VirtualizingTimelinePanel ItemsPanel
        {
            get { return itemsPanel; }
        }

        private TimelinePanelSlidingAnimator slidingAnimator;
        internal TimelinePanelSlidingAnimator SlidingAnimator
        {
            get { return slidingAnimator; }
        }

        private TimelineBoardScalingAnimator scaleAnimator;
        internal TimelineBoardScalingAnimator ScaleAnimator
        {
            get { return scaleAnimator; }
        }

        private TimelineBoardScrollingAnimator scrollAnimator;
        internal TimelineBoardScrollingAnimator ScrollAnimator
        {
            get { return scrollAnimator; }
        }

        private DoubleAnimation spreadAnimator;
        /// <summary>
        /// Static, so every TimelineBoard instance shares one queue of items marked for deletion.
        /// </summary>
        private static Hashtable deletingItems = null;
        /// <summary>
        /// Item delete
        /// </summary>
        public static Hashtable DeletingItems
        {
            get 
            {
                if (deletingItems == null)
                {
                    deletingItems = new Hashtable();                   
                }
                return deletingItems;
            }
        }

        
        #endregion Properties

        #region Constructor

        
        /// <summary>
        /// Setup is deferred to Loaded because the items panel lives in itemsCtl's generated visual
        /// tree and is not reachable right after InitializeComponent.
        /// </summary>
        public TimelineBoard()
        {
            this.InitializeComponent();
            Loaded += TimelineBoard_Loaded;
            this.Unloaded += new RoutedEventHandler(TimelineBoard_Unloaded);
        }

        /// <summary>
        /// Detaches the sliding animator when the control leaves the tree; the null check covers an
        /// unload that happens before Loaded found the panel.
        /// </summary>
        void TimelineBoard_Unloaded(object sender, RoutedEventArgs e)
        {
            if (slidingAnimator != null)
            {
                slidingAnimator.Detach();
            }
        }

        /// <summary>
        /// Sizes the children first, then lets the panel reset, then positions everything for the
        /// current dock. The background is offset by BottomLeftSlider.Value in every dock, even
        /// where that slider is hidden; with a value of 20, the background sits at top -20 for Top,
        /// top 20 for Bottom, left -20 for Left and left 20 for Right.
        /// </summary>
        public void ResetUI()
        {
            AdjustChildSize();
            
            if (this.ItemsPanel != null)
            {
                this.ItemsPanel.ResetUI();
            }

            switch (Setting.DockDir)
            {
                case Dock.Top:
                {
                    // In the horizontal docks the sliders are vertical and 96 tall, and only the
                    // pair on the edge facing the screen is shown.
                    background.Fill = Application.Current.TryFindResource("HBoardBackgroundBrushTop") as GradientBrush;

                    Canvas.SetLeft(itemsCtl, 0);
                    Canvas.SetLeft(backgroundCanvas, 0);
                    Canvas.SetLeft(floatCanvas, 0);
                    Canvas.SetLeft(background, 0);
                    Canvas.SetTop(itemsCtl, 62);
                    Canvas.SetTop(backgroundCanvas, -5);
                    Canvas.SetTop(floatCanvas, 32);
                    Canvas.SetTop(background, -1 * BottomLeftSlider.Value);
                    
                    BottomLeftSlider.Orientation = Orientation.Vertical;
                    BottomLeftSlider.Height = 96;
                    BottomLeftSlider.Width = double.NaN;
                    BottomRightSlider.Orientation = Orientation.Vertical;
                    BottomRightSlider.Height = 96;
                    BottomRightSlider.Width = double.NaN;                    
                    TopLeftSlider.Orientation = Orientation.Vertical;
                    TopLeftSlider.Height = 96;
                    TopLeftSlider.Width = double.NaN;
                    TopRightSlider.Orientation = Orientation.Vertical;
                    TopRightSlider.Height = 96;
                    TopRightSlider.Width = double.NaN;

                    BottomLeftSlider.Visibility = Visibility.Hidden;
                    BottomRightSlider.Visibility = Visibility.Hidden;
                    TopLeftSlider.Visibility = Visibility.Visible;
                    TopRightSlider.Visibility = Visibility.Visible;

                    Canvas.SetLeft(TopLeftSlider, 0);
                    Canvas.SetBottom(TopLeftSlider, -9);
                    Canvas.SetRight(TopRightSlider, 0);
                    Canvas.SetBottom(TopRightSlider, -9);

                    // With VegaLayout 1 the far sliders become 33 by 31.5 at top 5; otherwise only
                    // their top changes to 11, and their size stays as it was.
                    if (Setting.VegaLayout == 1)
                    {
                        Canvas.SetTop(FarLeftSlider, 5);
                        Canvas.SetTop(FarRightSlider, 5);
                        FarLeftSlider.Width = 33;
                        FarLeftSlider.Height = 31.5;
                        FarRightSlider.Width = 33;
                        FarRightSlider.Height = 31.5;
                    }
                    else
                    {
                        Canvas.SetTop(FarLeftSlider, 11);
                        Canvas.SetTop(FarRightSlider, 11);
                    }
                    
                    FarLeftSlider.Cursor = Cursors.Hand;
                    FarRightSlider.Cursor = Cursors.Hand;
                    break;
                }
                case Dock.Bottom:
                {
                    background.Fill = Application.Current.TryFindResource("HBoardBackgroundBrushBottom") as GradientBrush;

                    Canvas.SetLeft(itemsCtl, 0);
                    Canvas.SetLeft(backgroundCanvas, 0);
                    Canvas.SetLeft(floatCanvas, 0);
                    Canvas.SetLeft(background, 0);
                    Canvas.SetTop(itemsCtl, 0);
                    Canvas.SetTop(backgroundCanvas, 33);
                    Canvas.SetTop(floatCanvas, 32);
                    Canvas.SetTop(background, BottomLeftSlider.Value);
                    
                    BottomLeftSlider.Orientation = Orientation.Vertical;
                    BottomLeftSlider.Height = 96; 
                    BottomLeftSlider.Width = double.NaN;
                    BottomRightSlider.Orientation = Orientation.Vertical;
                    BottomRightSlider.Height = 96;
                    BottomRightSlider.Width = double.NaN; 
                    TopLeftSlider.Orientation = Orientation.Vertical;
                    TopLeftSlider.Height = 96;
                    TopLeftSlider.Width = double.NaN;
                    TopRightSlider.Orientation = Orientation.Vertical;
                    TopRightSlider.Height = 96;
                    TopRightSlider.Width = double.NaN;

                    BottomLeftSlider.Visibility = Visibility.Visible;
                    BottomRightSlider.Visibility = Visibility.Visible;
                    TopLeftSlider.Visibility = Visibility.Hidden;
                    TopRightSlider.Visibility = Visibility.Hidden;
                    
                    Canvas.SetLeft(BottomLeftSlider, 0);
                    Canvas.SetTop(BottomLeftSlider, 0);
                    Canvas.SetRight(BottomRightSlider, 0);
                    Canvas.SetTop(BottomRightSlider, 0);

                    // Places the far sliders at the lower edge of the 147-tall background set by
                    // AdjustChildSize.
                    Canvas.SetTop(FarLeftSlider, 147);
                    Canvas.SetTop(FarRightSlider, 147);
                    FarLeftSlider.Cursor = Cursors.Hand;
                    FarRightSlider.Cursor = Cursors.Hand;
                    break;
                }
                case Dock.Left:
                {
                    Canvas.SetLeft(itemsCtl, 32);
                    Canvas.SetLeft(backgroundCanvas, 0);
                    Canvas.SetLeft(floatCanvas, 32);
                    Canvas.SetLeft(background, -1 * BottomLeftSlider.Value);
                    Canvas.SetTop(itemsCtl, 0);
                    Canvas.SetTop(backgroundCanvas, 0);
                    Canvas.SetTop(floatCanvas, 0);
                    Canvas.SetTop(background, 0);
                    
                    // In the vertical docks the sliders turn horizontal and 48 wide, so
                    // BottomLeftSlider's left of 96 - 48 = 48 puts it flush against the right side
                    // of the 96-wide float area.
                    BottomLeftSlider.Orientation = Orientation.Horizontal;
                    BottomLeftSlider.Width = 48;
                    BottomLeftSlider.Height = double.NaN;
                    BottomRightSlider.Orientation = Orientation.Horizontal;
                    BottomRightSlider.Width = 48;
                    BottomRightSlider.Height = double.NaN;
                    TopLeftSlider.Orientation = Orientation.Horizontal;
                    TopLeftSlider.Width = 48;
                    TopLeftSlider.Height = double.NaN;
                    TopRightSlider.Orientation = Orientation.Horizontal;
                    TopRightSlider.Width = 48;
                    TopRightSlider.Height = double.NaN;

                    BottomLeftSlider.Visibility = Visibility.Visible;
                    BottomRightSlider.Visibility = Visibility.Visible;
                    TopLeftSlider.Visibility = Visibility.Hidden;
                    TopRightSlider.Visibility = Visibility.Hidden;

                    Canvas.SetLeft(BottomLeftSlider, 96 - BottomLeftSlider.Width);
                    Canvas.SetTop(BottomLeftSlider, 0);
                    Canvas.SetRight(BottomRightSlider, 0);
                    Canvas.SetTop(BottomRightSlider, 700);

                    FarLeftSlider.Width = V_FAR_SLIDER_HEIGHT;
                    FarLeftSlider.Height = V_FAR_SLIDER_WIDTH;
                    FarRightSlider.Width = V_FAR_SLIDER_HEIGHT;
                    FarRightSlider.Height = V_FAR_SLIDER_WIDTH;

                    Canvas.SetLeft(FarLeftSlider, 0);
                    Canvas.SetBottom(FarLeftSlider, 0);
                    // Reads the background's left set a few lines above, so the background must be
                    // positioned first; with a slider value of 0 this far slider lands at -42. Its
                    // top of 720 - 10 = 710 puts it at the bottom of the 720-tall strip.
                    Canvas.SetLeft(FarRightSlider, -42 + Canvas.GetLeft(background));
                    Canvas.SetTop(FarRightSlider, 720 - FarRightSlider.Height);
                    FarLeftSlider.Cursor = Cursors.ScrollN;
                    FarRightSlider.Cursor = Cursors.ScrollS;
                    break;
                }
                case Dock.Right:
                {
                    Canvas.SetLeft(itemsCtl, 0);
                    Canvas.SetLeft(backgroundCanvas, 32);
                    Canvas.SetLeft(floatCanvas, 32);
                    Canvas.SetLeft(background, BottomLeftSlider.Value);
                    Canvas.SetTop(itemsCtl, 0);
                    Canvas.SetTop(backgroundCanvas, 0);
                    Canvas.SetTop(floatCanvas, 0);
                    Canvas.SetTop(background, 0);
                    
                    BottomLeftSlider.Orientation = Orientation.Horizontal;
                    BottomLeftSlider.Width = 48;
                    BottomLeftSlider.Height = double.NaN;
                    BottomRightSlider.Orientation = Orientation.Horizontal;
                    BottomRightSlider.Width = 48;
                    BottomRightSlider.Height = double.NaN;
                    TopLeftSlider.Orientation = Orientation.Horizontal;
                    TopLeftSlider.Width = 48;
                    TopLeftSlider.Height = double.NaN;
                    TopRightSlider.Orientation = Orientation.Horizontal;
                    TopRightSlider.Width = 48;
                    TopRightSlider.Height = double.NaN;

                    BottomLeftSlider.Visibility = Visibility.Hidden;
                    BottomRightSlider.Visibility = Visibility.Hidden;
                    TopLeftSlider.Visibility = Visibility.Visible;
                    TopRightSlider.Visibility = Visibility.Visible;

                    Canvas.SetLeft(TopLeftSlider, 0);
                    Canvas.SetTop(TopLeftSlider, 0);
                    // Mirrors the Left layout: TopRightSlider sits 96 - 48 = 48 from the right
                    // edge, and both far sliders follow the background's left plus 10.
                    Canvas.SetRight(TopRightSlider, 96 - TopRightSlider.Width);
                    Canvas.SetTop(TopRightSlider, 700);

                    FarLeftSlider.Width = V_FAR_SLIDER_HEIGHT;
                    FarLeftSlider.Height = V_FAR_SLIDER_WIDTH;
                    FarRightSlider.Width = V_FAR_SLIDER_HEIGHT;
                    FarRightSlider.Height = V_FAR_SLIDER_WIDTH;

                    Canvas.SetLeft(FarLeftSlider, V_FAR_SLIDER_WIDTH + Canvas.GetLeft(background));
                    Canvas.SetTop(FarLeftSlider, -1);
                    Canvas.SetLeft(FarRightSlider, V_FAR_SLIDER_WIDTH + Canvas.GetLeft(background));
                    Canvas.SetTop(FarRightSlider, 720 - FarRightSlider.Height);
                    FarLeftSlider.Cursor = Cursors.ScrollN;
                    FarRightSlider.Cursor = Cursors.ScrollS;
                    break;
                }
            }
        }

        /// <summary>
        /// Walks the realized children, treating each child's first visual child as a TimelineItem,
        /// and returns true at the first item whose image context menu is open. It returns false
        /// when the panel has no children, and it needs ItemsPanel set, so it only works after
        /// Loaded.
        /// </summary>
        public bool HasOpenedContextMenu()
        {
            for (int i = 0; i < ItemsPanel.Children.Count; i++)
            {
                TimelineItem item = VisualTreeHelper.GetChild(ItemsPanel.Children[i], 0) as TimelineItem;
                if (item.ImgContent.ContextMenu != null && item.ImgContent.ContextMenu.IsOpen)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Constructor

        #region Event

        /// <summary>
        /// The panel is found two levels down: itemsCtl's first visual child is a Decorator, and
        /// the first visual child of that decorator's Child is the panel. If either lookup fails,
        /// no animators are created. Loaded can fire again after Unloaded, and each time fresh
        /// animators replace the old ones.
        /// </summary>
        protected void TimelineBoard_Loaded(object sender, RoutedEventArgs e)
        {
            Decorator decorator = VisualTreeHelper.GetChild(itemsCtl, 0) as Decorator;
            if (decorator != null)
            {
                itemsPanel = VisualTreeHelper.GetChild(decorator.Child, 0) as VirtualizingTimelinePanel;
                if (itemsPanel != null)
                {
                    // Ticks every 30 ms at Normal dispatcher priority, using the slide reduction
                    // ratio from Setting.
                    slidingAnimator = new TimelinePanelSlidingAnimator(DispatcherPriority.Normal, TimeSpan.FromMilliseconds(30), Setting.TimelineSlideReductionRatio);
                    slidingAnimator.Attach(this, this.itemsPanel);

                    scaleAnimator = new TimelineBoardScalingAnimator();
                    scaleAnimator.Attach(this);
                    // Starts the scale animator at the scale saved for the main window.
                    scaleAnimator.CurScaleValue = Setting.MainWinTimelineScale;

                    scrollAnimator = new TimelineBoardScrollingAnimator(Setting.TimelineScrollDuration);
                    scrollAnimator.Attach(this);

                    spreadAnimator = new DoubleAnimation();
                    // A deceleration ratio of 1.0 makes the whole spread animation slow down from
                    // start to finish.
                    spreadAnimator.DecelerationRatio = 1.0;

                    // Runs again here because a ResetUI that ran before the panel existed could
                    // not set ViewportSize.
                    AdjustChildSize();
                }
            }                       
        }

        /// <summary>
        /// Animates the panel's SpreadRatio from `from` to 1.0 around a pixel center of viewport
        /// width times centerRatio. For example, a Top dock viewport of 1280 with ratio 0.5 gives
        /// 640, and a Left dock viewport of 720 gives 360. It does nothing before Loaded.
        /// </summary>
        public void StartSpreadAnimation(double from, double centerRatio, Duration duration)
        {
            if (this.ItemsPanel != null)
            {
                spreadAnimator.Duration = duration;
                spreadAnimator.From = from;
                spreadAnimator.To = 1.0;

                ItemsPanel.SpreadCenter = ItemsPanel.ViewportSize.Width * centerRatio;

                ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.SpreadRatioProperty, spreadAnimator);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Keeps the tooltip open when the pointer leaves the board onto the tooltip itself.
            if (!ToolTipWin.Tooltip.IsMouseOver)
            {
                ToolTipWin.HideTooltip();
            }
        }

        #endregion

        #region Function
        
        /// <summary>
        /// Horizontal docks get a 1280 by 147 background and a 96-tall float canvas; vertical docks
        /// get 128 by 720 and a 96-wide float canvas. The viewport width always runs along the
        /// timeline: 1280 by 120 (97 + 20 + 3) across, or 720 by 128 down the side.
        /// </summary>
        protected void AdjustChildSize()
        {
            switch (Setting.DockDir)
            {
                case Dock.Top:
                case Dock.Bottom:
                {
                    background.Width = 1280;
                    background.Height = 147;
                    backgroundCanvas.Width = 1280;
                    backgroundCanvas.Height = 147;
                    floatCanvas.Width = 1280;
                    floatCanvas.Height = 96;
                    if (this.ItemsPanel != null)
                    {
                        this.ItemsPanel.ViewportSize = new Size(1280, 97 + 20 + 3);
                    }

                    break;
                }
                case Dock.Left:
                case Dock.Right:
                {
                    background.Width = 128;
                    background.Height = 720;
                    backgroundCanvas.Width = 128;
                    backgroundCanvas.Height = 720;
                    floatCanvas.Width = 96;
                    floatCanvas.Height = 720;
                    if (this.ItemsPanel != null)
                    {
                        this.ItemsPanel.ViewportSize = new Size(720, 128);
                    }

                    break;
                }
            }

            // Runs after the switch, so VegaLayout 1 overrides these heights for every dock, the
            // Left and Right docks included.
            if (Setting.VegaLayout == 1)
            {
                backgroundCanvas.Height = 300;
                background.Height = 300;
                floatCanvas.Height = 250;
            }
        }
        
        /// <summary>
        /// Returns early until the panel exists. On true, it disables TipsWindow and, for each item
        /// whose entity is neither the Gromit type nor already queued, shows the delete button and
        /// deselects the item. On false, it re-enables tips, asks about any queued items, and
        /// resets every item.
        /// </summary>
        protected void ChangeDelBtnVisibility()
        {
            if (ItemsPanel == null || ItemsPanel.Children == null)
            {
                return;
            }

            if (IsShiftKeyDown)
            {
                Setting.CanShowDelBtn = true;
                TipsWindow.IsEnable = false;
                for (int i = 0; i < ItemsPanel.Children.Count; i++)
                {
                    TimelineItem item = VisualTreeHelper.GetChild(ItemsPanel.Children[i], 0) as TimelineItem;

                    if (item.Entity.EntityType != MRUEntityType.MRUEntityTypeGromit && !TimelineBoard.DeletingItems.Contains(item.Entity))
                    {
                        item.BtnDelete.Visibility = Visibility.Visible;
                        item.IsSelected = false;
                    }
                }
            }
            else
            {
                Setting.CanShowDelBtn = false;
                TipsWindow.IsEnable = true;

                // Picks the message by count: with 3 queued items, strClearItems is formatted with
                // 3 in place of {0}; a single item uses strDeleteCurrentItem unformatted.
                if (TimelineBoard.DeletingItems.Count > 0)
                {
                    string message = null;
                    if (TimelineBoard.DeletingItems.Count > 1)
                    {
                        message = Application.Current.TryFindResource("strClearItems") as string;
                        message = string.Format(message, TimelineBoard.DeletingItems.Count);
                    }
                    else
                    {
                        message = Application.Current.TryFindResource("strDeleteCurrentItem") as string;
                    }
                    if (MessageBoxResult.Yes == TimelinePopupWin.ShowDialog(message, null, MessageBoxButton.YesNo, MessageBoxImage.Question))
                    {
                        // Removing the entities from the global MRU collection is what takes them
                        // off the timeline; answering No leaves the collection untouched.
                        foreach (MRUEntity entity in TimelineBoard.DeletingItems.Values)
                        {
                            MRUDataController.GlobalDataSource.MRUFileCollection.Remove(entity);
                        }
                    }
                }

                // Runs after any removals, and re-reads Children.Count on each pass, so it resets
                // the items that remain.
                for (int i = 0; i < ItemsPanel.Children.Count; i++)
                {
                    TimelineItem item = VisualTreeHelper.GetChild(ItemsPanel.Children[i], 0) as TimelineItem;
                    if (item == null)
                    {
                        continue;
                    }

                    item.BtnDelete.Visibility = Visibility.Hidden;
                    item.IsSelected = false;
                    item.Recolor();
                }

                // The queue is cleared whatever the answer, so declining the dialog discards the
                // pending deletions.
                DeletingItems.Clear();
            }
        }

        /// <summary>
        /// Performs the same item reset as releasing delete mode, but without a confirmation and
        /// without changing Setting.CanShowDelBtn or TipsWindow. It needs ItemsPanel set, so it
        /// only works after Loaded.
        /// </summary>
        public void RevertState()
        {
            TimelineItem item = null;
            for (int i = 0; i < ItemsPanel.Children.Count; i++)
            {
                item = VisualTreeHelper.GetChild(ItemsPanel.Children[i], 0) as TimelineItem;
                if (item == null)
                {
                    continue;
                }

                item.BtnDelete.Visibility = Visibility.Hidden;
                item.IsSelected = false;
                item.Recolor();
            }

            DeletingItems.Clear();
        }

        #endregion
    }
}
