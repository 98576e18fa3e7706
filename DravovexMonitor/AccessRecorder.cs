using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

using Dravovex.DataProcess;

namespace Dravovex.Monitor
{
    /// <summary>
    /// Turns the user's accesses into records of the storage: the documents whose shortcuts
    /// Windows writes into the Recent folder while it tracks recent documents, and the programs
    /// whose windows the shell hook reports as created. Its window and message loop live on the
    /// thread that calls Run.
    /// </summary>
    public class AccessRecorder : NativeWindow
    {
        private readonly TimelineRemoteStorage storage;
        private FileSystemWatcher recentWatcher;
        private int shellHookMessage;
        private int threadId;
        private readonly Dictionary<string, DateTime> shortcutWrites = new Dictionary<string, DateTime>();

        public AccessRecorder(TimelineRemoteStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// Starts recording and runs the message loop until Quit, then stops.
        /// </summary>
        public void Run()
        {
            threadId = GetCurrentThreadId();

            recentWatcher = new FileSystemWatcher(Environment.GetFolderPath(Environment.SpecialFolder.Recent), "*.lnk");
            recentWatcher.Created += new FileSystemEventHandler(RecentWatcher_Written);
            recentWatcher.Changed += new FileSystemEventHandler(RecentWatcher_Written);
            recentWatcher.EnableRaisingEvents = true;

            CreateHandle(new CreateParams());
            shellHookMessage = RegisterWindowMessage("SHELLHOOK");
            RegisterShellHookWindow(Handle);

            MSG msg;
            while (GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }

            DeregisterShellHookWindow(Handle);
            DestroyHandle();
            recentWatcher.Dispose();
        }

        /// <summary>
        /// Ends Run's message loop; called from any thread.
        /// </summary>
        public void Quit()
        {
            PostThreadMessage(threadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == shellHookMessage && m.WParam.ToInt64() == HSHELL_WINDOWCREATED)
            {
                uint processId;
                GetWindowThreadProcessId(m.LParam, out processId);
                RecordProgram((int)processId);
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Records the program file of the process; a process whose file can't be read (it has
        /// ended, or it runs with rights the monitor lacks) is skipped.
        /// </summary>
        public void RecordProgram(int processId)
        {
            string path;
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    path = process.MainModule.FileName;
                }
            }
            catch (Exception)
            {
                return;
            }

            lock (storage)
            {
                storage.AddAppToList(path, DateTime.Now, 1);
            }
        }

        /// <summary>
        /// Records the file that a shortcut written into the Recent folder points to. One write
        /// may be reported more than once (created, then changed), so a shortcut counts once per
        /// last write time. A write counts as handled only once its target has been read and
        /// exists: a report that comes before Windows has finished the shortcut leaves the write
        /// to the next report of it.
        /// </summary>
        private void RecentWatcher_Written(object sender, FileSystemEventArgs e)
        {
            DateTime written = File.GetLastWriteTimeUtc(e.FullPath);
            DateTime handled;
            lock (storage)
            {
                if (shortcutWrites.TryGetValue(e.FullPath, out handled) && handled == written)
                {
                    return;
                }
            }

            string target = GetShortcutTarget(e.FullPath);
            if (File.Exists(target))
            {
                lock (storage)
                {
                    if (shortcutWrites.TryGetValue(e.FullPath, out handled) && handled == written)
                    {
                        return;
                    }
                    shortcutWrites[e.FullPath] = written;
                    storage.AddFileToList(target, DateTime.Now, 1);
                }
            }
        }

        /// <summary>
        /// The target path of the shortcut, resolved by the shell; null where it has none or can't
        /// be read (yet).
        /// </summary>
        private static string GetShortcutTarget(string shortcutPath)
        {
            IShellLinkW link = null;
            try
            {
                link = (IShellLinkW)new ShellLink();
                ((IPersistFile)link).Load(shortcutPath, STGM_READ);
                StringBuilder target = new StringBuilder(MAX_PATH);
                return link.GetPath(target, target.Capacity, IntPtr.Zero, 0) == 0 ? target.ToString() : null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (link != null)
                {
                    Marshal.ReleaseComObject(link);
                }
            }
        }

        #region Windows interop
        private const int WM_QUIT = 0x0012;
        private const int HSHELL_WINDOWCREATED = 1;
        private const int STGM_READ = 0;
        private const int MAX_PATH = 260;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int x;
            public int y;
        }

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        /// <summary>
        /// The shell link's interface; GetPath is its first method, the only one called.
        /// </summary>
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            [PreserveSig]
            int GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, int fFlags);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool RegisterShellHookWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool DeregisterShellHookWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetMessage(out MSG msg, IntPtr hwnd, int msgFilterMin, int msgFilterMax);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG msg);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr DispatchMessage(ref MSG msg);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool PostThreadMessage(int threadId, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
        #endregion
    }
}
