/*
 * Turns mouse drags on a timeline board into scrolling of a VirtualizingTimelinePanel, with
 * inertia after release and a bounce back into the valid offset range. Attach subscribes to the
 * board's preview mouse events and must be called before ScrollToDate or StartRevertAnimation,
 * which use the panel directly. During a drag the offset follows the pointer while
 * mouseTrackerTimer samples its speed. On release that speed seeds slideAnimTimer, which scrolls
 * and decays the speed each tick; once the speed falls below the stop speed, StartRevertAnimation
 * may run slideRevertAnimTimer to pull an out-of-range offset back to OffsetMin or OffsetMax. The
 * three timers share one interval, and tooltips stay disabled from the start of a drag until the
 * motion settles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dravovex.Common;
using Dravovex.Timeline.UICommon;
using APIHelper= Dravovex.Common.APIHelper;

namespace Dravovex.Timeline.UIProcessor
{
    internal class TimelinePanelSlidingAnimator
    {
        #region fields
        /// <summary>
        /// Set by a mouse down on the board; a drag can only start while it is set.
        /// </summary>
        private bool isMouseDown;

        private VirtualizingTimelinePanel attachTarget;
        private TimelineBoard targetBoard;

        private DispatcherTimer slideAnimTimer;
        private DispatcherTimer mouseTrackerTimer;
        private DispatcherTimer slideRevertAnimTimer;

        private DoubleAnimation moveToController;

        /// <summary>
        /// Pointer speed in physical pixels per second, computed as previous minus current
        /// position, so moving right or down gives a negative value.
        /// </summary>
        private Point curMouseSpeed = new Point();
        private Point lastTracedMousePos = new Point();
        /// <summary>
        /// Speed used by the inertia and revert timers, with the same sign convention as
        /// curMouseSpeed.
        /// </summary>
        private Point curSlidingSpeed = new Point();
        private Point lastMouseDownPos = new Point();

        private bool isDraggingSlide;
        /// <summary>
        /// True while the bounce-back runs; mouse downs are ignored until it finishes.
        /// </summary>
        private bool isOnReverting;

        /// <summary>
        /// Panel offset captured at mouse down; drag offsets are computed relative to it.
        /// </summary>
        private double oldTargetOffset;
        /// <summary>
        /// Item under the pointer at mouse down; it receives PerformDragOperation if a drag leaves
        /// the window vertically.
        /// </summary>
        private TimelineItem selectedTimelineItem;

        /// <summary>
        /// Factor applied to the sliding speed on each inertia tick; the constructor replaces this
        /// default.
        /// </summary>
        private double reductionRatio = 0.8;

        int i;
        #endregion

        /// <summary>
        /// Covers only inertia and bounce-back, not a live drag or a ScrollToDate animation.
        /// </summary>
        public bool IsProcessing { get { return this.slideAnimTimer.IsEnabled || this.slideRevertAnimTimer.IsEnabled; } }

        public TimelinePanelSlidingAnimator(DispatcherPriority priority, TimeSpan interval, double reductionRatio)
        {
            this.reductionRatio = reductionRatio;

            this.slideAnimTimer = new DispatcherTimer(priority);
            this.mouseTrackerTimer = new DispatcherTimer(priority);
            this.slideRevertAnimTimer = new DispatcherTimer(priority);
            this.moveToController = new DoubleAnimation();

            this.slideAnimTimer.Stop();
            this.mouseTrackerTimer.Stop();
            this.slideRevertAnimTimer.Stop();

            this.slideAnimTimer.Interval = interval;
            this.mouseTrackerTimer.Interval = interval;
            this.slideRevertAnimTimer.Interval = interval;

            // With the whole duration decelerating, ScrollToDate starts fast and eases into the
            // target offset.
            this.moveToController.DecelerationRatio = 1;

            this.slideAnimTimer.Tick += new EventHandler(slideAnimTimer_Tick);
            this.mouseTrackerTimer.Tick += new EventHandler(mouseTrackerTimer_Tick);
            this.slideRevertAnimTimer.Tick += new EventHandler(slideRevertAnimTimer_Tick);
            this.moveToController.Completed += new EventHandler(MoveToController_Completed);
        }

        public void ScrollToDate(DateTime time, Duration duration)
        {
            // A null result means no offset could be computed for that time, and nothing happens.
            double? offset = this.attachTarget.CalcNewOffsetByTime(time);
            if (offset != null)
            {
                this.moveToController.Duration = duration;
                this.moveToController.From = this.attachTarget.ScaledOffset;
                this.moveToController.To = offset;

                // Compose appends this animation to any animation already running on ScaledOffset
                // instead of replacing it.
                this.attachTarget.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, this.moveToController, HandoffBehavior.Compose);
            }
        }

        private void MoveToController_Completed(object sender, EventArgs e)
        {
            // An active animation overrides the local value, so the final offset is stored locally
            // before the animation is removed. Without this step the offset would snap back, and
            // later direct assignments during a drag would have no visible effect.
            this.attachTarget.SetValue(VirtualizingTimelinePanel.ScaledOffsetProperty, this.moveToController.To);
            this.attachTarget.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, null);
        }

        public void Attach(TimelineBoard board, VirtualizingTimelinePanel target)
        {
            // Detaching first keeps a second Attach from leaving handlers on the previous board.
            this.Detach();
            if (target != null)
            {
                this.attachTarget = target;
                this.targetBoard = board;

                // Preview events reach the animator before child elements of the board handle
                // them.
                this.targetBoard.PreviewMouseDown     += new MouseButtonEventHandler(this.attachTarget_MouseDown);
                this.targetBoard.PreviewMouseMove     += new MouseEventHandler(this.attachTarget_MouseMove);
                this.targetBoard.PreviewMouseUp       += new MouseButtonEventHandler(this.attachTarget_MouseUp);
                this.targetBoard.MouseLeave += new MouseEventHandler(this.attachTarget_MouseLeave);
            }
        }

        public void Detach()
        {
            if (this.attachTarget != null)
            {
                // Unsubscribing needs the board remembered by Attach, so both references are
                // cleared together.
                this.targetBoard.PreviewMouseDown     -= new MouseButtonEventHandler(this.attachTarget_MouseDown);
                this.targetBoard.PreviewMouseMove     -= new MouseEventHandler(this.attachTarget_MouseMove);
                this.targetBoard.PreviewMouseUp       -= new MouseButtonEventHandler(this.attachTarget_MouseUp);
                this.targetBoard.MouseLeave -= new MouseEventHandler(this.attachTarget_MouseLeave);

                attachTarget = null;
                targetBoard = null;
            }
        }

        public void StartRevertAnimation()
        {
            // Below OffsetMin the speed is negative, which the revert tick turns into a rising
            // offset; above OffsetMax it is positive and the offset falls.
            if (this.attachTarget.ScaledOffset < this.attachTarget.OffsetMin)
            {
                this.curSlidingSpeed = new Point(-Setting.TimelineSlideRevertSpeed, -Setting.TimelineSlideRevertSpeed);
                this.slideRevertAnimTimer.Start();
                this.isOnReverting = true;
            }
            else if (this.attachTarget.OffsetMax < this.attachTarget.ScaledOffset)
            {
                this.curSlidingSpeed = new Point(Setting.TimelineSlideRevertSpeed, Setting.TimelineSlideRevertSpeed);
                this.slideRevertAnimTimer.Start();
                this.isOnReverting = true;
            }
            else
            {
                // The offset is already in range, so only the tooltips disabled at drag start are
                // re-enabled.
                ToolTipWin.Tooltip.IsEnabled = true;
                TipsWindow.IsEnable = true;
            }
        }

        protected void mouseTrackerTimer_Tick(object sender, EventArgs e)
        {
            Point curMousePos = APIHelper.GetPhysicalMousePos();
            // Example: with a 0.02 s interval and the pointer 10 pixels further left than at the
            // last tick, the X speed is 10 / 0.02 = 500.
            curMouseSpeed.X = (lastTracedMousePos.X - curMousePos.X) / mouseTrackerTimer.Interval.TotalSeconds;
            curMouseSpeed.Y = (lastTracedMousePos.Y - curMousePos.Y) / mouseTrackerTimer.Interval.TotalSeconds;
            lastTracedMousePos = curMousePos;
        }

        protected void slideAnimTimer_Tick(object sender, EventArgs e)
        {
            // Top and bottom docks scroll horizontally and use the X speed; left and right docks
            // use Y.
            double delta = 0;
            switch (Setting.DockDir)
            {
                case Dock.Bottom:
                case Dock.Top:
                    {
                        delta = curSlidingSpeed.X;
                        break;
                    }
                case Dock.Left:
                case Dock.Right:
                    {
                        delta = curSlidingSpeed.Y;
                        break;
                    }
                default:
                    break;
            }
            // Continuing the example, a speed of 500 over a 0.02 s interval lowers the offset by
            // 10. With a ratio of 0.8 the next ticks use 400, then 320, until the speed is no
            // longer above TimelineSlidingStopSpeed.
            double newOffset = this.attachTarget.ScaledOffset - delta * slideAnimTimer.Interval.TotalSeconds;
            if (Setting.TimelineSlidingStopSpeed < Math.Abs(delta))
            {
                this.attachTarget.ScaledOffset = newOffset;

                this.curSlidingSpeed.X *= reductionRatio;
                this.curSlidingSpeed.Y *= reductionRatio;

                // Outside the valid range the speed is reduced a second time, so with 0.8 it keeps
                // 0.64 of its value per tick and the overshoot stays short.
                if (!this.attachTarget.IsCurOffsetValid)
                {
                    this.curSlidingSpeed.X *= reductionRatio;
                    this.curSlidingSpeed.Y *= reductionRatio;
                }
            }
            else
            {
                if (this.slideAnimTimer.IsEnabled)
                    this.slideAnimTimer.Stop();

                // When inertia ends, the bounce-back check takes over; it also re-enables tooltips
                // if no bounce is needed.
                this.StartRevertAnimation();
            }
        }

        protected void slideRevertAnimTimer_Tick(object sender, EventArgs e)
        {
            bool isFinish = false;
            
            // Only X is read because StartRevertAnimation sets both components to the same value.
            // Example: with OffsetMin 0, an offset of -30, a revert speed of 1000 and a 0.02 s
            // interval, the first step gives -10. The next step would give 10, which passes the
            // bound, so the offset is clamped to 0 and the revert ends.
            double newOffset = this.attachTarget.ScaledOffset - this.curSlidingSpeed.X * this.slideAnimTimer.Interval.TotalSeconds;
            if (newOffset < this.attachTarget.OffsetMin && this.curSlidingSpeed.X < 0)
            {
                this.attachTarget.ScaledOffset = newOffset;
            }
            else if (this.attachTarget.OffsetMax < newOffset && 0 < this.curSlidingSpeed.X)
            {
                this.attachTarget.ScaledOffset = newOffset;
            }
            else
            {
                // The final step lands exactly on the bound the motion was heading for.
                if (0 < this.curSlidingSpeed.X)
                    this.attachTarget.ScaledOffset = this.attachTarget.OffsetMax;
                else
                    this.attachTarget.ScaledOffset = this.attachTarget.OffsetMin;
                isFinish = true;
            }

            if (isFinish)
            {
                ToolTipWin.Tooltip.IsEnabled = true;
                Dravovex.Timeline.UICommon.TipsWindow.IsEnable = true;
                this.slideRevertAnimTimer.Stop();
                this.isOnReverting = false;

                Point pos = this.attachTarget.PointFromScreen(Dravovex.Common.APIHelper.GetMousePos());
                TimelineItem curTimelineItem = this.attachTarget.GetChildItemAtPos(pos);
            }
        }

        protected void attachTarget_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Presses on a Thumb are left to the thumb, so they neither start nor end a slide.
            if (e.OriginalSource is Thumb)
                return;

            // Releasing during a drag flings the panel with the last sampled pointer speed.
            if (this.isDraggingSlide)
            {
                this.curSlidingSpeed = this.curMouseSpeed;
                this.slideAnimTimer.Start();
            }

            this.isDraggingSlide = false;
            if (this.attachTarget.IsMouseCaptured)
                this.attachTarget.ReleaseMouseCapture();

            this.isMouseDown = false;
            this.attachTarget.Cursor = Cursors.Arrow;
        }

        protected void attachTarget_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Thumb)
                return;

            // The main window's bounds are in device-independent units, so they are scaled by the
            // DPI factor before being compared with the physical pointer position.
            Size DpiScale = ((TimelineMainWin)App.app.MainWindow).GetScaleValueByDPI();

            Point mousePos = APIHelper.GetPhysicalMousePos();
            Rect winRect = new Rect(Application.Current.MainWindow.Left * DpiScale.Width
                                , Application.Current.MainWindow.Top * DpiScale.Height
                                , Application.Current.MainWindow.RenderSize.Width * DpiScale.Width
                                , Application.Current.MainWindow.RenderSize.Height * DpiScale.Height);
            // Leaving the window above or below ends the drag as a mouse up would, starting
            // inertia, and hands any pressed item to its drag operation. Exits to the left or
            // right are not checked here.
            if (mousePos.Y > winRect.Bottom || mousePos.Y < winRect.Top)
            {
                if (this.isDraggingSlide)
                {
                    this.curSlidingSpeed = this.curMouseSpeed;
                    this.slideAnimTimer.Start();
                }

                this.isDraggingSlide = false;
                if (this.attachTarget.IsMouseCaptured)
                    this.attachTarget.ReleaseMouseCapture();

                this.isMouseDown = false;
                this.attachTarget.Cursor = Cursors.Arrow;

                if (null != selectedTimelineItem)
                {
                    selectedTimelineItem.PerformDragOperation();
                    selectedTimelineItem = null;
                }
                
                return;
            }


            // A drag starts on the first move with the left button held after a mouse down on the
            // board, once the pointer is away from the exact press position.
            if (!this.isDraggingSlide && e.LeftButton == MouseButtonState.Pressed && this.isMouseDown && this.lastMouseDownPos != APIHelper.GetPhysicalMousePos())
            {
                ToolTipWin.HideTooltip();
                PreviewWin.HidePreviewDirectly();
                Dravovex.Timeline.UICommon.TipsWindow.Hide();
                this.attachTarget.Cursor = Cursors.Hand;
                this.isDraggingSlide = true;
                ToolTipWin.Tooltip.IsEnabled = false;
                Dravovex.Timeline.UICommon.TipsWindow.IsEnable = false;
                this.mouseTrackerTimer.Start();

                // Removing running offset animations, such as one from ScrollToDate, lets the drag
                // set ScaledOffset directly.
                this.attachTarget.BeginAnimation(VirtualizingTimelinePanel.TranslateOffsetProperty, null);
                this.attachTarget.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, null);
            }

            if (this.isDraggingSlide)
            {
                this.attachTarget.CaptureMouse();
                Point mouseMovePos = APIHelper.GetPhysicalMousePos();
                switch (Setting.DockDir)
                {
                    case Dock.Bottom:
                    case Dock.Top:
                        // Example: pressed at X 100 with an old offset of 50, a pointer at X 130
                        // sets the offset to 80.
                        this.attachTarget.ScaledOffset = mouseMovePos.X - this.lastMouseDownPos.X + this.oldTargetOffset;
                        break;
                    case Dock.Left:
                    case Dock.Right:
                        this.attachTarget.ScaledOffset = mouseMovePos.Y - this.lastMouseDownPos.Y + this.oldTargetOffset;
                        break;
                    default:
                        break;
                }
            }
        }

        protected void attachTarget_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Thumb)
                return;

            // Presses are ignored while inertia runs out of range or a bounce-back is running, so
            // the panel settles back into range before a new drag can start.
            if ((this.slideAnimTimer.IsEnabled && !attachTarget.IsCurOffsetValid) || this.isOnReverting)
                return;

            selectedTimelineItem = this.attachTarget.GetChildItemAtPos(e.GetPosition(attachTarget));
           
            // A press during in-range inertia stops the panel where it is and restores tooltips.
            if (this.slideAnimTimer.IsEnabled)
            {
                if (attachTarget.IsCurOffsetValid)
                {
                    this.slideAnimTimer.Stop();
                    ToolTipWin.Tooltip.IsEnabled = true;
                    Dravovex.Timeline.UICommon.TipsWindow.IsEnable = true;
                }
            }

            if (this.mouseTrackerTimer.IsEnabled)
                this.mouseTrackerTimer.Stop();

            this.isMouseDown = true;
            this.isDraggingSlide = false;
            this.lastMouseDownPos = APIHelper.GetPhysicalMousePos();
            this.oldTargetOffset = this.attachTarget.ScaledOffset;
            // Seeding the tracked position with the press point makes the first speed sample
            // measure from where the drag began.
            this.lastTracedMousePos = this.lastMouseDownPos;
        }

        protected void attachTarget_MouseLeave(object sender, MouseEventArgs e)
        {
            // Unlike mouse up, leaving the board ends the drag without inertia and stops speed
            // sampling.
            this.isDraggingSlide = false;
            if (this.attachTarget.IsMouseCaptured)
                this.attachTarget.ReleaseMouseCapture();

            if (this.mouseTrackerTimer.IsEnabled)
                this.mouseTrackerTimer.Stop();

            this.isMouseDown = false;
        }
    }
}
