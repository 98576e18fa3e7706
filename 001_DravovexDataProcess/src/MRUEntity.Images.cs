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
            SHFILEINFO info = new SHFILEINFO();
            IntPtr imageList = SHGetFileInfo( m_StrFilePath, 0, ref info, (uint)Marshal.SizeOf( info ),
                SHGFI_SYSICONINDEX | SHGFI_OVERLAYINDEX | SHGFI_LARGEICON );
            int overlay = (int)( (uint)info.iIcon >> 24 );
            int imageIndex;
            if( imageList == IntPtr.Zero || overlay == 0 || !ImageList_GetOverlayImage( imageList, overlay, out imageIndex ) ) {
                return null;
            }

            IntPtr hIcon = ImageList_GetIcon( imageList, imageIndex, ILD_TRANSPARENT );
            if( hIcon == IntPtr.Zero ) {
                return null;
            }
            try {
                BitmapSource ret = Imaging.CreateBitmapSourceFromHIcon( hIcon, Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight( width, height ) );
                ret.Freeze();
                return ret;
            }
            finally {
                DestroyIcon( hIcon );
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
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_OVERLAYINDEX = 0x40;
        private const uint SHGFI_LARGEICON = 0x0;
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

        [DllImport( "comctl32.dll" )]
        private static extern bool ImageList_GetOverlayImage( IntPtr himl, int iOverlay, out int piIndex );

        [DllImport( "comctl32.dll" )]
        private static extern IntPtr ImageList_GetIcon( IntPtr himl, int i, int flags );

        [DllImport( "user32.dll" )]
        private static extern bool DestroyIcon( IntPtr hIcon );

        #endregion
    }
}
