using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dravovex.DataProcess {
    /// <summary>
    /// The entry's pictures, taken from the Windows shell: its icon, its thumbnail and the overlay
    /// icon (shortcut arrow, sharing, …) that Explorer draws on it.
    /// </summary>
    public partial class MRUEntity {
        /// <summary>
        /// The shell's picture of the entry: its thumbnail where the shell makes one, else its icon.
        /// </summary>
        public BitmapSource ExtractImage( int width, int height ) {
            return GetShellImage( m_StrFilePath, width, height, SIIGBF_RESIZETOFIT );
        }

        /// <summary>
        /// The thumbnail only (null where the shell has none, e.g. for a plain text file).
        /// </summary>
        public BitmapSource ExtractThumbnail( int width, int height ) {
            return GetShellImage( m_StrFilePath, width, height, SIIGBF_THUMBNAILONLY );
        }

        /// <summary>
        /// The icon only. Files share the icon of their extension, so it is kept per extension and
        /// size; programs (.exe, .lnk, .ico) have their own.
        /// </summary>
        public ImageSource ExtractIcons( int width, int height ) {
            string ext = FileExt.ToLower();
            bool shared = m_Type == MRUEntityType.FILE_TYPE && ext != ".exe" && ext != ".lnk" && ext != ".ico";
            string key = ext + "|" + width + "x" + height;
            if( shared && m_FileExt2ImgSrcMap.ContainsKey( key ) ) {
                return m_FileExt2ImgSrcMap[key] as ImageSource;
            }

            BitmapSource icon = GetShellImage( m_StrFilePath, width, height, SIIGBF_ICONONLY );
            if( shared && icon != null ) {
                m_FileExt2ImgSrcMap[key] = icon;
            }
            return icon;
        }

        /// <summary>
        /// The overlay icon the shell shows on the entry; null when it has none.
        /// </summary>
        public ImageSource ExtractOverlayIcon( int width, int height ) {
            // SHGetFileInfo gives the overlay index (high byte of iIcon) only together with the icon.
            SHFILEINFO info = new SHFILEINFO();
            if( SHGetFileInfo( m_StrFilePath, 0, ref info, (uint)Marshal.SizeOf( info ),
                SHGFI_ICON | SHGFI_OVERLAYINDEX | SHGFI_LARGEICON ) == IntPtr.Zero ) {
                return null;
            }
            DestroyIcon( info.hIcon );
            int overlay = (int)( (uint)info.iIcon >> 24 );

            IImageList imageList = null;
            IntPtr hIcon = IntPtr.Zero;
            try {
                Guid iid = typeof( IImageList ).GUID;
                int imageIndex;
                if( overlay == 0 || SHGetImageList( SHIL_LARGE, ref iid, out imageList ) != 0
                    || imageList.GetOverlayImage( overlay, out imageIndex ) != 0
                    || imageList.GetIcon( imageIndex, ILD_TRANSPARENT, out hIcon ) != 0 || hIcon == IntPtr.Zero ) {
                    return null;
                }
                BitmapSource ret = Imaging.CreateBitmapSourceFromHIcon( hIcon, Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight( width, height ) );
                ret.Freeze();
                return ret;
            }
            finally {
                if( hIcon != IntPtr.Zero ) {
                    DestroyIcon( hIcon );
                }
                if( imageList != null ) {
                    Marshal.ReleaseComObject( imageList );
                }
            }
        }

        private static BitmapSource GetShellImage( string path, int width, int height, int flags ) {
            IShellItemImageFactory factory = null;
            IntPtr hBitmap = IntPtr.Zero;
            try {
                Guid iid = typeof( IShellItemImageFactory ).GUID;
                if( SHCreateItemFromParsingName( path, IntPtr.Zero, ref iid, out factory ) != 0 || factory == null ) {
                    return null;
                }
                if( factory.GetImage( new SIZE { cx = width, cy = height }, flags, out hBitmap ) != 0 ) {
                    return null;
                }
                BitmapSource ret = Imaging.CreateBitmapSourceFromHBitmap( hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions() );
                ret.Freeze();
                return ret;
            }
            catch( Exception ) {
                return null;
            }
            finally {
                if( hBitmap != IntPtr.Zero ) {
                    Dravovex.Common.APIHelper.DeleteHBitmap( hBitmap );
                }
                if( factory != null ) {
                    Marshal.ReleaseComObject( factory );
                }
            }
        }

        #region shell interop
        private const int SIIGBF_RESIZETOFIT = 0x00;
        private const int SIIGBF_THUMBNAILONLY = 0x08;
        private const int SIIGBF_ICONONLY = 0x04;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_OVERLAYINDEX = 0x40;
        private const uint SHGFI_LARGEICON = 0x0;
        private const int SHIL_LARGE = 0x0;
        private const int ILD_TRANSPARENT = 0x1;

        [StructLayout( LayoutKind.Sequential )]
        private struct SIZE {
            public int cx;
            public int cy;
        }

        [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
        private struct SHFILEINFO {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 260 )] public string szDisplayName;
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 80 )] public string szTypeName;
        }

        [ComImport, Guid( "bcc18b79-ba16-442f-80c4-8a59c30c463b" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
        private interface IShellItemImageFactory {
            [PreserveSig] int GetImage( SIZE size, int flags, out IntPtr phbm );
        }

        [DllImport( "shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true )]
        private static extern int SHCreateItemFromParsingName( string pszPath, IntPtr pbc, ref Guid riid,
            [MarshalAs( UnmanagedType.Interface )] out IShellItemImageFactory ppv );

        [DllImport( "shell32.dll", CharSet = CharSet.Unicode )]
        private static extern IntPtr SHGetFileInfo( string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags );

        /// <summary>
        /// The shell's image list; the slots before GetIcon and between it and GetOverlayImage
        /// are declared only to keep the function table's order.
        /// </summary>
        [ComImport, Guid( "46eb5926-582e-4017-9fdf-e8998daa0950" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
        private interface IImageList {
            void Add(); void ReplaceIcon(); void SetOverlayImage(); void Replace(); void AddMasked(); void Draw(); void Remove();
            [PreserveSig] int GetIcon( int i, int flags, out IntPtr picon );
            void GetImageInfo(); void Copy(); void Merge(); void Clone(); void GetImageRect(); void GetIconSize(); void SetIconSize();
            void GetImageCount(); void SetImageCount(); void SetBkColor(); void GetBkColor(); void BeginDrag(); void EndDrag();
            void DragEnter(); void DragLeave(); void DragMove(); void SetDragCursorImage(); void DragShowNolock(); void GetDragImage();
            void GetItemFlags();
            [PreserveSig] int GetOverlayImage( int iOverlay, out int piIndex );
        }

        [DllImport( "shell32.dll" )]
        private static extern int SHGetImageList( int iImageList, ref Guid riid, out IImageList ppv );

        [DllImport( "user32.dll" )]
        private static extern bool DestroyIcon( IntPtr hIcon );

        #endregion
    }
}
