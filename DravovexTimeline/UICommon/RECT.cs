using System.Runtime.InteropServices;
using System.Windows;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Win32 RECT in physical pixels, laid out as the native struct so it can be passed by
    /// reference to preview handlers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Each edge is truncated to whole pixels.
        /// </summary>
        public RECT(Rect rect)
        {
            left = (int)rect.Left;
            top = (int)rect.Top;
            right = (int)rect.Right;
            bottom = (int)rect.Bottom;
        }

        public int Width
        {
            get { return right - left; }
        }
    }
}
