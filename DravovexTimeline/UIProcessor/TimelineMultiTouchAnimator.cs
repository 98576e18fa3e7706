using System;
using System.Windows.Input;
using Dravovex.Timeline.UICommon;

namespace Dravovex.Timeline.UIProcessor
{
    /// <summary>
    /// Zooms the timeline board by a pinch (the main window hands it each zoom gesture) or by
    /// Ctrl plus the mouse wheel. The scale goes through the board's scaling animator, so the
    /// sliders, the item template and the saved scale follow, and stays in the sliders' range.
    /// </summary>
    public class TimelineMultiTouchAnimator
    {
        /// <summary>
        /// Scale factor for one wheel notch (a Delta of 120).
        /// </summary>
        private const double WheelNotchZoomRatio = 1.1;

        private TimelineMainWin attachTarget;

        public TimelineMultiTouchAnimator()
        {
        }

        public void Attach(TimelineMainWin target)
        {
            attachTarget = target;
        }

        /// <summary>
        /// zoomRatio is the change since the previous zoom step, the fingers' distance now over
        /// their distance then: above 1 enlarges the items, below 1 shrinks them.
        /// </summary>
        public void Zoom(double zoomRatio)
        {
            if ((attachTarget == null) || (zoomRatio <= 0))
                return;

            TimelineBoard board = attachTarget.timelineBoard;
            if ((board == null) || (board.ItemsPanel == null) || (board.ScaleAnimator == null))
                return;

            // The sliders stop at TimelineItemMinScaleRatio, so a pinch does too.
            double newScale = board.ScaleAnimator.CurScaleValue * zoomRatio;
            newScale = Math.Max(Setting.TimelineItemMinScaleRatio, Math.Min(1.0, newScale));
            board.ScaleAnimator.CurScaleValue = newScale;
        }

        /// <summary>
        /// The main window passes every wheel message to the scroll animator first, which scrolls
        /// unless Ctrl is held; this handler takes only Ctrl plus wheel, and zooms.
        /// </summary>
        public void attachTarget_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down || (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down)
            {
                Zoom(Math.Pow(WheelNotchZoomRatio, e.Delta / 120.0));
            }
        }
    }
}
