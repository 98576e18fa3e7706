/*
 * Shared timeline types: the taskbar edge and size, a binding kind, a command callback that
 * receives its parameters in a Hashtable, and flags for startup commands.
 */
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using System.Timers;
using Dravovex.Common;
using WinFormsScreen = System.Windows.Forms.Screen;
using Dravovex.DataProcess;

namespace Dravovex.Timeline
{
    public enum TaskBarPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }

    public struct TaskBarState
    {
        public TaskBarPosition position;
        public double Width;
        public double Height;
    }

    public enum BindingType
    {
        MRUController,
        TimelineMonitor
    }

    public delegate void CommandCallBack(Hashtable htPara);

    enum AppStartupCommand
    {
        /// <summary>
        /// Each value is a separate bit, so several commands can be OR-combined into one mask and
        /// tested individually.
        /// </summary>
        RECT = 0x0001,
        SETTING = 0x0002,
        HOME = 0x0004,
        CLOSE = 0x0008,
        SHOW = 0x0010,
        HIDE = 0x0020,
        CULTURE = 0x0040
    };
}
