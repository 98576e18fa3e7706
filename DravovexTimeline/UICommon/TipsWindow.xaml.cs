/*
 * Shows one shared popup that previews a timeline item's file, either as a static image or as a
 * live preview that a handler draws into a hosted WinForms Label. Static fields hold the single
 * instance, the current item, its preview info and the physical target rectangle, so every static
 * entry point works on the same popup. Show fills the title bar, chooses the image or handler
 * path, sizes the popup with CalcTipsWindowSize, clamps it to the screen and animates
 * HorizontalOffset; on the handler path the animation's completion calls
 * TimelinePreviewer.RegisterPreview. The previewer's pre and post callbacks, attached in
 * RegisterAutoOpen, supply a fresh drawing surface and then set visibility and the thumbnail
 * button. One dispatcher timer opens the item under the mouse after a delay, and another hides the
 * popup once the pointer leaves both the item and the popup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dravovex.Common;
using Application = System.Windows.Application;
using Color = System.Drawing.Color;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Label = System.Windows.Forms.Label;
using Mouse = System.Windows.Input.Mouse;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
using Size = System.Windows.Size;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// 文件预览popup窗口
    /// </summary>
    public partial class TipsWindow : Popup
    {

        /// <summary>
        /// The one popup shared by all static members; RegisterAutoOpen or Show creates it on first
        /// use, and nothing here sets it back to null, so Hide only closes it.
        /// </summary>
        private static TipsWindow instance;

        /// <summary>
        /// 单实例
        /// </summary>
        public static TipsWindow Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Preview target in physical pixels (host size times DPI scale), passed by ref to
        /// RegisterPreview; rebuilt in RegisterAutoOpen and, for handler previews, in
        /// CalcTipsWindowSize.
        /// </summary>
        private static RECT destRect;

        /// <summary>
        /// Set by Show and read by the close check, by captureContent and by the animation
        /// completion handler.
        /// </summary>
        private static TimelineItem currentItem;

        /// <summary>
        /// Looked up from the file extension in Show; an empty handler GUID selects the static
        /// image path, and captureContent also checks it.
        /// </summary>
        private static PreviewInfo currentPreviewInfo;

        private static TimelineItem lastAutoOpenedItem = null;

        /// <summary>
        /// 当前文件项目
        /// </summary>
        public static TimelineItem CurrentItem
        {
            get
            {
                return currentItem;
            }
        }

        /// <summary>
        /// 自动关闭的计时器
        /// </summary>
        private DispatcherTimer autoCloseTimer = new DispatcherTimer();

        /// <summary>
        /// 自动弹出的计时器
        /// </summary>
        private DispatcherTimer autoOpenTimer = new DispatcherTimer();

        /// <summary>
        /// 构造函数，初始化预览窗口内容
        /// 内容由一个圆角按钮，一个标题条（显示文件图标、文件名、查看时间）
        /// 以及用于预览用的Control
        /// </summary>
        public TipsWindow()
        {
            InitializeComponent();
            // Every 0.2 s the popup checks the pointer position; the timer keeps ticking until
            // stopped, so the popup hides within about 0.2 s of the pointer leaving.
            autoCloseTimer.Interval = TimeSpan.FromSeconds(0.2);
            autoCloseTimer.IsEnabled = false;
            autoCloseTimer.Tick += autoCloseTimer_Tick;

            // The open timer stops itself in its tick, so it acts as a one-shot 1 s delay.
            autoOpenTimer.Interval = TimeSpan.FromSeconds(1);
            autoOpenTimer.IsEnabled = false;
            autoOpenTimer.Tick += autoOpenTimer_Tick;

            // Entering the popup or the preview host pauses the close check, and leaving either
            // resumes it; the tick then tests the real pointer position, so moving between the two
            // does not close the popup.
            this.MouseEnter += TipsWindow_MouseEnter;
            this.MouseLeave += TipsWindow_MouseLeave;
            btnUsePreviewAsThumbnail.Click += btnUsePreviewAsThumbnail_Click;

            previewCtlHost.MouseEnter += previewCtlHost_MouseEnter;
            previewCtlHost.MouseLeave += previewCtlHost_MouseLeave;

            // With Custom placement and a callback that returns a zero point, the popup's position
            // comes from the HorizontalOffset and VerticalOffset that Show sets.
            this.CustomPopupPlacementCallback += PopupWinCallback;

            Application.Current.Dispatcher.Hooks.DispatcherInactive += Hooks_DispatcherInactive;
            Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
        }

        /// <summary>
        /// Both candidate placements are the same zero offset, so whichever one WPF picks, the
        /// popup lands at the offsets alone.
        /// </summary>
        private CustomPopupPlacement[] PopupWinCallback(Size popupSize, Size targetSize,
                                                        Point offset)
        {
            CustomPopupPlacement p1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);
            CustomPopupPlacement p2 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);
            return new CustomPopupPlacement[] { p1,p2 };
        }

        private void previewCtlHost_MouseLeave(object sender, MouseEventArgs e)
        {
            autoCloseTimer.Start();
        }

        private void previewCtlHost_MouseEnter(object sender, MouseEventArgs e)
        {
            autoCloseTimer.Stop();
        }

        private void TipsWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            autoCloseTimer.Start();
        }

        private void TipsWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            autoCloseTimer.Stop();
        }


        /// <summary>
        /// Hides only when there is a current item and the pointer is not over it; the pointer must
        /// then also be outside the popup's on-screen rectangle.
        /// </summary>
        private void autoCloseTimer_Tick(object sender, EventArgs e)
        {
            //鼠标不在文件窗口内
            if (null != currentItem && !currentItem.IsMouseOver)
            {
                Point screenMousePos = APIHelper.GetPhysicalMousePos();
                Screen actualScreen = null;
                // In portrait mode with the layout that allows two screens, the screen under the
                // pointer is used; otherwise the configured screen index is used, matching the
                // choice Show makes.
                if (!APIHelper.IsLandScape() && ScreenHelper.IsVegaLayoutEnable() &&
                    ScreenHelper.IsAllowDisplayOnTwoScreens())
                {
                    actualScreen = ScreenHelper.GetScreenFromPoint(new System.Drawing.Point((int) screenMousePos.X, (int) screenMousePos.Y));
                }
                else
                {
                    actualScreen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
                }

                // Stays at 1:1 when the main window is not a TimelineMainWin.
                Size ratioToDefaultDpi = new Size(1, 1);
                TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
                if (null != ui)
                {
                    ratioToDefaultDpi = ui.GetScaleValueByDPI();
                }

                // Offsets and size are in device-independent units; scaling converts them to the
                // physical pixels that the mouse position uses, e.g. at 1.5 an offset of 100 and a
                // width of 600 become X 150 and width 900.
                var eleArea = new Rect(this.HorizontalOffset * ratioToDefaultDpi.Width,
                                       this.VerticalOffset * ratioToDefaultDpi.Height,
                                       this.Width*ratioToDefaultDpi.Width, this.Height*ratioToDefaultDpi.Height);

                // The rectangle is clamped onto the screen the same way Show clamps the animation
                // target, so the test matches where the popup really appears; e.g. a right edge of
                // 2000 on a screen ending at 1920 with width 900 moves X to 1020.
                if (eleArea.Left < ScreenHelper.GetBounds(actualScreen).Left)
                {
                    var bounds = ScreenHelper.GetBounds(actualScreen);
                    eleArea.X = bounds.Left;
                }
                if (eleArea.Right > ScreenHelper.GetBounds(actualScreen).Right)
                {
                    var bounds = ScreenHelper.GetBounds(actualScreen);
                    eleArea.X = bounds.Right - this.Width * ratioToDefaultDpi.Width;
                }
                if (eleArea.Top < ScreenHelper.GetBounds(actualScreen).Top)
                { 
                    var bounds = ScreenHelper.GetBounds(actualScreen);
                    eleArea.Y = bounds.Top;
                }
                if (eleArea.Bottom > ScreenHelper.GetBounds(actualScreen).Bottom)
                    eleArea.Y = ScreenHelper.GetBounds(actualScreen).Bottom - this.Height * ratioToDefaultDpi.Height;

                // Any coordinate outside the rectangle hides the popup; inside, it stays open so
                // the user can move from the item onto the preview.
                if (screenMousePos.X > eleArea.Right ||
                    screenMousePos.X < eleArea.Left ||
                    screenMousePos.Y > eleArea.Bottom ||
                    screenMousePos.Y < eleArea.Top)
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// After the 1 s wait it looks again at the item under the pointer, so briefly passing over
        /// an item opens nothing; the timer stops whether or not anything was shown.
        /// </summary>
        private void autoOpenTimer_Tick(object sender, EventArgs e)
        {
            TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
            if (null != ui)
            {
                TimelineItem item = ui.GetChildItemAtPos(APIHelper.GetMousePos());
                if (null != item && item.IsMouseOver)
                {
                    lastAutoOpenedItem = item;
                    Show(item);
                }
            }
            autoOpenTimer.Stop();
        }

        private void btnUsePreviewAsThumbnail_Click(object sender, RoutedEventArgs e)
        {
            captureContent();
        }

        /// <summary>
        /// 将当前预览内容保存为文件项目的缩略图
        /// </summary>
        private void captureContent()
        {
            if (null != currentItem && null != currentPreviewInfo &&
                currentPreviewInfo.PerceivedType != PreviewInfo.FilePerceivedType.Image &&
                !String.IsNullOrEmpty(currentPreviewInfo.HandlerGUID))
            {
                Size ratioToDefaultDpi = new Size(1, 1);
                TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
                if (null != ui)
                {
                    ratioToDefaultDpi = ui.GetScaleValueByDPI();
                }
                Bitmap bitmap = APIHelper.WindowBlt(previewCtlHost.Handle,
                    new Rect(0, 0, previewCtlHost.Width * ratioToDefaultDpi.Width, previewCtlHost.Height * ratioToDefaultDpi.Height));
                if (bitmap != null)
                {
                    // GetHbitmap creates a separate GDI bitmap, fills transparent areas with
                    // black, and is deleted once the BitmapSource has been built from it.
                    IntPtr hBitmap = bitmap.GetHbitmap(Color.Black);
                    currentItem.DefaultImage = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    APIHelper.DeleteHBitmap(hBitmap);
                    bitmap.Dispose();
                }
                ImageStorage.SaveItemContent(currentItem);
            }
        }

        private void Hooks_DispatcherInactive(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true; when false, Show and RegisterAutoOpen do nothing.
        /// </summary>
        private static bool isEnable = true;

        /// <summary>
        /// 预览窗口是否可见
        /// </summary>
        public static bool IsEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                // With no instance yet, only the flag changes. Enabling re-arms auto open only
                // when PreviewOperation is 0, and disabling hides the popup.
                isEnable = value;
                if (instance != null)
                {
                    if (isEnable)
                    {
                        if (Setting.PreviewOperation == 0)
                            RegisterAutoOpen();
                    }
                    else
                    {
                        Hide();
                    }
                }
            }
        }

        /// <summary>
        /// 隐藏预览窗口
        /// </summary>
        public static void Hide()
        {
            // All the work is queued with BeginInvoke, so the call returns at once. When the popup
            // is open, it removes the host's child, collapses the width, queues IsOpen = false
            // behind the current work item, cancels the dynamic preview, unlocks the main window
            // and clears the wait cursor that OnPrePreview may have set.
            if (instance != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    instance.autoCloseTimer.Stop();
                    instance.imgPreviewer.Source = null;
                    if (instance.IsOpen)
                    {
                        instance.previewCtlHost.Child = null;
                        instance.Width = 0;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { instance.IsOpen = false; }));

                        TimelinePreviewer.DynaCancelPreview();
                        TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
                        if (null != ui)
                        {
                            ui.IsLocked = false;
                            Mouse.OverrideCursor = null;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 设置预览窗口自动关闭
        /// </summary>
        public static void RegisterAutoClose()
        {
            if (instance != null)
                instance.autoCloseTimer.Start();
        }

        /// <summary>
        /// 取消预览窗口自动关闭
        /// </summary>
        public static void CancelAutoClose()
        {
            if (instance != null)
                instance.autoCloseTimer.Stop();
        }

        /// <summary>
        /// 设置预览窗口自动弹出
        /// </summary>
        public static void RegisterAutoOpen()
        {
            // On first use it creates the popup (top offset 10, left edge of the working area),
            // attaches the previewer callbacks and computes destRect. Stopping and restarting the
            // timer means each call pushes the 1 s auto-open delay back.
            if (true == isEnable)
            {
                if (instance == null)
                {
                    Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
                    // This direct cast requires the main window to be a TimelineMainWin and throws
                    // otherwise.
                    Size scaleValue = ((TimelineMainWin)App.app.MainWindow).GetScaleValueByDPI();
                    instance = new TipsWindow();
                    instance.VerticalOffset = 10;
                    // Working-area coordinates are physical pixels, so dividing by the scale gives
                    // units, e.g. a left edge of 1920 at scale 1.5 gives an offset of 1280.
                    instance.HorizontalOffset = ScreenHelper.GetWorkingArea(screen).Left / scaleValue.Width;


                    TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
                    if (null != ui)
                    {
                        TimelinePreviewer.OnPrePreview += TimelinePreviewer_OnPrePreview;
                        TimelinePreviewer.OnPostPreview += TimelinePreviewer_OnPostPreview;
                        instance.previewCtl.Width = 500;
                        instance.previewCtl.Height = 400;
                        Size scale = ui.GetScaleValueByDPI();
                        destRect = new RECT(new Rect(0, 0, instance.previewCtlHost.Width * scale.Width, instance.previewCtlHost.Height * scale.Height));
                    }

                }
                instance.autoOpenTimer.Stop();
                instance.autoOpenTimer.Start();
            }
        }

        /// <summary>
        /// Runs after a preview attempt: it clears the wait cursor and unlocks the main window. A
        /// password-protected file shows the item's thumbnail at half opacity in place of the host;
        /// OK shows the host (hidden by offsetAnim_Completed) and enables capture; any other result
        /// only disables capture.
        /// </summary>
        static protected void TimelinePreviewer_OnPostPreview(TimelinePreviewer.PreviewerErrorCode previewState)
        {
            TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
            Mouse.OverrideCursor = null;
            if (null != ui)
            {
                ui.IsLocked = false;
            }
            switch (previewState)
            {
                case TimelinePreviewer.PreviewerErrorCode.PasswordProtected:
                    if (TipsWindow.CurrentItem != null)
                    {
                        Instance.imgPreviewer.Source = TipsWindow.CurrentItem.ImgContent.Source;
                    }
                    Instance.imgPreviewer.Visibility = Visibility.Visible;
                    Instance.previewCtlHost.Visibility = Visibility.Hidden;
                    Instance.imgPreviewer.Opacity = 0.5;
                    Instance.btnUsePreviewAsThumbnail.IsEnabled = false;
                    break;
                case TimelinePreviewer.PreviewerErrorCode.OK:
                    Instance.previewCtlHost.Visibility = Visibility.Visible;
                    Instance.btnUsePreviewAsThumbnail.IsEnabled = true;
                    break;
                case TimelinePreviewer.PreviewerErrorCode.UnknownError:
                default:
                    Instance.btnUsePreviewAsThumbnail.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Gives the previewer a window handle to draw into: each call puts a new black 500x400
        /// Label into the host, and a zero handle is returned when there is no popup. The wait
        /// cursor is set only when a preview is actually needed.
        /// </summary>
        static protected IntPtr TimelinePreviewer_OnPrePreview(bool needPreview)
        {
            if (null != Instance)
            {
                TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
                if (null != ui)
                {
                    if (needPreview)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                Instance.previewCtl = new Label();
                Instance.previewCtl.Width = 500;
                Instance.previewCtl.Height = 400;
                Instance.previewCtl.BackColor = Color.Black;
                Instance.previewCtl.AutoSize = false;
                Instance.previewCtlHost.Child = Instance.previewCtl;
                if (Instance.previewCtl != null)
                {
                    return Instance.previewCtl.Handle;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 取消自动弹出的预览窗口
        /// </summary>
        public static void CancelAutoOpen()
        {
            if (instance != null)
                instance.autoOpenTimer.Stop();
        }

        /// <summary>
        /// 显示指定文件的预览窗口
        /// </summary>
        /// <param name="item">欲显示预览的文件项目</param>
        public static void Show(TimelineItem item)
        {
            // Returns without doing anything for a null item, when previews are disabled, or when
            // the main window is not a TimelineMainWin. A popup created here uses StaysOpen, so
            // outside clicks do not close it; only Hide does.
            ToolTipWin.HideTooltip();
            bool isPreviewerEnable = false;
            TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
            if (null == item || !isEnable || null == ui)
            {
                return;
            }
            if (instance == null)
            {
                instance = new TipsWindow();
                instance.Focusable = true;
                instance.StaysOpen = true;
            }
            currentItem = item;



            // The title bar shows a 64x64 icon, the last access date as MM/dd/yyyy, and the file
            // name with the full path as its tooltip; capture stays off until OnPostPreview
            // reports OK.
            instance.imgFileIcon.Source = currentItem.Entity.ExtractIcons(64, 64);
            instance.lblViewDate.Text = currentItem.Entity.LastAccessTime.ToString("MM/dd/yyyy");
            instance.lblFileName.Text = currentItem.Entity.FileName;
            instance.lblFileName.ToolTip = currentItem.Entity.FullPath;
            instance.btnUsePreviewAsThumbnail.IsEnabled = false;
            // The item's screen location is used both to choose the screen and as the base for the
            // popup's offsets.
            Point posPoint = ((TimelineMainWin)Application.Current.MainWindow).timelineBoard.ItemsPanel.GetChildScreenLocation(currentItem.Entity);
            currentPreviewInfo = TimelinePreviewer.GetPreviewerGuidFromFileExt(item.Entity.FileExt);

            // The static image path is used when there is no handler GUID or the file is not
            // accessible. For an accessible image the full file is loaded; if loading fails, the
            // file is inaccessible, or it is not an image, the item's own thumbnail is shown.
            if (currentPreviewInfo.HandlerGUID == null || !item.Entity.IsAccessible || String.IsNullOrEmpty(currentPreviewInfo.HandlerGUID))
            {
                if (currentPreviewInfo.PerceivedType == PreviewInfo.FilePerceivedType.Image)
                {
                    var file = item.Entity.FullPath;
                    if (!String.IsNullOrEmpty(file) && item.Entity.IsAccessible == true)
                    {
                        try
                        {
                            instance.imgPreviewer.Source = new BitmapImage(new Uri(file, UriKind.Absolute));
                        }
                        catch (Exception)
                        {
                            instance.imgPreviewer.Source = item.ImgContent.Source;
                        }

                    }
                    else
                    {
                        instance.imgPreviewer.Source = item.ImgContent.Source;
                    }
                }
                else
                {
                    instance.imgPreviewer.Source = item.ImgContent.Source;
                }
                // The size is computed from the image source set just above, so the source must be
                // assigned first.
                CalcTipsWindowSize(false);

                instance.imgPreviewer.Visibility = Visibility.Visible;
                instance.previewCtlHost.Visibility = Visibility.Hidden;
                instance.imgPreviewer.Opacity = 1;
                // For removable media the shown image becomes the item's default image and is
                // saved, unless it is the unreachable placeholder.
                if (item.Entity.IsInRemoveableMedia)
                {
                    item.DefaultImage = instance.imgPreviewer.Source as BitmapSource;
                    if (!PreviewContentMgr.UnReachableImage.Equals(item.DefaultImage))
                    {
                        ImageStorage.SaveItemContent(item);
                    }
                }
            }
            else
            {

                // Handler path: the image is hidden and the host sized and shown. Registration
                // waits for the slide animation to finish, which isPreviewerEnable arranges below.
                instance.btnUsePreviewAsThumbnail.Visibility = Visibility.Visible;
                instance.imgPreviewer.Source = null;
                instance.imgPreviewer.Visibility = Visibility.Hidden;
                instance.previewCtlHost.Visibility = Visibility.Visible;
                CalcTipsWindowSize(true);
                instance.btnUsePreviewAsThumbnail.IsEnabled = false;
                isPreviewerEnable = true;
            }

            //根据应用程序的工作面积判断预览窗口的位置
            Screen actualScreen = null;
            if (!APIHelper.IsLandScape() && ScreenHelper.IsVegaLayoutEnable() &&
                ScreenHelper.IsAllowDisplayOnTwoScreens())
            {
                actualScreen = Screen.FromPoint(new System.Drawing.Point((int) posPoint.X, (int) posPoint.Y));
            }
            else
            {
                actualScreen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
            }

            // Screen bounds are physical pixels; dividing by the scale converts them to the units
            // the offsets use.
            Size scale = ((TimelineMainWin)App.app.MainWindow).GetScaleValueByDPI();

            // Docked at the bottom, the popup sits above the item and is pushed down to the screen
            // top if needed; docked at the top, it starts at the item's Y; other dock sides keep
            // the earlier vertical offset.
            if (Setting.DockDir == Dock.Bottom)
            {
                instance.VerticalOffset = posPoint.Y - instance.Height;
                if (instance.VerticalOffset < (ScreenHelper.GetBounds(actualScreen).Top / scale.Width))
                {
                    instance.VerticalOffset = (ScreenHelper.GetBounds(actualScreen).Top / scale.Width);
                }
            }
            else if (Setting.DockDir == Dock.Top)
            {
                instance.VerticalOffset = posPoint.Y;
            }
           
            Duration duration = new Duration(TimeSpan.FromMilliseconds(200));
            // The 200 ms slide targets the popup centred on the item, clamped to the screen edges,
            // e.g. item X 100 and width 600 give -200, which is clamped to the left edge 0.
            DoubleAnimation offsetAnim = new DoubleAnimation(posPoint.X - instance.Width / 2, duration);
            if (offsetAnim.To.GetValueOrDefault() < ((ScreenHelper.GetBounds(actualScreen).Left / scale.Width)) &&
                offsetAnim.To.HasValue)
            {
                offsetAnim.To = ScreenHelper.GetBounds(actualScreen).Left / scale.Width;
            }
            if (offsetAnim.To.GetValueOrDefault() > ((ScreenHelper.GetBounds(actualScreen).Right/ scale.Width)
                - instance.Width) &&
                offsetAnim.To.HasValue)
            {
                offsetAnim.To = ScreenHelper.GetBounds(actualScreen).Right / scale.Width - instance.Width;
            }

            // From stays unset, so the slide starts at the current offset, unless that offset lies
            // off screen; then it starts at the nearest edge.
            if (instance.HorizontalOffset < (ScreenHelper.GetBounds(actualScreen).Left / scale.Width))
            {
                offsetAnim.From = (ScreenHelper.GetBounds(actualScreen).Left / scale.Width);
            }
            if (instance.HorizontalOffset > ((ScreenHelper.GetBounds(actualScreen).Right/ scale.Width) - instance.Width))
            {
                offsetAnim.From = ScreenHelper.GetBounds(actualScreen).Right/ scale.Width - instance.Width;
            }
            if (isPreviewerEnable)
            {
                offsetAnim.Completed += offsetAnim_Completed;
            }

            // Without desktop composition there is no slide: duration is zero, From equals To, and
            // the offset is set directly after clearing any running animation.
            if (!APIHelper.DwmIsCompositionEnabled())
            {
                offsetAnim.Duration = new Duration(TimeSpan.FromMilliseconds(0));
                offsetAnim.From = offsetAnim.To;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    instance.BeginAnimation(Popup.HorizontalOffsetProperty, null);
                    instance.HorizontalOffset = offsetAnim.To.Value;
                }));
            }

            // The popup opens synchronously before the animation starts, so the completion handler
            // registers the preview in an open popup.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new ThreadStart(delegate { instance.IsOpen = true; instance.Focus(); }));
            instance.BeginAnimation(Popup.HorizontalOffsetProperty, offsetAnim);
        }

        /// <summary>
        /// The base box is half the working-area width with 0.8 of that as height when VegaLayout
        /// is 1, else 500x400. It is scaled by the screen size relative to 1280x1024; e.g. a
        /// 1920x1080 screen gives factors of 1.5 and about 1.055.
        /// </summary>
        private static void CalcTipsWindowSize(bool isCalcPreviewRect)
        {
            Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
            int maxWidth;
            int maxHeight;
            if (Setting.VegaLayout == 1)
            {
                Rectangle workArea = ScreenHelper.GetWorkingArea(screen);
                maxWidth = workArea.Width / 2;
                maxHeight = (int)(maxWidth * 0.8);
            }
            else
            {
                maxWidth = 500;
                maxHeight = 400;
            }

            TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
            if (null == ui)
                return;

            Size scale = ui.GetScaleValueByDPI();
            // 屏幕的实际高度和宽度(屏幕模式设置)
            double actualHeightPixel = ScreenHelper.GetBounds(screen).Height;
            double actualWidthPixel = ScreenHelper.GetBounds(screen).Width;
            float editTimesWidth = (float)actualWidthPixel / 1280f;
            float editTimesHeight = (float)actualHeightPixel / 1024f;

            if (isCalcPreviewRect)
            {
                // With the 500x400 base on that screen, the host is 750x421 and the popup (510x458
                // scaled) about 765x483; screens shorter than 1024 take 18 more off the host
                // height.
                instance.previewCtlHost.Width = (int)(maxWidth * editTimesWidth);
                instance.previewCtlHost.Height = (int)(maxHeight * editTimesHeight);
                if (editTimesHeight < 1)
                {
                    instance.previewCtlHost.Height = instance.previewCtlHost.Height - 18;
                }
                destRect = new RECT(new Rect(0, 0, instance.previewCtlHost.Width * scale.Width, instance.previewCtlHost.Height * scale.Height));
                instance.Width = (int)((maxWidth + 10) * editTimesWidth);
                instance.Height = (int)((maxHeight + 58) * editTimesHeight);
            }
            else
            {
                // The image keeps its aspect ratio: wider than the maximum shrinks to it, narrower
                // than max/1.5 grows to max/1.5, otherwise natural width; then height is capped
                // and scaled, width follows the ratio, and margins of 10 and 52 are added.
                double imageScaleRatio = instance.imgPreviewer.Source.Width / instance.imgPreviewer.Source.Height;
                if (instance.imgPreviewer.Source.Width > maxWidth)
                {
                    instance.imgPreviewer.Width = maxWidth;
                    instance.imgPreviewer.Height = maxWidth / imageScaleRatio;
                }
                else if (instance.imgPreviewer.Source.Width < maxWidth / 1.5)
                {
                    instance.imgPreviewer.Width = maxWidth / 1.5;
                    instance.imgPreviewer.Height = maxWidth / 1.5/ imageScaleRatio;
                }
                else
                {
                    instance.imgPreviewer.Width = instance.imgPreviewer.Source.Width; 
                    instance.imgPreviewer.Height = instance.imgPreviewer.Width / imageScaleRatio;
                }
                if (instance.imgPreviewer.Height > maxHeight)
                {
                    instance.imgPreviewer.Height = maxHeight;
                    instance.imgPreviewer.Width = maxHeight * imageScaleRatio;
                }
                instance.imgPreviewer.Height *= editTimesHeight;
                instance.imgPreviewer.Width = instance.imgPreviewer.Height * imageScaleRatio;
                instance.Width = instance.imgPreviewer.Width + 10;
                instance.Height = instance.imgPreviewer.Height + 52;

                // Minimum sizes apply to the popup: width at least (0.9·max+10)·factor and height
                // at least half the max height; e.g. a 1000x500 image on the 1920x1080 screen
                // yields width 527 plus 10, which is raised to 690.
                if (instance.Width < ((maxWidth*0.9 + 10)*editTimesWidth))
                {
                    instance.Width = (maxWidth*0.9+10) * editTimesWidth;
                }
                if (instance.Height < (maxHeight/2*editTimesHeight))
                {
                    instance.Height = maxHeight/2*editTimesHeight;
                }
               
            }

        }

        /// <summary>
        /// Queued at Input priority after the slide ends; it hides the host until OnPostPreview
        /// decides what to show, then registers the current file's preview into the Label's handle
        /// with destRect.
        /// </summary>
        static void offsetAnim_Completed(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate
            {
                instance.previewCtlHost.Visibility = Visibility.Hidden;
                TimelineMainWin ui = Application.Current.MainWindow as TimelineMainWin;
                if (null != ui && null != currentItem && null != Instance)
                {
                    TimelinePreviewer.RegisterPreview(instance.previewCtl.Handle, currentItem.Entity.FullPath, ref destRect);
                }
            }));
        }
    }
}
