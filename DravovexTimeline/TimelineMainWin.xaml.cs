#define TIMELINE_SERIES
#define MAINWIN_SHOW_HIDE_ANIMATION

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32;

using Dravovex.Common;
using Dravovex.Timeline.UICommon;
using Dravovex.Timeline.UIProcessor;

using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;
using Bitmap = System.Drawing.Bitmap;
using Screen = System.Windows.Forms.Screen;


namespace Dravovex.Timeline
{
    public partial class TimelineMainWin : Window
    {
        # region STRING_RESOURCE
        private string strCloseConfirm = System.Windows.Application.Current.TryFindResource("strMainWin_Confirm") as string;
        private string strDelAll = System.Windows.Application.Current.TryFindResource("strDeleteAllConfirm") as string;
        # endregion


        private WindowInteropHelper winHelper;
        private HwndSource hWndSrc;
        private HwndSourceHook hwndSrcHook;
        private bool isLocked = false;  
        public bool IsHide;
#if MAINWIN_SHOW_HIDE_ANIMATION
        private MainWinShowHideAnimator mainWinShowHideAnimator = null;

#endif
        private MainWinDragingDockOperator mainWinDragingDockOperator = null;
        private TimelineMultiTouchAnimator mainWinmultitouchAnimator = null;

        // 窗体显示的方式：  最小化方式， 前端方式， 失活前端方式
        public uint dwShowingStyle;

        // 系统关机中
        public bool systemShutDown = false;

        // hide mainWin when os overall suspend
        private bool hiddenWhenSuspend = false;

        // setting window
        private SettingWin setWin = null;
        public bool IsLocked { get  {return isLocked; } set  {isLocked = value; } }
        private bool isCompletelyActivated = true; 
        public bool IsCompletelyActivated { get { return isCompletelyActivated; } set { isCompletelyActivated = value; } }
        public IntPtr HWnd { get { return (hWndSrc == null) ? System.IntPtr.Zero : hWndSrc.Handle; } }
        public SettingWin SetWin { get { return setWin; } set { setWin = value; } }
        private AboutWin aboutWin = null;
        public AboutWin AbWin { get { return aboutWin; } set { aboutWin = value; } }

        public Size CurrentSize = new Size();

        public double AnimationDistance
        {
            get
            {
                return _mainHeight;
            }
        }

        //close
        bool ClosingNeedConfirm = true;
        private double _menuHeight = 50;
        private double _boardHeight = 180;
        private double _mainHeight = 230;

        public bool IsEndAnim = true;

        public TimelineMainWin()
        {
            InitializeComponent();
  
            SourceInitialized += this.TimelineMainWin_SourceInitialized;
            Loaded += this.TimelineMainWin_Loaded;
            KeyDown += new System.Windows.Input.KeyEventHandler(TimelineMainWin_KeyDown);
            KeyUp += new System.Windows.Input.KeyEventHandler(TimelineMainWin_KeyUp);
            LostKeyboardFocus += new KeyboardFocusChangedEventHandler(TimelineMainWin_LostKeyboardFocus);
            Closing += TimelineMainWin_Closing;
            StateChanged += new EventHandler(TimelineMainWin_StateChanged);
            MouseRightButtonDown += TimelineMainWin_MouseRightButtonDown;
            MenuCtl.MainWinSetting.Click += TimelineWin_ContextMenu_Setting;
            MenuCtl.MainWinAbout.Click += TimelineWin_ContextMenu_About;
            MenuCtl.MainWinClose.Click += TimelineWin_ContextMenu_Close;
            MenuCtl.MainWinClearAll.Click += TimelineWin_ContextMenu_ClearAll;
            MenuCtl.MainWinHelp.Click += TimelineWin_ContextMenu_Help;


            Application.Current.MainWindow = this;          // 强制设置

            //这句标记很重要，不要去了
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            MenuCtl.menuMain.Opened += new RoutedEventHandler(menuMain_Opened);
            MenuCtl.menuMain.Closed += new RoutedEventHandler(menuMain_Closed);

            AlertStartTrack();          // 启动的时候，提示用户Start_TrackDoc是否开启启动了

            Stylus.SetIsFlicksEnabled(this, false);
        }

        void menuMain_Closed(object sender, RoutedEventArgs e)
        {
            isCompletelyActivated = true;
        }

        void menuMain_Opened(object sender, RoutedEventArgs e)
        {
            isCompletelyActivated = false;
        }


        protected void TimelineMainWin_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (timelineBoard.itemsCtl.Items.Count == 0)
            {
                MenuCtl.MainWinClearAll.IsEnabled = false;
                return;
            }
            if (MRUDataController.GlobalDataSource != null && MRUDataController.GlobalDataSource.IsEmpty)
            {
                MenuCtl.MainWinClearAll.IsEnabled = false;
                return;
            }
            MenuCtl.MainWinClearAll.IsEnabled = true;
        }

        protected void TimelineMainWin_Loaded(object sender, RoutedEventArgs e)
        {
            SetDataBinding();

#if MAINWIN_SHOW_HIDE_ANIMATION
            TimelineMainWin thisWin = Application.Current.MainWindow as TimelineMainWin;
            if (thisWin != null)
            {
                thisWin.ShowInTaskbar = !Setting.UseHomeCommand;
                thisWin.LazyShowing();
            }
#endif
        }

        public void LazyShowing()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    mainWinShowHideAnimator.StartShowAnimation();
                }
            }));
        }


        protected void TimelineMainWin_StateChanged(object sender, EventArgs e)
        {
            MenuCtl.lbDate.Content = DateTime.Today.Day.ToString();
        }


        protected void TimelineMainWin_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (timelineBoard != null && timelineBoard.ScrollAnimator != null)
                timelineBoard.ScrollAnimator.Stop();


        }
        protected void TimelineMainWin_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                if (timelineBoard != null)
                    timelineBoard.IsShiftKeyDown = true;
        }


        protected void TimelineMainWin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (timelineBoard != null)
                    timelineBoard.IsShiftKeyDown = true;
            }
        }

        protected void TimelineMainWin_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
                if (timelineBoard != null)
                    timelineBoard.IsShiftKeyDown = false;

            if (this.WindowState != WindowState.Minimized && e.Key == Key.F1)
            {
                OpenHelpFile();
            }

        }

        public void LoadFromInternalSetting()
        {
            timelineBoard.ItemsPanel.ScaledOffset = timelineBoard.ItemsPanel.OffsetMax;
            timelineBoard.ScaleAnimator.CurScaleValue = Setting.MainWinTimelineScale;

            // 安排显示
            MRUDataController.GlobalDataSource.ViewSource.Refresh();

        }
        public void SaveToInternalSetting()
        {
            Setting.MainWinTimelineCanvasLeft = timelineBoard.ItemsPanel.ScaledOffset;
            Setting.MainWinTimelineScale = timelineBoard.ScaleAnimator.CurScaleValue;
        }

        public Size GetScaleValueByDPI()
        {
            Size value = new Size(1, 1);
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                Matrix matrix = source.CompositionTarget.TransformToDevice;
                value.Width = matrix.M11;
                value.Height = matrix.M22;
            }
            return value;
        }

        public void ResetUI()
        {
            if (!APIHelper.IsLandScape() && ScreenHelper.IsVegaLayoutEnable() && ScreenHelper.IsAllowDisplayOnTwoScreens()) 
            {
                ResetUIByScreen(null);
            }
            else if (ScreenHelper.IsVegaLayoutEnable() && ScreenHelper.IsAllowDisplayOnTwoScreens())
            {
                Screen targetScreen = ScreenHelper.GetLowerScreen();
                Setting.ScreenIndex = ScreenHelper.FindScreenIndex(targetScreen);
                ResetUIByScreen(targetScreen);
            }
            else
            {
                ResetUIByScreen(ScreenHelper.FindScreen(ref Setting.ScreenIndex));
            }
        }

        public void ResetUI(Screen targetScreen)
        {
            ResetUIByScreen(targetScreen);
        }


        private void ResetUIByScreen(Screen screen)
        {
            Size dpiScale = GetScaleValueByDPI();

            BeginAnimation(Window.TopProperty, null);
            timelineBoard.ResetUI();    // 复位，须在ResetUI前

            // 角落驻留的问题
            if (screen == null)
            {
                RECT rcClient = ScreenHelper.GetAppropriatedRect();

                App.GetTaskBarState();
                System.Windows.Forms.Screen taskbarScreen = ScreenHelper.GetScreenOfTaskbar();
                switch (Setting.DockDir)
                {
                    case Dock.Top:
                        this.Height = _mainHeight * rcClient.Width / 1280 / dpiScale.Height;
                        Top = ScreenHelper.GetWorkingArea(taskbarScreen).Top / dpiScale.Height;
                        Left = rcClient.left / dpiScale.Height;
                        this.Width = (rcClient.Width / dpiScale.Width);

                        MainWinLayoutGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                        MainWinLayoutGrid.RowDefinitions[1].Height = new GridLength(_menuHeight, GridUnitType.Pixel);
                        MainWinLayoutGrid.RowDefinitions[2].Height = new GridLength(_boardHeight, GridUnitType.Pixel);

                        Grid.SetRow(timelineBoard, 2);
                        Grid.SetColumn(MenuCtl, 0);
                        childGrid.Background = Application.Current.TryFindResource("HBoardMenuBackgroundBrushBottom") as GradientBrush;
                        break;

                    case Dock.Bottom:
                        this.Height = _mainHeight * rcClient.Width / 1280 / dpiScale.Height;
                        Top = ScreenHelper.GetWorkingArea(taskbarScreen).Bottom / dpiScale.Height - this.Height;
                        Left = rcClient.left / dpiScale.Height;
                        this.Width = (rcClient.Width / dpiScale.Width);

                        MainWinLayoutGrid.RowDefinitions[0].Height = new GridLength(_boardHeight, GridUnitType.Pixel);
                        MainWinLayoutGrid.RowDefinitions[1].Height = new GridLength(_menuHeight, GridUnitType.Pixel);
                        MainWinLayoutGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);

                        Grid.SetRow(timelineBoard, 0);
                        Grid.SetColumn(MenuCtl, 0);
                        childGrid.Background = Application.Current.TryFindResource("HBoardMenuBackgroundBrushBottom") as GradientBrush;
                        break;
                }
                CurrentSize.Width = this.Width;
                CurrentSize.Height = this.Height;
                this.UpdateLayout();
                return;
            }

            switch (Setting.DockDir)
            {
                case Dock.Bottom:
                    this.Height = _mainHeight * ScreenHelper.GetWorkingArea(screen).Width / 1280 / dpiScale.Height;
                    Top = ScreenHelper.GetWorkingArea(screen).Bottom / dpiScale.Height - this.Height;
                    Left = ScreenHelper.GetWorkingArea(screen).Left / dpiScale.Height;
                    this.Width = ScreenHelper.GetWorkingArea(screen).Width / dpiScale.Height;

                    MainWinLayoutGrid.RowDefinitions[0].Height = new GridLength(_boardHeight, GridUnitType.Pixel);
                    MainWinLayoutGrid.RowDefinitions[1].Height = new GridLength(_menuHeight, GridUnitType.Pixel);
                    MainWinLayoutGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);

                    Grid.SetRow(timelineBoard, 0);
                    Grid.SetColumn(MenuCtl, 0);

                    childGrid.Background = Application.Current.TryFindResource("HBoardMenuBackgroundBrushBottom") as GradientBrush;
                    break;

                case Dock.Top:
                    this.Height = _mainHeight * ScreenHelper.GetWorkingArea(screen).Width / 1280 / dpiScale.Width;
                    Top = ScreenHelper.GetWorkingArea(screen).Top / dpiScale.Width;
                    Left = ScreenHelper.GetWorkingArea(screen).Left / dpiScale.Width;
                    this.Width = ScreenHelper.GetWorkingArea(screen).Width / dpiScale.Width;

                    MainWinLayoutGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                    MainWinLayoutGrid.RowDefinitions[1].Height = new GridLength(_menuHeight, GridUnitType.Pixel);
                    MainWinLayoutGrid.RowDefinitions[2].Height = new GridLength(_boardHeight, GridUnitType.Pixel);

                    Grid.SetRow(timelineBoard, 2);
                    Grid.SetColumn(MenuCtl, 0);

                    childGrid.Background = Application.Current.TryFindResource("HBoardMenuBackgroundBrushTop") as GradientBrush;
                    break;

                case Dock.Left:
                    this.Width = 160 * ScreenHelper.GetBounds(screen).Height / 800;
                    this.Height = ScreenHelper.GetBounds(screen).Height;
                    Top = 0;
                    Left = ScreenHelper.GetWorkingArea(screen).Left;

                    MainWinLayoutGrid.RowDefinitions[0].Height = new GridLength(720, GridUnitType.Pixel);
                    MainWinLayoutGrid.RowDefinitions[1].Height = new GridLength(80, GridUnitType.Pixel);
                    MainWinLayoutGrid.ColumnDefinitions[0].Width = new GridLength(160, GridUnitType.Pixel);

                    Grid.SetRow(timelineBoard, 0);
                    Grid.SetColumn(MenuCtl, 1);

                    MenuCtl.Visibility = Visibility.Hidden;
                    break;

                case Dock.Right:
                    this.Width = 160 * ScreenHelper.GetBounds(screen).Height / 800;
                    Top = 0;
                    this.Height = ScreenHelper.GetBounds(screen).Height;
                    Left = ScreenHelper.GetWorkingArea(screen).Right - this.Width;

                    MainWinLayoutGrid.RowDefinitions[0].Height = new GridLength(720, GridUnitType.Pixel);
                    MainWinLayoutGrid.RowDefinitions[1].Height = new GridLength(80, GridUnitType.Pixel);
                    MainWinLayoutGrid.ColumnDefinitions[0].Width = new GridLength(160, GridUnitType.Pixel);

                    Grid.SetRow(timelineBoard, 0);
                    Grid.SetColumn(MenuCtl, 1);

                    MenuCtl.Visibility = Visibility.Hidden;

                    break;
            }

            CurrentSize.Width = this.Width;
            CurrentSize.Height = this.Height;

            if (1 == Setting.VegaLayout)
            {
                pathLine.Visibility = Visibility.Hidden;
                pathLineVega.Visibility = Visibility.Visible;
                childGrid.Background = Application.Current.TryFindResource("HBoardMenuBackgroundBrushVega") as GradientBrush;
            }

            this.UpdateLayout();
        }

        protected void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)(() =>
            {
                Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
                ResetUIByScreen(screen);
            }));
        }

        public void DisplaySettingsChanged_Refresh()
        {
            if (mainWinDragingDockOperator != null)
                mainWinDragingDockOperator.ResetLockedDocking();

            if (WindowState != WindowState.Normal)
                return;

            mainWinShowHideAnimator.isDisplaySettingsChangedRefresh = true;
            mainWinShowHideAnimator.StartHideAnimation();
            SetSetWinPos();
        }

        public void HideMainWin()
        {
            if (WindowState != WindowState.Normal)
                return;

            mainWinShowHideAnimator.StartHideAnimation();
        }

        /// <summary>
        /// 获取子窗体的位置
        /// </summary>
        private void SetSetWinPos()
        {
            if (setWin != null)
            {
                Size dpiScale = GetScaleValueByDPI();
                Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
                setWin.Left = ScreenHelper.GetBounds(screen).Left / dpiScale.Width +
                    ((ScreenHelper.GetBounds(screen).Width / dpiScale.Width) - setWin.Width) / 2;
                setWin.Top = (ScreenHelper.GetBounds(screen).Top / dpiScale.Height) +
                    ((ScreenHelper.GetBounds(screen).Height / dpiScale.Height) - setWin.Height) / 2;
            }
        }

        public void RefreshContent()
        {
            if (timelineBoard.ItemsPanel != null)
                timelineBoard.ItemsPanel.RefreshChildContents();
        }

        /// <summary>
        /// 关闭法询问
        /// </summary>
        protected void TimelineMainWin_Closing(object sender, CancelEventArgs e)
        {
            if (this.systemShutDown)
            {
                this.systemShutDown = false;
              
                this.SaveToInternalSetting();
                if (setWin != null)
                {
                    setWin.Close();
                    setWin = null;
                }
                if (aboutWin != null)
                {
                    aboutWin.Close();
                    aboutWin = null;
                }
            }
            else
            {
                Image imgLogo = new Image();
                imgLogo.Source = Application.Current.FindResource("Img_TimelineLogo") as BitmapImage;

                bool bConfirm = !ClosingNeedConfirm;
                if (ClosingNeedConfirm)
                {
                    if (MessageBoxResult.Yes != TimelinePopupWin.ShowDialog(strCloseConfirm, imgLogo, MessageBoxButton.YesNo, MessageBoxImage.Question))
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        bConfirm = true;
                    }
                }

                if (bConfirm)
                {
                    SaveToInternalSetting();

                    if (setWin != null)
                    {
                        setWin.Close();
                        setWin = null;
                    }
                    if (aboutWin != null)
                    {
                        aboutWin.Close();
                        aboutWin = null;
                    }
                }
            }

        }

        /// <summary>
        /// 右键菜单的命令函数---设置
        /// </summary>
        private void TimelineWin_ContextMenu_Setting(object sender, RoutedEventArgs e)
        {
            if (SetWin != null)                             //关闭未关闭的单实例setting窗口
            {
                SetWin.Close();
            }
            SetWin = SettingWin.GetInstance();
            SetSetWinPos();
            SetWin.BSettingWinInProcess = true;             // 经过机
            try
            {
                SetWin.LoadData();
                SetWin.UIShow();
                TipsWindow.Hide();
                SetWin.ShowDialog();
            }
            catch (Exception exc)
            {
                Logger.WriteException(exc);
            }
            finally
            {
                SetWin.BSettingWinInProcess = false;        // 经过机
            }
        }

        /// <summary>
        /// 右键菜单的命令函数---关于
        /// </summary>
        private void TimelineWin_ContextMenu_About(object sender, RoutedEventArgs e)
        {
            AbWin = AboutWin.GetInstance();         //单实例
            AbWin.BWinInProcess = true;              // 经过机
            try
            {
                AbWin.ShowDialog();
            }
            catch (Exception exc)
            {
                Logger.WriteException(exc);
            }
            finally
            {
                AbWin.BWinInProcess = false;        // 经过机
            }
        }

        /// <summary>
        /// 右键菜单的命令函数---退出
        /// </summary>
        private void TimelineWin_ContextMenu_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TimelineWin_ContextMenu_ClearAll(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes == TimelinePopupWin.ShowDialog(strDelAll, null, MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                MRUDataController.GlobalDataSource.DeleteFilteredItems();
            }
        }

        private void TimelineWin_ContextMenu_Help(object sender, RoutedEventArgs e)
        {
            OpenHelpFile();
        }

        /// <summary>
        /// 关联函数
        /// </summary>
        protected void TimelineMainWin_SourceInitialized(object sender, EventArgs e)
        {
            if(ScreenHelper.IsVegaLayoutEnable())
            {
                Setting.DockDir = Dock.Top;//Top layout of Vega: bug 20752
            }

            winHelper = new WindowInteropHelper(this);
            if (IntPtr.Zero != winHelper.Handle)
            {
                hWndSrc = HwndSource.FromHwnd(winHelper.Handle);
                hWndSrc.RootVisual = this;

                hwndSrcHook = new HwndSourceHook(HwndSourceHookProc);
                hWndSrc.AddHook(hwndSrcHook);
            }

            if (Setting.VegaLayout == 1)
            {
                _menuHeight = 59;
                _boardHeight = 300;
                _mainHeight = _menuHeight + _boardHeight;
            }


            ResetUI();

            Microsoft.Win32.SystemEvents.DisplaySettingsChanged +=
                new EventHandler(SystemEvents_DisplaySettingsChanged);
            Microsoft.Win32.SystemEvents.PowerModeChanged +=
                new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

#if MAINWIN_SHOW_HIDE_ANIMATION
            mainWinShowHideAnimator = new MainWinShowHideAnimator(DispatcherPriority.Normal, Setting.MainWinShowHideAnimationDuration, Setting.MainWinIdleToHideTimespan);
            mainWinDragingDockOperator = new MainWinDragingDockOperator();
            mainWinmultitouchAnimator = new TimelineMultiTouchAnimator();
            mainWinShowHideAnimator.Attach(this);
            mainWinDragingDockOperator.Attach(this);
            mainWinmultitouchAnimator.Attach(this);

#endif
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    // hide mainwin
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        this.hiddenWhenSuspend = true;

                        // hide mainwin
                        mainWinShowHideAnimator.StartHideAnimation();
                    }));
                }
            }

            if (e.Mode == PowerModes.Resume)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    if (this.hiddenWhenSuspend)
                    {
                        // show mainwin
                        mainWinShowHideAnimator.StartShowAnimation();

                        this.hiddenWhenSuspend = false;
                    }
                }));
            }
        }

        private void AlertStartTrack()
        {
            bool blStartTrackProgs = false;
            bool blStartTrackDocs = false;
            CheckStartTrack(ref blStartTrackProgs, ref blStartTrackDocs);
            string strMsg = "";
            if (!blStartTrackProgs || !blStartTrackDocs)
            {
                string strNotOpen = Application.Current.TryFindResource("strApp.Wrong1") as string;
                strMsg += (strNotOpen + "\r\n");    // 关闭了。
            }
            if (!blStartTrackProgs)
            {
                string strSubNotOpen = Application.Current.TryFindResource("strApp.Wrong2") as string;
                strMsg += "  " + strSubNotOpen;  // “启动跟踪程序”没开（默认是开启的）
            }
            if (!blStartTrackDocs)
            {
                string strSubSubNotOpen = Application.Current.TryFindResource("strApp.Wrong3") as string;
                strMsg += ("\r\n  " + strSubSubNotOpen);  // “启动跟踪文档”没开（默认是开启的）
            }
            if (!blStartTrackProgs || !blStartTrackDocs)
            {
                Activate();
                Focus();
                TimelinePopupWin.ShowDialog(strMsg, null, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                APIHelper.ShowTrayProperties();
            }

        }

        /// <summary>
        /// 检测2个值
        /// </summary>
        private static void CheckStartTrack(ref bool blStartTrackProgs, ref bool blStartTrackDocs)
        {
            blStartTrackProgs = false;
            blStartTrackDocs = false;
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(Setting.strOptionKey, false);

                object obj = (null == key) ? null : key.GetValue("Start_TrackProgs");
                // 缺省表示是开启的。
                if (null == obj || "1" == obj.ToString().Trim())
                {
                    blStartTrackProgs = true;
                }
                obj = (null == key) ? null : key.GetValue("Start_TrackDocs");
                if (null == obj || "1" == obj.ToString().Trim())
                {
                    blStartTrackDocs = true;
                }
            }

            catch (Exception)
            {

            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        public void SetDataBinding()
        {
            if (timelineBoard.ItemsSource == null)
            {
                MenuCtl.filterCtl.AddFilters();
                timelineBoard.ItemsSource = MRUDataController.GlobalDataSource.ViewSource;
            }
        }

        public TimelineItem GetChildItemAtPos(Point pos)
        {
            TimelineItem found = null;
            if (timelineBoard != null && timelineBoard.ItemsPanel != null)
            {
                Point ptInBoard = timelineBoard.ItemsPanel.PointFromScreen(pos);
                found = timelineBoard.ItemsPanel.GetChildItemAtPos(ptInBoard);
            }
            return found;

        }

        protected IntPtr HwndSourceHookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 调整前置窗口的相应
            if (hwnd == winHelper.Handle && NativeMethodsHelper.WM_SYSCOMMAND == msg)
            {
                switch (wParam.ToInt32())
                {
                    // SC_MINIMIZE is swallowed
                    case 0xF020:
                        handled = true;
                        break;

                    // SC_MAXIMIZE / SC_RESTORE: bring the minimized window back with the show animation
                    case 0xF030:
                    case 0xF120:
                        if (this.WindowState == WindowState.Minimized)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                this.ShowInTaskbar = !Setting.UseHomeCommand;

                                mainWinShowHideAnimator.StartShowAnimation();
                            }));
                        }

                        handled = true;
                        break;

                    // SC_CLOSE
                    case 0xF060:
                        if (lParam.ToInt32() != 0xF060)
                        {
                            return IntPtr.Zero;
                        }
                        ClosingNeedConfirm = false;

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            Close();
                        }));
                        break;
                    default:
                        handled = false;
                        break;
                }
            }

            if (NativeMethodsHelper.WM_DWMSENDICONICTHUMBNAIL == msg)
            {
                Size dpiScale = GetScaleValueByDPI();

                int width = (int)((long)lParam >> 16);      // HIWORD of lParam
                int height = (int)((long)lParam & 0x0000FFFF);  // LOWORD of lParam


                float fNorRatio = ((float)width) / ((float)height);
                float fWinRatio = ((float)this.Width) / ((float)this.Height);
                if (fWinRatio > fNorRatio)
                {
                    height = (int)(height * (fNorRatio / fWinRatio));
                }
                if (fWinRatio < fNorRatio)
                {
                    width = (int)(width * (fWinRatio / fNorRatio));
                }

                Bitmap bmpTmp = new Bitmap((int)(width * dpiScale.Width), (int)(height * dpiScale.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmpTmp))
                {
                    Bitmap bmpPreview = mainWinShowHideAnimator.PreviewBitmap;
                    g.DrawImage(bmpPreview, new System.Drawing.Rectangle(0, 0, (int)(width * dpiScale.Width), (int)(height * dpiScale.Height)),
                        new System.Drawing.Rectangle(0, 0, bmpPreview.Width, bmpPreview.Height), System.Drawing.GraphicsUnit.Pixel);
                }
                APIHelper.SetIconicThumbnail(HWnd, bmpTmp);
                bmpTmp.Dispose();

                handled = true;

                return IntPtr.Zero;
            }

            if (NativeMethodsHelper.WM_DWMSENDICONICLIVEPREVIEWBITMAP == msg)
            {
                APIHelper.SetIconicLivePreviewBitmap(HWnd, mainWinShowHideAnimator.PreviewBitmap);

                handled = true;
                return IntPtr.Zero;
            }

            // WM_USER + 10
            if (0x040A == msg)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    mainWinShowHideAnimator.StartHideAnimation();
                }));

                handled = true;
                return IntPtr.Zero;
            }
            // WM_GESTURE
            if (0x0119 == msg)
            {
                GestureInfo info = APIHelper.GetTouchInfo(hwnd, wParam, lParam);
                if (info != null && info.GID == GestureID.TIMELINE_ZOOM)
                {
                    mainWinmultitouchAnimator.Zoom(info.Argu);
                }
                if (info != null && (info.GID == GestureID.TIMELINE_PAN && Setting.PreviewOperation == 0))
                {
                    TimelineItem target = GetChildItemAtPos(info.Pos);
                    if (target != null)
                    {
                        TipsWindow.Show(target);
                    }
                }
                handled = true;
                return info.LResult;

            }

            // 调整鼠标中键滚动他人窗体的问题
            if (NativeMethodsHelper.WM_MOUSEWHEEL == msg)
            {
                if (TipsWindow.Instance != null && TipsWindow.Instance.IsOpen)
                    return IntPtr.Zero;
                int iMouseDelta = APIHelper.getMouseDelta(wParam);
                MouseWheelEventArgs e = new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, iMouseDelta);
                if (timelineBoard != null && timelineBoard.ScrollAnimator != null)
                    timelineBoard.ScrollAnimator.attachTarget_PreviewMouseWheel(this, e);
                if (mainWinmultitouchAnimator != null)
                    mainWinmultitouchAnimator.attachTarget_PreviewMouseWheel(this, e);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Static so that it can also be called from the popup window
        /// </summary>
        public static void OpenHelpFile()
        {
            APIHelper.OpenHelpFile();
        }

    }
}
