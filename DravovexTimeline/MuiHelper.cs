using System.Runtime.InteropServices;
using System.Threading;

namespace Dravovex.Timeline
{
    /// <summary>
    /// Keeps the Win32 side of the thread (system dialogs, shell texts) in the language of the
    /// managed UI culture, which the "/c:culture" argument may have changed.
    /// </summary>
    public class MuiHelper
    {
        [DllImport("kernel32.dll", EntryPoint = "SetThreadUILanguage")]
        private static extern ushort NativeSetThreadUILanguage(ushort langId);

        /// <summary>
        /// The language identifier is the low word of the culture's LCID.
        /// </summary>
        public static void SetThreadUILanguage()
        {
            NativeSetThreadUILanguage((ushort)(Thread.CurrentThread.CurrentUICulture.LCID & 0xFFFF));
        }
    }
}
