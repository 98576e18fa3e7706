/*
 * Slides the timeline main window off screen and back along its docked edge, and hides it
 * automatically after the application goes idle or loses activation. Attach hooks application
 * activation and dispatcher events. Posted operations stop the idle timer, an idle dispatcher
 * starts it, and its tick sends the window to the back unless a dialog, menu, popup or the mouse
 * holds it. Deactivation calls StartHideAnimation, which swaps the window for a captured image,
 * animates the Y translation (top or bottom docking) or Window.Left (side docking), and minimizes
 * it when done. StartShowAnimation restores the window, and isAnimating prevents overlapping runs.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Dravovex.Timeline.UICommon;
using Dravovex.Common;
using Dravovex.Timeline;

namespace Dravovex.Timeline.UIProcessor
{
    /// <summary>
    /// メインウインドウアニメーター
    /// </summary>
    class MainWinShowHideAnimator
    {
        #region variables
        /// <summary>
        /// アニメーションターゲットウインドウ
        /// </summary>
        private TimelineMainWin attachTarget;

        /// <summary>
        /// 本格的なアニメーションの前にウィンドウが違う
        /// どうか判定する　捕まえる時になる
        /// </summary>
        public bool isDisplaySettingsChangedRefresh = false;

        /// <summary>
        /// ウィンドウイメージ
        /// </summary>
        private Bitmap bmp;

        /// <summary>
        /// ウィンドウイメージプロパティ
        /// </summary>
        public Bitmap PreviewBitmap
        {
            // Holds the last window capture made by StartHideAnimation. It is null until the first
            // hide, and each new capture disposes the previous bitmap.
            get
            {
                return bmp;
            }
        }
        DoubleAnimation showAnim = new DoubleAnimation();
        DoubleAnimation hideAnim = new DoubleAnimation();
        /// <summary>
        /// Runs at ContextIdle priority. Attach gives it idleTimerInterval and leaves it disabled
        /// until the dispatcher first reports idle.
        /// </summary>
        DispatcherTimer AutoHideIdleTimer = new DispatcherTimer(DispatcherPriority.ContextIdle);

        /// <summary>
        /// 操作自動非表示のアイドルタイマー(秒)
        /// </summary>
        TimeSpan idleTimerInterval = TimeSpan.FromSeconds(5);
        
        /// <summary>
        /// to judge whether in the animating progress
        /// </summary>
        private bool isAnimating = false;

        /// <summary>
        /// to judge whether the window lost focus during the animation
        /// </summary>
        private bool lostFocus = false;

        private static ThreadStart ai = null;
        #endregion variables

        #region constructor
        /// <summary>
        /// Both animations share the duration. Full deceleration makes the show ease to a stop at
        /// its target, and full acceleration makes the hide start slowly and speed up as it leaves.
        /// idleInterval becomes the auto-hide delay that Attach applies to the timer.
        /// </summary>
        public MainWinShowHideAnimator(DispatcherPriority priority, Duration duration, TimeSpan idleInterval)
        {
            idleTimerInterval = idleInterval;
           
            showAnim.Duration = duration;
            showAnim.DecelerationRatio = 1;
            showAnim.Completed += new EventHandler(ShowAnim_Completed);

            hideAnim.Duration = duration;
            hideAnim.AccelerationRatio = 1;
            hideAnim.Completed += new EventHandler(HideAnim_Completed);
        }
        #endregion constructor

        #region public functions

        /// <summary>
        /// 添付ウィンドウ
        /// </summary>
        /// <param name="target"></param>
        public void Attach(TimelineMainWin target)
        {
            // Detaching first drops the handlers of any earlier target, so events are not
            // subscribed twice. A null target leaves the animator detached.
            Detach();

            if (target != null)
            {
                attachTarget = target;

                Application.Current.Activated += new EventHandler(Current_Activated);
                Application.Current.Deactivated += new EventHandler(attachTarget_Deactivated);
                Application.Current.Dispatcher.Hooks.DispatcherInactive += new EventHandler(Hooks_DispatcherInactive);
                Application.Current.Dispatcher.Hooks.OperationPosted += new DispatcherHookEventHandler(Hooks_OperationPosted);

                // The tick handler is added once per Attach and removed by Detach, so each
                // attached window has one subscription.
                AutoHideIdleTimer.Tick += new EventHandler(AutoHideIdleTimer_Tick);
                AutoHideIdleTimer.Interval = idleTimerInterval;
                AutoHideIdleTimer.IsEnabled = false;
            }
        }

        /// <summary>
        /// メインウィンドウがアクティベート時、再表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Current_Activated(object sender, EventArgs e)
        {
            // When the application regains activation, a visible settings or About window is
            // brought back in front of the main window.
            if (attachTarget.SetWin != null && attachTarget.SetWin.IsVisible)
            {
                attachTarget.SetWin.Activate();
            }

            if (attachTarget.AbWin != null && attachTarget.AbWin.IsVisible)
            {
                attachTarget.AbWin.Activate();
            }
        }

        /// <summary>
        /// 添付解除
        /// </summary>
        public void Detach()
        {
            if (attachTarget != null)
            {
                // Removing a newly constructed delegate works because delegates to the same method
                // on the same instance compare equal.
                attachTarget = null;
                Application.Current.Activated -= new EventHandler(Current_Activated);
                Application.Current.Deactivated -= new EventHandler(attachTarget_Deactivated);
                Application.Current.Dispatcher.Hooks.DispatcherInactive -= new EventHandler(Hooks_DispatcherInactive);
                Application.Current.Dispatcher.Hooks.OperationPosted -= new DispatcherHookEventHandler(Hooks_OperationPosted);

                AutoHideIdleTimer.Tick -= new EventHandler(AutoHideIdleTimer_Tick);
            }
        }

        /// <summary>
        /// レンダターゲットビットマップを画像とする
        /// </summary>
        /// <param name="rtb"></param>
        /// <returns></returns>
        public Bitmap ConvertRenderTargetBitmap(RenderTargetBitmap rtb)
        {
            // Encodes the WPF bitmap as PNG into memory and decodes it into a System.Drawing
            // bitmap. The stream is rewound first because Save leaves it at the end.
            PngBitmapEncoder encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(rtb));
            MemoryStream ms = new MemoryStream();
            encoder.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);
            return new Bitmap(ms);
        }

        /// <summary>
        /// キャプチャ
        /// </summary>
        /// <param name="visual"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public RenderTargetBitmap Capture(System.Windows.Media.Visual visual, double width, double height)
        {
            // The attached window's DPI scale and AnimationDistance are passed to VisualUtility
            // together with the requested size.
            System.Windows.Size dpiValue = attachTarget.GetScaleValueByDPI();
            return VisualUtility.CreateBitmapFromVisual(width, height, visual, false,dpiValue,attachTarget.AnimationDistance);
        }

        /// <summary>
        /// 非表示アニメーションを開始
        /// </summary>
        public void StartHideAnimation()
        {
            // A hide is not started while an animation runs or while any popup dialog is listed.
            // lostFocus records the request so ShowAnim_Completed can retry it once a show
            // finishes.
            if (isAnimating || TimelinePopupWin._listShowDialog.Count>0)
            {
                lostFocus = true;
                return;
            }

            // A locked window, or one that is minimized or maximized, is left as it is.
            if (attachTarget.IsLocked || attachTarget.WindowState != WindowState.Normal)
                return;

            System.Windows.Forms.Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
            
            attachTarget.IsCompletelyActivated = false;

            System.Windows.Size dpiValue = attachTarget.GetScaleValueByDPI();

            // CurrentSize is multiplied by the DPI scale. For example, 800 by 200 with a scale of
            // 1.5 by 1.5 captures a 1200 by 300 image.
            RenderTargetBitmap rtb = Capture(attachTarget.MainWinLayoutGrid, (attachTarget.CurrentSize.Width) * dpiValue.Width, (attachTarget.CurrentSize.Height) * dpiValue.Height);
            if (bmp != null)
            {
                bmp.Dispose();
            }
            bmp = ConvertRenderTargetBitmap(rtb);

            // The live content is hidden and the captured image takes its place, so only a static
            // picture moves during the slide.
            attachTarget.MainWinViewBox.Visibility = System.Windows.Visibility.Hidden;
            attachTarget.fakeWin.Source = rtb;
            attachTarget.fakeWin.Opacity = 1;

            // Bottom docking slides down by AnimationDistance. Top docking slides up by
            // AnimationDistance scaled by width over 1280; for example, a distance of 100 on a
            // 2560-wide window gives -200. Left and Right move Window.Left from the working-area
            // edge to just beyond the screen bounds.
            switch (Setting.DockDir)
            {
                case Dock.Bottom:
                    hideAnim.From = 0;
                    hideAnim.To = (attachTarget.AnimationDistance);
                    break;
                case Dock.Top:
                    hideAnim.From = 0;
                    hideAnim.To = -attachTarget.AnimationDistance * attachTarget.Width / 1280;
                    break;
                case Dock.Left:
                    hideAnim.From = ScreenHelper.GetWorkingArea(screen).Left * dpiValue.Height;
                    hideAnim.To = ScreenHelper.GetBounds(screen).Left * dpiValue.Height - attachTarget.Width;
                    break;
                case Dock.Right:
                    hideAnim.From = ScreenHelper.GetWorkingArea(screen).Right - attachTarget.Width;
                    hideAnim.To = ScreenHelper.GetBounds(screen).Right * dpiValue.Height;
                    break;
            }

            attachTarget.IsEndAnim = false;
            // z順序を最背面へ移動
            APIHelper.InsertWinBehindTaskbar(attachTarget.HWnd);

            switch (Setting.DockDir)
            {
                case Dock.Top:
                case Dock.Bottom:
                    attachTarget.translateTransform.BeginAnimation(TranslateTransform.YProperty, hideAnim, HandoffBehavior.SnapshotAndReplace);
                    break;

                case Dock.Left:
                case Dock.Right:
                    // Any running Left animation is cleared first so the local start value can
                    // take effect. An active animation would keep overriding Window.Left.
                    attachTarget.BeginAnimation(Window.LeftProperty, null);
                    attachTarget.Left = (double)hideAnim.From;

                    attachTarget.BeginAnimation(Window.LeftProperty, hideAnim, HandoffBehavior.SnapshotAndReplace);
                    break;

            }

            // Disable tooltip
            TipsWindow.IsEnable = false;

            // Set only after the animation has begun. HideAnim_Completed clears it.
            isAnimating = true;
            attachTarget.timelineBoard.RevertState();
        }

        /// <summary>
        /// 表示アニメーションを開始
        /// </summary>
        public void StartShowAnimation()
        {
            // A show runs only when no animation is running and the window is enabled, has
            // finished its last animation and is currently minimized.
            if (isAnimating)
                return;

            if (!attachTarget.IsEnabled || !attachTarget.IsEndAnim || attachTarget.WindowState != WindowState.Minimized)
                return;


            attachTarget.ResetUI();

            System.Windows.Forms.Screen screen = null;
            // When the display is not landscape and both ScreenHelper checks pass, the taskbar's
            // screen is used. Otherwise the screen chosen by Setting.ScreenIndex is used.
            bool bIsTabletMainWin = APIHelper.IsLandScape() || !ScreenHelper.IsVegaLayoutEnable() || !ScreenHelper.IsAllowDisplayOnTwoScreens();
            if(!bIsTabletMainWin)
                screen = ScreenHelper.GetScreenOfTaskbar();
            else
            {
                // Get screen which want to show Timeline
                screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
            }

            // Previews, tooltips and tips are closed before the window reappears.
            PreviewWin.HidePreviewDirectly();
            ToolTipWin.HideTooltip();

            TipsWindow.Hide();

            System.Windows.Size dpiValue = attachTarget.GetScaleValueByDPI();
            TaskBarState taskbar = App.GetTaskBarState();
            try
            {
                if (attachTarget.timelineBoard.ItemsPanel != null)
                {
                    attachTarget.timelineBoard.ItemsPanel.RefreshChildContents();
                }

                Rect end;
                double taskbarHeight = 0;

                // end starts at the working area's left edge with a DPI-scaled size. Only Bottom
                // and Top set its Y; for Left and Right it stays 0.
                end = new Rect(ScreenHelper.GetWorkingArea(screen).Left, 0, attachTarget.Width * dpiValue.Width, (attachTarget.Height) * dpiValue.Height);

                switch (Setting.DockDir)
                {
                    case Dock.Bottom:
                        showAnim.From = (attachTarget.AnimationDistance);
                        showAnim.To = 0d;

                        // For Bottom docking, the taskbar height is subtracted only when the
                        // taskbar is horizontal and on the same screen. For example, bounds bottom
                        // 1080, height 200 at scale 1 and a 40-high taskbar give Y = 840.
                        taskbarHeight = 0;
                        if (screen == ScreenHelper.GetScreenOfTaskbar())
                        {
                            if (taskbar.position == TaskBarPosition.Bottom || taskbar.position == TaskBarPosition.Top)
                                taskbarHeight = taskbar.Height;
                        }

                        end.Y = ScreenHelper.GetBounds(screen).Bottom - attachTarget.Height * dpiValue.Height - taskbarHeight;
                        break;
                    case Dock.Top:
                        showAnim.From = -attachTarget.AnimationDistance * attachTarget.Width / 1280;
                        showAnim.To = 0;
                        end.Y = ScreenHelper.GetBounds(screen).Top;
                        break;
                    // Left and right slide back the way the hide went.
                    case Dock.Right:
                        showAnim.From = ScreenHelper.GetBounds(screen).Right * dpiValue.Height;
                        showAnim.To = ScreenHelper.GetWorkingArea(screen).Right - attachTarget.Width;
                        break;
                    case Dock.Left:
                        showAnim.From = ScreenHelper.GetBounds(screen).Left * dpiValue.Height - attachTarget.Width;
                        showAnim.To = ScreenHelper.GetWorkingArea(screen).Left * dpiValue.Height;
                        break;
                }
                // The window is placed at the screen's left bound with end's top, width and height
                // while it is still minimized. It is restored right after, and then the slide
                // starts.
                APIHelper.SetWinPlacement(attachTarget.HWnd, new Rect(screen.Bounds.Left, end.Top, end.Width, (attachTarget.Height) * dpiValue.Height));

                attachTarget.WindowState = WindowState.Normal;
                attachTarget.IsEndAnim = false;

                switch (Setting.DockDir)
                {
                    case Dock.Top:
                    case Dock.Bottom:
                        attachTarget.translateTransform.BeginAnimation(TranslateTransform.YProperty, showAnim, HandoffBehavior.SnapshotAndReplace);
                        break;

                    case Dock.Left:
                    case Dock.Right:

                        // For side docking, Left is set to the off-screen start position before
                        // sliding to the working-area edge.
                        attachTarget.Left = (double)showAnim.From;
                        attachTarget.BeginAnimation(Window.LeftProperty, showAnim, HandoffBehavior.SnapshotAndReplace);

                        break;
                }

                TipsWindow.IsEnable = false;

                isAnimating = true;
            }
            finally
            {
            }
        }
        #endregion public functions

        #region public event
        /// <summary>
        /// Any posted dispatcher operation counts as activity and disables the idle timer. The
        /// countdown then starts over at the next idle notification.
        /// </summary>
        protected void Hooks_OperationPosted(object sender, DispatcherHookEventArgs e)
        {
            AutoHideIdleTimer.IsEnabled = false;
        }

        protected void Hooks_DispatcherInactive(object sender, EventArgs e)
        {
            // When the dispatcher runs out of work and the window is not hidden, the countdown
            // starts. The IsEnabled check prevents restarting a timer that is already running.
            if (AutoHideIdleTimer.IsEnabled == false && !attachTarget.IsHide)
            {
                AutoHideIdleTimer.Start();
                AutoHideIdleTimer.IsEnabled = true;
            }
        }

        protected void AutoHideIdleTimer_Tick(object sender, EventArgs e)
        {
            // The timer acts as one-shot: it stops on each tick and is armed again only by the
            // next idle notification.
            AutoHideIdleTimer.Stop();
            if (attachTarget.IsHide)
                return;

            // Auto-hide is skipped while a settings or About window is not hidden, the mouse is
            // over the main window, or a tips popup, menu, filter dropdown, calendar or timeline
            // context menu is open.
            if (attachTarget.SetWin != null && attachTarget.SetWin.Visibility != System.Windows.Visibility.Hidden)
                return;

            if (attachTarget.AbWin != null && attachTarget.AbWin.Visibility != System.Windows.Visibility.Hidden)
                return;

            if (attachTarget.IsMouseOver)
                return;

            if (TipsWindow.Instance != null)
            {
                if (TipsWindow.Instance.IsOpen == true)
                    return;
            }

            if (attachTarget.MenuCtl.menuMain.IsOpen)
                return;

            if (attachTarget.MenuCtl.filterCtl.FilterComboBoxWin.IsDropDownOpen)
                return;

            if (attachTarget.MenuCtl.CalendarWindow.IsOpen)
                return;
            
            if (attachTarget.timelineBoard.HasOpenedContextMenu())
                return;

            // Clearing IsLocked removes the lock check in StartHideAnimation before the window is
            // sent behind others.
            attachTarget.IsLocked = false;
            APIHelper.Send2Back(attachTarget.HWnd);
        }

        protected void attachTarget_Deactivated(object sender, EventArgs e)
        {
            // Deactivation while a settings or About window is not hidden leaves the main window
            // in place. Otherwise the tooltip and delete buttons are hidden and the slide-out
            // starts.
            if (attachTarget.SetWin != null && attachTarget.SetWin.Visibility != System.Windows.Visibility.Hidden)
                return;

            if (attachTarget.AbWin != null && attachTarget.AbWin.Visibility != System.Windows.Visibility.Hidden)
                return;

            ToolTipWin.HideTooltip();
            TimelineItem.HideAllDeleteButton();
            
            StartHideAnimation();

        }
        #endregion public events

        #region inner event

        /// <summary>
        /// 非表示アニメーション完了処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void HideAnim_Completed(object sender, EventArgs e)
        {
            switch (Setting.DockDir)
            {
                case Dock.Top:
                case Dock.Bottom:
                    // The animation is removed and the final offset is set as a local value, so
                    // the window stays off screen without a running animation.
                    attachTarget.translateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    attachTarget.translateTransform.Y = (double)hideAnim.To;

                    // After a display-settings change, a show is queued, for Top and Bottom
                    // docking only. It runs after this handler has minimized the window and set
                    // IsEndAnim, which StartShowAnimation requires.
                    if (isDisplaySettingsChangedRefresh == true)
                    {
                        isDisplaySettingsChangedRefresh = false;
                        attachTarget.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                StartShowAnimation();
                            }));

                    }
                    break;

                case Dock.Left:
                case Dock.Right:
                    attachTarget.Left = (double)hideAnim.To;
                    attachTarget.BeginAnimation(Window.LeftProperty, null);
                    break;
            }

            // The hidden state is recorded and the custom window preview is turned on.
            // ShowAnim_Completed turns it off again.
            AutoHideIdleTimer.Stop();
            attachTarget.IsEndAnim = true;
            attachTarget.IsHide = true;
            
            APIHelper.InternalEnableCustomWindowPreview(attachTarget.HWnd, true);
            APIHelper.InvalidateIconicBitmaps(attachTarget.HWnd);

            // StartShowAnimation requires the minimized state before it will run.
            attachTarget.WindowState = WindowState.Minimized;
            isAnimating = false;
            lostFocus = false;
            

            // The save is queued at ApplicationIdle priority, so it runs after pending dispatcher
            // work of higher priority.
            attachTarget.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
            {
                MRUDataBinder.DataBinder.Save(false);
            }));

        }

        /// <summary>
        /// 表示アニメーション完了処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ShowAnim_Completed(object sender, EventArgs e)
        {
            // Live content replaces the captured image. The animated property is then fixed at its
            // target and the animation removed.
            attachTarget.MainWinViewBox.Visibility = System.Windows.Visibility.Visible;

            attachTarget.fakeWin.Source = null;
            attachTarget.fakeWin.Opacity = 0;
            
            switch (Setting.DockDir)
            {
                case Dock.Top:
                case Dock.Bottom:
                    attachTarget.translateTransform.Y = (double)showAnim.To;
                    attachTarget.translateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    break;

                case Dock.Left:
                case Dock.Right:
                    attachTarget.Left = (double)showAnim.To;
                    attachTarget.BeginAnimation(Window.LeftProperty, null);
                    break;
            }

            // IsHide false lets the idle countdown in Hooks_DispatcherInactive start again.
            attachTarget.IsEndAnim = true;
            attachTarget.IsHide = false;
            attachTarget.IsCompletelyActivated = true;

            // Revert the changes which were made when the window was hidden
            if (attachTarget.timelineBoard != null)
            {
                attachTarget.timelineBoard.SlidingAnimator.StartRevertAnimation();
            }

            // The window is made topmost and focused, undoing the InsertWinBehindTaskbar placement
            // from the hide.
            APIHelper.ShowTopmost(attachTarget.HWnd);
            attachTarget.Focus();

            // Enable tooltip
            ToolTipWin.Tooltip.IsEnabled = true;

            TipsWindow.IsEnable = true;

            APIHelper.InternalEnableCustomWindowPreview(attachTarget.HWnd, false);
            // isAnimating is cleared before lostFocus is checked. Otherwise StartHideAnimation
            // would just set the flag again and return.
            isAnimating = false;

            // if the window lost focus before the animation ended
            if (lostFocus) StartHideAnimation();
        }
        #endregion inner event

    }
}
