namespace Dravovex.Common
{
    /// <summary>
    /// Window messages that the main window's hook compares.
    /// </summary>
    public static class NativeMethodsHelper
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_DWMSENDICONICTHUMBNAIL = 0x0323;
        public const int WM_DWMSENDICONICLIVEPREVIEWBITMAP = 0x0326;
    }
}
