using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Display-name formats for shell items. These values are passed to the shell, so they must not
    /// change.
    /// </summary>
    public enum SIGDN : uint
    {
        SIGDN_NORMALDISPLAY = 0,
        SIGDN_PARENTRELATIVEPARSING = 0x80018001,
        SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8001c001,
        SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
        SIGDN_PARENTRELATIVEEDITING = 0x80031001,
        SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
        SIGDN_FILESYSPATH = 0x80058000,
        SIGDN_URL = 0x80068000
    }

    #region IInitializeWithFile
    /// <summary>
    /// A preview handler that accepts a file path must be given the file through Initialize before
    /// SetWindow or DoPreview are called.
    /// </summary>
    [ComImport]
    [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IInitializeWithFile
    {
        /// <summary>
        /// grfMode holds storage access-mode flags for opening the file.
        /// </summary>
        void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }
    #endregion

    #region IPreviewHandler Interface

    [ComImport]
    [Guid("8895b1c6-b41f-4c1c-a562-0d564250836f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IPreviewHandler
    {
        // Causes the previewer to load its UI
        // using the properties handed off through 
        // IPreviewHandlerFile/Stream, and parent it to the
        // supplied hWND.
        void SetWindow(IntPtr hwnd, ref RECT rect);

        // Tells the previewer about a new size for its window
        void SetRect(ref RECT rect);

        // Tells the previewer to start previewing
        // (in our case, to show its window)
        [PreserveSig]
        int DoPreview();

        // Tells the previewer to unload all of its resources
        // (needed because InitWithFile / InitWithStream allows chained
        // IOs which follow the same handle)
        void Unload();

        // Set focus to the previewer 
        // in the event it does not happen automatically,
        // or to set focus to the preview window frame.
        void SetFocus();

        // Returns the window that currently has the focus.
        void QueryFocus(out IntPtr phwnd);

        // When host get message, 
        // if this message is not for it, 
        // then it will call TranslateAccelerator to check 
        // whether any accelerator key pressed.
        [PreserveSig]
        UInt32 TranslateAccelerator(ref System.Windows.Interop.MSG pmsg);
    }
    #endregion

    /// <summary>
    /// Called once a preview attempt ends, with the outcome as an error code.
    /// </summary>
    public delegate void PostPreviewHandler(TimelinePreviewer.PreviewerErrorCode errorCode);
    /// <summary>
    /// Asked before previewing. needPreview says whether a preview will be shown; the returned
    /// handle is used as the preview's host window.
    /// </summary>
    public delegate System.IntPtr PrePreviewHandler(bool needPreview);

}
