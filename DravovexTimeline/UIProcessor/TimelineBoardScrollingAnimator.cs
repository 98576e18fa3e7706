/*
 * Animates a timeline board's ScaledOffset from the far sliders, arrow keys, Home/End and the
 * mouse wheel. A page move chains three DoubleAnimations: 30% of the distance accelerating, 40% at
 * constant speed and 30% decelerating. Each leg's Completed handler removes the animation, pins
 * the offset to the leg's end and starts the next leg. Holding a slider or arrow past the first
 * leg hands the move to a 30 ms stepping timer, and release adds a final decelerating leg. At
 * either end of the range an auto-reversing bounce plays, then pins the offset to that limit.
 * Attach must run before input arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dravovex.Timeline.UICommon;

namespace Dravovex.Timeline.UIProcessor
{
    internal class TimelineBoardScrollingAnimator
    {
        /// <summary>
        /// Tick interval in milliseconds of the hold stepping timer, and the time slice
        /// StartScrollAnim uses to size each step.
        /// </summary>
        private const int FAR_SLIDER_TIMESPAN = 30;
        /// <summary>
        /// Percentage of the page distance covered by the accelerating leg and again by the
        /// decelerating leg.
        /// </summary>
        private const double ACCELERATION_DECELERATION_DISTANCE_RATIO = 30f; //加減速移動距離
        /// <summary>
        /// Milliseconds the accelerating or decelerating leg takes when a move spans one unscaled
        /// viewport width; the time scales linearly with distance.
        /// </summary>
        private const double ACCELERATION_DECELERATION_MOVE_TIME_SPAN_BENCHMARK_VALUE = 300f; //移動速度距離基準値
        /// <summary>
        /// Size of the bounce played when the left slider or Left key is used with the offset
        /// already at OffsetMax.
        /// </summary>
        private const double FAR_MAX_MIN_SLIDER_MOVE_DISTANCE = 50f;

        /// <summary>
        /// Board whose ItemsPanel every handler reads and animates; null until Attach and again
        /// after Detach.
        /// </summary>
        private TimelineBoard attachTarget;
        /// <summary>
        /// Fires every FAR_SLIDER_TIMESPAN ms while a slider or arrow key is held, moving the
        /// offset by FarSliderMoveDistance on each tick.
        /// </summary>
        private DispatcherTimer farAniAnimTimer;
        /// <summary>
        /// One-shot delay between a press and the start of held stepping; its interval is reset to
        /// FarSliderHoldingDownTimeSpan on each press.
        /// </summary>
        private DispatcherTimer beginFarAniAnimTimer;

        /// <summary>
        /// Offset change per hold tick, recomputed by each StartScrollAnim call.
        /// </summary>
        private double FarSliderMoveDistance;
        private double FarSliderHoldingDownTimeSpan;

        /// <summary>
        /// Auto-reversing nudge played at the ends of the range; its Completed handler pins the
        /// offset to the limit.
        /// </summary>
        private DoubleAnimation MaxMinMoveToController;
        /// <summary>
        /// Clears isMovingInMaxOrMinPosition after one durationOfScrollAnim, which is half the
        /// auto-reversed bounce's total time.
        /// </summary>
        private DispatcherTimer MonitorMaxMinMoveToControllerTimer;
        /// <summary>
        /// While true, slider presses, releases and arrow key handling are skipped, so a bounce
        /// isn't interrupted.
        /// </summary>
        private bool isMovingInMaxOrMinPosition;

        private DoubleAnimation AccelerationmoveToController;
        private DoubleAnimation ConstantmoveToController;
        private DoubleAnimation DecelerationmoveToController;

        /// <summary>
        /// Start offset and target of the latest StartScrollAnim. Their difference sizes every leg,
        /// the hold step and the release deceleration.
        /// </summary>
        private double OriginalFromPosition;
        private double OriginalToPosition;
        /// <summary>
        /// Set when the hold timer takes over. It stops the constant leg from chaining into
        /// deceleration and tells release handlers to start their own decelerating leg.
        /// </summary>
        private bool isConstantMoving;
        /// <summary>
        /// Percentage of the distance the constant-speed leg covers; with the two 30% legs the
        /// three add up to 100%.
        /// </summary>
        private double ConstantDISTANCERatio;
        /// <summary>
        /// Duration T in milliseconds of the accelerating and decelerating legs for the current
        /// move.
        /// </summary>
        private double AccelerationDecelerationMoveTimeSpan;

        /// <summary>
        /// Set by KeyDown for a held arrow. It steers the hold timer and blocks auto-repeated
        /// KeyDown events until KeyUp clears it.
        /// </summary>
        private bool isPressingLeftKey;
        private bool isPressingRightKey;

        /// <summary>
        /// True from the start of a slider or key page move until its decelerating leg completes or
        /// the hold timer stops; blocks new page moves and wheel scrolling.
        /// </summary>
        private bool isRunningMoveAnimation;
        /// <summary>
        /// Set by the first release so a second release handler returns early; cleared when
        /// deceleration ends or a new press starts.
        /// </summary>
        private bool isStoppingMoveAnimation;
        private Duration durationOfScrollAnim;
        /// <summary>
        /// Records which end a bounce started from, so MaxMinMoveToController_Completed knows which
        /// limit to pin.
        /// </summary>
        private bool isMinLeftPosition;
        private bool isMaxRightPosition;

        public bool IsProcessing
        {
            get { return false; }
        }

        public TimelineBoardScrollingAnimator(Duration durationOfScrollAnim)
        {
            ConstantDISTANCERatio = 40F;

            MaxMinMoveToController = new DoubleAnimation();
            MaxMinMoveToController.Duration = durationOfScrollAnim;
            MaxMinMoveToController.Completed += MaxMinMoveToController_Completed;
            // AutoReverse makes the bounce go out and come back over twice durationOfScrollAnim,
            // ending where it began.
            MaxMinMoveToController.AutoReverse = true;

            AccelerationmoveToController = new DoubleAnimation();
            AccelerationmoveToController.Completed += AccelerationmoveToController_Completed;
            // Accelerating from rest over the whole leg ends at twice the leg's average speed, 0.6
            // × distance / T. That equals the constant leg's 40% over 2T/3, so speeds match at the
            // join, and the DecelerationRatio below matches the other join the same way.
            AccelerationmoveToController.AccelerationRatio = 1;

            ConstantmoveToController = new DoubleAnimation();
            ConstantmoveToController.Completed += ConstantmoveToController_Completed;

            DecelerationmoveToController = new DoubleAnimation();
            DecelerationmoveToController.Completed += DecelerationmoveToController_Completed;
            DecelerationmoveToController.DecelerationRatio = 1;

            this.durationOfScrollAnim = durationOfScrollAnim;
        }
        /// <summary>
        /// Stops only the two hold timers; an animation already running on the panel carries on.
        /// </summary>
        public void Stop()
        {
            if (farAniAnimTimer != null) {
                farAniAnimTimer.Stop();
            }
            // A pending hold-start timer is stopped too, so it can't start the stepping later.
            if (beginFarAniAnimTimer != null) {
                beginFarAniAnimTimer.Stop();
            }
        }

        /// <summary>
        /// Final leg done: clears the running and stopping flags so new moves are accepted.
        /// </summary>
        private void DecelerationmoveToController_Completed(object sender, EventArgs e)
        {
            isRunningMoveAnimation = false;
            isStoppingMoveAnimation = false;
            // Removing the animation with null would let the panel fall back to its pre-animation
            // value, so To is written back as the new local offset.
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, null);
            attachTarget.ItemsPanel.ScaledOffset = (double) DecelerationmoveToController.To;
        }

        private void ConstantmoveToController_Completed(object sender, EventArgs e)
        {
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, null);
            attachTarget.ItemsPanel.ScaledOffset = (double) ConstantmoveToController.To;
            // When the hold has taken over, no deceleration follows; the hold timer continues the
            // move and a release decelerates it.
            if (!isConstantMoving)
            {
                DecelerationmoveToController.From = attachTarget.ItemsPanel.ScaledOffset;
                // Covers the last 30% of the signed distance from the pinned offset: a move from 0
                // to 1000 accelerates 0 to 300, runs 300 to 700, then decelerates 700 to 1000.
                DecelerationmoveToController.To = attachTarget.ItemsPanel.ScaledOffset +
                                                 (OriginalToPosition - OriginalFromPosition) *
                                                 ACCELERATION_DECELERATION_DISTANCE_RATIO / 100;
                DecelerationmoveToController.Duration = TimeSpan.FromMilliseconds(AccelerationDecelerationMoveTimeSpan);
                attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty,
                    DecelerationmoveToController);
            }
        }

        private void AccelerationmoveToController_Completed(object sender, EventArgs e)
        {
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, null);
            attachTarget.ItemsPanel.ScaledOffset = (double) AccelerationmoveToController.To;
            ConstantmoveToController.From = attachTarget.ItemsPanel.ScaledOffset;
            ConstantmoveToController.To = attachTarget.ItemsPanel.ScaledOffset
                                         + (OriginalToPosition - OriginalFromPosition)*ConstantDISTANCERatio/100;
            // Duration 40/60 × T keeps the speed equal to the accelerating leg's end speed; with T
            // = 300 ms the leg takes 200 ms for 40% of the distance.
            ConstantmoveToController.Duration = TimeSpan.FromMilliseconds(ConstantDISTANCERatio/60*
                                                                          AccelerationDecelerationMoveTimeSpan);
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty,
                ConstantmoveToController);
        }

        public void Attach(TimelineBoard target)
        {
            // Detaching first keeps the main-window key handlers from being added twice.
            Detach();
            if (target != null)
            {
                attachTarget = target;
                // Keys are handled at the main window rather than on the board, so they reach
                // these handlers after bubbling up from the focused element.
                Application.Current.MainWindow.KeyUp += attachTarget_KeyUp;
                Application.Current.MainWindow.KeyDown += attachTarget_KeyDown;

                farAniAnimTimer = new DispatcherTimer(DispatcherPriority.Input, target.Dispatcher);
                farAniAnimTimer.Interval = TimeSpan.FromMilliseconds(FAR_SLIDER_TIMESPAN);
                farAniAnimTimer.Tick += farAniAnimTimer_Tick;

                // Send priority lets the hold start run ahead of queued input and rendering work.
                beginFarAniAnimTimer = new DispatcherTimer(DispatcherPriority.Send, target.Dispatcher);
                beginFarAniAnimTimer.Tick += beginFarAniAnimTimer_Tick;

                // Preview (tunnelling) events fire before the sliders handle the mouse themselves.
                // Both sliders share the handlers, which tell them apart through IsMouseOver.
                attachTarget.FarLeftSlider.PreviewMouseDown += FarSlider_MouseDown;
                attachTarget.FarLeftSlider.PreviewMouseUp += FarSlider_MouseUp;
                attachTarget.FarRightSlider.PreviewMouseDown += FarSlider_MouseDown;
                attachTarget.FarRightSlider.PreviewMouseUp += FarSlider_MouseUp;

                MonitorMaxMinMoveToControllerTimer = new DispatcherTimer(DispatcherPriority.Input, target.Dispatcher);
                MonitorMaxMinMoveToControllerTimer.Interval = durationOfScrollAnim.TimeSpan;
                MonitorMaxMinMoveToControllerTimer.Tick += MonitorMaxMinMoveToControllerTimer_Tick;
            }
        }

        private void MonitorMaxMinMoveToControllerTimer_Tick(object sender, EventArgs e)
        {
            isMovingInMaxOrMinPosition = false;
            MonitorMaxMinMoveToControllerTimer.Stop();
        }

        public void attachTarget_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel input is dropped while a slider or key page move runs.
            if (isRunningMoveAnimation)
                return;
            // With either Ctrl key down the wheel is ignored here and nothing scrolls.
            if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down || (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down)
            {
                return;
            }
            else
            {
                // Scales the configured step by notches as SlidingDelta × e.Delta / 120: one notch
                // down (−120) gives −SlidingDelta. Converting to double avoids integer division; a
                // zero delta gives an infinite divisor and a zero step.
                double slidingDelta = Setting.SlidingDelta/(120/Convert.ToDouble(e.Delta));

                // Converts items to scaled offset: with SlidingDelta 2, child width 100 and
                // ScaleRatio 1.5, one notch up adds 300, and the result is then clamped to
                // [OffsetMin, OffsetMax].
                double slideTo = attachTarget.ItemsPanel.ScaledOffset + attachTarget.ItemsPanel.ChildSize.Width*attachTarget.ItemsPanel.ScaleRatio*slidingDelta;
                if (slideTo > attachTarget.ItemsPanel.OffsetMax)
                {
                    slideTo = attachTarget.ItemsPanel.OffsetMax;
                }
                else if (slideTo < attachTarget.ItemsPanel.OffsetMin)
                {
                    slideTo = attachTarget.ItemsPanel.OffsetMin;
                }
                // Wheel moves use the same three-leg animation but leave isRunningMoveAnimation
                // unset, so a later wheel event can start a new move during this one.
                StartScrollAnim(slideTo);
            }
        }

        /// <summary>
        /// Runs once, FarSliderHoldingDownTimeSpan after a press, unless a release has stopped the
        /// timer first; it hands the move to the stepping timer.
        /// </summary>
        private void beginFarAniAnimTimer_Tick(object sender, EventArgs e)
        {
            farAniAnimTimer.Start();
            // Setting this before the constant leg ends, at about T into a 5T/3 span, keeps that
            // leg from chaining into deceleration.
            isConstantMoving = true;
            beginFarAniAnimTimer.Stop();
        }

        private void farAniAnimTimer_Tick(object sender, EventArgs e)
        {
            // Direction follows the slider under the pointer when no arrow is held, and the held
            // key otherwise; the right slider and Right key decrease the offset toward OffsetMin.
            if ((attachTarget.FarRightSlider.IsMouseOver && !isPressingRightKey && !isPressingLeftKey) || isPressingRightKey)
            {
                if (attachTarget.ItemsPanel.ScaledOffset - FarSliderMoveDistance >= attachTarget.ItemsPanel.OffsetMin)
                {
                    attachTarget.ItemsPanel.ScaledOffset -= FarSliderMoveDistance;
                }
                else
                {
                    // At the limit the offset is pinned there, the move counts as finished and
                    // stepping stops.
                    attachTarget.ItemsPanel.ScaledOffset = attachTarget.ItemsPanel.OffsetMin;
                    isRunningMoveAnimation = false;
                    isStoppingMoveAnimation = false;
                    farAniAnimTimer.Stop();
                }
            }
            else if ((attachTarget.FarLeftSlider.IsMouseOver && !isPressingRightKey && !isPressingLeftKey) || isPressingLeftKey)
            {
                // The left slider and Left key increase the offset toward OffsetMax.
                if (attachTarget.ItemsPanel.ScaledOffset + FarSliderMoveDistance < attachTarget.ItemsPanel.OffsetMax)
                {
                    attachTarget.ItemsPanel.ScaledOffset += FarSliderMoveDistance;
                }
                else
                {
                    attachTarget.ItemsPanel.ScaledOffset = attachTarget.ItemsPanel.OffsetMax;
                    isRunningMoveAnimation = false;
                    isStoppingMoveAnimation = false;
                    farAniAnimTimer.Stop();
                }
            }
            else
            {
                // With neither slider under the pointer and no key held, stepping ends without a
                // decelerating leg.
                isRunningMoveAnimation = false;
                farAniAnimTimer.Stop();
            }
        }

        private void FarSlider_MouseUp(object sender, MouseEventArgs e)
        {
            if (isMovingInMaxOrMinPosition)
                return;
            if (e.LeftButton == MouseButtonState.Released)
            {
                // A repeated release returns early until a new press clears the flag.
                if (isStoppingMoveAnimation)
                {
                    return;
                }
                isStoppingMoveAnimation = true;
                // Stopping the hold-start timer here means a quick click never enters held mode;
                // its three legs run on to the full page.
                beginFarAniAnimTimer.Stop();
                farAniAnimTimer.Stop();

                double decelerateTo = attachTarget.ItemsPanel.ScaledOffset;
                // Only a held move needs its own stop. It glides 30% of the original page distance
                // further in the slider's direction, clamped to the range, over T ms; off both
                // sliders it stays put.
                if (isConstantMoving)
                {
                    // For example, a 1000 page gives a 300 glide, up for the left slider and down
                    // for the right.
                    double moveDistance = Math.Abs((OriginalToPosition - OriginalFromPosition)*ACCELERATION_DECELERATION_DISTANCE_RATIO/100);
                    DecelerationmoveToController.From = attachTarget.ItemsPanel.ScaledOffset;
                    if (attachTarget.FarLeftSlider.IsMouseOver)
                    {
                        double slideTo = attachTarget.ItemsPanel.ScaledOffset + moveDistance;
                        if (attachTarget.ItemsPanel.OffsetMax < slideTo)
                        {
                            slideTo = attachTarget.ItemsPanel.OffsetMax;
                        }
                        decelerateTo = slideTo;
                    }
                    else if (attachTarget.FarRightSlider.IsMouseOver)
                    {
                        double slideTo = attachTarget.ItemsPanel.ScaledOffset - moveDistance;
                        if (slideTo < attachTarget.ItemsPanel.OffsetMin)
                        {
                            slideTo = attachTarget.ItemsPanel.OffsetMin;
                        }
                        decelerateTo = slideTo;
                    }
                    // If the pointer has left both sliders, decelerateTo stays at the current offset and
                    // the board stops where it is.
                    DecelerationmoveToController.To = decelerateTo;
                    DecelerationmoveToController.Duration = TimeSpan.FromMilliseconds(AccelerationDecelerationMoveTimeSpan);
                    attachTarget.ItemsPanel.BeginAnimation(
                        VirtualizingTimelinePanel.ScaledOffsetProperty, DecelerationmoveToController);
                    isConstantMoving = false;
                }
            }
        }

        private void FarSlider_MouseDown(object sender, MouseEventArgs e)
        {
            if (isMovingInMaxOrMinPosition)
                return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A press during a running page move is ignored.
                if (isRunningMoveAnimation)
                {
                    return;
                }
                isStoppingMoveAnimation = false;
                ToolTipWin.HideTooltip();
                PreviewWin.HidePreviewDirectly();
                TipsWindow.Hide();
                // Clearing the key flags makes the hold timer steer by the pointer.
                isPressingLeftKey = false;
                isPressingRightKey = false;
                if (attachTarget.FarLeftSlider.IsMouseOver)
                {
                    // With at least 0.1 of travel left toward OffsetMax the next page is animated;
                    // otherwise a 50-unit bounce plays and no hold is armed.
                    if (ScaledOffsetLessThanOffsetMax())
                    {
                        isRunningMoveAnimation = true;
                        StartScrollAnim(attachTarget.ItemsPanel.NextPageOffset);
                    }
                    else
                    {
                        StartScrollAnimPositionLeftMin(FAR_MAX_MIN_SLIDER_MOVE_DISTANCE);
                        return;
                    }
                }
                else if (attachTarget.FarRightSlider.IsMouseOver)
                {
                    if (ScaledOffsetGreaterThanOffsetMin())
                    {
                        isRunningMoveAnimation = true;
                        StartScrollAnim(attachTarget.ItemsPanel.PreviousPageOffset);
                    }
                    else
                    {
                        // At the OffsetMin end the bounce dips 25 below the current offset before
                        // reversing.
                        StartScrollAnimPositionRightMax(25);
                        return;
                    }
                }
                // Arms the hold: stepping begins T ms after the press, as the accelerating leg
                // ends, if no release has stopped the timer.
                beginFarAniAnimTimer.Interval = TimeSpan.FromMilliseconds(FarSliderHoldingDownTimeSpan);
                beginFarAniAnimTimer.Start();
            }
          
        }

        /// <summary>
        /// Unhooks the main-window key handlers and forgets the board; does nothing when no board
        /// is attached.
        /// </summary>
        public void Detach()
        {
            if (attachTarget != null)
            {
                Application.Current.MainWindow.KeyUp -= attachTarget_KeyUp;
                Application.Current.MainWindow.KeyDown -= attachTarget_KeyDown;
                attachTarget = null;
            }
        }

        public void StartScrollAnim(double scrollTo)
        {
            // A move starts from the current offset, which may be mid-animation.
            OriginalFromPosition = attachTarget.ItemsPanel.ScaledOffset;
            OriginalToPosition = scrollTo;
            double unscaledViewportWidth = attachTarget.ItemsPanel.ViewportSize.Width/attachTarget.ItemsPanel.ScaleRatio;
            // T grows with distance at 300 ms per unscaled viewport width: a 1000 move with
            // viewport width 1500 and ScaleRatio 1.5 (unscaled 1000) gives T = 300 ms.
            AccelerationDecelerationMoveTimeSpan = ACCELERATION_DECELERATION_MOVE_TIME_SPAN_BENCHMARK_VALUE*Math.Abs(OriginalToPosition - OriginalFromPosition)/unscaledViewportWidth;
            FarSliderHoldingDownTimeSpan = AccelerationDecelerationMoveTimeSpan;

            AccelerationmoveToController.From = OriginalFromPosition;
            AccelerationmoveToController.To = OriginalFromPosition + (OriginalToPosition - OriginalFromPosition)*ACCELERATION_DECELERATION_DISTANCE_RATIO/100;
            AccelerationmoveToController.Duration = TimeSpan.FromMilliseconds(AccelerationDecelerationMoveTimeSpan);

            // Replaces any running offset animation and begins the chain; this leg's Completed
            // handler starts the constant leg.
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, AccelerationmoveToController);

            // Each hold tick moves 30% of the distance spread over the constant leg's time in 30
            // ms slices: distance 1000 and T = 300 give 300 × 30 / 200 = 45 per tick. A zero
            // distance makes the denominator zero and the step NaN.
            double Denominator = (ConstantDISTANCERatio/60)*AccelerationDecelerationMoveTimeSpan;
            FarSliderMoveDistance = Math.Abs(
                (OriginalToPosition - OriginalFromPosition)*ACCELERATION_DECELERATION_DISTANCE_RATIO/100*
                FAR_SLIDER_TIMESPAN/Denominator);
        }

        public void StartScrollAnimPositionLeftMin(double scrollTo)
        {
            MaxMinMoveToController.From = attachTarget.ItemsPanel.ScaledOffset;
            MaxMinMoveToController.To = attachTarget.ItemsPanel.ScaledOffset + scrollTo;
            isMovingInMaxOrMinPosition = true;
            isMinLeftPosition = true;
            isMaxRightPosition = false;
            // SnapshotAndReplace takes over from any running offset animation, starting from its
            // current value.
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty,
                MaxMinMoveToController, HandoffBehavior.SnapshotAndReplace);
            // Starts the lock timer that re-enables input after the outward half of the bounce.
            MonitorMaxMinMoveToControllerTimer.Start();
        }

        public void StartScrollAnimPositionRightMax(double scrollTo)
        {
            MaxMinMoveToController.From = attachTarget.ItemsPanel.ScaledOffset;
            MaxMinMoveToController.To = attachTarget.ItemsPanel.ScaledOffset - scrollTo;
            isMovingInMaxOrMinPosition = true;
            isMaxRightPosition = true;
            isMinLeftPosition = false;
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty,
                MaxMinMoveToController, HandoffBehavior.SnapshotAndReplace);
            MonitorMaxMinMoveToControllerTimer.Start();
        }

        /// <summary>
        /// After the bounce returns, pins the offset exactly to the limit it bounced from:
        /// OffsetMax for the left bounce, OffsetMin for the right.
        /// </summary>
        protected void MaxMinMoveToController_Completed(object sender, EventArgs e)
        {
            isMovingInMaxOrMinPosition = false;
            // Removes the bounce so the local value written below takes effect.
            attachTarget.ItemsPanel.BeginAnimation(VirtualizingTimelinePanel.ScaledOffsetProperty, null);
            if (isMinLeftPosition)
            {
                attachTarget.ItemsPanel.ScaledOffset = attachTarget.ItemsPanel.OffsetMax;
            }
            else if (isMaxRightPosition)
            {
                attachTarget.ItemsPanel.ScaledOffset = attachTarget.ItemsPanel.OffsetMin;
            }
        }

        protected void attachTarget_KeyUp(object sender, KeyEventArgs e)
        {

            // Key flags are cleared before any early return, so a release always re-enables
            // KeyDown, even during a bounce or while minimized.
            isPressingLeftKey = false;
            isPressingRightKey = false;
            if (isMovingInMaxOrMinPosition)
                return;
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                return;
            }
            // SystemKey is Key.None (0) unless the key is part of a system (Alt) combination;
            // those combinations are skipped.
            if (e.SystemKey == 0)
            {
                PreviewWin.HidePreviewDirectly();
                ToolTipWin.HideTooltip();
                TipsWindow.Hide();
                switch (e.Key)
                {
                    case Key.Left:
                        // Arrows only scroll when the board is docked top or bottom.
                        if (Setting.DockDir == Dock.Bottom || Setting.DockDir == Dock.Top)
                        {
                            if (isStoppingMoveAnimation)
                            {
                                return;
                            }
                            isStoppingMoveAnimation = true;
                            beginFarAniAnimTimer.Stop();
                            farAniAnimTimer.Stop();
                            // As with a slider release, a held move decelerates 30% of the page
                            // distance further; Left increases the offset, clamped at OffsetMax.
                            if (isConstantMoving)
                            {
                                double moveDistance = Math.Abs((OriginalToPosition - OriginalFromPosition) * ACCELERATION_DECELERATION_DISTANCE_RATIO / 100);
                                DecelerationmoveToController.From = attachTarget.ItemsPanel.ScaledOffset;

                                double slideTo = attachTarget.ItemsPanel.ScaledOffset + moveDistance;
                                if (attachTarget.ItemsPanel.OffsetMax < slideTo)
                                {
                                    slideTo = attachTarget.ItemsPanel.OffsetMax;
                                }

                                DecelerationmoveToController.To = slideTo;
                                DecelerationmoveToController.Duration = TimeSpan.FromMilliseconds(AccelerationDecelerationMoveTimeSpan);
                                attachTarget.ItemsPanel.BeginAnimation(
                                    VirtualizingTimelinePanel.ScaledOffsetProperty, DecelerationmoveToController);
                                isConstantMoving = false;
                            }
                        }
                        break;
                    case Key.Right:
                        if (Setting.DockDir == Dock.Bottom || Setting.DockDir == Dock.Top)
                        {
                            if (isStoppingMoveAnimation)
                            {
                                return;
                            }
                            isStoppingMoveAnimation = true;
                            beginFarAniAnimTimer.Stop();
                            farAniAnimTimer.Stop();
                            if (isConstantMoving)
                            {
                                double moveDistance = Math.Abs((OriginalToPosition - OriginalFromPosition) * ACCELERATION_DECELERATION_DISTANCE_RATIO / 100);
                                    DecelerationmoveToController.From = attachTarget.ItemsPanel.ScaledOffset;
                                // Right decreases the offset, clamped at OffsetMin.
                                double slideTo = (attachTarget.ItemsPanel.ScaledOffset - moveDistance);
                                        if (slideTo < attachTarget.ItemsPanel.OffsetMin)
                                        {
                                            slideTo = attachTarget.ItemsPanel.OffsetMin;
                                        }
                                DecelerationmoveToController.To = slideTo;
                                DecelerationmoveToController.Duration = TimeSpan.FromMilliseconds(AccelerationDecelerationMoveTimeSpan);
                                attachTarget.ItemsPanel.BeginAnimation(
                                    VirtualizingTimelinePanel.ScaledOffsetProperty, DecelerationmoveToController);
                                isConstantMoving = false;
                            }
                        }
                        break;
                    // End jumps to OffsetMin and Home to OffsetMax without animation, on key
                    // release.
                    case Key.End:
                        attachTarget.ItemsPanel.ScaledOffset = attachTarget.ItemsPanel.OffsetMin;
                        break;
                    case Key.Home:
                        attachTarget.ItemsPanel.ScaledOffset = attachTarget.ItemsPanel.OffsetMax;
                        break;
                }
            }
        }



        protected void attachTarget_KeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeated KeyDown events while an arrow is held are dropped until KeyUp clears
            // the flags.
            if (isPressingLeftKey || isPressingRightKey)
                return;
            if (isMovingInMaxOrMinPosition)
                return;
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                return;
            }
            if (e.SystemKey == 0)
            {
                PreviewWin.HidePreviewDirectly();
                ToolTipWin.HideTooltip();
                TipsWindow.Hide();

                switch (e.Key)
                {
                    case Key.Left:
                        if (Setting.DockDir == Dock.Bottom || Setting.DockDir == Dock.Top)
                        {
                            // The flag is set before the running check, so a key pressed during a
                            // page move still steers the hold timer.
                            isPressingLeftKey = true;
                            if(isRunningMoveAnimation)
                            {
                                return;
                            }
                            isStoppingMoveAnimation = false;
                            if (ScaledOffsetLessThanOffsetMax())
                            {
                                isRunningMoveAnimation = true;
                                StartScrollAnim(attachTarget.ItemsPanel.NextPageOffset);
                            }
                            else
                            {
                                StartScrollAnimPositionLeftMin(FAR_MAX_MIN_SLIDER_MOVE_DISTANCE);
                                return;
                            }
                            // Arms the hold as for a slider press.
                            beginFarAniAnimTimer.Interval = TimeSpan.FromMilliseconds(FarSliderHoldingDownTimeSpan);
                            beginFarAniAnimTimer.Start();
                        }
                        break;
                    case Key.Right:
                        if (Setting.DockDir == Dock.Bottom || Setting.DockDir == Dock.Top)
                        {
                            isPressingRightKey = true;
                            if (isRunningMoveAnimation)
                            {
                                return;
                            }
                            isStoppingMoveAnimation = false;
                            if (ScaledOffsetGreaterThanOffsetMin())
                            {
                                isRunningMoveAnimation = true;
                                StartScrollAnim(attachTarget.ItemsPanel.PreviousPageOffset);
                            }
                            else
                            {
                                StartScrollAnimPositionRightMax(25);
                                return;
                            }
                            beginFarAniAnimTimer.Interval = TimeSpan.FromMilliseconds(FarSliderHoldingDownTimeSpan);
                            beginFarAniAnimTimer.Start();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// True while at least 0.1 of travel remains toward OffsetMax. A remaining gap of 0.05
        /// counts as at the end, so it triggers the bounce instead of a tiny page move.
        /// </summary>
        protected bool ScaledOffsetLessThanOffsetMax()
        {
            double remain = attachTarget.ItemsPanel.OffsetMax - attachTarget.ItemsPanel.ScaledOffset;
            if (remain >= 0.1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of the check above, measuring the travel left toward OffsetMin.
        /// </summary>
        protected bool ScaledOffsetGreaterThanOffsetMin()
        {
            double remain = attachTarget.ItemsPanel.ScaledOffset - attachTarget.ItemsPanel.OffsetMin;
            if (remain >= 0.1)
            {
                return true;
            }
            return false;
        }
    }
}
