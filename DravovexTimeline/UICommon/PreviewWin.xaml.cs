/*
 * Runs one shared popup that previews a hovered timeline item: its file name, last-access date,
 * thumbnail and an optional overlay icon. Callers use the static Show/Hide methods. These drive
 * two one-second timers, so the popup opens after a hover delay and fades out after the pointer
 * leaves; the Directly variants skip the delays. AttachTo fills, sizes and places the content for
 * the current dock side, then starts height, offset and fade-in animations. Their Completed
 * handlers write the final values back and remove the animations, and the fade-in's completion
 * lets the next attach through.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using Dravovex.DataProcess;
using Wma = System.Windows.Media.Animation;

namespace Dravovex.Timeline.UICommon
{
	public partial class PreviewWin : Popup
	{
        /// <summary>
        /// The constructor is private, so every static entry point acts on this one object.
        /// </summary>
        private static PreviewWin previewWindow = new PreviewWin();
        public static PreviewWin Instance
        {
            get { return previewWindow; }
        }

        // The selected item to trigger the preview
        private TimelineItem curTarget = null;
        /// <summary>
        /// Screen location of the target item. Only X is read: top and bottom docks use it
        /// horizontally, left and right docks use it vertically.
        /// </summary>
        private Point dItemLoc = new Point();
        /// <summary>
        /// Zero only before the first attach, which therefore resets alignments. Past 1000 it wraps
        /// to 1, so it never returns to zero or overflows.
        /// </summary>
        private int nAttachCount = 0;

        /// <summary>
        /// Each timer is one-shot, because its tick handler stops it. showTimer delays opening, and
        /// hideTimer delays the fade-out.
        /// </summary>
        private DispatcherTimer showTimer = new DispatcherTimer();
        private DispatcherTimer hideTimer = new DispatcherTimer();
        /// <summary>
        /// These animation objects are reused on every attach and only their From/To values change.
        /// </summary>
        private DoubleAnimation heightAnima = new DoubleAnimation();
        private DoubleAnimation opacityAnima = new DoubleAnimation();
        private DoubleAnimation offsetAnima = new DoubleAnimation();
        private DoubleAnimation hideAnima = new DoubleAnimation();
        /// <summary>
        /// False from the start of an attach until the thumbnail fade-in completes; while false,
        /// AttachTo ignores every target.
        /// </summary>
        private bool isEndAnim = true;
        /// <summary>
        /// A dock side that differs from this forces alignments to be reset on the next attach.
        /// </summary>
        private Dock previousDock = Dock.Bottom;

        private PreviewWin()
		{
            // Initialize UI
            this.InitializeComponent();
            this.showTimer.Interval = TimeSpan.FromSeconds(1);
            this.hideTimer.Interval = TimeSpan.FromSeconds(1);
            this.showTimer.Tick += this.ShowTimer_Tick;
            this.hideTimer.Tick += this.HideTimer_Tick;

            // Initialize Hide Anima
            this.hideAnima.From = 1;
            this.hideAnima.To = 0;

            // Initialize Show Anima
            this.opacityAnima.From = 0;
            this.opacityAnima.To = 1;
            // Height takes 40 ms, offset 80 ms and fade-in 160 ms. All three start together in
            // AttachTo, so the fade-in ends last, and by then the other two have completed.
            this.heightAnima.Duration = new Duration(TimeSpan.FromMilliseconds(40));
            this.opacityAnima.Duration = new Duration(TimeSpan.FromMilliseconds(160));
            this.offsetAnima.Duration = new Duration(TimeSpan.FromMilliseconds(80));
            this.hideAnima.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            // Setting the base value and then clearing the animation leaves the property at its
            // final value. Later direct assignments then take effect instead of being hidden by a
            // held animation value.
            this.heightAnima.Completed += this.HeightAnima_Completed;
            this.opacityAnima.Completed += this.OpacityAnima_Completed;
            this.offsetAnima.Completed += this.OffsetAnima_Completed;
            this.hideAnima.Completed += this.HideAnima_Completed;

            // Add mouse handlers
            this.MouseLeave += this.PreviewWin_MouseLeave;
            this.MouseEnter += this.PreviewWin_MouseEnter;

            // Add placement handler
            this.Placement = PlacementMode.Custom;
            this.CustomPopupPlacementCallback += this.PopupWinCallback;
        }

        private CustomPopupPlacement[] PopupWinCallback(Size popupSize, Size targetSize, Point offset)
        {
            // The second entry repeats the first, so the fallback used when the first does not fit
            // lands at the same point.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);
            CustomPopupPlacement placement2 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);

            return new CustomPopupPlacement[2] { placement1, placement2 };
        }

        protected void PreviewWin_MouseEnter(object sender, MouseEventArgs e)
        {
            PreviewWin.previewWindow.hideTimer.Stop();
            PreviewWin.previewWindow.showTimer.Stop();
        }

        protected void PreviewWin_MouseLeave(object sender, MouseEventArgs e)
        {
            PreviewWin.previewWindow.hideTimer.Start();
            PreviewWin.previewWindow.showTimer.Stop();
        }

        /// <summary>
        /// Sets the same target offset AttachTo animated toward, for the current dock side. For
        /// left and right docks the top is clamped. Example: screen height 1080, popup height 380,
        /// background 370, item X 900: 900-185=715 is more than 1080-380=700, so the offset becomes
        /// 700.
        /// </summary>
        protected void OffsetAnima_Completed(object sender, EventArgs e)
        {
            switch(Setting.DockDir)
            {
                case Dock.Bottom:
                case Dock.Top: 
                    this.HorizontalOffset = this.dItemLoc.X - this.rectBackground.Width / 2;
                    this.BeginAnimation(Popup.HorizontalOffsetProperty, null);
                    break;
                case Dock.Right: 
                case Dock.Left:
                    this.VerticalOffset = ( dItemLoc.X - this.rectBackground.Height / 2 > SystemParameters.VirtualScreenHeight - this.Height ) ?
                        SystemParameters.VirtualScreenHeight - this.Height : dItemLoc.X - this.rectBackground.Height / 2;
                    this.BeginAnimation(Popup.VerticalOffsetProperty, null);
                    break;
            }
        }

        /// <summary>
        /// Ends an attach: the thumbnail becomes fully opaque, the fade animation is removed, and
        /// the next attach may proceed.
        /// </summary>
        protected void OpacityAnima_Completed(object sender, EventArgs e)
        {
            imgThumbnail.Opacity = 1;
            imgThumbnail.BeginAnimation(UIElement.OpacityProperty, null);
            isEndAnim = true;
        }

        protected void HeightAnima_Completed(object sender, EventArgs e)
        {
            // Without a thumbnail imgThumbnail.Height is the reserved box's height.
            rectBackground.Height = imgThumbnail.Height + 50;
            rectBackground.BeginAnimation(Border.HeightProperty, null);
        }

        /// <summary>
        /// Removing the fade-out lets the canvas opacity leave 0 for the next showing before the
        /// popup closes.
        /// </summary>
        protected void HideAnima_Completed(object sender, EventArgs e)
        {
            this.objCanvas.BeginAnimation(UIElement.OpacityProperty, null);
            this.IsOpen = false;
        }

        /// <summary>
        /// Fires one second after the pointer left and starts the 200 ms fade-out. The popup closes
        /// only when that fade completes.
        /// </summary>
        protected void HideTimer_Tick(object sender, EventArgs e)
        {
            this.objCanvas.BeginAnimation(UIElement.OpacityProperty, this.hideAnima, HandoffBehavior.SnapshotAndReplace);
            PreviewWin.previewWindow.hideTimer.Stop();
        }

        /// <summary>
        /// Opens the item recorded by ShowPreview once the hover has lasted a second. AttachTo may
        /// still ignore it while a fade-in runs or the popup is disabled.
        /// </summary>
        protected void ShowTimer_Tick(object sender, EventArgs e)
        {
            this.AttachTo(PreviewWin.previewWindow.curTarget);
            PreviewWin.previewWindow.showTimer.Stop();
        }

		/// <summary>
		/// Hover entry point. If the popup is open, a different item is attached at once and the
		/// same item changes nothing. If it is closed, a tooltip shows and showTimer opens the
		/// preview later. Either way a pending hide is cancelled.
		/// </summary>
		public static void ShowPreview(TimelineItem target)
		{
            if (PreviewWin.previewWindow.IsOpen)
            {
                if (target != PreviewWin.previewWindow.curTarget) 
                { 
                    previewWindow.AttachTo(target); 
                }
            }
            else
            {
                ToolTipWin.ShowTooltip(target);
                PreviewWin.previewWindow.curTarget = target;
                PreviewWin.previewWindow.showTimer.Start();
            }

            PreviewWin.previewWindow.hideTimer.Stop();
		}

        /// <summary>
        /// Attaches immediately unless the same item is already shown in an open popup.
        /// </summary>
        public static void ShowPreviewDirectly(TimelineItem target)
        {
            PreviewWin.previewWindow.showTimer.Stop();
            PreviewWin.previewWindow.hideTimer.Stop();

            if (target != PreviewWin.previewWindow.curTarget || !PreviewWin.previewWindow.IsOpen)
            {
                previewWindow.AttachTo(target);
            }
        }

		/// <summary>
		/// A ShowPreview call or pointer entry within the next second cancels this hide.
		/// </summary>
		public static void HidePreview()
		{
            PreviewWin.previewWindow.hideTimer.Start();
			PreviewWin.previewWindow.showTimer.Stop();
		}
        
        /// <summary>
        /// Closes at once without the fade-out.
        /// </summary>
        public static void HidePreviewDirectly()
        {
            PreviewWin.previewWindow.hideTimer.Stop();
            PreviewWin.previewWindow.showTimer.Stop();
            PreviewWin.previewWindow.IsOpen = false;
        }

		/// <summary>
		/// Returns without change for a null target, while a fade-in runs, or when the popup is
		/// disabled. curTarget changes only past these checks.
		/// </summary>
		private void AttachTo(TimelineItem target)
		{
            if (target == null) return;
            if (!this.isEndAnim) return;
            if (!this.IsEnabled) return;

            this.curTarget = target;

            this.lblFileName.Text = curTarget.Entity.FileName;
            // If the resource is missing, the as-cast gives null, and the text starts with just
            // the space.
            this.lblViewed.Text = ( Application.Current.TryFindResource("strPreview.title") as string ) + " " + curTarget.Entity.LastAccessTime.ToString("MM/dd/yyyy");
            this.lblViewDate.Text = curTarget.Entity.LastAccessTime.ToString("MM/dd/yyyy");

            int nWidth = 64;
            int nHeight = 64;
            // Video items get a newly extracted 256x256 thumbnail; other items reuse the image the
            // timeline item already shows.
            this.imgOverlay.Source = curTarget.Entity.ExtractOverlayIcon(nWidth, nHeight);
            if (curTarget.Entity.EntityType == MRUEntityType.Video)
            {
                this.imgThumbnail.Source = curTarget.Entity.ExtractThumbnail(256, 256);
            }
            else
            {
                this.imgThumbnail.Source = curTarget.ImgContent.Source;
            }

            // The longer side becomes 320 and the shorter side keeps the aspect ratio, but never
            // drops below 160. A 640x240 source gives width 320 and height 320*(240/640)=120,
            // raised to 160. A 300x600 source gives height 320 and width 160. With no source the
            // box is 320x320.
            if (this.imgThumbnail.Source != null)
            {
                this.imgThumbnail.Width = imgThumbnail.Source.Width;
                this.imgThumbnail.Height = imgThumbnail.Source.Height;
                if ( imgThumbnail.Source.Width >= imgThumbnail.Source.Height )
                {
                    this.imgThumbnail.Width = 320;
                    this.imgThumbnail.Height = this.imgThumbnail.Width * (this.imgThumbnail.Source.Height /  this.imgThumbnail.Source.Width );
                    if (this.imgThumbnail.Height < 160)
                    {
                        this.imgThumbnail.Height = 160;
                    }
                }
                else
                {
                    this.imgThumbnail.Height = 320;
                    this.imgThumbnail.Width = this.imgThumbnail.Height * (this.imgThumbnail.Source.Width / this.imgThumbnail.Source.Height);
                    if (this.imgThumbnail.Width < 160)
                    {
                        this.imgThumbnail.Width = 160;
                    }
                }
            }
            else
            {
                this.imgThumbnail.Width = this.imgThumbnail.Height = 320;
            }

            // The popup is 20 wider than the thumbnail, or 60 wider when an overlay icon is
            // present.
            if ( imgOverlay.Source == null )
            {
                this.rectIcon.Opacity = 0;
                this.imgOverlay.Opacity = 0;
                this.Width = imgThumbnail.Width + 20;
            }
            else
            {
                this.rectIcon.Opacity = 1;
                this.imgOverlay.Opacity = 1;
                this.Width = imgThumbnail.Width + 60;
            }

            this.rectBackground.Width = imgThumbnail.Width + 20;
            // The file name gets 40% of the background width, which is the thumbnail width plus
            // 20.
            this.lblFileName.Width = rectBackground.Width * 0.40;

            // The slide animations below use this location as their target.
            this.dItemLoc = ((TimelineMainWin)Application.Current.MainWindow).timelineBoard.ItemsPanel.GetChildScreenLocation(curTarget.Entity);
            double mainWinTop = ((TimelineMainWin)Application.Current.MainWindow).Top;
            // Each dock case sets the popup height and resets alignments only on the first attach
            // or after a dock change. It then lays out margins from the thumbnail size, animates
            // the background to thumbnail height plus 50, slides along the timeline axis and fixes
            // the other offset.
            switch (Setting.DockDir)
            {
                // The popup slides horizontally to centre the background on the item. For example,
                // item X 800 with a 340-wide background gives an offset of 630.
                case Dock.Top:
                    this.Height = 380;
                    if ( this.previousDock != Setting.DockDir || this.nAttachCount == 0 ) 
                    {
                        this.rectBackground.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectBackground.VerticalAlignment = VerticalAlignment.Top;
                        this.imgThumbnail.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgThumbnail.VerticalAlignment = VerticalAlignment.Top;
                        this.rectIcon.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectIcon.VerticalAlignment = VerticalAlignment.Top;
                        this.imgOverlay.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgOverlay.VerticalAlignment = VerticalAlignment.Top;
                        this.lblFileName.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblFileName.VerticalAlignment = VerticalAlignment.Top;
                        this.lblViewed.HorizontalAlignment = HorizontalAlignment.Right;
                        this.lblViewed.VerticalAlignment = VerticalAlignment.Top;
                        this.lblViewDate.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblViewDate.VerticalAlignment = VerticalAlignment.Top;
                    }
                    // The icon box and overlay sit near the thumbnail's bottom right, with the
                    // overlay 3 right and 3 down from the box.
                    this.imgThumbnail.Margin = new Thickness(10, 40, 0, 0);
                    this.rectIcon.Margin = new Thickness(imgThumbnail.Width - 20, imgThumbnail.Height- 50, 0, 0);
                    this.imgOverlay.Margin = new Thickness(imgThumbnail.Width - 17, imgThumbnail.Height - 47, 0, 0);

                    this.lblFileName.Margin = new Thickness(10, 10, 0, 0);
                    this.lblViewed.Margin = new Thickness(0, 10, 50, 0);
                    this.lblViewDate.Margin = new Thickness(imgThumbnail.Width - 45, 10, 0, 0);
                    this.heightAnima.From = this.rectBackground.Height;
                    this.heightAnima.To = imgThumbnail.Height + 50;
                    this.rectBackground.BeginAnimation(Border.HeightProperty, this.heightAnima, HandoffBehavior.SnapshotAndReplace);
                    this.offsetAnima.From = HorizontalOffset;
                    this.offsetAnima.To = this.dItemLoc.X - this.rectBackground.Width / 2;
                    this.BeginAnimation(Popup.HorizontalOffsetProperty, this.offsetAnima, HandoffBehavior.SnapshotAndReplace);

                    // 230 is scaled by the primary screen width against 1280; for example, a
                    // screen 1920 wide gives 345.
                    this.VerticalOffset = 230 * SystemParameters.PrimaryScreenWidth / 1280;
                    break;
                // Content is anchored to the bottom. Label bottom margins of thumbnail height plus
                // 10 lift the labels clear of the thumbnail.
                case Dock.Bottom:
                    this.Height = 380;
                    if ( this.previousDock != Setting.DockDir || this.nAttachCount == 0 ) 
                    {
                        this.rectBackground.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectBackground.VerticalAlignment = VerticalAlignment.Bottom;
                        this.imgThumbnail.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgThumbnail.VerticalAlignment = VerticalAlignment.Bottom;
                        this.rectIcon.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectIcon.VerticalAlignment = VerticalAlignment.Bottom;
                        this.imgOverlay.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgOverlay.VerticalAlignment = VerticalAlignment.Bottom;
                        this.lblFileName.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblFileName.VerticalAlignment = VerticalAlignment.Bottom;
                        this.lblViewed.HorizontalAlignment = HorizontalAlignment.Right;
                        this.lblViewed.VerticalAlignment = VerticalAlignment.Bottom;
                        this.lblViewDate.HorizontalAlignment = HorizontalAlignment.Right;
                        this.lblViewDate.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                    this.imgThumbnail.Margin = new Thickness(10, 0, 0, 10);
                    this.rectIcon.Margin = new Thickness(imgThumbnail.Width - 20, 0, 0, 30);
                    this.imgOverlay.Margin = new Thickness(imgThumbnail.Width - 17, 0, 0, 33);

                    this.lblFileName.Margin = new Thickness(10, 0, 0, imgThumbnail.Height + 10);
                    this.lblViewed.Margin = new Thickness(0, 0, 50, imgThumbnail.Height + 10);
                    this.lblViewDate.Margin = new Thickness(0, 0, 0, imgThumbnail.Height + 10);
                    this.heightAnima.From = this.rectBackground.Height;
                    this.heightAnima.To = imgThumbnail.Height + 50;
                    this.rectBackground.BeginAnimation(Border.HeightProperty, this.heightAnima, HandoffBehavior.SnapshotAndReplace);
                    this.offsetAnima.From = HorizontalOffset;
                    this.offsetAnima.To = this.dItemLoc.X - this.rectBackground.Width / 2;
                    this.BeginAnimation(Popup.HorizontalOffsetProperty, this.offsetAnima, HandoffBehavior.SnapshotAndReplace);

                    // For example, a main window top of 700 gives 700-380=320.
                    this.VerticalOffset = mainWinTop - this.Height;
                    break;
                // The height follows the thumbnail plus 60. The vertical slide centres the
                // background on the item's X, clamped against the virtual screen height as in
                // OffsetAnima_Completed.
                case Dock.Left:
                    this.Height = imgThumbnail.Height + 60;
                    if ( this.previousDock != Setting.DockDir || this.nAttachCount == 0 ) 
                    {
                        this.rectBackground.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectBackground.VerticalAlignment = VerticalAlignment.Top;
                        this.imgThumbnail.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgThumbnail.VerticalAlignment = VerticalAlignment.Top;
                        this.rectIcon.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectIcon.VerticalAlignment = VerticalAlignment.Top;
                        this.imgOverlay.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgOverlay.VerticalAlignment = VerticalAlignment.Top;
                        this.lblFileName.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblFileName.VerticalAlignment = VerticalAlignment.Top;
                        this.lblViewed.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblViewed.VerticalAlignment = VerticalAlignment.Top;
                        this.lblViewDate.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblViewDate.VerticalAlignment = VerticalAlignment.Top;
                    }
                    this.imgThumbnail.Margin = new Thickness(10, 40, 0, 0);
                    this.rectIcon.Margin = new Thickness(imgThumbnail.Width - 20, imgThumbnail.Height- 50, 0, 0);
                    this.imgOverlay.Margin = new Thickness(imgThumbnail.Width - 17, imgThumbnail.Height - 47, 0, 0);

                    this.lblFileName.Margin = new Thickness(10, 10, 0, 0);
                    this.lblViewed.Margin = new Thickness(imgThumbnail.Width - 90, 10, 0, 0);
                    this.lblViewDate.Margin = new Thickness(imgThumbnail.Width - 50, 10, 0, 0);
                    this.heightAnima.From = this.rectBackground.Height;
                    this.heightAnima.To = imgThumbnail.Height + 50;
                    this.rectBackground.BeginAnimation(Border.HeightProperty, this.heightAnima, HandoffBehavior.SnapshotAndReplace);
                    this.offsetAnima.From = this.VerticalOffset;
                    this.offsetAnima.To = ( dItemLoc.X - this.rectBackground.Height / 2 > SystemParameters.VirtualScreenHeight - this.Height ) ?
                        SystemParameters.VirtualScreenHeight - this.Height : dItemLoc.X - this.rectBackground.Height / 2;
                    this.BeginAnimation(Popup.VerticalOffsetProperty, this.offsetAnima, HandoffBehavior.SnapshotAndReplace);
                    
                    // 220 is scaled by the primary screen height against 1024; for example, a
                    // screen 1080 high gives about 232.
                    this.HorizontalOffset = 220 * SystemParameters.PrimaryScreenHeight / 1024;
                    break;
                // Same layout and vertical slide as the left dock; only the horizontal offset
                // differs.
                case Dock.Right:
                    this.Height = imgThumbnail.Height + 60;
                    if ( this.previousDock != Setting.DockDir || this.nAttachCount == 0 ) 
                    {
                        this.rectBackground.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectBackground.VerticalAlignment = VerticalAlignment.Top;
                        this.imgThumbnail.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgThumbnail.VerticalAlignment = VerticalAlignment.Top;
                        this.rectIcon.HorizontalAlignment = HorizontalAlignment.Left;
                        this.rectIcon.VerticalAlignment = VerticalAlignment.Top;
                        this.imgOverlay.HorizontalAlignment = HorizontalAlignment.Left;
                        this.imgOverlay.VerticalAlignment = VerticalAlignment.Top;
                        this.lblFileName.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblFileName.VerticalAlignment = VerticalAlignment.Top;
                        this.lblViewed.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblViewed.VerticalAlignment = VerticalAlignment.Top;
                        this.lblViewDate.HorizontalAlignment = HorizontalAlignment.Left;
                        this.lblViewDate.VerticalAlignment = VerticalAlignment.Top;
                    }

                    this.imgThumbnail.Margin = new Thickness(10, 40, 0, 0);
                    this.rectIcon.Margin = new Thickness(imgThumbnail.Width - 20, imgThumbnail.Height- 50, 0, 0);
                    this.imgOverlay.Margin = new Thickness(imgThumbnail.Width - 17, imgThumbnail.Height - 47, 0, 0);

                    this.lblFileName.Margin = new Thickness(10, 10, 0, 0);
                    this.lblViewed.Margin = new Thickness(imgThumbnail.Width - 90, 10, 0, 0);
                    this.lblViewDate.Margin = new Thickness(imgThumbnail.Width - 50, 10, 0, 0);
                    this.heightAnima.From = this.rectBackground.Height;
                    this.heightAnima.To = imgThumbnail.Height + 50;
                    this.rectBackground.BeginAnimation(Border.HeightProperty, this.heightAnima, HandoffBehavior.SnapshotAndReplace);
                    this.offsetAnima.From = this.VerticalOffset;
                    this.offsetAnima.To = ( dItemLoc.X - this.rectBackground.Height / 2 > SystemParameters.VirtualScreenHeight - this.Height ) ?
                        SystemParameters.VirtualScreenHeight - this.Height : dItemLoc.X - this.rectBackground.Height / 2;
                    this.BeginAnimation(Popup.VerticalOffsetProperty, this.offsetAnima, HandoffBehavior.SnapshotAndReplace);
                    
                    // For example, a screen 1920 wide with a 360-wide popup gives
                    // 1920-220-360=1340.
                    this.HorizontalOffset = SystemParameters.PrimaryScreenWidth - 220 - this.Width;
                    break;
            }

            // The fade-in restarts from 0 on every attach because opacityAnima has From set to 0.
            this.isEndAnim = false;
            this.imgThumbnail.BeginAnimation(UIElement.OpacityProperty, this.opacityAnima, HandoffBehavior.SnapshotAndReplace);
            this.previousDock = Setting.DockDir;
            nAttachCount++;  if (this.nAttachCount > 1000) this.nAttachCount = 1;
            // The hover tooltip from ShowPreview gives way to the opened preview.
            ToolTipWin.HideTooltip();
            this.IsOpen = true;
        }
    }
}
