/*
 * Holds one most-recently-used entry: a file, URL or folder path with its access count, access,
 * creation and modification times, byte length, thumbnail and icon paths, and image-cache GUID.
 * The entry can be written to and read from XML. Entries are built through CreateEntity, which
 * sets the FILE or URL type from the path; both Deserialize overloads rebuild through it and then
 * copy in the stored values. Refresh keeps a file entry current. While the file exists it records
 * its creation time and size, and when the file is gone it passes those two values to
 * GetRealFilePath to find it again in the same folder, raising PropertyChanged. Several getters
 * read the disk on every call, and LastModifiedTime also overwrites its cached value, which
 * changes what IsModified reports.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

using Dravovex_ShellLib.Interop;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
namespace Dravovex.DataProcess {
    /// <summary>
    /// 各項目保存
    /// </summary>
    [System.Serializable()] public partial class MRUEntity : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Shared placeholder built by the private constructor, so it has an empty path and an
        /// access count of 1.
        /// </summary>
        [field: System.NonSerialized()] public static MRUEntity Empty = new MRUEntity();

        /// <summary>
        /// The folder is %AppData%\SOLVIMEX\ReelTime\UserData. Image files are named
        /// "&lt;ImageGuid&gt;.png" inside it.
        /// </summary>
        [field: System.NonSerialized()] public static string ImageFileDir = System.IO.Path.Combine( System.IO.Path.Combine( System.IO.Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ), "SOLVIMEX" ), "ReelTime" ), "UserData" );

        // 関連付け実行ファイル文字列をパースするための正規表現
        private static System.Text.RegularExpressions.Regex regex =
            new System.Text.RegularExpressions.Regex( "^\"?(?<AppPath>[^\"]+)\"?(?<Param>[^/]*)", RegexOptions.Compiled );

        public static MRUEntity CreateEntity( string path ) {
            MRUEntity ret = null;
            if( string.IsNullOrEmpty( path ) ) {
                return null;
            }

            ret = new MRUEntity();
            ret.m_StrFilePath = path;
            if( Uri.IsWellFormedUriString( path, UriKind.Absolute ) ) {
                ret.m_Type = MRUEntityType.URL_TYPE;
            }
            else
                ret.m_Type = MRUEntityType.FILE_TYPE;

            return ret;
        }

        // 同じフォルダ内で作成日時とサイズが一致するファイルを探す
        public static string GetRealFilePath( string fullPath, DateTime createTime, long filesize ) {
            // Searches only when fullPath no longer exists and its parent folder does. The first
            // file in GetFiles order whose CreationTime and Length both match exactly is returned,
            // so with two identical copies the result depends on enumeration order. In every other
            // case, including null or empty input, fullPath comes back unchanged. Example:
            // C:\a\old.txt is missing and C:\a\new.txt has the same creation time and 1024 bytes,
            // so C:\a\new.txt is returned.
            System.IO.FileInfo info = null;
            System.IO.DirectoryInfo dirInfo = null;

            if( string.IsNullOrEmpty( fullPath ) ) {
                return fullPath;
            }

            info = new System.IO.FileInfo( fullPath );
            if( !info.Exists ) {
                dirInfo = info.Directory;
                if( dirInfo != null && dirInfo.Exists ) {
                    foreach( System.IO.FileInfo candidate in dirInfo.GetFiles() ) {
                        if( candidate.CreationTime == createTime &&
                             candidate.Length == filesize ) {
                            return candidate.FullName;
                        }
                    }
                }
            }

            return fullPath;
        }


        private MRUEntity() {
            // 値の初期化
            m_isUseCachedImage = false;
            // Access count starts at 1. Both Deserialize overloads overwrite it with the stored
            // value, which is 0 when the value is missing or not an integer.
            m_AccessCount = 1;
            m_StrFilePath = string.Empty;
            m_fileLength = 0;
            m_bitmapSource = null;
            m_grayBitmapSource = null;
            m_ImageFileId = string.Empty;
            m_isUseCustomImage = false;
            m_isValidAssocApp = false;
        }
        /// <summary>
        /// Folders return the whole path. Files and URLs return the text after the last separator,
        /// so "C:\docs\a.txt" gives "a.txt". Any other type gives an empty string.
        /// </summary>
        public string FileName {
            get {
                string retStr = null;
                switch( m_Type ) {
                    case MRUEntityType.FILE_TYPE:
                        retStr = System.IO.Path.GetFileName( m_StrFilePath );
                        break;
                    case MRUEntityType.FOLDER_TYPE:
                        retStr = m_StrFilePath;
                        break;
                    case MRUEntityType.URL_TYPE:
                        retStr = System.IO.Path.GetFileName( m_StrFilePath );
                        break;
                    default:
                        retStr = string.Empty;
                        break;
                }

                return retStr;
            }
        }

        public string FullPath {
            get {
                return m_StrFilePath;
            }
            set {
                m_StrFilePath = value;
            }
        }
        /// <summary>
        /// Checked against the disk on every read. URL entries also go through File.Exists, so a
        /// URL counts as accessible only if its string also names an existing file. An entry of any
        /// type other than the three named ones counts as accessible.
        /// </summary>
        public bool IsAccessible {
            get {
                bool retVal = true;
                switch( m_Type ) {
                    case MRUEntityType.FILE_TYPE:
                    case MRUEntityType.URL_TYPE:
                        retVal = System.IO.File.Exists( FullPath );
                        break;
                    case MRUEntityType.FOLDER_TYPE:
                        retVal = System.IO.Directory.Exists( FullPath );
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Same check as IsAccessible, except that URLs are reported accessible without touching
        /// the disk.
        /// </summary>
        public bool IsReallyAccessible {
            get {
                bool retVal = true;
                switch( m_Type ) {
                    case MRUEntityType.FILE_TYPE:
                        retVal = System.IO.File.Exists( FullPath );
                        break;
                    case MRUEntityType.FOLDER_TYPE:
                        retVal = System.IO.Directory.Exists( FullPath );
                        break;
                    case MRUEntityType.URL_TYPE:
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// True unless the path's root resolves to a fixed drive. A relative path with no root, a
        /// root that DriveInfo rejects, and a drive of any other type all give true. Example:
        /// "C:\x.txt" on a fixed disk gives false, while "\\server\share\x.txt" gives true.
        /// </summary>
        public bool IsInRemoveableMedia {
            get {
                System.IO.DriveInfo dInfo = null;
                string driveStr = null;

                bool retVal = true;

                switch( m_Type ) {
                    case MRUEntityType.FILE_TYPE:
                    case MRUEntityType.FOLDER_TYPE:
                    case MRUEntityType.URL_TYPE:

                        driveStr = Path.GetPathRoot( FullPath );
                        if( !string.IsNullOrEmpty( driveStr ) ) {
                            try {
                                dInfo = new DriveInfo( driveStr );

                                if( dInfo != null &&
                                     dInfo.DriveType == DriveType.Fixed ) {
                                    retVal = false;
                                }
                            } catch { }
                        }

                        break;

                    default:
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Lower-cased extension including its dot, so "Report.PDF" gives ".pdf". Empty for
        /// folders, for other types, and for names without an extension.
        /// </summary>
        public string FileExt {
            get {
                string retVal = null;

                switch( m_Type ) {
                    case MRUEntityType.FILE_TYPE:
                    case MRUEntityType.URL_TYPE:
                        retVal = System.IO.Path.GetExtension( m_StrFilePath ).ToLower();
                        break;
                    default:
                        retVal = string.Empty;
                        break;
                }
                return retVal;
            }
        }
        public DateTime LastAccessTime {
            get {
                return m_LastAccessTime;
            }
            set {
                m_LastAccessTime = value;
            }
        }
        public int AccessCount {
            get {
                return m_AccessCount;
            }
            set {
                m_AccessCount = value;
            }
        }
        public MRUEntityType EntityType {
            get {
                return m_Type;
            }
            set {
                m_Type = value;
            }
        }
        /// <summary>
        /// Null is stored as an empty string, so Serialize and callers only need an emptiness
        /// check.
        /// </summary>
        public string ThumbnailPath {
            get {
                return m_StrThumbnailPath;
            }
            set {
                if( string.IsNullOrEmpty( value ) ) {
                    m_StrThumbnailPath = string.Empty;
                }
                else {
                    m_StrThumbnailPath = value;
                }
            }
        }
        /// <summary>
        /// Same null-to-empty rule as ThumbnailPath.
        /// </summary>
        public string IconPath {
            get {
                return m_StrIconPath;
            }
            set {
                if( string.IsNullOrEmpty( value ) ) {
                    m_StrIconPath = string.Empty;
                }
                else {
                    m_StrIconPath = value;
                }
            }
        }
        public DateTime CreateTime {
            get {
                return m_CreateTime;
            }
            set {
                m_CreateTime = value;
            }
        }
        public UInt64 FileLength {
            get {
                return m_fileLength;
            }

            set {
                m_fileLength = value;
            }
        }
        private bool m_isUseCachedImage;
        /// <summary>
        /// Calls ExtractImage on every read, passing the shared IconSize as both width and height;
        /// the getter keeps no copy of the result.
        /// </summary>
        public BitmapSource Icon {
            get {
                return ExtractImage( m_IconSize, m_IconSize );
            }
        }
        private DateTime m_CreateTime;
        private UInt64 m_fileLength;
        private DateTime m_LastAccessTime;
        private int m_AccessCount;

        private MRUEntityType m_Type;
        private string m_StrFilePath;
        private string m_StrIconPath;
        private string m_StrThumbnailPath;

        private static BitmapSource m_IconSource = null;

        private DateTime m_LastModifiedTime;

        /// <summary>
        /// Reading this has a side effect. For a non-URL path on a fixed drive whose file exists,
        /// each read replaces the cached value with the file's current last-write time. For URLs,
        /// non-fixed media and missing files it returns whatever was last set, so a value loaded
        /// from XML survives while the media is absent.
        /// </summary>
        public DateTime LastModifiedTime {
            get {
                // exe等 ネットワークドライブ 予期せぬデバイス等を考慮
                if( ( !Uri.IsWellFormedUriString( m_StrFilePath, UriKind.Absolute ) )  &&
                     !IsInRemoveableMedia &&
                    System.IO.File.Exists( m_StrFilePath ) ) {
                    m_LastModifiedTime = System.IO.File.GetLastWriteTime( m_StrFilePath );
                }

                return m_LastModifiedTime;
            }
            set {
                m_LastModifiedTime = value;
            }
        }

        /// <summary>
        /// Turning the custom image off drops only the cached grayscale image; ImageSource keeps
        /// its value.
        /// </summary>
        public bool IsUseCustomImage {
            get {
                return m_isUseCustomImage;
            }
            set {
                m_isUseCustomImage = value;
                // イメージのクリア
                if( value == false ) {
                    m_grayBitmapSource = null;
                }
            }
        }

        /// <summary>
        /// Compares the disk's last-write time with the cached field directly, not with the
        /// LastModifiedTime getter. Reading that getter, including through Serialize, copies the
        /// disk time into the field, so a file changed since load reports true only until the next
        /// such read. Inaccessible entries report false.
        /// </summary>
        public bool IsModified {
            get {
                if( IsAccessible ) {
                    DateTime tm = System.IO.File.GetLastWriteTime( m_StrFilePath );
                    int ret = DateTime.Compare( tm, m_LastModifiedTime );
                    if( ret > 0 ) {
                        return true;
                    }
                }

                return false;
            }
        }
        private bool m_isUseCustomImage;
        private string m_ImageFileId;
        private string m_strImagePath;

        /// <summary>
        /// Names the cached image file. InvalidGUID and both Deserialize overloads keep
        /// ImageFilePath in step with it, but this setter on its own does not.
        /// </summary>
        public string ImageGuid {
            get {
                return m_ImageFileId;
            }
            set {
                m_ImageFileId = value;
            }
        }

        public string ImageFilePath {
            get {
                return m_strImagePath;
            }
            set {
                m_strImagePath = value;
            }
        }

        /// <summary>
        /// Bitmaps are excluded from serialization and are not written by Serialize either, so they
        /// have to be rebuilt after loading.
        /// </summary>
        [field: System.NonSerialized()] private BitmapSource m_bitmapSource;
        public BitmapSource ImageSource {
            get {
                return m_bitmapSource;
            }
            set {
                m_bitmapSource = value;
            }
        }

        [field: System.NonSerialized()] private BitmapSource m_grayBitmapSource;
        public BitmapSource GrayScaleImageSource {
            get {
                return m_grayBitmapSource;
            }
            set {
                m_grayBitmapSource = value;
            }
        }

        public bool IsValidAssocApp {
            get {
                return m_isValidAssocApp;
            }
            set {
                m_isValidAssocApp = value;
            }
        }
        private bool m_isValidAssocApp;
        public string FileDescription {
            get {
                return m_StrFileDescription;
            }
            set {
                m_StrFileDescription = value;
            }
        }
        private string m_StrFileDescription;

        #region シリアライズ

        /// <summary>
        /// Builds a fresh entry from an existing one by sending each value through the same text
        /// round trip the XML reader uses (ToBinary, ToString, TryParse, FromBinary), so the result
        /// matches what a save and load would give. It differs from a plain copy in several ways.
        /// The type is re-derived by CreateEntity, and thumbnail and icon paths are made absolute.
        /// ImageFilePath is rebuilt from ImageFileDir and the GUID, and images are not copied. A
        /// null or empty source path returns null.
        /// </summary>
        public static MRUEntity Deserialize( MRUEntity source ) {
            MRUEntity ret = null;

            string pathStr = null;
            string guidStr = null;
            string icoPathStr = null;
            string thumbPathStr = null;
            string lastModStr = null;
            string accessCountStr = null;
            string createTimeStr = null;
            string lastAccessStr = null;
            string fileLengthStr = null;

            pathStr = source.m_StrFilePath;
            guidStr = source.ImageGuid;

            // Reads the getter, so for a reachable fixed-drive file the copy gets the current disk
            // time, and the source's cached value is updated as well.
            long lmt = source.LastModifiedTime.ToBinary();
            lastModStr = lmt.ToString();

            long lastModified = 0;
            if( !string.IsNullOrEmpty( lastModStr ) ) {
                long.TryParse( lastModStr, out lastModified );
            }
            DateTime lmTime = DateTime.FromBinary( lastModified );

            long lastAccess = source.m_LastAccessTime.ToBinary();
            lastAccessStr = lastAccess.ToString();

            long lastAc = 0;
            if( !string.IsNullOrEmpty( lastAccessStr ) ) {
                long.TryParse( lastAccessStr, out lastAc );
            }
            DateTime lAcTime = DateTime.FromBinary( lastAc );

            accessCountStr = source.m_AccessCount.ToString();

            int acc = 0;
            if( !string.IsNullOrEmpty( accessCountStr ) ) {
                int.TryParse( accessCountStr, out acc );
            }

            thumbPathStr = source.m_StrThumbnailPath;
            icoPathStr = source.m_StrIconPath;
            // 絶対パスであることを保証する
            if( !string.IsNullOrEmpty( thumbPathStr ) ) {
                try {
                    thumbPathStr = Path.GetFullPath( thumbPathStr );
                } catch { }
            }
            // 絶対パスであることを保証する
            if( !string.IsNullOrEmpty( icoPathStr ) ) {
                try {
                    icoPathStr = Path.GetFullPath( icoPathStr );
                } catch { }
            }

            long ctTime = 0;
            DateTime cTime;
            ctTime = source.m_CreateTime.ToBinary();
            createTimeStr = ctTime.ToString();
            if( !string.IsNullOrEmpty( createTimeStr ) ) {
                long.TryParse( createTimeStr, out ctTime );
            }
            cTime = DateTime.FromBinary( ctTime );

            long flLength = 0;
            // A length above long.MaxValue fails TryParse and leaves 0, which is then stored as
            // the length.
            ulong u_flLength = source.m_fileLength;
            fileLengthStr = u_flLength.ToString();
            if( !string.IsNullOrEmpty( fileLengthStr ) ) {
                long.TryParse( fileLengthStr, out flLength );
            }

            if( !string.IsNullOrEmpty( pathStr ) ) {
                ret = CreateEntity( pathStr );
                if( ret != null ) {
                    ret.AccessCount = acc;
                    ret.ThumbnailPath = thumbPathStr;
                    ret.IconPath = icoPathStr;
                    ret.LastAccessTime = lAcTime;
                    ret.m_CreateTime = cTime;
                    ret.m_fileLength = (UInt64)flLength;
                    ret.LastModifiedTime = lmTime;
                    // These two values are carried over here, but the XML form stores neither, so
                    // the XML overload cannot restore them.
                    ret.IsValidAssocApp = source.IsValidAssocApp;
                    ret.FileDescription = source.FileDescription;

                    if( !string.IsNullOrEmpty( guidStr ) ) {
                        ret.ImageGuid = guidStr;
                        ret.ImageFilePath = ImageFileDir + "\\" + guidStr + ".png";
                    }
                }
            }
            else {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Reads attributes of the element the reader is already on and does not move the reader,
        /// so the caller advances to each Entity element. Missing or malformed numbers become 0,
        /// and DateTime.FromBinary(0) is DateTime.MinValue, so absent times load as that value and
        /// a missing AccessCount gives 0. A missing or empty Path returns null.
        /// </summary>
        public static MRUEntity Deserialize( System.Xml.XmlTextReader bReader ) {
            MRUEntity ret = null;

            string pathStr = null;
            string guidStr = null;
            string icoPathStr = null;
            string thumbPathStr = null;
            string lastModStr = null;
            string accessCountStr = null;
            string createTimeStr = null;
            string lastAccessStr = null;
            string fileLengthStr = null;

            // "Path"
            pathStr = bReader.GetAttribute( "Path" );
            // 絶対パスでないならば、絶対パスと見なして例外が起きないかチェックする
            if( !string.IsNullOrEmpty( pathStr ) &&
                !System.Uri.IsWellFormedUriString( pathStr, UriKind.Absolute ) &&
                !System.IO.Path.IsPathRooted( pathStr ) ) {
                try {
                    // Resolved against the process's current directory: with current directory
                    // C:\work, "docs\a.txt" becomes C:\work\docs\a.txt. A path that GetFullPath
                    // rejects is kept as read.
                    pathStr = System.IO.Path.GetFullPath( pathStr );
                } catch { }
            }

            // "ImageGuid"
            guidStr = bReader.GetAttribute( "ImageGuid" );

            // "ModifiedTime"
            lastModStr = bReader.GetAttribute( "ModifiedTime" );

            long lastModified = 0;
            if( !string.IsNullOrEmpty( lastModStr ) ) {
                long.TryParse( lastModStr, out lastModified );
            }
            DateTime lmTime = DateTime.FromBinary( lastModified );


            // "LastAccess"
            lastAccessStr = bReader.GetAttribute( "LastAccess" );

            long lastAc = 0;
            if( !string.IsNullOrEmpty( lastAccessStr ) ) {
                long.TryParse( lastAccessStr, out lastAc );
            }
            DateTime lAcTime = DateTime.FromBinary( lastAc );

            // "AccessCount"
            accessCountStr = bReader.GetAttribute( "AccessCount" );

            int acc = 0;
            if( !string.IsNullOrEmpty( accessCountStr ) ) {
                int.TryParse( accessCountStr, out acc );
            }

            // "ThumbnailPath"
            thumbPathStr = bReader.GetAttribute( "ThumbnailPath" );
            // "IconPath"
            icoPathStr = bReader.GetAttribute( "IconPath" );
            // 絶対パスであることを保証する
            if( !string.IsNullOrEmpty( thumbPathStr ) ) {
                try {
                    thumbPathStr = Path.GetFullPath( thumbPathStr );
                } catch { }
            }
            // 絶対パスであることを保証する
            if( !string.IsNullOrEmpty( icoPathStr ) ) {
                try {
                    icoPathStr = Path.GetFullPath( icoPathStr );
                } catch { }
            }

            // "CreateTime"
            createTimeStr = bReader.GetAttribute( "CreateTime" );

            long ctTime = 0;
            if( !string.IsNullOrEmpty( createTimeStr ) ) {
                long.TryParse( createTimeStr, out ctTime );
            }
            DateTime cTime = DateTime.FromBinary( ctTime );

            // "FileLength"
            fileLengthStr = bReader.GetAttribute( "FileLength" );

            long flLength = 0;
            if( !string.IsNullOrEmpty( fileLengthStr ) ) {
                long.TryParse( fileLengthStr, out flLength );
            }

            if( !string.IsNullOrEmpty( pathStr ) ) {
                // The type is re-derived from the path, so an entry saved as FOLDER_TYPE comes
                // back as FILE_TYPE unless the caller sets EntityType again.
                ret = CreateEntity( pathStr );
                if( ret != null ) {
                    ret.AccessCount = acc;
                    ret.ThumbnailPath = thumbPathStr;
                    ret.IconPath = icoPathStr;
                    ret.LastAccessTime = lAcTime;
                    ret.m_CreateTime = cTime;
                    ret.m_fileLength = (UInt64)flLength;
                    // Goes through the setter, which stores the value as given; the disk is
                    // consulted only when the getter is later read.
                    ret.LastModifiedTime = lmTime;

                    if( !string.IsNullOrEmpty( guidStr ) ) {
                        ret.ImageGuid = guidStr;
                        // Built with a literal backslash, giving the same file name that
                        // InvalidGUID assigns.
                        ret.ImageFilePath = ImageFileDir + "\\" + guidStr + ".png";
                    }
                }
            }
            else {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Writes one Entity element with every value as an attribute. Times use DateTime.ToBinary
        /// so their kind survives the round trip through Deserialize. Thumbnail and icon paths are
        /// left out when empty; Deserialize then reads null, which the setters turn into empty
        /// strings. The type, images, description and association flag are not written.
        /// </summary>
        public void Serialize( System.Xml.XmlTextWriter bWriter ) {

            bWriter.WriteStartElement( "Entity" );

            // 属性(Attribute)
            // 名称
            bWriter.WriteAttributeString( "Path",
                                                    m_StrFilePath );
            bWriter.WriteAttributeString( "ImageGuid",
                                                    m_ImageFileId );

            // Goes through the getter, so a reachable fixed-drive file saves its current
            // last-write time, and the cached field is updated as a side effect.
            long ftime = this.LastModifiedTime.ToBinary();
            bWriter.WriteAttributeString( "ModifiedTime",
                                                    ftime.ToString() );

            // 最終アクセス日時
            long lastAcc = m_LastAccessTime.ToBinary();
            bWriter.WriteAttributeString( "LastAccess",
                                                    lastAcc.ToString() );

            // アクセス回数
            bWriter.WriteAttributeString( "AccessCount",
                                                    m_AccessCount.ToString() );

            // 作成時間
            long createTime = m_CreateTime.ToBinary();
            bWriter.WriteAttributeString( "CreateTime",
                                                    createTime.ToString() );

            // ファイルサイズ
            bWriter.WriteAttributeString( "FileLength",
                                                    m_fileLength.ToString() );

            if( !string.IsNullOrEmpty( m_StrThumbnailPath ) ) {
                bWriter.WriteAttributeString( "ThumbnailPath",
                                                        m_StrThumbnailPath );
            }
            if( !string.IsNullOrEmpty( m_StrIconPath ) ) {
                bWriter.WriteAttributeString( "IconPath",
                                                        m_StrIconPath );
            }

            bWriter.WriteEndElement();
        }
        #endregion

        #region 更新
        /// <summary>
        /// Returns false only for a file entry whose path is gone when no same-folder match is
        /// found or the search throws. URLs, folders and other types return true without any check.
        /// </summary>
        public bool Refresh() {
            // 更新処理が必要か
            bool retVal = false;

            string newPath = null;
            PropertyChangedEventArgs newEventArgs = null;

            switch( m_Type ) {
                case MRUEntityType.URL_TYPE:
                    retVal = true;
                    break;
                case MRUEntityType.FILE_TYPE:
                    // オリジナルファイルが移動された場合でもファイル名が変更されていなければ位置情報を記録する
                    if( File.Exists( m_StrFilePath ) ) {
                        retVal = true;
                        // ファイルサイズの保存
                        try {
                            // Records creation time and byte length while the file is still
                            // present, because these two values are the only key GetRealFilePath
                            // has for finding the file after a rename.
                            System.IO.FileInfo fi = new System.IO.FileInfo( FullPath );
                            CreateTime = fi.CreationTime;
                            // byte単位しか保存していない
                            FileLength = ( UInt64 )( fi.Length );
                        } catch { }
                    }
                    else {
                        // ファイルへのパスが違っている場合、新規パスを取得する
                        try {
                            // The stored unsigned byte count is cast back to the signed length
                            // that FileInfo reports, so the two compare directly.
                            newPath = GetRealFilePath( m_StrFilePath, m_CreateTime, ( Int64 )( m_fileLength ) );

                            if( ( newPath != null ) && File.Exists( newPath ) ) {
                                // The event's PropertyName carries the old path rather than a
                                // property name. It is captured before m_StrFilePath is
                                // overwritten so that it still holds the old value.
                                newEventArgs = new PropertyChangedEventArgs( m_StrFilePath );
                                m_StrFilePath = newPath;
                                // Invokes the backing field directly; handlers added through the
                                // PropertyChanged event are stored in it.
                                if( propertyChangedHandler != null ) {
                                    propertyChangedHandler( this, newEventArgs );
                                }
                                retVal = true;
                            }
                        } catch { }
                    }
                    break;

                case MRUEntityType.FOLDER_TYPE:
                default:
                    retVal = true;
                    break;
            }

            return retVal;
        }
        #endregion

        #region ファイルデータ取得系
        /// <summary>
        /// Assigns a new random GUID and points ImageFilePath at ImageFileDir\&lt;guid&gt;.png when
        /// force is true or no GUID exists yet, and returns true only in that case. With force,
        /// this method does not delete the previous image file; it is simply no longer referenced.
        /// </summary>
        public bool InvalidGUID( bool force ) {
            bool retVal = false;

            if( force ||
                 string.IsNullOrEmpty( ImageGuid ) ) {
                ImageGuid = Guid.NewGuid().ToString();
                ImageFilePath = ImageFileDir + "\\" + ImageGuid + ".png";
                retVal = true;
            }
            else {
                retVal = false;
            }

            return retVal;

        }
        #endregion
        /// <summary>
        /// Shared by every entry and passed by Icon as both width and height, so changing it
        /// affects all later Icon reads.
        /// </summary>
        [field: System.NonSerialized()] private static int m_IconSize = 800;
        public static int IconSize {
            get {
                return m_IconSize;
            }
            set {
                m_IconSize = value;
            }
        }

        [field: System.NonSerialized()] private static System.Collections.Hashtable m_FileExt2ImgSrcMap = new System.Collections.Hashtable();
        [field: System.NonSerialized()] static private unsafe IShellFolder* m_sfDesktop;
        /// <summary>
        /// Looks up the command registered for opening http links. It tries the machine's
        /// Software\Classes key, then the user's, then HKEY_CLASSES_ROOT, and stops at the first
        /// key that opens. The key's default value is returned as a raw command line that may
        /// include quotes and arguments. The result is empty when no key opens and null when the
        /// key exists without a default value.
        /// </summary>
        private string GetDefaultBrowserPath() {
            RegistryKey rk = null;
            string keyPath = null;
            string retPath = null;

            keyPath = "Software\\Classes\\http\\shell\\open\\command";
            retPath = string.Empty;  // not use null

            // HKLM
            if( rk == null ) {
                rk = Registry.LocalMachine.OpenSubKey( keyPath, false );
            }
            // HKCU
            if( rk == null ) {
                rk = Registry.CurrentUser.OpenSubKey( keyPath, false );
            }
            // HKCR
            if( rk == null ) {
                rk = Registry.ClassesRoot.OpenSubKey( "http\\shell\\open\\command", false );
            }

            if( rk != null ) {
                retPath = (string)rk.GetValue( null );
                rk.Close();
            }

            return retPath;
        }
        /// <summary>
        /// Handlers are kept in the public propertyChangedHandler field, which Refresh invokes
        /// directly.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged {
            add {
                propertyChangedHandler += value;
            }
            remove {
                propertyChangedHandler -= value;
            }
        }
        public virtual void raise_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
        }
        [field: System.NonSerialized()] public PropertyChangedEventHandler propertyChangedHandler;
    }

}
