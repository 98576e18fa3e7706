/*
 * Holds the timeline application's settings as static state: fixed layout and animation values,
 * WPF styles and brushes cached from application resources, per-user file paths, relative-time
 * labels, and the type filter list. Load fills these fields from the per-user XML settings file,
 * then overrides some of them from the local-machine registry. After that it restores the built-in
 * type filters if too few were loaded, and enlarges some sizes when VegaLayout is 1. Save writes
 * the same fields and the filter list back to the XML file in the shape Load reads. The
 * resource-backed members need a running WPF Application to return anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Security.AccessControl;
using Microsoft.Win32;
using Dravovex.Timeline.UICommon;
using System.Windows.Input;
using Dravovex.Common;

namespace Dravovex.Timeline
{
    /// <summary>
    /// Every member is static, so all callers share one copy. Load changes these values in place,
    /// and code that reads them before Load sees the initializer defaults.
    /// </summary>
    public static class Setting
    {
        // In Vega, Logo and Title are one string logo will display in left,
        // title will dictate the center of title bar.
        // In Dravovex, Logo locates the left bottom corner of title bar, and 
        // title will locate center of the mainwindow.
        public static int ReelTimeLogo = 0;
        /// <summary>
        /// Unlike the readonly values below, these font sizes are plain fields, so other code may
        /// change them at run time.
        /// </summary>
        public static double LogoFontSize = 16;
        public static double MenuButtonFontSize = 16;

        // const define
        public static readonly double  FilterListWidthRatio         = 0.6d;
        /// <summary>
        /// Together with FilterListWidthRatio (0.6), the two shares add up to 1.
        /// </summary>
        public static readonly double  TimelineMenuWidthRatio       = 0.4d;
        /// <summary>
        /// Not readonly because Load replaces it with 192 by 192 when VegaLayout is 1.
        /// </summary>
        public static          Size    TimelineItemSize             = new Size(128, 128);
        public static readonly double  TimelineItemScaleCenter      = 128;
        public static readonly double  TimelineItemGrayOutScaleRatio= 0.2;
        public static readonly double  TimelineItemMinScaleRatio    = 0.47;
        public static readonly Duration TimelineScrollDuration      = new Duration(TimeSpan.FromMilliseconds(500));
        public static readonly Duration MainWinShowHideAnimationDuration = new Duration(TimeSpan.FromSeconds(0.3));
        public static readonly TimeSpan MainWinIdleToHideTimespan   = TimeSpan.FromSeconds(5.0d);
        public static readonly Duration TimelineItemOpenAnimDuration= new Duration(TimeSpan.FromSeconds(0.2));
        public static readonly double   TimelineItemOpenAnimMinAlpha= 0.1;
        public static readonly double   TimelineItemOpenAnimMaxScale= 1.4;
        public static readonly Thickness TimelineItemMargin         = new Thickness(0, 0, 0, 0);
        public static readonly double   TimelineDescriptorMinSpace  = 65;
        public static readonly double   TimelineSlideRevertSpeed    = 3000;
        public static readonly double   TimelineSlideReductionRatio = 0.95;
        public static readonly double   TimelineSlidingStopSpeed    = 20;
        public static readonly Duration TimelineShowSpreadDuration  = new Duration(TimeSpan.FromSeconds(0.6));
        public static readonly Duration TimelineFilterSpreadDuration= new Duration(TimeSpan.FromSeconds(0.45));
        public static readonly int      ThreadSleepTimeSpan = 500;
        public static readonly bool     IsAssocAppFilters   = true;
        public static readonly int      ContextMenuIconSize = 20;
        public static readonly double   FilterListImageWidthRatio  = 0.2;
        public static readonly double   FilterListExpanderWidthRatio = 0.04;
        public static readonly double   FilterListLabelWidthRatio  = 0.8;
        /// <summary>
        /// Not readonly because Load sets it to 20 * 1.45 = 29 when VegaLayout is 1.
        /// </summary>
        public static          double   FilterImageWidthAndHeight  = 20;
        public static readonly double   FilterExpanderLabelWidth   = 100;
        /// <summary>
        /// Not readonly because Load raises it to 45 when VegaLayout is 1.
        /// </summary>
        public static          double   AppFileItemWidthAndHeight  = 32;
        public static readonly double   MaxNumberOfComboBoxItem    = 16;

        /// <summary>
        /// Holds TypeFilter objects. Save casts every entry to TypeFilter, and
        /// LoadDefaultTypeFilters and ModifyTypeFilters index into it by position. After Load it
        /// holds at least as many entries as FilterItemDataList.
        /// </summary>
        public static ArrayList g_TypeFilterList = new ArrayList();
        /// <summary>
        /// Key order and key equality come from FilterItemAppComparer, not from the keys' own
        /// comparison.
        /// </summary>
        public static SortedList g_AppFilterList = new SortedList(
            new FilterItemAppComparer());
        /// <summary>
        /// Save writes this lower-cased, and Load sets it back to empty when the attribute is
        /// missing. It is never null after Load.
        /// </summary>
        public static string m_SelAppFilterPath = string.Empty;

        /// <summary>
        /// A value type. Reading an element of FilterItemDataList gives a copy, so changing that
        /// copy, as Load does, leaves the built-in table unchanged.
        /// </summary>
        public struct TypeFilterItemData
        {
            public string m_strText;
            public string m_strTextKey;
            public string m_strFilter;
            public string m_strDefFilter;
            public bool   m_isSelected;
            /// <summary>
            /// The default filter starts equal to the given filter, and m_strText starts empty.
            /// Callers that need a different default must assign m_strDefFilter afterwards.
            /// </summary>
            public TypeFilterItemData(string strTextKey, string strFilter, bool isSelected)
            {
                m_strText   = string.Empty;
                m_strTextKey= strTextKey;
                m_strFilter = strFilter;
                m_isSelected= isSelected;
                m_strDefFilter = strFilter;
            }
        }

        public static string m_InvalidFilter = "InvalidFilterExt";
        /// <summary>
        /// Each cache starts null and is filled on the first read of its property. TryFindResource
        /// returns null for a missing key, so a missing resource is looked up again on every read.
        /// </summary>
        private static Brush      m_FilterItemLabelSelectedBrush = null;
        private static Brush      m_FilterItemExpanderSelectedBrush = null;
        private static Brush      m_FilterItemExpanderHoverBrush = null;
        private static Brush      m_FilterItemExpanderNormalBrush = null;
        private static Style      m_FilterItemLabelStyle = null;
        private static Style      m_FilterItemImageTooltipStyle = null;
        private static Style      m_FilterItemNormalStyle = null;
        private static Style      m_FilterItemHoverStyle = null;
        private static Style      m_FilterItemSelectedStyle = null;
        private static Style      m_FilterItemNormalStyleWithExpander = null;

        /// <summary>
        /// Every style and brush property below follows the same pattern: look up once, cache, and
        /// return. If Application.Current is null, the resulting exception is caught and null is
        /// returned, so callers must accept null.
        /// </summary>
        public static Style FilterItemNormalStyle
        {
            get
            {
                try
                {
                    if (m_FilterItemNormalStyle == null)
                    {
                        m_FilterItemNormalStyle = Application.Current.TryFindResource("FilterItemButtonStyle") as Style;
                    }
                    return m_FilterItemNormalStyle;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the pressed-button style key, not a hover-specific key.
        /// </summary>
        public static Style FilterItemHoverStyle
        {
            get
            {
                try
                {
                    if (m_FilterItemHoverStyle == null)
                    {
                        m_FilterItemHoverStyle = Application.Current.TryFindResource("DravovexButtonPressedStyle") as Style;
                    }
                    return m_FilterItemHoverStyle;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the same key as FilterItemNormalStyle but caches the result in its own field.
        /// </summary>
        public static Style FilterItemSelectedStyle
        {
            get
            {
                try
                {
                    if (m_FilterItemSelectedStyle == null)
                    {
                        m_FilterItemSelectedStyle = Application.Current.TryFindResource("FilterItemButtonStyle") as Style;
                    }
                    return m_FilterItemSelectedStyle;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Also resolves the same key as FilterItemNormalStyle, cached separately.
        /// </summary>
        public static Style FilterItemNormalStyleWithExpander
        {
            get
            {
                try
                {
                    if (m_FilterItemNormalStyleWithExpander == null)
                    {
                        m_FilterItemNormalStyleWithExpander = Application.Current.TryFindResource("FilterItemButtonStyle") as Style;
                    }
                    return m_FilterItemNormalStyleWithExpander;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static Brush FilterItemLabelSelectedBrush
        {
            get
            {
                try
                {
                    if (m_FilterItemLabelSelectedBrush == null)
                    {
                        m_FilterItemLabelSelectedBrush = Application.Current.TryFindResource("BrushLabelFilterItem.Selected") as Brush;
                    }
                    return m_FilterItemLabelSelectedBrush;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Label style for a filter item. It is cached like the styles above and is null when the
        /// resource is absent.
        /// </summary>
        public static Style FilterItemLabelStyle
        {
            get
            {
                try
                {
                    if (m_FilterItemLabelStyle == null)
                    {
                        m_FilterItemLabelStyle = Application.Current.TryFindResource("StyleFilterControlFilterItem.Label") as Style;
                    }
                    return m_FilterItemLabelStyle;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Tooltip style, found under the application-filter key rather than a filter-item key.
        /// </summary>
        public static Style FilterItemImageTooltipStyle
        {
            get
            {
                try
                {
                    if (m_FilterItemImageTooltipStyle == null)
                    {
                        m_FilterItemImageTooltipStyle = Application.Current.TryFindResource("ApplicationFilter.Tooltip") as Style;
                    }
                    return m_FilterItemImageTooltipStyle;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static Brush FilterItemExpanderSelectedBrush
        {
            get
            {
                try
                {
                    if (m_FilterItemExpanderSelectedBrush == null)
                    {
                        m_FilterItemExpanderSelectedBrush = Application.Current.TryFindResource("BrushExpanderFilterItem.Selected") as Brush;
                    }
                    return m_FilterItemExpanderSelectedBrush;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The normal, hover and selected expander brushes differ only in the suffix of their
        /// resource key.
        /// </summary>
        public static Brush FilterItemExpanderNormalBrush
        {
            get
            {
                try
                {
                    if (m_FilterItemExpanderNormalBrush == null)
                    {
                        m_FilterItemExpanderNormalBrush = Application.Current.TryFindResource("BrushExpanderFilterItem.Normal") as Brush;
                    }
                    return m_FilterItemExpanderNormalBrush;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        
        public static Brush FilterItemExpanderHoverBrush
        {
            get
            {
                try
                {
                    if (m_FilterItemExpanderHoverBrush == null)
                    {
                        m_FilterItemExpanderHoverBrush = Application.Current.TryFindResource("BrushExpanderFilterItem.Hover") as Brush;
                    }
                    return m_FilterItemExpanderHoverBrush;
                }
                catch (Exception)
                {
                    return null;
                }
            }    
        }

        // window layout
        public  static double MainWinTimelineCanvasLeft             = 0d;
        /// <summary>
        /// Load resets this to 1 when the stored Scale is missing or unparsable. A value of 0 is
        /// never used as a fallback.
        /// </summary>
        public  static double MainWinTimelineScale                  = 1d;
        /// <summary>
        /// A fixed height, computed on each read and never persisted.
        /// </summary>
        public  static double MainWinDefaultHeight
        {
            get { return 200d; }
        }
        /// <summary>
        /// Load only ever sets Top or Bottom. A Left or Right value written by Save comes back as
        /// Bottom.
        /// </summary>
        public  static Dock DockDir                                 = Dock.Bottom;
        /// <summary>
        /// Persisted as written. Load applies no range check against the number of screens.
        /// </summary>
        public  static int ScreenIndex                              = 0;
        public  static bool IsLockedDocking                         = false;

        // user setting
        public  static int FilterCtlSelectedFilterIndex             = 0;
        /// <summary>
        /// Load takes this from the registry Capacity value, not from the XML attribute that Save
        /// writes.
        /// </summary>
        public  static int MRUFileCollectionCapacity                = 5000;
        /// <summary>
        /// Not written by Save and not read by Load, so only its initializer or other code sets it.
        /// </summary>
        public  static int MRUAppCollectionCapacity                 = 50;
        /// <summary>
        /// Load takes this from the registry MouseWheelDelta value and clamps it to 1 through 10.
        /// </summary>
        public  static int SlidingDelta                             = 3;
        private static bool canShowDelBtn                           = false;
        /// <summary>
        /// A plain wrapper over canShowDelBtn. It is not persisted.
        /// </summary>
        public  static bool CanShowDelBtn
        {
            get { return canShowDelBtn; }
            set { canShowDelBtn = value; }
        }
        /// <summary>
        /// A 15-minute interval. Neither Save nor Load touches it.
        /// </summary>
        public static TimeSpan AutoSaveTime = TimeSpan.FromMinutes(15);

        // Registry value
        public static int VegaLayout = 0;
        public static int LaunchOperation = 0; // 0 : Hotkey, 1 : DblTap(Ctrl)
        public static int PreviewOperation = 0; // 0 : Show All, 1 : Preview
        /// <summary>
        /// Load copies the registry value without applying this range. A non-numeric value makes
        /// TryParse write 0.
        /// </summary>
        public static int DoubleTapInterval = 0; // 250~1000
        public static bool UseHomeCommand = false;
        public static bool UseRectCommand = false;
        /// <summary>
        /// A System.Drawing (GDI+) rectangle rather than a WPF Rect, defaulting to zero size at the
        /// origin.
        /// </summary>
        public static System.Drawing.Rectangle RectParam = new System.Drawing.Rectangle(0, 0, 0, 0);

        // user setting path
        public static string AppDataDir                             = Path.Combine(
                                                                      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLVIMEX");
        /// <summary>
        /// Static field initializers run in declaration order, so AppDataDir must stay above this
        /// line. If it were declared later, it would still be null here, and Path.Combine would
        /// throw during type initialization.
        /// </summary>
        public static string UserDataDir                            = Path.Combine(
                                                                      AppDataDir              , "ReelTime");
        /// <summary>
        /// Every path below is built once, when the type is first used. Changing AppDataDir later
        /// does not update them.
        /// </summary>
        public static string ImageFilesDir                          = Path.Combine(
                                                                      UserDataDir             , "UserData");
        public static string UserMRUFileDataStorePath               = Path.Combine(
                                                                      UserDataDir             , "ReelTime.MRUFileData.dat");
        public static string UserMRUAppDataStorePath                = Path.Combine(
                                                                      UserDataDir             , "ReelTime.MRUAppData.dat");
        public static string UserSettingStorePath                   = Path.Combine(
                                                                      UserDataDir             , "ReelTime.setting.xml");
        public static string UserFilterDataPath                     = Path.Combine(
                                                                      UserDataDir             , "ReelTime.filter.dat");
        public static string UserLogPath                            = Path.Combine(
                                                                      UserDataDir             , "ReelTime.Log");
        /// <summary>
        /// The backup files reuse the MRU file names inside this subfolder, so the backup and live
        /// paths differ only by directory.
        /// </summary>
        public static string BackupDir                              = Path.Combine(
                                                                      UserDataDir, "Backup");
        public static string UserBackupFileDataPath                 = Path.Combine(
                                                                      BackupDir               , "ReelTime.MRUFileData.dat");
        public static string UserBackupAppDataPath                  = Path.Combine(
                                                                      BackupDir               , "ReelTime.MRUAppData.dat");
        // installation path
        public static string DataDir                                = Path.GetDirectoryName(
                                                                      Application.ResourceAssembly.Location);
        public static string PresetDataFileName                     = "ReelTime.presetdata.xml";
        /// <summary>
        /// A composite format string for string.Format. The caller supplies both placeholders: {0}
        /// as the root folder and {1} as the folder just above home.html.
        /// </summary>
        public static string strHelpPath                            = @"{0}\TOSHIBA\ReelTime\Help\{1}\home.html";

        // registry path
        public static string strReeltimeKey                         = @"SOFTWARE\SOLVIMEX\ReelTime";
        public static string strOptionKey                           = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

        // hotkey
        public static int    Bring2FrontHotkeyID                    = 1;
        public static char   Bring2FrontHotkey                      = 'A';
        public static ModifierKeys Bring2FrontHotkeyModifier        = ModifierKeys.Windows;
        public static int    CloseHotkeyID                          = 2;
        public static char   CloseHotkey                            = 'C';
        public static ModifierKeys CloseHotkeyModifier              = ModifierKeys.Windows;

        // filter list
        // Development team decide not to merge document, text and html.
        public static TypeFilterItemData[] FilterItemDataList       = 
                                                                      new TypeFilterItemData[]
                                                                      {
                                                                          new TypeFilterItemData("strEverything"       , "", true),
                                                                          new TypeFilterItemData("strDocuments"        , ".doc;.docx;.htm;.html;.jnt;.odt;.ods;.odp;.pdf;.ppt;.pptx;.txt;.wps;.xls;.xlsx;", false),
                                                                          new TypeFilterItemData("strPhotos"           , ".bmp;.gif;.ico;.jpeg;.jpg;.png;", false),
                                                                          new TypeFilterItemData("strVideo"            , ".avi;.mp4;.mpeg;.mpg;.rm;.rmvb;.wmv;", false)
                                                                      };

        // time span
        public static TimeSpan      FileTimelength                  = new TimeSpan(365, 0, 0, 0);
        /// <summary>
        /// Starts at 365, taken from FileTimelength. Load overwrites it from TimeLength and sets 0
        /// when the attribute is missing or not a number.
        /// </summary>
        public static int           nday                            = FileTimelength.Days;
        #region Time Span
        /// <summary>
        /// Stays null until the first read of the property below, then holds the labels built at
        /// that moment.
        /// </summary>
        private static Dictionary<TimeSpan, string> timespan2TimelineDescriptionDictionaryInstance = null;
        /// <summary>
        /// Built once on first read and never rebuilt, so resource changes after that are not seen.
        /// This getter does not catch exceptions, so it needs Application.Current. A missing string
        /// resource leaves a null label.
        /// </summary>
        public static Dictionary<TimeSpan, string> Timespan2TimelineDescriptionDictionary
        {
            get
            {
                if (timespan2TimelineDescriptionDictionaryInstance == null)
                {
                    timespan2TimelineDescriptionDictionaryInstance = new Dictionary<TimeSpan, string>();
                    // Keys must be added in descending order because GetTrimmedTimespan returns the
                    // first key that is not above the span. Adding a key out of order would shadow
                    // the smaller keys after it.
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(729), Application.Current.TryFindResource("strLongAgo") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(365), Application.Current.TryFindResource("str1Year") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(180), Application.Current.TryFindResource("str6Month") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(150), Application.Current.TryFindResource("str5Month") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(120), Application.Current.TryFindResource("str4Month") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(90), Application.Current.TryFindResource("str3Month") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(60), Application.Current.TryFindResource("str2Month") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(30), Application.Current.TryFindResource("str1Month") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(21), Application.Current.TryFindResource("str3Week") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(14), Application.Current.TryFindResource("str2Week") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(7), Application.Current.TryFindResource("str1Week") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(6), Application.Current.TryFindResource("str6Day") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(5), Application.Current.TryFindResource("str5Day") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(4), Application.Current.TryFindResource("str4Day") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(3), Application.Current.TryFindResource("str3Day") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(2), Application.Current.TryFindResource("str2Day") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromDays(1), Application.Current.TryFindResource("str1Day") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromHours(18), Application.Current.TryFindResource("str18Hour") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromHours(12), Application.Current.TryFindResource("str12Hour") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromHours(6), Application.Current.TryFindResource("str6Hour") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromMinutes(60), Application.Current.TryFindResource("str1Hour") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromMinutes(45), Application.Current.TryFindResource("str45Min") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromMinutes(30), Application.Current.TryFindResource("str30Min") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromMinutes(15), Application.Current.TryFindResource("str15Min") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromMinutes(10), Application.Current.TryFindResource("str10Min") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromMinutes(5), Application.Current.TryFindResource("str5Min") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromSeconds(60), Application.Current.TryFindResource("str1Min") as string);
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromSeconds(30), Application.Current.TryFindResource("str30Sec") as string);
                    // The zero entry is the floor: any non-negative span matches at least this
                    // key.
                    timespan2TimelineDescriptionDictionaryInstance.Add(TimeSpan.FromSeconds(0), Application.Current.TryFindResource("strNow") as string);
                }
                return timespan2TimelineDescriptionDictionaryInstance;
            }
        }

        /// <summary>
        /// Relies on the dictionary yielding keys in insertion order, largest first, so the first
        /// key not above the span is the nearest lower bucket. For example, 40 days passes 729,
        /// 365, 180, 150, 120, 90 and 60, then stops at 30 days and gives the one-month label.
        /// </summary>
        public static TimeSpan GetTrimmedTimespan(TimeSpan timespan)
        {
            // The comparison includes equality, so exactly 30 days maps to 30 days. A span of 59
            // minutes 59 seconds passes 60 minutes and stops at 45 minutes.
            foreach (TimeSpan timelineTimespan in Timespan2TimelineDescriptionDictionary.Keys)
            {
                if (timelineTimespan <= timespan)
                {
                    return timelineTimespan;
                }
            }
            // Reached only for a negative span, such as a timestamp later than now; zero maps to
            // the "now" entry.
            return TimeSpan.FromDays(0);
        }

        /// <summary>
        /// Subtracts from the local DateTime.Now, so the argument should be local time. A UTC time
        /// would be shifted by the zone offset before being bucketed.
        /// </summary>
        public static string GetTrimmedTimespanString(DateTime time)
        {
            // A time in the future gives a negative span; that falls through to zero and reads as
            // "now".
            TimeSpan displayTimespan = GetTrimmedTimespan(DateTime.Now - time);
            // Cannot miss a key: GetTrimmedTimespan returns a key of this dictionary or zero, and
            // zero is itself a key. The label may still be null if its resource was missing.
            return Timespan2TimelineDescriptionDictionary[displayTimespan];
        }
        #endregion

        /// <summary>
        /// Persisted by Save and restored by Load, which sets false when the attribute is missing
        /// or invalid.
        /// </summary>
        public static bool IsCreationMode = false;

        #region Load & Save Setting
        /// <summary>
        /// Defaults to true, but Load's TryParse turns a missing or invalid attribute into false.
        /// </summary>
        public  static bool     IsCheckedOBE                        = true;
        /// <summary>
        /// Caps the number of application filters: 3 in the normal layout and 0 when VegaLayout is
        /// 1.
        /// </summary>
        public static int       MaxAppFilterCount
        {
            get
            {
                int maxCount = 3;
                if (VegaLayout == 1)
                {
                    maxCount = 0;
                }
                return maxCount;
            }
        }

        /// <summary>
        /// Not persisted by Save or Load.
        /// </summary>
        public static double SliderValue = 0;

        /// <summary>
        /// Writes a Root element holding one Setting element and then one TypeFilter element per
        /// list entry, the shape Load reads. A missing UserDataDir makes the final write throw.
        /// That error, like every other, is only logged, so callers cannot tell whether the save
        /// succeeded.
        /// </summary>
        public static void Save()
        {
            try
            {
                // Builds the whole document in memory first, so a failure while writing leaves the
                // existing file untouched.
                MemoryStream memoryStream = new MemoryStream();

                // Disposing the writer also closes the memory stream. MemoryStream.ToArray still
                // works on a closed stream, so the buffer is read after this block.
                using (XmlTextWriter writer = new XmlTextWriter(memoryStream, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    // Standalone declaration; the file refers to no DTD or external schema.
                    writer.WriteStartDocument(true);
                    // Closed by the WriteEndElement after the filter loop.
                    writer.WriteStartElement("Root");

                    // Every value goes in as an attribute of this single element, written as text.
                    writer.WriteStartElement(@"Setting");

                    writer.WriteStartAttribute(@"Capacity");
                    // Written for symmetry, but Load reads Capacity from the registry, not from
                    // this attribute.
                    writer.WriteValue(MRUFileCollectionCapacity.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"DockDirection");
                    // Enum.ToString gives a capitalized name such as "Top". Load trims and
                    // lower-cases it before matching.
                    writer.WriteValue(DockDir.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"Left");
                    // Doubles are written with the current culture. A comma decimal separator
                    // round-trips only if Load runs under the same culture.
                    writer.WriteValue(MainWinTimelineCanvasLeft.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"Scale");
                    writer.WriteValue(MainWinTimelineScale.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"SelectedFilterIndex");
                    writer.WriteValue(FilterCtlSelectedFilterIndex.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"IsLockedDocking");
                    // Boolean.ToString writes "True" or "False", and Boolean.TryParse in Load
                    // accepts either case.
                    writer.WriteValue(IsLockedDocking.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"ScreenIndex");
                    writer.WriteValue(ScreenIndex.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"IsCheckedOBE");
                    writer.WriteValue(IsCheckedOBE.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"IsCreationMode");
                    writer.WriteValue(IsCreationMode.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"TimeLength");
                    // Only whole days are kept. Load reads this into nday and leaves
                    // FileTimelength alone.
                    writer.WriteValue(FileTimelength.Days.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute(@"SelectedAppFilterPath");
                    // Lower-cased here, so any comparison against the loaded path must ignore
                    // case.
                    writer.WriteValue(m_SelAppFilterPath.ToLower());
                    writer.WriteEndAttribute();

                    // Ends Setting before the filters, so each TypeFilter is a sibling. Load's
                    // ReadToNextSibling depends on that.
                    writer.WriteEndElement();

                    // Each entry is cast to TypeFilter; any other object in the list throws and
                    // the save is abandoned and logged.
                    foreach (TypeFilter typeFilter in g_TypeFilterList)
                    {
                        writer.WriteStartElement("TypeFilter");

                        writer.WriteAttributeString("StringKey", typeFilter.FilterUINameKey);
                        writer.WriteAttributeString("Filter", typeFilter.Filters);
                        // default filter
                        writer.WriteAttributeString("DefaultFilter", typeFilter.DefaultFilters);
                        // Written in lower case; Load compares it without regard to case.
                        writer.WriteAttributeString("IsSelected", typeFilter.IsSelected ? "true" : "false");

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    // Closes any elements still open and ends the document before the writer is
                    // disposed.
                    writer.WriteEndDocument();
                }

                // Save the user setting.
                File.WriteAllBytes(UserSettingStorePath, memoryStream.ToArray());
            }
            catch (Exception e)
            {
                // Logged only; the existing file is left as it was.
                Logger.WriteException(e);
            }
        }

        /// <summary>
        /// Reads the XML file if it exists, then the registry, then restores the default filters if
        /// needed, then applies the VegaLayout sizes. The last three steps run even when the file
        /// is missing or the XML step fails.
        /// </summary>
        public static void Load()
        {
            // Load user setting.
            if (File.Exists(UserSettingStorePath))
            {
                try
                {
                    // Cleared before parsing. If the XML is malformed, the list stays partly
                    // filled, and the trimming step below replaces it with the defaults.
                    g_TypeFilterList.Clear();

                    // Opened by path, so the file stays open until this using block ends.
                    using (XmlTextReader reader = new XmlTextReader(UserSettingStorePath))
                    {
                        // A null resolver stops the reader from fetching external entities or DTDs
                        // referenced by the file.
                        reader.XmlResolver = null;
                        // Moves to the first Setting element anywhere in the document, skipping
                        // Root. The attribute reads below all apply to that element.
                        if (!reader.ReadToFollowing(@"Setting"))
                        {
                            // Handled as a malformed file: logged, and the registry tuning below
                            // still runs.
                            throw new XmlException("The settings file holds no Setting element.");
                        }
                        // Declared outside the try so the finally block can close the key.
                        RegistryKey key = null;
                        object capacityObj = null;
                        string capacity = string.Empty;
                        try
                        {
                            // Capacity comes from the machine-wide key with read-only rights,
                            // overriding the value in the per-user file.
                            key = Registry.LocalMachine.OpenSubKey(strReeltimeKey, RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);
                            if (key != null)
                            {
                                capacityObj = key.GetValue(@"Capacity");
                                // A missing Capacity value makes GetValue return null; the
                                // resulting exception is swallowed and the default of 5000 is
                                // kept.
                                capacity = capacityObj.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Runs whether or not reading the value failed, so the registry handle
                            // is released.
                            if (key != null)
                            {
                                key.Close();
                            }
                        }
                        // Stays empty when the key or value is absent, and the default or earlier
                        // capacity is then kept.
                        if (!string.IsNullOrEmpty(capacity))
                        {
                            // TryParse writes 0 into the field on failure, so a non-numeric
                            // registry value sets the capacity to zero.
                            Int32.TryParse(capacity, out MRUFileCollectionCapacity);
                        }
                        // GetAttribute returns null for a missing attribute, and null or empty
                        // leaves DockDir unchanged.
                        string dir = reader.GetAttribute(@"DockDirection");
                        if (!string.IsNullOrEmpty(dir))
                        {
                            // Any value other than "top", including "left" or "right", falls back
                            // to docking at the bottom.
                            switch (dir.Trim().ToLower())
                            {
                                case @"top":
                                    DockDir = Dock.Top;
                                    break;

                                case @"bottom":
                                default:
                                    DockDir = Dock.Bottom;
                                    break;
                            }
                        }
                        string left = reader.GetAttribute(@"Left");
                        // Every TryParse below writes the field's default (0 or false) when the
                        // attribute is missing or bad, not the field's earlier value; only Scale
                        // falls back to 1.
                        Double.TryParse(left, out MainWinTimelineCanvasLeft);
                        string scale = reader.GetAttribute(@"Scale");
                        // A missing Scale gives null, TryParse fails, and the fallback sets 1.
                        if (!Double.TryParse(scale, out MainWinTimelineScale))
                        {
                            MainWinTimelineScale = 1d;
                        }
                        string filterIndex = reader.GetAttribute("SelectedFilterIndex");
                        Int32.TryParse(filterIndex, out FilterCtlSelectedFilterIndex);
                        string isLockedDocking = reader.GetAttribute("IsLockedDocking");
                        Boolean.TryParse(isLockedDocking, out IsLockedDocking);
                        string screenIndex = reader.GetAttribute("ScreenIndex");
                        Int32.TryParse(screenIndex, out ScreenIndex);
                        string isCreationMode = reader.GetAttribute("IsCreationMode");
                        Boolean.TryParse(isCreationMode, out IsCreationMode);
                        string isCheckedOBE = reader.GetAttribute("IsCheckedOBE");
                        Boolean.TryParse(isCheckedOBE, out IsCheckedOBE);
                        string daySpan = reader.GetAttribute("TimeLength");
                        // The parsed day count goes to nday only; FileTimelength stays at 365
                        // days.
                        Int32.TryParse(daySpan, out nday);
                        // ?? keeps the field non-null, so Save's ToLower call cannot throw.
                        m_SelAppFilterPath = reader.GetAttribute("SelectedAppFilterPath") ?? string.Empty;

                        string filters = string.Empty;
                        string name;
                        string filter;

                        // add default filter 
                        string defFilter;
                        string isSelected;
                        bool isSelectedBool = false;

                        // Finds the first TypeFilter after Setting. If there is none, the list
                        // stays empty and the trimming step fills it.
                        if (reader.ReadToFollowing(@"TypeFilter"))
                        {
                            // i counts every TypeFilter element, including skipped ones, so it
                            // pairs the n-th element with the n-th built-in default.
                            int i = 0;
                            do
                            {
                                // A missing attribute gives null, which the check below treats as
                                // an incomplete entry.
                                name = reader.GetAttribute("StringKey");
                                filter = reader.GetAttribute("Filter");
                                defFilter = reader.GetAttribute("DefaultFilter");
                                isSelected = reader.GetAttribute("IsSelected");

                                // An entry missing any of the four attributes is dropped entirely
                                // but still advances i.
                                if ((name != null) && (filter != null) && (defFilter != null) && (isSelected != null))
                                {
                                    // An empty default is refilled from the built-in table by
                                    // position. "strEverything" is exempt because its own default
                                    // is empty.
                                    if (!name.Equals("strEverything") && string.IsNullOrEmpty(defFilter))
                                    {
                                        // For example, a second element named "strDocuments" with
                                        // an empty DefaultFilter takes FilterItemDataList[1]'s
                                        // default. An index past the table leaves the default
                                        // empty.
                                        if (i >= 0 && i < FilterItemDataList.Length)
                                        {
                                            defFilter = FilterItemDataList[i].m_strDefFilter;
                                        }
                                    }
                                    // Anything other than "true" in any case, including typos,
                                    // reads as not selected.
                                    isSelectedBool = isSelected.Equals("true", StringComparison.CurrentCultureIgnoreCase);

                                    // The constructor sets m_strText to empty for loaded entries
                                    // too.
                                    TypeFilterItemData typeFilterItemData = new TypeFilterItemData(name, filter, isSelectedBool);
                                    // The constructor copies the filter into the default; this
                                    // restores the separately stored default.
                                    typeFilterItemData.m_strDefFilter = defFilter;
                                    // TypeFilter receives a copy of the struct, so later changes
                                    // to the local copy do not reach it.
                                    g_TypeFilterList.Add(new TypeFilter(typeFilterItemData));
                                }
                                // Advanced after the check, so skipped elements still use up a
                                // position.
                                i++;
                            }
                            while (reader.ReadToNextSibling("TypeFilter"));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs the failure. Any filters added before it stay in the list until the
                    // trimming step checks the count.
                    Logger.WriteException(e);
                }
            }


            // Load 'key->value' from registry
            {
                // Kept outside the try so the finally block can dispose it.
                RegistryKey reelTimeKey = null;
                object tempObject;
                try
                {
                    // Opened with default read access, independently of the earlier capacity
                    // lookup.
                    reelTimeKey = Registry.LocalMachine.OpenSubKey(@"Software\SOLVIMEX\ReelTime");
                    // Differs from strReeltimeKey only in letter case, which the registry ignores,
                    // so this is the same key.
                    if (reelTimeKey != null)
                    {
                        // A missing value keeps the current step.
                        tempObject = reelTimeKey.GetValue(@"MouseWheelDelta", SlidingDelta);
                        // If the value is not a number, TryParse writes 0, and the clamp below
                        // then raises it to 1.
                        if (tempObject != null)
                        {
                            Int32.TryParse(tempObject.ToString(), out SlidingDelta);
                            // Keeps the wheel step within 1 to 10. For example, 25 becomes 10 and
                            // -3 becomes 1.
                            if (SlidingDelta < 1)
                            {
                                SlidingDelta = 1;
                            }
                            else if (SlidingDelta > 10)
                            {
                                SlidingDelta = 10;
                            }
                        }
                        // Passing the current field as the fallback means a missing value keeps
                        // the value already loaded.
                        tempObject = reelTimeKey.GetValue(@"VegaLayout", VegaLayout);
                        // A non-numeric value makes TryParse write 0, which selects the normal
                        // layout.
                        if (tempObject != null)
                        {
                            Int32.TryParse(tempObject.ToString(), out VegaLayout);
                        }
                        // Read the same way, with the current value as the fallback and 0 when the
                        // value is not a number.
                        tempObject = reelTimeKey.GetValue(@"ReelTimeLogo", ReelTimeLogo);
                        if (tempObject != null)
                        {
                            Int32.TryParse(tempObject.ToString(), out ReelTimeLogo);
                        }
                        // Per the field's comment, 0 means hotkey and 1 means double tap. No other
                        // value is rejected here.
                        tempObject = reelTimeKey.GetValue(@"LaunchOperation", LaunchOperation);
                        if (tempObject != null)
                        {
                            Int32.TryParse(tempObject.ToString(), out LaunchOperation);
                        }
                        // Per the field's comment, 0 means show all and 1 means preview. It is
                        // stored without range checking.
                        tempObject = reelTimeKey.GetValue(@"PreviewOperation", PreviewOperation);
                        if (tempObject != null)
                        {
                            Int32.TryParse(tempObject.ToString(), out PreviewOperation);
                        }
                        // Stored as read; no 250 to 1000 clamp is applied here, unlike
                        // MouseWheelDelta.
                        tempObject = reelTimeKey.GetValue(@"DoubleTapInterval", DoubleTapInterval);
                        if (tempObject != null)
                        {
                            Int32.TryParse(tempObject.ToString(), out DoubleTapInterval);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException(e);
                }
                finally
                {
                    if (reelTimeKey != null)
                    {
                        // Dispose releases the registry handle just as Close does above.
                        reelTimeKey.Dispose();
                    }
                }

                // Triming user settings to prevent some user data error by himself.
                if (g_TypeFilterList.Count < FilterItemDataList.Length)
                {
                    // When fewer entries loaded than FilterItemDataList holds, the partial list is
                    // thrown away for all built-in entries. For example, 3 valid entries against 4
                    // built-in gives the 4 defaults. A longer list is kept as is.
                    g_TypeFilterList.Clear();
                    foreach (TypeFilterItemData filterItemData in FilterItemDataList)
                    {
                        g_TypeFilterList.Add(new TypeFilter(filterItemData));
                    }
                }

                // Adjust UI element size to fulfill the Duty-cyle design

                if (VegaLayout == 1)
                {
                    // Runs after the registry read, so the registry VegaLayout decides. Each value
                    // is assigned from constants, not multiplied, so calling Load again does not
                    // enlarge them further.
                    FilterImageWidthAndHeight = 20 * 1.45;
                    AppFileItemWidthAndHeight = 45;
                    // 128 * 1.5 gives 192 by 192.
                    TimelineItemSize = new Size(128 * 1.5, 128 * 1.5);
                }
            }
        }

        /// <summary>
        /// Resets by position. Entries past the end of FilterItemDataList keep their filters.
        /// </summary>
        public static void LoadDefaultTypeFilters()
        {
            // Resets both the current and default filters of each position from the built-in
            // table, leaving names and selection flags alone.
            if (g_TypeFilterList != null)
            {
                // Stops at the shorter of the two lengths, so a list with fewer entries than the
                // table is never indexed past its end.
                for (int i = 0; i < g_TypeFilterList.Count && i < FilterItemDataList.Length; i++)
                {
                    (g_TypeFilterList[i] as TypeFilter).Filters = FilterItemDataList[i].m_strDefFilter;
                    (g_TypeFilterList[i] as TypeFilter).DefaultFilters = FilterItemDataList[i].m_strDefFilter;
                }
            }
        }

        /// <summary>
        /// Index and defaults are checked before anything changes. A call that fails any check
        /// returns without effect and without signaling the failure.
        /// </summary>
        public static void ModifyTypeFilters(int nIndex, string strNewFilters, string strDefFilters)
        {
            // Out-of-range indexes are ignored silently.
            if (nIndex < 0 || nIndex >= g_TypeFilterList.Count)
            {
                return;
            }

            // The as cast yields null for an entry that is not a TypeFilter, and the check below
            // returns in that case.
            TypeFilter oCurrentFilter = g_TypeFilterList[nIndex] as TypeFilter;
            if(oCurrentFilter == null)
            {
                return;
            }

            // Both fields change only when a default is supplied; an empty default leaves the
            // filter unchanged even if new filters are given.
            if (!string.IsNullOrEmpty(strDefFilters))
            {
                // User set default filter
                oCurrentFilter.DefaultFilters = strDefFilters;
                // Update filter Setting
                oCurrentFilter.Filters = strNewFilters;
            }


        }
        #endregion
    }
}
