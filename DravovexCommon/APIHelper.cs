using System;
using Microsoft.Win32;

namespace Dravovex.Common
{
    /// <summary>
    /// Windows helpers of the timeline app and its data library.
    /// </summary>
    public class APIHelper
    {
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
