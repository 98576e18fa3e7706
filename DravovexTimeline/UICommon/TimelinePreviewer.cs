using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using Dravovex.Common;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Hosts shell preview handlers: finds the handler registered for a file type and lets it draw
    /// the file into a given window.
    /// StartPreview and EndPreview run synchronously, one preview per calling thread.
    /// RegisterPreview queues a preview on the calling thread's dispatcher: OnPrePreview then
    /// supplies the host window, the handler draws into it, and OnPostPreview reports the outcome;
    /// DynaCancelPreview drops a queued preview or ends the shown one.
    /// </summary>
    public static class TimelinePreviewer
    {
        /// <summary>
        /// OK is 0, the value StartPreview returns on success.
        /// </summary>
        public enum PreviewerErrorCode
        {
            OK,
            PasswordProtected,
            UnknownError
        }

        /// <summary>
        /// Subkey of a file class that names the preview handler's CLSID (IID of IPreviewHandler).
        /// </summary>
        private const string PreviewHandlerSubKey = @"ShellEx\{8895b1c6-b41f-4c1c-a562-0d564250836f}";
        private const string SystemFileAssociationsKey = @"SystemFileAssociations\";
        private const uint STGM_READ = 0;
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);
        private const int STG_E_ACCESSDENIED = unchecked((int)0x80030005);
        private const int HRESULT_ERROR_INVALID_PASSWORD = unchecked((int)0x80070056);

        public static event PrePreviewHandler OnPrePreview;
        public static event PostPreviewHandler OnPostPreview;

        /// <summary>
        /// The handler StartPreview opened on this thread; a COM object stays with its thread.
        /// </summary>
        [ThreadStatic]
        private static IPreviewHandler currentHandler;

        // The registered preview; RegisterPreview and DynaCancelPreview are called on the UI thread.
        private static IPreviewHandler dynaHandler;
        private static DispatcherOperation dynaOperation;
        private static IntPtr dynaHwnd;
        private static string dynaFilePath;
        private static RECT dynaRect;

        /// <summary>
        /// Shows the file in hwnd over rect and returns a PreviewerErrorCode as int, 0 on success.
        /// The handler stays open until EndPreview is called on the same thread.
        /// </summary>
        public static int StartPreview(IntPtr hwnd, string filePath, ref RECT rect)
        {
            EndPreview();
            return (int)CreatePreview(FindHandlerGuid(filePath), hwnd, filePath, ref rect, out currentHandler);
        }

        public static void EndPreview()
        {
            ReleaseHandler(ref currentHandler);
        }

        /// <summary>
        /// Replaces any registered preview; the preview itself runs once the dispatcher is idle.
        /// hwnd is used when no OnPrePreview handler returns a host window.
        /// </summary>
        public static void RegisterPreview(IntPtr hwnd, string filePath, ref RECT rect)
        {
            DynaCancelPreview();

            dynaHwnd = hwnd;
            dynaFilePath = filePath;
            dynaRect = rect;
            dynaOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(DynaStartPreview));
        }

        public static void DynaCancelPreview()
        {
            if (dynaOperation != null)
            {
                dynaOperation.Abort();
                dynaOperation = null;
            }
            ReleaseHandler(ref dynaHandler);
        }

        /// <summary>
        /// Looks the handler up where the shell does: under the extension, under its program id,
        /// then under the associations shared by the extension and by its perceived type. Never
        /// returns null; HandlerGUID is empty when no handler is registered.
        /// </summary>
        public static PreviewInfo GetPreviewerGuidFromFileExt(string ext)
        {
            PreviewInfo info = new PreviewInfo();
            info.FileExt = ext;
            info.HandlerGUID = String.Empty;
            info.ContentType = String.Empty;
            info.PerceivedType = PreviewInfo.FilePerceivedType.Unknown;

            if (String.IsNullOrEmpty(ext))
                return info;

            try
            {
                string progId = null;
                string perceivedType = null;
                using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(ext))
                {
                    if (extKey != null)
                    {
                        progId = extKey.GetValue(null) as string;
                        perceivedType = extKey.GetValue("PerceivedType") as string;
                        info.ContentType = (extKey.GetValue("Content Type") as string) ?? String.Empty;
                    }
                }
                if (!String.IsNullOrEmpty(perceivedType))
                {
                    info.PerceivedType = PreviewInfo.Convert(perceivedType);
                }

                info.HandlerGUID = ReadHandlerGuid(String.Empty, ext)
                                ?? ReadHandlerGuid(String.Empty, progId)
                                ?? ReadHandlerGuid(SystemFileAssociationsKey, ext)
                                ?? ReadHandlerGuid(SystemFileAssociationsKey, perceivedType)
                                ?? String.Empty;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
            return info;
        }

        #region private methods

        private static void DynaStartPreview()
        {
            dynaOperation = null;

            string handlerGuid = FindHandlerGuid(dynaFilePath);
            IntPtr hwnd = dynaHwnd;

            PrePreviewHandler prePreview = OnPrePreview;
            if (prePreview != null)
            {
                IntPtr hostHwnd = prePreview(!String.IsNullOrEmpty(handlerGuid));
                if (hostHwnd != IntPtr.Zero)
                {
                    hwnd = hostHwnd;
                }
            }

            PreviewerErrorCode errorCode = CreatePreview(handlerGuid, hwnd, dynaFilePath, ref dynaRect, out dynaHandler);

            PostPreviewHandler postPreview = OnPostPreview;
            if (postPreview != null)
            {
                postPreview(errorCode);
            }
        }

        private static string FindHandlerGuid(string filePath)
        {
            try
            {
                return GetPreviewerGuidFromFileExt(Path.GetExtension(filePath)).HandlerGUID;
            }
            catch (ArgumentException)
            {
                // The path holds characters a path may not have.
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns null when the class is empty or has no preview handler.
        /// </summary>
        private static string ReadHandlerGuid(string parentKey, string classKey)
        {
            if (String.IsNullOrEmpty(classKey))
                return null;

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(parentKey + classKey + @"\" + PreviewHandlerSubKey))
            {
                string guid = (key != null) ? key.GetValue(null) as string : null;
                return String.IsNullOrEmpty(guid) ? null : guid;
            }
        }

        /// <summary>
        /// Creates the handler, gives it the file and the window, and starts the preview. On failure
        /// nothing stays open and handler is null.
        /// </summary>
        private static PreviewerErrorCode CreatePreview(string handlerGuid, IntPtr hwnd, string filePath, ref RECT rect, out IPreviewHandler handler)
        {
            handler = null;
            if (String.IsNullOrEmpty(handlerGuid) || (hwnd == IntPtr.Zero) || String.IsNullOrEmpty(filePath))
                return PreviewerErrorCode.UnknownError;

            object instance = null;
            try
            {
                instance = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(handlerGuid)));
                IInitializeWithFile initializer = instance as IInitializeWithFile;
                IPreviewHandler previewHandler = instance as IPreviewHandler;
                if ((initializer == null) || (previewHandler == null))
                {
                    // Handlers that take only a stream are not supported.
                    ReleaseComObject(instance);
                    return PreviewerErrorCode.UnknownError;
                }

                initializer.Initialize(filePath, STGM_READ);
                previewHandler.SetWindow(hwnd, ref rect);
                int hr = previewHandler.DoPreview();
                if (hr < 0)
                {
                    ReleaseHandler(ref previewHandler);
                    return GetErrorCode(hr);
                }

                handler = previewHandler;
                return PreviewerErrorCode.OK;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                ReleaseComObject(instance);
                return GetErrorCode(ex.HResult);
            }
        }

        /// <summary>
        /// A file the handler may not read, for want of a password or of rights, counts as
        /// protected; anything else is an unknown error.
        /// </summary>
        private static PreviewerErrorCode GetErrorCode(int hr)
        {
            switch (hr)
            {
                case HRESULT_ERROR_INVALID_PASSWORD:
                case E_ACCESSDENIED:
                case STG_E_ACCESSDENIED:
                    return PreviewerErrorCode.PasswordProtected;
                default:
                    return PreviewerErrorCode.UnknownError;
            }
        }

        private static void ReleaseHandler(ref IPreviewHandler handler)
        {
            if (handler != null)
            {
                try
                {
                    handler.Unload();
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
                ReleaseComObject(handler);
                handler = null;
            }
        }

        private static void ReleaseComObject(object instance)
        {
            if ((instance != null) && Marshal.IsComObject(instance))
            {
                Marshal.FinalReleaseComObject(instance);
            }
        }

        #endregion
    }
}
