/*
 * Startup code for a single-instance WPF application. Main applies any culture switch from the
 * command line, then builds a CommandProcessor with Process_Command as its callback and hands it
 * the arguments. Process_Command uses a named mutex to decide whether this process becomes the
 * running instance or only forwards a close, hide or show request to the one already running. The
 * first instance starts an external splash program, builds the App with its merged resource
 * dictionaries, queues main-window creation on the dispatcher and runs the message loop, closing
 * the splash once the window renders. The static fields app and splashProcess carry state between
 * these steps and the system event handlers.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

using System.Threading;

using Dravovex.Common;
using Dravovex.Timeline.UICommon;

namespace Dravovex.Timeline
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Merges the dictionaries in a fixed order; in WPF a later merged dictionary wins on a
        /// duplicate key, so a key defined in several files resolves to the last one added.
        /// Process_Command calls this right after constructing App, before any window exists, so
        /// lookups made while the window loads find these resources.
        /// </summary>
        public void InitializeComponent()
        {
            // Lood brush resource before create main window
            ResourceDictionary colorResource = new ResourceDictionary();
            colorResource.Source = new Uri("UICommon/CommonStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(colorResource);

            // ImageResource.xaml
            ResourceDictionary imgResource = new ResourceDictionary();
            imgResource.Source = new Uri("UICommon/ImageResource.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(imgResource);

            // StringResource.xaml
            ResourceDictionary strResource = new ResourceDictionary();
            strResource.Source = new Uri("UICommon/StringResource.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(strResource);

            ResourceDictionary SignificantButtonStyle = new ResourceDictionary();
            SignificantButtonStyle.Source = new Uri("Theme/SignificantButtonStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(SignificantButtonStyle);

            ResourceDictionary brushs = new ResourceDictionary();
            brushs.Source = new Uri("Theme/brushs.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(brushs);

            ResourceDictionary FilterToggleButtonStyle = new ResourceDictionary();
            FilterToggleButtonStyle.Source = new Uri("Theme/FilterToggleButtonStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(FilterToggleButtonStyle);

            ResourceDictionary GardavanPushButtonStyle = new ResourceDictionary();
            GardavanPushButtonStyle.Source = new Uri("Theme/GardavanPushButtonStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(GardavanPushButtonStyle);

            ResourceDictionary ContextMenuStyle = new ResourceDictionary();
            ContextMenuStyle.Source = new Uri("Theme/ContextMenuStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(ContextMenuStyle);

            ResourceDictionary ResourceDictionary1 = new ResourceDictionary();
            ResourceDictionary1.Source = new Uri("Theme/ResourceDictionary1.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(ResourceDictionary1);

            ResourceDictionary ComboBoxItemStyle1 = new ResourceDictionary();
            ComboBoxItemStyle1.Source = new Uri("Theme/ComboBoxItemStyle1.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(ComboBoxItemStyle1);

            ResourceDictionary GardavanControls = new ResourceDictionary();
            GardavanControls.Source = new Uri("Theme/GardavanControls.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(GardavanControls);

            ResourceDictionary ToDoCheckButton = new ResourceDictionary();
            ToDoCheckButton.Source = new Uri("Theme/ToDoCheckButton.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(ToDoCheckButton);

            ResourceDictionary PreviewButtonStyle = new ResourceDictionary();
            PreviewButtonStyle.Source = new Uri("Theme/PreviewButtonStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(PreviewButtonStyle);

            ResourceDictionary GardavanWindowButtonStyle = new ResourceDictionary();
            GardavanWindowButtonStyle.Source = new Uri("Theme/GardavanWindowButtonStyle.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(GardavanWindowButtonStyle);

        }

        /// <summary>
        /// Returns the taskbar edge and size from the first screen whose working area differs from
        /// its bounds. Example: bounds 1920x1080, working area 1920x1040 with top 0 gives equal
        /// widths and equal tops, so Bottom, Width 1920, Height 40. If every screen's working area
        /// equals its bounds, the result is zero size at Bottom.
        /// </summary>
        public static TaskBarState GetTaskBarState()
        {
            // Declared without new and filled field by field, which compiles only because
            // TaskBarState is a struct; all three fields are set before use.
            TaskBarState state;
            state.Width = 0;
            state.Height = 0;
            state.position = TaskBarPosition.Bottom;

            for (int m = 0, n = System.Windows.Forms.Screen.AllScreens.Length; m < n; m++)
            {

                Screen sn = ScreenHelper.GetScreenByIndex(m);
                // Screens with nothing reserved are skipped; the first screen that has a reserved
                // area ends the loop in every branch below.
                if (sn.WorkingArea == sn.Bounds)
                {
                    continue;
                }

                if (sn.WorkingArea.Width < sn.Bounds.Width)
                {
                    // Vertical bar: matching left edges mean the strip sits on the right. Width is
                    // the reserved strip and Height the working-area height.
                    state.position = (sn.WorkingArea.Left == sn.Bounds.Left ? TaskBarPosition.Right : TaskBarPosition.Left);
                    state.Width = sn.Bounds.Width - sn.WorkingArea.Width;
                    state.Height = sn.WorkingArea.Height;
                    break;
                }

                // The areas differ but neither is narrower nor shorter, so the loop stops and the
                // defaults are returned.
                if (sn.WorkingArea.Height >= sn.Bounds.Height)
                {
                    break;
                }

                // Horizontal bar: matching top edges mean the strip sits at the bottom, and Height
                // is the reserved strip.
                state.position = (sn.WorkingArea.Top == sn.Bounds.Top ? TaskBarPosition.Bottom : TaskBarPosition.Top);
                state.Width = sn.Bounds.Width;
                state.Height = sn.Bounds.Height-sn.WorkingArea.Height;
                break;
            }

            return state;
        }

        private static void ProcessCommands(string[] args)
        {
            // Matches arguments such as "/culture:en-US" or "/c:fr-FR". The option is the letters
            // after the slash, and the optional para is letters and hyphens after an optional
            // colon.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^/(?<option>[a-zA-Z]+):?(?<para>[a-zA-Z-]+)?");
            System.Text.RegularExpressions.Match ma;
            string option;
            string para;

            foreach (string param in args)
            {
                ma = reg.Match(param);
                if (null != ma && ma.Success)
                {
                    // Named groups are numbered after the implicit group 0, so $1 is option and $2
                    // is para.
                    option = ma.Result("$1");
                    para = ma.Result("$2");
                    // The option is compared case-insensitively, and "c", "cu", "cul" and
                    // "culture" all select the culture switch; any other option is ignored.
                    switch (option.ToLower())
                    {
                        case "c":
                        case "cu":
                        case "cul":
                        case "culture":
                            // An unrecognised culture name makes the CultureInfo constructor
                            // throw; the empty catch then leaves both thread cultures unchanged.
                            try
                            {
                                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(para);
                                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                            }
                            catch (Exception)
                            {
                            }

                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Main function of Timeline Application
        /// </summary>
        /// <param name="args">Paramters send by application startup argument</param>
        [STAThreadAttribute()]
        static public void Main(string[] args)
        {
            // The culture is set before the command processor starts, so it is already in place
            // for the code that follows.
            ProcessCommands(args);
            CommandProcessor cp = new CommandProcessor(Process_Command);
            cp.CommandProcessorStart(args);
        }

        public static void Process_Command(System.Collections.Hashtable htPara)
        {
            bool bFirstAppStart;
            // bFirstAppStart is true only when this call created the mutex, which means no other
            // instance has it open. The mutex stays alive through app.Run() and is disposed in the
            // finally block, so a later launch during that time takes the forwarding branches.
            System.Threading.Mutex localMutex = new System.Threading.Mutex(true, "SOLVIMEX.ReelTime", out bFirstAppStart);

            try
            {
                if (bFirstAppStart)
                {
                    // A first instance started only to close, hide or show has nothing to act on,
                    // so it exits at once.
                    if (htPara.Contains(AppStartupCommand.CLOSE)
                       || htPara.Contains(AppStartupCommand.HIDE)
                       || htPara.Contains(AppStartupCommand.SHOW))
                    {
                        return;
                    }

                    if (!htPara.Contains(AppStartupCommand.HOME))
                    {
                        // Starting with HOME skips the splash.
                        ShowSplash();
                    }

                    // Initialise the logger factory and thereby the logger
                    Dravovex.Common.Logger.Init();

                    GetTaskBarState();
                    MuiHelper.SetThreadUILanguage(); 
                    app = new App();
                    app.InitializeComponent();
                    // With this mode, closing the main window ends app.Run().
                    app.ShutdownMode = ShutdownMode.OnMainWindowClose;

                    Dispatcher workDispatch = System.Windows.Application.Current.Dispatcher;

                    DispatcherPriority pri = DispatcherPriority.Normal;

                    // BeginInvoke only queues the work. It runs once app.Run() starts pumping the
                    // dispatcher, after the App and its resources exist.
                    workDispatch.BeginInvoke(pri, new ThreadStart(delegate()
                    {
                        Setting.Load();
                        bool bInit = MRUDataBinder.DataBinder.Start();
                        if (bInit)
                        {
                            TimelineMainWin mainWin = new TimelineMainWin();
                            System.Windows.Application.Current.MainWindow = mainWin;
                            // The splash is closed only after the main window has rendered
                            // content, through another dispatcher post.
                            mainWin.ContentRendered += new EventHandler(delegate (object innerSender, EventArgs innere)
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(CloseSplash));
                            });
                            if (htPara.Contains(AppStartupCommand.HOME))
                            {
                                Setting.UseHomeCommand = true;
                                if (Setting.UseHomeCommand)
                                {
                                    Setting.DockDir = System.Windows.Controls.Dock.Top;
                                }

                            }

                            if (htPara.Contains(AppStartupCommand.RECT))
                            {
                                Setting.UseRectCommand = true;
                                // The RECT entry is cast to System.Drawing.Rectangle; any other
                                // type throws InvalidCastException here.
                                Setting.RectParam = (System.Drawing.Rectangle)htPara[AppStartupCommand.RECT];
                            }

                            // The view source is bound to the loaded collections before the window
                            // is shown.
                            MRUDataController.GlobalDataSource.SetData(MRUDataBinder.DataBinder.MRULocalFileCollection, MRUDataBinder.DataBinder.MRULocalAppCollection);


                            System.IO.Directory.CreateDirectory(Setting.ImageFilesDir);

                            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
                            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);


                            mainWin.Show();

                        }
                        else
                        {
                            CloseSplash();
                            // When the data binder fails to start, the splash is closed and
                            // shutdown ends Run without a window ever appearing.
                            app.Shutdown();
                        } 
                    }));


                    app.Run();


                    // Run has returned at this point. A new delegate instance still removes the
                    // handler, because delegates compare by target and method.
                    Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);

                    MRUDataBinder.DataBinder.End();
                }
                else if (htPara.Contains(AppStartupCommand.CLOSE))
                {
                    DoClose();
                }
                else if (htPara.Contains(AppStartupCommand.HIDE))
                {
                    DoHide();
                }
                else if (htPara.Contains(AppStartupCommand.SHOW))
                {
                    // SHOW and a launch with no command both call NotifyInitializeUI on the
                    // running instance.
                    APIHelper.NotifyInitializeUI();
                }
                else
                {
                    APIHelper.NotifyInitializeUI();
                }
            }
            finally
            {
                if (localMutex != null)
                {
                    localMutex.Dispose();
                }
            }
        }

        private static void DoHide()
        {
            APIHelper.HideReelTime();
        }

        private static void DoClose()
        {
            APIHelper.CloseReelTime();
        }

        #region Process Display

        /// <summary>
        /// The splash program is looked for in the directory of this process's executable. If it is
        /// absent, no splash starts and splashProcess stays null.
        /// </summary>
        static void ShowSplash()
        {
            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
            string path = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            psInfo.FileName = System.IO.Path.Combine(path, "GardavanRTSplashScreen.exe");
            if (System.IO.File.Exists(psInfo.FileName))
            {
                splashProcess = System.Diagnostics.Process.Start(psInfo);
            }
        }

        static System.Diagnostics.Process splashProcess = null;

        /// <summary>
        /// When main window initialized, close startupwin.
        /// </summary>
        public static void CloseSplash()
        {
            if (splashProcess != null)
            {
                try
                {
                    // Waits until the splash has created its window and gone idle, so the
                    // FindWindow call below can find it.
                    splashProcess.WaitForInputIdle();
                }
                catch (InvalidOperationException)
                {
                    // The splash has already exited; its window, if any, is looked for below.
                }
            }
            // The window is looked up by class name and title, independent of splashProcess, so a
            // splash window is closed even when this process did not start it.
            IntPtr hWndSplash = FindWindow("SplashScreenClass", "SplashScreenTitle");
            if (!hWndSplash.Equals(System.IntPtr.Zero))
            {
                // splashProcess is cleared only when the window was found, so a later call tries again.
                SendMessage(hWndSplash, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                splashProcess = null;
            }
        }

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Win32 message
        /// </summary>
        const int WM_CLOSE = 0x0010;

        #endregion


        #region System Event Handler

        /// <summary>
        /// Sets the main window's systemShutDown flag before closing it, then ends the data binder,
        /// which app.Run() returning would otherwise do.
        /// </summary>
        static void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            TimelineMainWin mainWin = App.app.MainWindow as TimelineMainWin;
            if ((null != mainWin))
            {
                mainWin.systemShutDown = true;
                mainWin.Close();
            }

            MRUDataBinder.DataBinder.End();
        }

        /// <summary>
        /// Posting through app.Dispatcher runs the refresh on the UI thread, whatever thread raised
        /// the event.
        /// </summary>
        public static void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
             app.Dispatcher.BeginInvoke(
                       System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                       {
                           TimelineMainWin mainWin = App.app.MainWindow as TimelineMainWin;
                           if ((null != mainWin))
                           {
                               mainWin.DisplaySettingsChanged_Refresh();
                           }

                       }));
        }
        #endregion

        /// <summary>
        /// This was the microsoft's app object
        /// </summary>
        static public App app = null;

        static public AboutWin splash = null;
    }
}
