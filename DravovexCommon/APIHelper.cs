using System;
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
                using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(ext ?? string.Empty))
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
    }
}
