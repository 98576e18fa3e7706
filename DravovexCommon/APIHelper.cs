using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Dravovex.Common
{
    /// <summary>
    /// Windows helpers of the timeline app and its data library.
    /// </summary>
    public class APIHelper
    {
        private const int ERROR_SEM_TIMEOUT = 121;
        private const int MonitorStartTimeout = 10000;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern bool WaitNamedPipe(string name, int timeout);

        /// <summary>
        /// Makes sure the monitor service runs for this user: when its IPC server (the named pipe
        /// of the port &lt;user&gt;_TimelineDataServer) is not up, starts Dravovex.Monitor.exe from
        /// the program's folder and waits for the server, at most MonitorStartTimeout ms.
        /// True once the server is up, false when it can't be had.
        /// </summary>
        public static bool RequestMonitorInitializeIPC()
        {
            string pipeName = @"\\.\pipe\" + Environment.UserName + "_TimelineDataServer";
            try
            {
                if (IsNamedPipeUp(pipeName))
                {
                    return true;
                }

                System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dravovex.Monitor.exe"));

                DateTime deadline = DateTime.Now.AddMilliseconds(MonitorStartTimeout);
                while (DateTime.Now < deadline)
                {
                    System.Threading.Thread.Sleep(100);
                    if (IsNamedPipeUp(pipeName))
                    {
                        return true;
                    }
                }
                Logger.WriteException("The monitor's IPC server did not come up.");
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Whether the named pipe exists. A missing one fails at once; one whose instances are all
        /// busy is up as well and fails with ERROR_SEM_TIMEOUT.
        /// </summary>
        private static bool IsNamedPipeUp(string pipeName)
        {
            return WaitNamedPipe(pipeName, 1) || System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ERROR_SEM_TIMEOUT;
        }

        /// <summary>
        /// The executable that opens files of the extension (".txt"), read from the registry:
        /// HKCR\&lt;ext&gt; names the file type, whose shell\open\command names the program.
        /// Empty when there is no association.
        /// </summary>
        public static string GetAssocApplicationByExt(string ext)
        {
            string command = null;
            try
            {
                using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(ext))
                {
                    string progId = (extKey == null) ? null : extKey.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(progId))
                    {
                        using (RegistryKey cmdKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                        {
                            command = (cmdKey == null) ? null : cmdKey.GetValue(null) as string;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            return GetExecutableOfCommand(command);
        }

        /// <summary>
        /// The program path of a shell command line: the quoted first part, or all up to the first
        /// argument.
        /// </summary>
        private static string GetExecutableOfCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return string.Empty;
            }
            command = Environment.ExpandEnvironmentVariables(command.Trim());
            if (command.StartsWith("\""))
            {
                int end = command.IndexOf('"', 1);
                return (end > 0) ? command.Substring(1, end - 1) : command.Substring(1);
            }
            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exe > 0)
            {
                return command.Substring(0, exe + 4);
            }
            int space = command.IndexOf(' ');
            return (space > 0) ? command.Substring(0, space) : command;
        }

        #region windows

        /// <summary>
        /// Makes the window a tool window, which keeps it off the taskbar and out of Alt+Tab.
        /// </summary>
        public static void SetWinAsToolWin(IntPtr hwnd)
        {
            int exStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, exStyle | NativeMethods.WS_EX_TOOLWINDOW);
        }

        /// <summary>
        /// Paints the window's client area with the window colour.
        /// </summary>
        public static void EraseWin(IntPtr hwnd)
        {
            NativeMethods.RECT rect;
            if (!NativeMethods.GetClientRect(hwnd, out rect))
            {
                return;
            }
            IntPtr hdc = NativeMethods.GetDC(hwnd);
            if (hdc != IntPtr.Zero)
            {
                NativeMethods.FillRect(hdc, ref rect, NativeMethods.GetSysColorBrush(NativeMethods.COLOR_WINDOW));
                NativeMethods.ReleaseDC(hwnd, hdc);
            }
        }

        /// <summary>
        /// Repaints the window and its child windows at once.
        /// </summary>
        public static void RedrawWindow(IntPtr hwnd)
        {
            NativeMethods.RedrawWindow(hwnd, IntPtr.Zero, IntPtr.Zero,
                NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_ERASE | NativeMethods.RDW_ALLCHILDREN | NativeMethods.RDW_UPDATENOW);
        }

        /// <summary>
        /// Copies a rectangle of the window's client area (device pixels) into a new bitmap; null
        /// when the rectangle is empty or the copy fails.
        /// </summary>
        public static System.Drawing.Bitmap WindowBlt(IntPtr hwnd, Rect rect)
        {
            int width = (int)rect.Width;
            int height = (int)rect.Height;
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            System.Drawing.Bitmap bitmap = null;
            IntPtr hdcWin = NativeMethods.GetDC(hwnd);
            if (hdcWin == IntPtr.Zero)
            {
                return null;
            }
            IntPtr hdcMem = NativeMethods.CreateCompatibleDC(hdcWin);
            IntPtr hBitmap = NativeMethods.CreateCompatibleBitmap(hdcWin, width, height);
            if (hdcMem != IntPtr.Zero && hBitmap != IntPtr.Zero)
            {
                IntPtr oldBitmap = NativeMethods.SelectObject(hdcMem, hBitmap);
                bool copied = NativeMethods.BitBlt(hdcMem, 0, 0, width, height, hdcWin, (int)rect.X, (int)rect.Y, NativeMethods.SRCCOPY);
                NativeMethods.SelectObject(hdcMem, oldBitmap);
                if (copied)
                {
                    bitmap = System.Drawing.Image.FromHbitmap(hBitmap);
                }
            }
            if (hBitmap != IntPtr.Zero)
            {
                NativeMethods.DeleteObject(hBitmap);
            }
            if (hdcMem != IntPtr.Zero)
            {
                NativeMethods.DeleteDC(hdcMem);
            }
            NativeMethods.ReleaseDC(hwnd, hdcWin);
            return bitmap;
        }

        /// <summary>
        /// Frees a GDI bitmap, e.g. one made by Bitmap.GetHbitmap.
        /// </summary>
        public static void DeleteHBitmap(IntPtr hBitmap)
        {
            NativeMethods.DeleteObject(hBitmap);
        }

        /// <summary>
        /// Puts the window in the z-order right below the taskbar, without activating it.
        /// </summary>
        public static void InsertWinBehindTaskbar(IntPtr hwnd)
        {
            IntPtr taskbar = NativeMethods.FindWindow("Shell_TrayWnd", null);
            if (taskbar != IntPtr.Zero)
            {
                NativeMethods.SetWindowPos(hwnd, taskbar, 0, 0, 0, 0,
                    NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Sets the rectangle (device pixels) the window takes when it is restored; its current
        /// state stays.
        /// </summary>
        public static void SetWinPlacement(IntPtr hwnd, Rect rect)
        {
            NativeMethods.WINDOWPLACEMENT placement = new NativeMethods.WINDOWPLACEMENT();
            placement.length = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
            if (NativeMethods.GetWindowPlacement(hwnd, ref placement))
            {
                placement.rcNormalPosition.left = (int)rect.Left;
                placement.rcNormalPosition.top = (int)rect.Top;
                placement.rcNormalPosition.right = (int)rect.Right;
                placement.rcNormalPosition.bottom = (int)rect.Bottom;
                NativeMethods.SetWindowPlacement(hwnd, ref placement);
            }
        }

        /// <summary>
        /// Shows the window above all windows that are not topmost.
        /// </summary>
        public static void ShowTopmost(IntPtr hwnd)
        {
            NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0,
                NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_SHOWWINDOW);
        }

        /// <summary>
        /// Sends the window behind all others (a topmost window stops being topmost), without
        /// activating it.
        /// </summary>
        public static void Send2Back(IntPtr hwnd)
        {
            NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_BOTTOM, 0, 0, 0, 0,
                NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
        }

        #endregion windows

        #region DWM and the taskbar thumbnail

        /// <summary>
        /// True when desktop composition (DWM) is on.
        /// </summary>
        public static bool DwmIsCompositionEnabled()
        {
            bool enabled;
            return NativeMethods.DwmIsCompositionEnabled(out enabled) == 0 && enabled;
        }

        /// <summary>
        /// Hands DWM the bitmap for the window's taskbar thumbnail (answer to
        /// WM_DWMSENDICONICTHUMBNAIL).
        /// </summary>
        public static void SetIconicThumbnail(IntPtr hwnd, System.Drawing.Bitmap bmp)
        {
            if (bmp == null)
            {
                return;
            }
            IntPtr hBitmap = bmp.GetHbitmap();
            NativeMethods.DwmSetIconicThumbnail(hwnd, hBitmap, 0);
            NativeMethods.DeleteObject(hBitmap);
        }

        /// <summary>
        /// Hands DWM the bitmap shown for the window while the user peeks at it from the taskbar
        /// (answer to WM_DWMSENDICONICLIVEPREVIEWBITMAP).
        /// </summary>
        public static void SetIconicLivePreviewBitmap(IntPtr hwnd, System.Drawing.Bitmap bmp)
        {
            if (bmp == null)
            {
                return;
            }
            IntPtr hBitmap = bmp.GetHbitmap();
            NativeMethods.DwmSetIconicLivePreviewBitmap(hwnd, hBitmap, IntPtr.Zero, 0);
            NativeMethods.DeleteObject(hBitmap);
        }

        /// <summary>
        /// With enable, DWM asks the window for its taskbar thumbnail and peek bitmaps (the
        /// WM_DWMSENDICONIC* messages) instead of drawing them from the window itself.
        /// </summary>
        public static void InternalEnableCustomWindowPreview(IntPtr hwnd, bool enable)
        {
            int value = enable ? 1 : 0;
            NativeMethods.DwmSetWindowAttribute(hwnd, NativeMethods.DWMWA_FORCE_ICONIC_REPRESENTATION, ref value, sizeof(int));
            NativeMethods.DwmSetWindowAttribute(hwnd, NativeMethods.DWMWA_HAS_ICONIC_BITMAP, ref value, sizeof(int));
        }

        /// <summary>
        /// Makes DWM drop the window's thumbnail and peek bitmaps and ask for them again.
        /// </summary>
        public static void InvalidateIconicBitmaps(IntPtr hwnd)
        {
            NativeMethods.DwmInvalidateIconicBitmaps(hwnd);
        }

        #endregion DWM and the taskbar thumbnail

        #region input and screen

        /// <summary>
        /// The cursor position in screen coordinates as the process sees them (device pixels in
        /// a DPI-aware process), the unit PointFromScreen takes.
        /// </summary>
        public static Point GetMousePos()
        {
            NativeMethods.POINT pt;
            NativeMethods.GetCursorPos(out pt);
            return new Point(pt.x, pt.y);
        }

        /// <summary>
        /// The cursor position in physical screen pixels, whatever the process's DPI awareness.
        /// </summary>
        public static Point GetPhysicalMousePos()
        {
            NativeMethods.POINT pt;
            NativeMethods.GetPhysicalCursorPos(out pt);
            return new Point(pt.x, pt.y);
        }

        /// <summary>
        /// The wheel rotation of a WM_MOUSEWHEEL message: the signed high word of wParam, in
        /// multiples of WHEEL_DELTA (120).
        /// </summary>
        public static int getMouseDelta(IntPtr wParam)
        {
            return (short)((wParam.ToInt64() >> 16) & 0xFFFF);
        }

        // The finger distance of the previous zoom message, for the zoom factor.
        private static double lastZoomDistance = 0;

        /// <summary>
        /// Reads a WM_GESTURE message. Zoom and pan are handled here (their gesture handle is
        /// closed and LResult is 0); any other gesture is passed to DefWindowProc, whose result
        /// is LResult. Never null.
        /// </summary>
        public static GestureInfo GetTouchInfo(IntPtr hwnd, IntPtr wParam, IntPtr lParam)
        {
            GestureInfo info = new GestureInfo();
            NativeMethods.GESTUREINFO gi = new NativeMethods.GESTUREINFO();
            gi.cbSize = Marshal.SizeOf(typeof(NativeMethods.GESTUREINFO));
            if (!NativeMethods.GetGestureInfo(lParam, ref gi))
            {
                info.LResult = NativeMethods.DefWindowProc(hwnd, NativeMethods.WM_GESTURE, wParam, lParam);
                return info;
            }

            info.GID = (GestureID)gi.dwID;
            info.Pos = new Point(gi.ptsLocation.x, gi.ptsLocation.y);
            switch (gi.dwID)
            {
                case NativeMethods.GID_ZOOM:
                    double distance = (double)gi.ullArguments;
                    info.Argu = ((gi.dwFlags & NativeMethods.GF_BEGIN) != 0 || lastZoomDistance <= 0) ? 1.0 : distance / lastZoomDistance;
                    lastZoomDistance = distance;
                    NativeMethods.CloseGestureInfoHandle(lParam);
                    break;
                case NativeMethods.GID_PAN:
                    info.Argu = (double)gi.ullArguments;
                    NativeMethods.CloseGestureInfoHandle(lParam);
                    break;
                default:
                    info.LResult = NativeMethods.DefWindowProc(hwnd, NativeMethods.WM_GESTURE, wParam, lParam);
                    break;
            }
            return info;
        }

        /// <summary>
        /// True when the primary screen is wider than high.
        /// </summary>
        public static bool IsLandScape()
        {
            return NativeMethods.GetSystemMetrics(NativeMethods.SM_CXSCREEN) > NativeMethods.GetSystemMetrics(NativeMethods.SM_CYSCREEN);
        }

        #endregion input and screen

        #region shell

        /// <summary>
        /// The file's first icon at the given size; null when the file has none.
        /// </summary>
        public static ImageSource ExtractFileIcon(string path, int width, int height)
        {
            try
            {
                IntPtr hIcon;
                uint size = (uint)Math.Max(width, height);
                if (NativeMethods.SHDefExtractIcon(path, 0, 0, out hIcon, IntPtr.Zero, size) == 0 && hIcon != IntPtr.Zero)
                {
                    try
                    {
                        BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(width, height));
                        icon.Freeze();
                        return icon;
                    }
                    finally
                    {
                        NativeMethods.DestroyIcon(hIcon);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            return null;
        }

        /// <summary>
        /// The programs that open files of the extension (".txt"), as the shell's Open With list
        /// has them: the default program first, then the programs registered for the extension
        /// (HKCR\&lt;ext&gt;\OpenWithList, OpenWithProgids), then, with includeUserChoices, the
        /// programs the user chose for it in Explorer. Each program once; null when there is none.
        /// </summary>
        public static ArrayList GetOpenWithListByExt(string ext, bool includeUserChoices)
        {
            if (string.IsNullOrEmpty(ext))
            {
                return null;
            }
            ArrayList apps = new ArrayList();
            try
            {
                AddAssocApplication(apps, GetAssocApplicationByExt(ext));
                using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(ext))
                {
                    AddOpenWithKeys(apps, extKey);
                }
                if (includeUserChoices)
                {
                    using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + ext))
                    {
                        AddOpenWithKeys(apps, userKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            return (apps.Count > 0) ? apps : null;
        }

        /// <summary>
        /// The programs the system recommends for the extension: the default program, then the
        /// ones registered for it; an empty list when there is none.
        /// </summary>
        public static ArrayList GetRecommendedAppByExt(string ext)
        {
            return GetOpenWithListByExt(ext, false) ?? new ArrayList();
        }

        /// <summary>
        /// Opens the taskbar and Start menu properties, where the recent items lists are switched
        /// on.
        /// </summary>
        public static void ShowTrayProperties()
        {
            object shell = null;
            try
            {
                Type shellType = Type.GetTypeFromProgID("Shell.Application");
                shell = Activator.CreateInstance(shellType);
                shellType.InvokeMember("TrayProperties", BindingFlags.InvokeMethod, null, shell, null);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            finally
            {
                if (shell != null)
                {
                    Marshal.ReleaseComObject(shell);
                }
            }
        }

        /// <summary>
        /// Opens the help's home page for the user interface language, in the Help folder of the
        /// program's installation folder (the one Setting.strHelpPath names under Program Files):
        /// Help\&lt;culture name&gt;\home.html, or the English one, Help\en\home.html, where that
        /// language has none.
        /// </summary>
        public static void OpenHelpFile()
        {
            string helpDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");
            string path = Path.Combine(Path.Combine(helpDir, CultureInfo.CurrentUICulture.Name), "home.html");
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.Combine(helpDir, "en"), "home.html");
            }
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// The preset data file, next to the program.
        /// </summary>
        public static string GetPresetDataPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReelTime.presetdata.xml");
        }

        /// <summary>
        /// Adds the programs that a file type key lists: the executables named by the subkeys of
        /// its OpenWithList (or, as Explorer keeps them, by its values in MRUList order) and the
        /// programs of the ProgIDs that its OpenWithProgids values name.
        /// </summary>
        private static void AddOpenWithKeys(ArrayList apps, RegistryKey typeKey)
        {
            if (typeKey == null)
            {
                return;
            }
            using (RegistryKey listKey = typeKey.OpenSubKey("OpenWithList"))
            {
                if (listKey != null)
                {
                    foreach (string exeName in listKey.GetSubKeyNames())
                    {
                        AddAssocApplication(apps, GetApplicationPath(exeName));
                    }
                    string mruList = listKey.GetValue("MRUList") as string;
                    foreach (char entry in mruList ?? string.Empty)
                    {
                        AddAssocApplication(apps, GetApplicationPath(listKey.GetValue(entry.ToString()) as string));
                    }
                }
            }
            using (RegistryKey progidsKey = typeKey.OpenSubKey("OpenWithProgids"))
            {
                if (progidsKey != null)
                {
                    foreach (string progId in progidsKey.GetValueNames())
                    {
                        if (progId.Length > 0)
                        {
                            AddAssocApplication(apps, GetProgIdApplicationPath(progId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the program unless it is empty or already listed.
        /// </summary>
        private static void AddAssocApplication(ArrayList apps, string appFilePath)
        {
            if (string.IsNullOrEmpty(appFilePath))
            {
                return;
            }
            foreach (AssocApplication app in apps)
            {
                if (string.Equals(app.strAppFilePath, appFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            AssocApplication newApp = new AssocApplication();
            newApp.strAppFilePath = appFilePath;
            newApp.strAppDescription = GetApplicationDescription(appFilePath);
            apps.Add(newApp);
        }

        /// <summary>
        /// The path of a program the shell knows by its file name ("notepad.exe"): the command of
        /// HKCR\Applications\&lt;name&gt;, else its App Paths entry, else the file in the system
        /// folders. Empty when not found.
        /// </summary>
        private static string GetApplicationPath(string exeName)
        {
            if (string.IsNullOrEmpty(exeName))
            {
                return string.Empty;
            }
            using (RegistryKey cmdKey = Registry.ClassesRoot.OpenSubKey(@"Applications\" + exeName + @"\shell\open\command"))
            {
                string command = (cmdKey == null) ? null : cmdKey.GetValue(null) as string;
                if (!string.IsNullOrEmpty(command))
                {
                    return GetExecutableOfCommand(command);
                }
            }
            using (RegistryKey appPathKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName))
            {
                string path = (appPathKey == null) ? null : appPathKey.GetValue(null) as string;
                if (!string.IsNullOrEmpty(path))
                {
                    return GetExecutableOfCommand(path);
                }
            }
            foreach (string dir in new string[] { Environment.SystemDirectory, Environment.GetFolderPath(Environment.SpecialFolder.Windows) })
            {
                if (!string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, exeName)))
                {
                    return Path.Combine(dir, exeName);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The program of a ProgID's shell\open\command; empty when it has none.
        /// </summary>
        private static string GetProgIdApplicationPath(string progId)
        {
            using (RegistryKey cmdKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
            {
                return GetExecutableOfCommand((cmdKey == null) ? null : cmdKey.GetValue(null) as string);
            }
        }

        /// <summary>
        /// The name the shell shows for a program: FriendlyAppName of HKCR\Applications\&lt;file
        /// name&gt;, else the file's description, else its name without extension.
        /// </summary>
        private static string GetApplicationDescription(string appFilePath)
        {
            string fileName = Path.GetFileName(appFilePath);
            using (RegistryKey appKey = Registry.ClassesRoot.OpenSubKey(@"Applications\" + fileName))
            {
                string friendlyName = (appKey == null) ? null : appKey.GetValue("FriendlyAppName") as string;
                if (!string.IsNullOrEmpty(friendlyName))
                {
                    if (friendlyName.StartsWith("@"))
                    {
                        StringBuilder resolved = new StringBuilder(1024);
                        if (NativeMethods.SHLoadIndirectString(friendlyName, resolved, resolved.Capacity, IntPtr.Zero) == 0)
                        {
                            return resolved.ToString();
                        }
                    }
                    else
                    {
                        return friendlyName;
                    }
                }
            }
            if (File.Exists(appFilePath))
            {
                string description = FileVersionInfo.GetVersionInfo(appFilePath).FileDescription;
                if (!string.IsNullOrEmpty(description))
                {
                    return description;
                }
            }
            return Path.GetFileNameWithoutExtension(appFilePath);
        }

        #endregion shell

        #region second instance

        /// <summary>
        /// Asks the running instance to show its bar (SC_RESTORE to its main window).
        /// </summary>
        public static void NotifyInitializeUI()
        {
            int processId;
            IntPtr hwnd = FindRunningMainWindow(out processId);
            if (hwnd != IntPtr.Zero)
            {
                // The launch that the user started may hand the foreground on to the instance.
                NativeMethods.AllowSetForegroundWindow(processId);
                NativeMethods.PostMessage(hwnd, NativeMethodsHelper.WM_SYSCOMMAND, (IntPtr)NativeMethods.SC_RESTORE, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Asks the running instance to hide its bar (WM_USER + 10 to its main window).
        /// </summary>
        public static void HideReelTime()
        {
            int processId;
            IntPtr hwnd = FindRunningMainWindow(out processId);
            if (hwnd != IntPtr.Zero)
            {
                NativeMethods.PostMessage(hwnd, NativeMethods.WM_USER + 10, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Asks the running instance to close without confirmation (SC_CLOSE, with lParam
        /// SC_CLOSE as the mark of this request, to its main window).
        /// </summary>
        public static void CloseReelTime()
        {
            int processId;
            IntPtr hwnd = FindRunningMainWindow(out processId);
            if (hwnd != IntPtr.Zero)
            {
                NativeMethods.PostMessage(hwnd, NativeMethodsHelper.WM_SYSCOMMAND, (IntPtr)NativeMethods.SC_CLOSE, (IntPtr)NativeMethods.SC_CLOSE);
            }
        }

        /// <summary>
        /// The main window of another running process of this program (same process name): the
        /// first in z-order of its visible windows that is no tool window and whose owner, if
        /// any, is hidden (a window kept off the taskbar is owned by a hidden window). Zero when
        /// there is none.
        /// </summary>
        private static IntPtr FindRunningMainWindow(out int processId)
        {
            processId = 0;
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id == current.Id)
                {
                    continue;
                }
                IntPtr found = IntPtr.Zero;
                NativeMethods.EnumWindows(delegate (IntPtr hwnd, IntPtr lParam)
                {
                    uint windowProcessId;
                    NativeMethods.GetWindowThreadProcessId(hwnd, out windowProcessId);
                    if (windowProcessId != (uint)process.Id || !NativeMethods.IsWindowVisible(hwnd)
                        || (NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE) & NativeMethods.WS_EX_TOOLWINDOW) != 0)
                    {
                        return true;
                    }
                    IntPtr owner = NativeMethods.GetWindow(hwnd, NativeMethods.GW_OWNER);
                    if (owner != IntPtr.Zero && NativeMethods.IsWindowVisible(owner))
                    {
                        return true;
                    }
                    found = hwnd;
                    return false;
                }, IntPtr.Zero);
                if (found != IntPtr.Zero)
                {
                    processId = process.Id;
                    return found;
                }
            }
            return IntPtr.Zero;
        }

        #endregion second instance
    }
}
