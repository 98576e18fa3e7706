/*
 * Reads the screen's logical pixels per inch along one axis through GDI: a display device context
 * is created, queried with GetDeviceCaps and freed by its safe handle when the using block ends,
 * with 96 returned if the context can't be created.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Dravovex.Timeline.UICommon
{
    internal class DeviceHelper
    {
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const int DEFAULT_PIXELSPERINCH = 96;
        private const string DISPLAY = "DISPLAY";

        public static int PixelsPerInch(Orientation orientation)
        {
            // Horizontal selects the GDI index for logical pixels per inch along x; any other
            // orientation selects the y index.
            int capIndex = (orientation == Orientation.Horizontal) ? LOGPIXELSX : LOGPIXELSY;

            using (DCSafeHandle displayDC = UnsafeNativeMethods.CreateDC(DISPLAY))
            {
                if (displayDC.IsInvalid)
                {
                    return DEFAULT_PIXELSPERINCH;
                }
                return UnsafeNativeMethods.GetDeviceCaps(displayDC, capIndex);
            }
        }
    }

    /// <summary>
    /// Owns a GDI device context and frees it with DeleteDC on dispose; a zero handle, which
    /// CreateDC returns on failure, counts as invalid.
    /// </summary>
    internal sealed class DCSafeHandle : SafeHandleZeroOrMinusOneIsInvalid, IDisposable
    {
        private DCSafeHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return UnsafeNativeMethods.DeleteDC(handle);
        }
    }

    internal static class UnsafeNativeMethods
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern bool DeleteDC(IntPtr hDC);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetDeviceCaps(DCSafeHandle hDC, int nIndex);

        [DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Auto)]
        public static extern DCSafeHandle IntCreateDC(string lpszDriver, string lpszDeviceName, string lpszOutput, IntPtr devMode);

        /// <summary>
        /// Only the driver name is passed, with no device, output or mode, which asks GDI for a
        /// context covering the whole display.
        /// </summary>
        public static DCSafeHandle CreateDC(string lpszDriver)
        {
            return IntCreateDC(lpszDriver, null, null, IntPtr.Zero);
        }
    }
}
