/*
 * Lets the user drag the main window's menu control to dock the window at the top or bottom of any
 * screen. Attach hooks mouse handlers on MenuCtl. A left press on the control itself captures the
 * mouse, and every move or release while captured calls ApplyDockDirection. That method picks Top
 * or Bottom when the pointer is within a quarter of the working-area height from that edge. When
 * the screen or direction changes, it saves both to Setting and rebuilds the window layout. When
 * docking is locked, a drag only hides tooltips and previews.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Dravovex.DataProcess;
using Dravovex.Timeline.UIProcessor;
using Dravovex.Timeline.UICommon;
using Dravovex.Common;

namespace Dravovex.Timeline.UIProcessor
{
    class MainWinDragingDockOperator
    {
        #region Fields

        TimelineMainWin attachTarget = null;
        /// <summary>
        /// Starts from Setting.IsLockedDocking; the constructor forces it true when Vega layout is
        /// enabled.
        /// </summary>
        bool _isLockedDocking = Setting.IsLockedDocking;

        #endregion

        #region Constructors

        public MainWinDragingDockOperator() {
            if (ScreenHelper.IsVegaLayoutEnable()) {
                _isLockedDocking = true;
            }
        }

        #endregion

        #region Public Methods

        public void ResetLockedDocking() {
            // Unlike the constructor, this ignores Setting.IsLockedDocking and follows Vega layout
            // alone.
            _isLockedDocking = ScreenHelper.IsVegaLayoutEnable();
        }
        public void Attach(TimelineMainWin target)
        {
            // Detaching first keeps a repeated Attach, even on the same target, from leaving two
            // sets of handlers subscribed.
            Detach();
            if (target != null)
            {
                attachTarget = target;
                attachTarget.MenuCtl.MouseLeftButtonDown += new MouseButtonEventHandler(target_MouseLeftButtonDown);
                attachTarget.MenuCtl.MouseLeftButtonUp += new MouseButtonEventHandler(target_MouseLeftButtonUp);
                attachTarget.MenuCtl.MouseMove += new MouseEventHandler(target_MouseMove);
            }
        }
        public void Detach()
        {
            if (attachTarget != null)
            {
                // New delegate instances still remove the handlers, because delegates compare by
                // target and method.
                attachTarget.MenuCtl.MouseLeftButtonDown -= new MouseButtonEventHandler(target_MouseLeftButtonDown);
                attachTarget.MenuCtl.MouseLeftButtonUp -= new MouseButtonEventHandler(target_MouseLeftButtonUp);
                attachTarget.MenuCtl.MouseMove -= new MouseEventHandler(target_MouseMove);
                attachTarget = null;
            }
        }

        #endregion

        #region Protected Methods

        protected void target_MouseMove(object sender, MouseEventArgs e)
        {
            if (attachTarget.MenuCtl.IsMouseCaptured)
            {
                ApplyDockDirection();
            }
        }
        protected void target_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (attachTarget.MenuCtl.IsMouseCaptured)
            {
                ApplyDockDirection();
                // Releasing capture ends the drag, so later moves no longer reposition the window.
                this.attachTarget.MenuCtl.ReleaseMouseCapture();
            }
        }
        protected void target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses whose source is MenuCtl itself start a drag; presses that bubble up
            // from child elements do not.
            if (e.Source == attachTarget.MenuCtl)
            {
                if (!attachTarget.MenuCtl.IsMouseCaptured)
                {
                    attachTarget.MenuCtl.CaptureMouse();
                }
            }
        }
        protected void ApplyDockDirection()
        {

            // In Vega layout, do not move by mouse action
            if (Setting.VegaLayout == 1) {
                return;
            }

            // hide tooltips
            ToolTipWin.HideTooltip();
            PreviewWin.HidePreviewDirectly();
            TipsWindow.Hide();

            if (!_isLockedDocking)
            {
                Point cur = APIHelper.GetPhysicalMousePos();

                // ScreenIndex is passed by ref, so FindScreen can update the stored index.
                System.Windows.Forms.Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
                System.Windows.Forms.Screen curScreen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)cur.X, (int)cur.Y));

                System.Windows.Size dpiScale = ((TimelineMainWin)App.app.MainWindow).GetScaleValueByDPI();

                // If In the range of main win, return directly
                if (   cur.Y >= this.attachTarget.Top / dpiScale.Width
                    && cur.Y <= (this.attachTarget.Top + this.attachTarget.Height) / dpiScale.Width
                    && cur.X >= this.attachTarget.Left / dpiScale.Width
                    && cur.X <= (this.attachTarget.Left + this.attachTarget.Width) / dpiScale.Width)
                {
                    return;
                }

                App.GetTaskBarState();

                System.Windows.Controls.Dock dockDir = Setting.DockDir;
                // Example: a working area from 0 to 1040 gives a delta of 260. Y above 780 docks
                // at Bottom, Y below 260 docks at Top, and the middle half leaves the dock
                // unchanged.
                double delta = (ScreenHelper.GetWorkingArea(curScreen).Height / 4);
                bool needChangeDockDirection = false;

                if (cur.Y > (ScreenHelper.GetWorkingArea(curScreen).Bottom - delta))
                {
                    dockDir = System.Windows.Controls.Dock.Bottom;
                    needChangeDockDirection = true;
                }
                else if (cur.Y < (ScreenHelper.GetWorkingArea(curScreen).Top + delta))
                {
                    dockDir = System.Windows.Controls.Dock.Top;
                    needChangeDockDirection = true;
                }

                // The window is rebuilt only when a zone was hit and the screen or direction
                // differs from the saved one, so repeated moves inside the same zone do nothing.
                if (needChangeDockDirection && (!curScreen.Equals(screen) ||  dockDir != Setting.DockDir))
                {
                    if (needChangeDockDirection)
                    {
                        Setting.ScreenIndex = ScreenHelper.FindScreenIndex(curScreen);
                        Setting.DockDir = dockDir;

                        // The window is hidden while ResetUI rearranges it, so the intermediate
                        // layout is not seen.
                        this.attachTarget.Opacity = 0;

                        // A portrait Vega layout allowed on two screens passes null to ResetUI
                        // instead of the pointer's screen.
                        if (!APIHelper.IsLandScape() && ScreenHelper.IsVegaLayoutEnable() && ScreenHelper.IsAllowDisplayOnTwoScreens()){
                            this.attachTarget.ResetUI(null);
                        } else {
                            this.attachTarget.ResetUI(curScreen);
                        }
                        this.attachTarget.MenuCtl.filterCtl.ResetUI();
                        // The shared view is refreshed after the filter control resets, so the
                        // list is rebuilt for the new layout.
                        MRUDataController.GlobalDataSource.ViewSource.Refresh();
                        this.attachTarget.Opacity = 1;
                    }
                }
            }
        }

        #endregion
    }
}
