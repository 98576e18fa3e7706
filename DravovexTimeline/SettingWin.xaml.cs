/*
 * Settings window for the timeline. It edits icon size, an MRU-gathering switch and three
 * extension filter lists (documents, video, photos), and keeps matching registry entries in line
 * by launching an elevated helper process. LoadData and GetFilter build the lists from
 * Setting.g_TypeFilterList and record a baseline in initializeData. Every edit handler then calls
 * GetTheSettingChanged to enable or disable Confirm against that baseline. ShowUAC scans
 * HKEY_CLASSES_ROOT keys formed from STR_WM11 plus each extension, collects failing ones in
 * changelist and shows the UAC images. SaveData sends changelist to the helper, writes the filters
 * back through Setting.ModifyTypeFilters unless the last launch failed, and refreshes the main
 * window; while BSettingWinInProcess is true, closing only hides the single shared instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using System.Reflection;
using System.Security.Principal;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using static Dravovex.Timeline.MRUDataBinder;
using  System.Runtime.Remoting;

using System.Diagnostics;
using Microsoft.Win32;
using System.Security.AccessControl;



namespace Dravovex.Timeline
{
    /// <summary>
    /// Logic of SettingWin.xaml class
    /// </summary>
    public partial class SettingWin : Window
    {

        /// <summary>
        /// Filter strings for the documents list, in the form of ".ext;" pieces from
        /// GetExtensionStringForSetting. [0] holds the checked extensions and [1] every extension.
        /// GetTheSettingChanged and SetFilterExtensionData refresh the pair, and it is left
        /// unchanged while the list is empty.
        /// </summary>
        private string[] strDocument = new string[] { string.Empty, string.Empty};


        /// <summary>
        /// Same two-element layout as strDocument, for the video list. strVideo[0] also feeds the
        /// registry check in SetFilterExtensionData.
        /// </summary>
        private string[] strVideo = new string[] { string.Empty, string.Empty };

        /// <summary>
        /// Same two-element layout as strDocument, for the photos list.
        /// </summary>
        private string[] strPhotos = new string[] { string.Empty, string.Empty };

        /// <summary>
        /// Prefix joined to a bare extension to form the HKEY_CLASSES_ROOT key names tested by
        /// GetAndJudgeRegValue. It is 16 characters long, which is why GetChangeString cuts names
        /// with Substring(16).
        /// </summary>
        public const string STR_WM11 = "WMP11.AssocFile.";
        /// <summary>
        /// Extensions whose keys CheckDefault inspects. SplitString breaks this text on dots and
        /// semicolons, so ".mpg;.avi;" yields mpg and avi.
        /// </summary>
        public const string STR_DEFAULT = ".mpg;.avi;.rmvb;.wmv;.mpeg;.rm;.mp4;.mp3;.wma;.wav;";
        #region 增加三个写注册表的变量
        /// <summary>
        /// Second argument for the helper in SetFilterExtensionData. Nothing in this class appends
        /// to it, so it ends there as "x".
        /// </summary>
        private string revertStr = string.Empty;

        /// <summary>
        /// First argument for the helper: each changelist entry preceded by a comma, for example
        /// ",mpg,avi", or "x" when changelist is empty.
        /// </summary>
        private string changeStr = string.Empty;

        /// <summary>
        /// Read by SettingWin_Closing. While true, closing only hides the window and keeps the
        /// singleton; when false, the window really closes and settingWin is reset.
        /// </summary>
        private bool bSettingWinInProcess = true;

        #region 属性和函数

        public bool BSettingWinInProcess
        {
            get
            {
                return this.bSettingWinInProcess;
            }
            set
            {
                this.bSettingWinInProcess = value;
            }

        }

        //bug981
        public bool GetTheSettingChanged()
        {

            // Refreshes the cached strings from the lists and iconSize from the radio buttons,
            // then returns true as soon as a UAC image is visible or any value differs from
            // initializeData. The refresh is a side effect: strDocument, strVideo, strPhotos and
            // iconSize keep these values for later callers. An empty list makes
            // GetExtensionStringForSetting return null, so that list's cached pair stays as it
            // was.
            if (GetExtensionStringForSetting(documentsFilterList) != null)
            {
                this.strDocument = GetExtensionStringForSetting(documentsFilterList);

            }

            if (GetExtensionStringForSetting(videoFilterList) != null)
            {
                this.strVideo = GetExtensionStringForSetting(videoFilterList);

            }

            if (GetExtensionStringForSetting(photosFilterList) != null)
            {
                this.strPhotos = GetExtensionStringForSetting(photosFilterList);

            }

            // If no radio button is checked, iconSize keeps its previous value.
            if (true == RadioButton_Large.IsChecked)
            {
                iconSize = IconSize.Large;

            }

            if (true == RadioButton_Medium.IsChecked)
            {
                iconSize = IconSize.Medium;

            }

            if (true == RadioButton_Small.IsChecked)
            {

                iconSize = IconSize.Small;

            }
            // Blocks the calling UI thread for 100 ms before the comparisons run.
            Thread.Sleep(100);

            // A visible UAC image counts as a pending change. Confirm therefore stays enabled
            // while registry keys still need the helper, even when nothing was edited.
            if ((Visibility.Visible == this.imgApplyUAC.Visibility) || (Visibility.Visible == this.imgDefaultUAC.Visibility))
            {
                return true;
            }

            // Example: the window opened with the scale at 0.75 (Medium) and the user then picked
            // Large, so this returns true.
            if (this.initializeData.iconSize_Initialize != this.iconSize)
            {
                return true;
            }

            // The MRU switch is compared with the value it had when the baseline was last
            // recorded.
            if (this.initializeData.is_Initialize_IPCChecked != CBIsEnableMRUGathering.IsChecked.Value)
            {
                return true;
            }

            // Each string is compared as one ordered text. SortFilterlist keeps each list sorted
            // by extension, so the order inside the text follows the extensions.
            if (!this.initializeData.initialize_default_strDocuments.Equals(this.strDocument[0]))
            {
                return true;
            }

            if (!this.initializeData.initialize_select_strDocuments.Equals(this.strDocument[1]))
            {
                return true;
            }

            if (!this.initializeData.initialize_default_strVideo.Equals(this.strVideo[0]))
            {
                return true;
            }

            if (!this.initializeData.initialize_select_strVideo.Equals(this.strVideo[1]))
            {
                return true;
            }

            if (!this.initializeData.initialize_default_strPhotos.Equals(this.strPhotos[0]))
            {
                return true;
            }
            if (!this.initializeData.initialize_select_strPhotos.Equals(this.strPhotos[1]))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns the single shared window and creates it on first use. On later calls the
        /// existing instance is reused and isUACSelectedYes is reset to true, so an earlier failed
        /// helper launch no longer counts. settingWin returns to null only when SettingWin_Closing
        /// lets the window really close.
        /// </summary>
        public static SettingWin GetInstance()
        {
            if (null == settingWin)
            {
                settingWin = new SettingWin();
                return SettingWin.settingWin;
            }
            else
            {
                isUACSelectedYes = true;
                return SettingWin.settingWin;
            }
        }
        #endregion
        #endregion

        #region variable

        /// <summary>
        /// Bare extension names, with the prefix cut off, whose registry keys failed the EditFlags
        /// test. GetChangeString adds to it without repeating names already present, and
        /// SetFilterExtensionData passes it to the helper. It is cleared after a save or a restore.
        /// </summary>
        private ArrayList changelist;

        /// <summary>
        /// Baseline recorded by LoadData, GetFilter and loadInitializeData. GetTheSettingChanged
        /// compares the live state against it to decide whether Confirm is enabled.
        /// </summary>
        private SettingWin_Initialize_Data initializeData;

        /// <summary>
        /// Current icon size. It starts as Small, the enum's zero value, until LoadData maps the
        /// timeline scale. GetTheSettingChanged and SaveData reread it from the radio buttons.
        /// </summary>
        private IconSize iconSize;

        /// <summary>
        /// Set each FilterList
        /// </summary>
        public static FilterList documentsFilterList;
        /// <summary>
        /// The three lists are static, so every instance shares them and they survive hiding the
        /// window. GetFilter rebuilds them, and SortFilterlist replaces each one with a sorted
        /// copy.
        /// </summary>
        public static FilterList videoFilterList;
        public static FilterList photosFilterList;

        /// <summary>
        /// string buffer of each type filter
        /// </summary>
        string strDocumentsDefault;
        /// <summary>
        /// GetFilter fills these from Setting.g_TypeFilterList. Each Default string supplies every
        /// item of its type, and each Selected string decides which items are checked in
        /// BuildFilterList.
        /// </summary>
        string strDocumentsSelected;
        string strVideoDefault;
        string strVideoSelected;
        string strPhotosDefault;
        string strPhotosSelected;

        /// <summary>
        /// index of each type filter
        /// </summary>
        int nIndexDocuments;
        /// <summary>
        /// Positions of the matching entries in Setting.g_TypeFilterList, recorded by GetFilter.
        /// SetFilterExtensionData uses them to write each list back to the same entry.
        /// </summary>
        int nIndexVideo;
        int nIndexPhotos;


        //to  judge whether UAC is selected,if new item should set "isUACSelectedYes=false"
        public static bool isUACSelectedYes = true;
        /// <summary>
        /// CheckCommit or CheckDefault sets this when any tested registry key fails the EditFlags
        /// check. It drives imgApplyUAC and the message shown by SettingWin_Loaded.
        /// </summary>
        public static bool isApplyNeedUAC = false;
        /// <summary>
        /// Only CheckDefault sets or clears this, from the keys for STR_DEFAULT. It drives
        /// imgDefaultUAC.
        /// </summary>
        public static bool isDefaultNeedUAC = false;
        #endregion

        #region constructor/destructor

        /// <summary>
        /// Localized titles looked up once from application resources when the class is first used.
        /// TryFindResource yields null for a missing key, and the cast passes that null through.
        /// </summary>
        static string strDOCUMENT_TITLE = (string)Application.Current.TryFindResource("strDocuments");
        static string strVIDEO_TITLE = (string)Application.Current.TryFindResource("strVideo");
        static string strPHOTOS_TITLE = (string)Application.Current.TryFindResource("strPhotos");

        /// <summary>
        /// SetButton_State reapplies this style to the three toggle buttons.
        /// </summary>
        static Style toggleButtonStyle = Application.Current.TryFindResource("SettingToggleButton") as Style;

        /// <summary>
        /// Static, so it carries over between instances; the constructor resets it to Documents.
        /// </summary>
        public static FilterType currentFilterType = FilterType.Documents;

        /// <summary>
        /// The single instance handed out by GetInstance.
        /// </summary>
        public static SettingWin settingWin = null;

        /// <summary>
        /// Wires the handlers and resets the UAC flags, then calls LoadData, UIShow and ShowUAC in
        /// that order. UIShow hides both UAC images, so ShowUAC must run after it to show them
        /// again for keys that still fail. The flags ShowUAC sets here are what SettingWin_Loaded
        /// reports once the window appears.
        /// </summary>
        public SettingWin()
        {
            InitializeComponent();
            // Turns off pen flick gestures for this window.
            Stylus.SetIsFlicksEnabled(this, false);

            


            #region  注册Setting Win的Event处理。

            this.Closing += new CancelEventHandler(SettingWin_Closing);
            //buttons
            DocumentsButton.Click += new RoutedEventHandler(Button_Click_Documents);
            VideoButton.Click += new RoutedEventHandler(Button_Click_Video);
            PhotosButton.Click += new RoutedEventHandler(Button_Click_Photos);
            CloseButton.Click += new RoutedEventHandler(CloseButton_Click);
            CancelButton.Click += new RoutedEventHandler(Button_Click_Cancel);
            ConfirmButton.Click += new RoutedEventHandler(Button_Click_Confirm);

            DefaultButton.Click += new RoutedEventHandler(Button_Click_Default);
            Add_ListViewItem_Button.Click += new RoutedEventHandler(Button_Click_AddListViewItem);
            Delete_ListViewItem_Button.Click += new RoutedEventHandler(Button_Click_DeleteListViewItem);

            //buttons
            Filter_ListView.MouseDoubleClick += new MouseButtonEventHandler(Filter_ListView_MouseDoubleClick);

          
            RadioButton_Small.Click += new RoutedEventHandler(this.RadioButton_Small_Click);
            RadioButton_Medium.Click += new RoutedEventHandler(this.RadioButton_Medium_Click);
            RadioButton_Large.Click += new RoutedEventHandler(this.RadioButton_Large_Click);

           
            CBIsEnableMRUGathering.Click += new System.Windows.RoutedEventHandler(this.CBIsEnableMRUGathering_Click);
            this.Loaded += new RoutedEventHandler(SettingWin_Loaded);
#endregion

            Filter_ListView.SelectedIndex = 0;
            currentFilterType = FilterType.Documents;
            // for Uac
            isUACSelectedYes = true;
            // Confirm starts disabled. UIShow and ShowUAC enable it again if they find a change or
            // a key to fix.
            ConfirmButton.IsEnabled = false;

            // whether apply setting need use UAC set false first
            isApplyNeedUAC = false;

            // whether default setting need use UAC set false first
            isDefaultNeedUAC = false;

            if (changelist == null)
            {
                this.changelist = new ArrayList();
            }

            #region 动态resize日文的三个按钮
            // For a Japanese UI culture, TBSelect is sized to the first column of the two-column
            // GridView. Other cultures keep the width set in markup.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Equals("ja-jp", StringComparison.CurrentCultureIgnoreCase))
            {

                GridView GView = Filter_ListView.View as GridView;
                if (GView != null)
                {
                    if (GView.Columns.Count == 2)
                    {
                        this.TBSelect.Width = GView.Columns[0].ActualWidth;
                    }
                }
            }

            #endregion


            RadioButton_Large.Content = Application.Current.TryFindResource("RadioButton.Large") as string;
            RadioButton_Medium.Content = Application.Current.TryFindResource("RadioButton.Medium") as string;
            RadioButton_Small.Content = Application.Current.TryFindResource("RadioButton.Small") as string;

            LoadData();
            UIShow();

            this.ShowUAC();
        }

        /// <summary>
        /// Tell the user which button needs UAC to repair the registry, and allow dragging the window
        /// </summary>
        private void SettingWin_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the message that names the button needing elevation: the Default label, the
            // Apply label, or both joined by the localized "or". The message resource is a format
            // string whose {0} receives that text. No dialog appears when neither flag is set.
            string strDefault = Application.Current.TryFindResource("strSetting.Button.Default") as string;
            string strApply = Application.Current.TryFindResource("strSetting.Button.Apply") as string;
            string strOr = Application.Current.TryFindResource("strSetting.OR") as string;
            string strBoth = strDefault + " " + strOr + " " + strApply;
            string msg = Application.Current.TryFindResource("strSetting.WrongRegText") as string;

            if (isApplyNeedUAC && isDefaultNeedUAC)
            {
                TimelinePopupWin.ShowDialog(string.Format(msg, strBoth), null, MessageBoxButton.OK, MessageBoxImage.Information, this);
            }

            if (isApplyNeedUAC && !isDefaultNeedUAC)
            {
                TimelinePopupWin.ShowDialog(string.Format(msg, strApply), null, MessageBoxButton.OK, MessageBoxImage.Information, this);
            }

            if (!isApplyNeedUAC && isDefaultNeedUAC)
            {
                TimelinePopupWin.ShowDialog(string.Format(msg, strDefault), null, MessageBoxButton.OK, MessageBoxImage.Information, this);
            }

            // Pressing the left button on GridTop drags the window. The handler is attached each
            // time Loaded fires.
            GridTop.MouseLeftButtonDown += new MouseButtonEventHandler((ss, ee) =>
            {
                DragMove();
            });
        }




        #region   UAC 保存体系

        /// <summary>
        /// Combine the registry keys that need to change into changelist
        /// </summary>
        /// <param name="wrongKeyList"></param>
        private void GetChangeString(ArrayList wrongKeyList)
        {
            // Merges the failing key names into changelist with the STR_WM11 prefix cut off,
            // skipping names already present. Example: changelist {mpg} plus wrongKeyList holding
            // the keys for mpg and avi gives {mpg, avi}. The caller's wrongKeyList is changed in
            // place: the first branch clears it, and the second removes the names already known.
            if (changelist.Count == 0)
            {
                foreach (string item in wrongKeyList)
                {
                    changelist.Add(item.Substring(16));
                }
                wrongKeyList.Clear();
            }
            else 
            {
                foreach (string strlist in changelist)
                {
                    for (int i = wrongKeyList.Count - 1; i >= 0; i--)
                    {
                        if (strlist.Equals(((string)wrongKeyList[i]).Substring(16)))
                        {
                            wrongKeyList.RemoveAt(i);
                        }
                    }
                }
            }

            // already change
            if (wrongKeyList.Count != 0)
            {
                // Whatever is left in wrongKeyList is new to changelist. After the first branch
                // the list is empty, so nothing is added here.
                foreach (string strchange in wrongKeyList)
                {
                    changelist.Add(strchange.Substring(16));
                }
            }
        }

        /// <summary>
        /// choose the keys whose EditFlags != {0,0,1,0}, they need to change
        /// </summary>
        /// <param name="arraylist"></param>
        /// <returns></returns>
        private ArrayList GetAndJudgeRegValue(ArrayList arraylist)
        {
            // Returns the names from arraylist whose HKEY_CLASSES_ROOT key exists but whose
            // EditFlags bytes are not 0, 0, 1, 0. Keys that do not exist are skipped, so they
            // never count as needing a change. Any exception discards the partial result and
            // returns null.
            ArrayList result = new ArrayList();
            


                try
                {
                    object value;

                    byte[] bytes = new byte[4];
                    RegistryKey subKey = null;


                    foreach (string subKeyName in arraylist)
                    {
                        // Opened read-only. A null result means the key does not exist, and the
                        // name is skipped.
                        subKey = Registry.ClassesRoot.OpenSubKey(subKeyName, false);

                        if (subKey != null)
                        {
                            value = subKey.GetValue("EditFlags");


                            // A value stored as anything other than a byte array also becomes null
                            // here and is treated as zeros below.
                            bytes = value as Byte[];
                            // A missing or short value reads as zeros, so the key needs the change.
                            if (null == bytes || bytes.Length < 4)
                            {
                                bytes = new byte[4];
                            }

                            // The bytes are tested one at a time against 0, 0, 1, 0. Example:
                            // EditFlags 00 00 01 00 passes all four tests, while 00 00 00 00 fails
                            // the third.
                            if ((bytes[0] != 0))
                            {
                                result.Add(subKeyName);
                            }

                            if((bytes[1] != 0))
                            {
                                result.Add(subKeyName);
                            }

                            if((bytes[2] != 0x01))
                            {
                                result.Add(subKeyName);
                            }

                            if((bytes[3] != 0))
                            {
                                result.Add(subKeyName);
                            }
                            subKey.Close();
          
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                  
                    result = null;
                }


                return result;
        }

        /// <summary>
        /// 
        /// 1.Generate STR_WM11 + the selected extensions of Documents, Video and Photos
        /// 2.call function,return Arraylist
        /// 3.call GetChangeString
        /// </summary>
        private void CheckCommit()
        {
            // Checks the keys for every extension in the three lists, checked or not, because
            // index [1] of each pair holds all items. Example: documents ".doc;" and video ".avi;"
            // give STR_WM11 plus doc and STR_WM11 plus avi. isApplyNeedUAC is set from the result,
            // and the failing names are merged into changelist.
            string[] strdocument = GetExtensionStringForSetting(documentsFilterList);
            string[] strvideo = GetExtensionStringForSetting(videoFilterList);
            string[] strphotos = GetExtensionStringForSetting(photosFilterList);

            ArrayList combinelist = new ArrayList();
            // Each piece ends with a semicolon, so plain concatenation still splits cleanly in
            // SplitString.
            string compare = strdocument[1] + strvideo[1] + strphotos[1];
            foreach (string item in SplitString(compare))
            {
                combinelist.Add(STR_WM11 + item);
            }

            if (GetAndJudgeRegValue(combinelist).Count == 0)
            {
                isApplyNeedUAC = false;
                return;
            }
            else
            {
                isApplyNeedUAC = true;

                GetChangeString(GetAndJudgeRegValue(combinelist));
            }
        }

        /// <summary>
        /// 
        /// 1.Use stype string STR_WM11 + STR_DEFAULT 
        /// 2.call function,return Arraylist
        ///  3.call GetChangeString ,if count!=0,set isDefaultNeedUAC = true;
        /// </summary>
        private void CheckDefault()
        {
            // Runs the same check over the STR_DEFAULT extensions. A failure sets both flags, so
            // the Apply image shows as well. A pass clears only isDefaultNeedUAC and leaves
            // isApplyNeedUAC as CheckCommit set it.
            ArrayList combinelist = new ArrayList();

            foreach (string item in SplitString(STR_DEFAULT))
            {
                combinelist.Add(STR_WM11 + item);
            }

            if (GetAndJudgeRegValue(combinelist).Count == 0)
            {
                isDefaultNeedUAC = false;
                return;
            }
            else
            {

                GetChangeString(GetAndJudgeRegValue(combinelist));
                isDefaultNeedUAC = true;
                isApplyNeedUAC = true;
            }
        }


        /// <summary>
        /// 
        /// apply set uac 
        /// default sent uac
        /// </summary>
        private void ShowUAC()
        {
            // CheckCommit must run before CheckDefault. CheckCommit may clear isApplyNeedUAC and
            // CheckDefault can only set it, so Apply needs elevation when either check finds a
            // failing key. Confirm is enabled whenever Apply needs elevation, but this method
            // never disables it.
            CheckCommit();
            CheckDefault();

            if (isApplyNeedUAC)
            {
               
                imgApplyUAC.Visibility = Visibility.Visible;
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                imgApplyUAC.Visibility = Visibility.Hidden;
                
            }

            if (isDefaultNeedUAC)
            {
                imgDefaultUAC.Visibility = Visibility.Visible;
                
            }
            else
            {
                imgDefaultUAC.Visibility = Visibility.Hidden;
                
            }
        }

        #region 比较setting的值。
        /// <summary>
        /// Compare two extension lists.
        /// result[0]: revert, result[1]: change, result[2]: the extensions both lists share.
        /// </summary>
        /// <param name="list0">current setting</param>
        /// <param name="list1">original setting</param>
        /// <returns></returns>
        private string[] ListDifferent(ArrayList list0, ArrayList list1)
        {
            // Splits two lists of bare extensions into three ".ext;" strings. With both lists
            // filled, result[0] gets entries found only in list0, result[1] entries found only in
            // list1, and result[2] entries in both. Example: list0 {mp3, avi} and list1 {avi, wav}
            // give ".mp3;", ".wav;" and ".avi;". The inputs are copied first, so the callers'
            // lists stay unchanged.
            string[] result = new string[3]{string.Empty,string.Empty,string.Empty};
            if ((list0.Count == 0) && (list1.Count == 0) )
            {
                return result;
            }
            // With list0 empty, every list1 entry goes to result[0].
            if ((list0.Count == 0)&&( list1.Count != 0) )
            {
                foreach (string str1 in list1)//Revert
                {

                    result[0] += "." + str1 + ";";


                    result[1] = string.Empty;
                    result[2] = string.Empty;
                }

            }
            // With list1 empty, every list0 entry goes to result[1].
            if ((list0.Count != 0) && (list1.Count == 0))
            {
                foreach (string str0 in list0)//Change
                {

                    result[0] = string.Empty;

                    result[1] += "." + str0 + ";";


                    result[2] = string.Empty;
                }

            }
            if ((list0.Count != 0) && (list1.Count != 0))
            {

                ArrayList listclone0 = new ArrayList(list0);// setting
                ArrayList listclone1 = new ArrayList(list1);
                ArrayList same = new ArrayList();
                foreach (string str in listclone0) //same
                {
                    foreach (string str1 in listclone1)
                    {
                        if (str.Equals(str1))
                        {
                            same.Add(str);
                        }
                    }
                }

                foreach (string str in listclone0)
                {

                    for (int i = 0; i < listclone1.Count; i++)
                    {
                        if (str.Equals(listclone1[i]))
                        {
                            listclone1.RemoveAt(i);

                        }
                    }
                }
                foreach (string str1 in list1)
                {
                    for (int i = 0; i < listclone0.Count; i++)
                    {
                        if (str1.Equals(listclone0[i]))
                        {

                            listclone0.RemoveAt(i);
                        }
                    }
                }

                    foreach (string str1 in listclone0)//Revert
                    {
                        result[0] += "." + str1 + ";";

                    }


                    foreach (string str0 in listclone1)//Change
                    {
                        result[1] += "." + str0 + ";";

                    }

                    foreach (string item in same)
                    {

                        result[2] += "." + item + ";";


                    }

                 
                
            }
            return result;

        }

        #endregion

        #region sort listview to a:,b:,c:
        /// <summary>
        /// Sort the filter list of the given type by extension
        /// </summary>
        private FilterList SortFilterlist(FilterList extensionlist, FilterType filtertype)
        {
            // Binds Filter_ListView to the static list for filtertype, sorts the view by Extension
            // ascending, and returns a new FilterList holding the same FilterInfo objects in view
            // order. The extensionlist argument is not read. Callers assign the result to the
            // static field, so the field holds a sorted copy while the view stays bound to the
            // earlier list object until the next call. Because the field matches the view's order,
            // a view index addresses the same item in the field.
            FilterList templist = new FilterList();
     
            switch (filtertype)
            {

                case FilterType.Documents:
                    {
                        // Clearing ItemsSource first makes the assignment take effect even when
                        // the same list object is set again.
                        this.Filter_ListView.ItemsSource = null;
                        this.Filter_ListView.ItemsSource = documentsFilterList;

                        this.Filter_ListView.Items.SortDescriptions.Add(new SortDescription("Extension", ListSortDirection.Ascending));
                        if (this.Filter_ListView.Items.Count != 0)
                        {
                            for (int i = 0; i < this.Filter_ListView.Items.Count; i++)
                            {
                                templist.Add(Filter_ListView.Items[i] as FilterInfo);


                            }

                        }

                    }
                    break;

                case FilterType.Video:
                    {
                        this.Filter_ListView.ItemsSource = null;
                        this.Filter_ListView.ItemsSource = videoFilterList;

                        this.Filter_ListView.Items.SortDescriptions.Add(new SortDescription("Extension", ListSortDirection.Ascending));
                        if (this.Filter_ListView.Items.Count != 0)
                        {
                            for (int i = 0; i < this.Filter_ListView.Items.Count; i++)
                            {
                                templist.Add(Filter_ListView.Items[i] as FilterInfo);


                            }

                        }
                    }
                    break;

                case FilterType.Photos:
                    {
                        this.Filter_ListView.ItemsSource = null;
                        this.Filter_ListView.ItemsSource = photosFilterList;

                        this.Filter_ListView.Items.SortDescriptions.Add(new SortDescription("Extension", ListSortDirection.Ascending));
                        if (this.Filter_ListView.Items.Count != 0)
                        {
                            for (int i = 0; i < this.Filter_ListView.Items.Count; i++)
                            {
                                templist.Add(Filter_ListView.Items[i] as FilterInfo);
                            }

                        }
                    }
                    break;

                // Music, the only other FilterType value, falls back to the documents list.
                default:
                    {
                        this.Filter_ListView.ItemsSource = documentsFilterList;

                        this.Filter_ListView.Items.SortDescriptions.Add(new SortDescription("Extension", ListSortDirection.Ascending));
                        for (int i = 0; i < this.Filter_ListView.Items.Count; i++)
                        {
                            templist.Add(Filter_ListView.Items[i] as FilterInfo);
                        }
                    }
                    break;
            }

            return templist;
        }
        #endregion
        #region Mouse Double Click Item To edit
        /// <summary>
        /// Mouse Double Click Item To edit an extension
        /// </summary>
        /// <param name="sender">windows sender</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Filter_ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks that land on scroll bar parts, matched by runtime type name, are
            // ignored, so only clicks on items open the editor.
            if (e.OriginalSource.GetType().Name.Equals("ScrollChrome")) return;//only check for ListView below
            if (e.OriginalSource.GetType().Name.Equals("ScrollViewer")) return;


            int selectedIndex = this.Filter_ListView.SelectedIndex;
            FilterInfo selectedFilterInfo = this.Filter_ListView.SelectedItem as FilterInfo;
            if (selectedFilterInfo == null) return;
            bool selectedIsCheck = selectedFilterInfo.IsCheck;
            string selectedExtension = selectedFilterInfo.Extension;

            // Opens the extension editor with the item's current values. A null result means no
            // edit, but the branches below still refresh the UAC state and re-sort.
            FilterInfo filterInfo = Dravovex.Timeline.UICommon.ExtensionEditWin.ShowDialog(selectedExtension, selectedIsCheck, false, selectedIndex, this);
            
            if (selectedIndex < 0) return;
            switch (currentFilterType)
            {
                case FilterType.Documents:
                    {
                        if (filterInfo != null)
                        {
                            // The selected item is the same object the static list holds, so
                            // setting its properties updates the list before it is re-sorted.
                            selectedFilterInfo.IsCheck = filterInfo.IsCheck;
                            selectedFilterInfo.Extension = filterInfo.Extension;
                        }

                        this.ShowUAC();


                        ConfirmButton.IsEnabled = true;
                        documentsFilterList = SortFilterlist(documentsFilterList, FilterType.Documents);


                    }
                    break;

                case FilterType.Photos:
                    {
                        if (filterInfo != null)
                        {
                            selectedFilterInfo.IsCheck = filterInfo.IsCheck;
                            selectedFilterInfo.Extension = filterInfo.Extension;

                        }
                        this.ShowUAC();

                        ConfirmButton.IsEnabled = true;
                        photosFilterList = SortFilterlist(photosFilterList, FilterType.Photos);
                    }
                    break;

                case FilterType.Video:
                    {
                        if (filterInfo != null)
                        {
                            selectedFilterInfo.IsCheck = filterInfo.IsCheck;
                            selectedFilterInfo.Extension = filterInfo.Extension;

                        }
                        this.ShowUAC();

                        ConfirmButton.IsEnabled = true;
                        videoFilterList = SortFilterlist(videoFilterList, FilterType.Video);
                    }
                    break;
            }

            this.Filter_ListView.SelectedIndex = selectedIndex;

            // The final Confirm state comes from GetTheSettingChanged and overrides the
            // unconditional enabling in the branches above.
            if (GetTheSettingChanged())
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }
        #endregion

        #region LoadData()
        /// <summary>
        /// Load Widgets Setting From internal storage
        /// </summary>
        public void LoadData()
        {
            // Loads the MRU switch and the icon size from stored settings into the controls and
            // the baseline, then GetFilter rebuilds the three lists. The scale maps to a size by
            // band: (0.8, 1.0] Large, (0.6, 0.8] Medium, (0, 0.6] Small; for example, 0.75 gives
            // Medium. A scale outside these bands leaves iconSize unchanged.
            CBIsEnableMRUGathering.IsChecked = DataBinder.IsEnableMRUGathering;

            this.initializeData.is_Initialize_IPCChecked = CBIsEnableMRUGathering.IsChecked.Value;

            if ((Setting.MainWinTimelineScale > 0.8) && (Setting.MainWinTimelineScale <= 1.0))
            {
                this.iconSize = IconSize.Large;
            }
            if ((Setting.MainWinTimelineScale > 0.6) && (Setting.MainWinTimelineScale <= 0.8))
            {
                this.iconSize = IconSize.Medium;
            }
            if ((Setting.MainWinTimelineScale > 0) && (Setting.MainWinTimelineScale <= 0.6))
            {
                this.iconSize = IconSize.Small;
            }
            this.initializeData.iconSize_Initialize = this.iconSize;
  

            #region Filter Setting

            // GetFilter also stores the baseline filter strings, so after this call initializeData
            // describes the loaded state.
            GetFilter();
            
            if (documentsFilterList == null)
            {
                return;
            }

            if (videoFilterList == null)
            {
                return;
            }
            if (photosFilterList == null)
            {
                return;
            }


            #endregion


        }


        /// <summary>
        /// Records the current dialog state as the baseline that GetTheSettingChanged compares
        /// against. Every list must be non-empty, because an empty one makes
        /// GetExtensionStringForSetting return null.
        /// </summary>
        private void loadInitializeData()
        {
            this.initializeData.is_Initialize_IPCChecked = this.CBIsEnableMRUGathering.IsChecked.Value;
            this.initializeData.iconSize_Initialize = this.iconSize;
            this.initializeData.initialize_default_strDocuments = this.GetExtensionStringForSetting(documentsFilterList)[0];
            this.initializeData.initialize_select_strDocuments = this.GetExtensionStringForSetting(documentsFilterList)[1];
            this.initializeData.initialize_default_strVideo = this.GetExtensionStringForSetting(videoFilterList)[0];
            this.initializeData.initialize_select_strVideo = this.GetExtensionStringForSetting(videoFilterList)[1];
            this.initializeData.initialize_default_strPhotos = this.GetExtensionStringForSetting(photosFilterList)[0];
            this.initializeData.initialize_select_strPhotos = this.GetExtensionStringForSetting(photosFilterList)[1];

        }
        /// <summary>
        /// strOriginal: .jpg;.jpeg;.gif
        /// strSelected: .jpg;.gif
        /// </summary>


        private FilterList BuildFilterList(string strOriginal, string strSelected)
        {
            // Creates one FilterInfo per extension in strOriginal, stored without its dot, and
            // checks it when the extension also appears in strSelected. Example: original
            // ".jpg;.jpeg;.gif" and selected ".jpg;.gif" give jpg checked, jpeg unchecked and gif
            // checked. An empty original yields null rather than an empty list, and an empty
            // selection yields every item unchecked.
            FilterList  result = new FilterList();


            if (string.IsNullOrEmpty(strOriginal))
            {
                return null ;
            }

            if (string.IsNullOrEmpty(strSelected))
            {
                foreach (string item in SplitString(strOriginal))
                {
                    result.Add( new FilterInfo( false, item ));
                }
            }
            else
            {
                ArrayList list0 = SplitString(strOriginal);
                ArrayList list1 = SplitString(strSelected);



                // The inner loop stops at the first match. ischecked ends true on a match and
                // false when the last comparison missed.
                bool ischecked = false;
                foreach (string item1 in list0)
                {
                    foreach (string item2 in list1)
                    {
                        if (item1.Equals(item2))
                        {
                            ischecked = true;
                            break;

                        }
                        else
                        {
                            ischecked = false;
                        }
                    }


                    result.Add(new FilterInfo( ischecked, item1 ));

                }

            }

            return result;
        }

       

        private void GetFilter()
        {
            // Finds the documents, video and photos entries in Setting.g_TypeFilterList by
            // FilterUINameKey and remembers their positions. It then builds and sorts each list
            // and stores that list's baseline strings. A null setting list returns with the static
            // lists untouched, and an empty one gives three empty lists. Entries with other keys
            // are ignored, and a later entry with the same key replaces an earlier one.
            Dravovex.Timeline.UICommon.TypeFilter tfilter = null;
           
            if (Setting.g_TypeFilterList == null)
            {
                return;
            }
           
            int count = Setting.g_TypeFilterList.Count;

            // if there is no setting to be showed .
            if (count == 0)
            {
                documentsFilterList = new FilterList();
                videoFilterList = new FilterList();
                photosFilterList = new FilterList();
                return;
            }

            for (int i = 0; i < count; i++)
            {
                tfilter = Setting.g_TypeFilterList[i] as Dravovex.Timeline.UICommon.TypeFilter;
               
                if (tfilter.FilterUINameKey.Equals("strDocuments"))
                {

                    strDocumentsDefault = tfilter.DefaultFilters;
                    strDocumentsSelected = tfilter.Filters;
                    nIndexDocuments = i;

                    #region 动态重新获取fliterlistview的值。

                    documentsFilterList = BuildFilterList(strDocumentsDefault, strDocumentsSelected);


                    // Sorting also binds Filter_ListView to this list, so the last type processed
                    // is what the view shows until UIShow rebinds it.
                    documentsFilterList = SortFilterlist(documentsFilterList, SettingWin.FilterType.Documents);
                    this.initializeData.initialize_default_strDocuments = this.GetExtensionStringForSetting(documentsFilterList)[0];
                    this.initializeData.initialize_select_strDocuments = this.GetExtensionStringForSetting(documentsFilterList)[1];
                    #endregion


                }
                else if (tfilter.FilterUINameKey.Equals("strVideo"))
                {

                    strVideoDefault = tfilter.DefaultFilters;
                    strVideoSelected = tfilter.Filters;
                    nIndexVideo = i;


                    #region 动态重新获取fliterlistview的值。

                    videoFilterList = BuildFilterList(strVideoDefault, strVideoSelected);

                    videoFilterList = SortFilterlist(videoFilterList, SettingWin.FilterType.Video);
                    this.initializeData.initialize_default_strVideo = this.GetExtensionStringForSetting(videoFilterList)[0];
                    this.initializeData.initialize_select_strVideo = this.GetExtensionStringForSetting(videoFilterList)[1];

                    #endregion


                }
                else if (tfilter.FilterUINameKey.Equals("strPhotos"))
                {

                    strPhotosDefault = tfilter.DefaultFilters;
                    strPhotosSelected = tfilter.Filters;
                    nIndexPhotos = i;

                    #region 动态重新获取fliterlistview的值。


                    photosFilterList = BuildFilterList(strPhotosDefault, strPhotosSelected);


                    photosFilterList = SortFilterlist(photosFilterList, SettingWin.FilterType.Photos);
                    this.initializeData.initialize_default_strPhotos = this.GetExtensionStringForSetting(photosFilterList)[0];
                    this.initializeData.initialize_select_strPhotos = this.GetExtensionStringForSetting(photosFilterList)[1];

                    #endregion


                }

            }
            return;
        }
        /// <summary>
        /// Splits on both dots and semicolons and keeps every non-blank piece as it stands,
        /// untrimmed. Example: ".mpg;.avi;" gives mpg and avi, while a name with an inner dot such
        /// as tar.gz gives two pieces, tar and gz.
        /// </summary>
        private ArrayList SplitString(string strDef)
        {
            ArrayList result = new ArrayList();

            //.mpg;.avi;.rmvb;.wmv;.mpeg;.rm;
            string[] exstr = strDef.Split(new char[]{'.',';'});
            foreach ( string str in exstr )
            {
                if (str.Trim() != "")
                {
                    result.Add( str );
                }

            }
            return result;
        }

        #endregion

        #region UIShow()

        /// <summary>
        /// Update the settings UI
        /// </summary>
        public void UIShow()
        {
         
            // Pushes iconSize to the radio buttons, binds the list for currentFilterType and sets
            // the toggles. The UAC images are hidden first and shown again only when the last
            // helper launch failed (isUACSelectedYes is false). Confirm is then enabled exactly
            // when GetTheSettingChanged reports a change, and a visible UAC image counts as one.
            switch (iconSize)
            {
                case IconSize.Large:
                    RadioButton_Large.IsChecked = true;
                    break;
                case IconSize.Medium:
                    RadioButton_Medium.IsChecked = true;
                    break;
                case IconSize.Small:
                    RadioButton_Small.IsChecked = true;
                    break;
                default:
                    RadioButton_Large.IsChecked = true;
                    break;
            }

            // ClearBinding drops any ItemsSource binding from the markup before a list is assigned
            // directly.
            BindingOperations.ClearBinding(Filter_ListView, ItemsControl.ItemsSourceProperty);
            switch (currentFilterType)
            {
                case FilterType.Documents:
                    Filter_ListView.ItemsSource = documentsFilterList;
                    break;
                case FilterType.Video:
                    Filter_ListView.ItemsSource = videoFilterList;

                    break;

                case FilterType.Photos:
                    Filter_ListView.ItemsSource = photosFilterList;
                    break;
            }
            SetButton_State();



            this.imgApplyUAC.Visibility = Visibility.Hidden;
            this.imgDefaultUAC.Visibility = Visibility.Hidden;

            // bug 975

            if (!isUACSelectedYes)
            {
                this.imgApplyUAC.Visibility = Visibility.Visible;
                this.imgDefaultUAC.Visibility = Visibility.Visible;
                //bug981
                if (GetTheSettingChanged())
                {
                    ConfirmButton.IsEnabled = true;
                }
                else
                {
                    ConfirmButton.IsEnabled = false;
                }
            }
            else
            {

                this.imgApplyUAC.Visibility = Visibility.Hidden;
                this.imgDefaultUAC.Visibility = Visibility.Hidden;
            }

            if (GetTheSettingChanged()) //bug 1107
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Check the toggle button of the current filter type
        /// </summary>
        private void SetButton_State()
        {
            // Checks exactly one of the three toggles for currentFilterType. For Music it returns
            // before restyling anything.
            switch (currentFilterType)
            {
                case FilterType.Documents:
                    DocumentsButton.IsChecked = true;
                    VideoButton.IsChecked = false;
                    PhotosButton.IsChecked = false;
                    break;
                case FilterType.Video:
                    DocumentsButton.IsChecked = false;
                    VideoButton.IsChecked = true;
                    PhotosButton.IsChecked = false;
                    break;
                case FilterType.Photos:
                    DocumentsButton.IsChecked = false;
                    VideoButton.IsChecked = false;
                    PhotosButton.IsChecked = true;
                    break;
                default:
                    return;
            }

            // The style is reassigned every time the toggle state is set.
            DocumentsButton.Style = toggleButtonStyle;
            VideoButton.Style = toggleButtonStyle;
            PhotosButton.Style = toggleButtonStyle;
        }


        #endregion

        #endregion

        #endregion

        #region UI Setting
        /// <summary>
        /// The MRU check box and the three radio buttons only re-evaluate Confirm. Their values are
        /// read later by GetTheSettingChanged and SaveData.
        /// </summary>
        private void CBIsEnableMRUGathering_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GetTheSettingChanged())
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }
        private void RadioButton_Large_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GetTheSettingChanged())
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }
        private void RadioButton_Medium_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GetTheSettingChanged())
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }


        private void RadioButton_Small_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GetTheSettingChanged())
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }

        
        protected override void OnKeyUp(KeyEventArgs e)
        {
            //bug828. do not change anything for the setting win when press the "F1" key ;
        }
        #endregion

        #region Buttons

        #region Bug 966.  GetData from buffer butshow the db data.
        /// <summary>
        /// Switching type re-sorts and rebinds the list, then selects and scrolls to the first
        /// item. SelectedItems[0] needs at least one item, which the delete handler keeps by
        /// refusing to remove the last one. Clicking the already active button only calls
        /// SetButton_State, which re-checks the toggle the click just unchecked.
        /// </summary>
        private void Button_Click_Documents(object sender, RoutedEventArgs e)
        {
            if (currentFilterType != FilterType.Documents)
            {

                currentFilterType = FilterType.Documents;
                SetButton_State();

#region 动态重新获取fliterlistview的值。


                documentsFilterList = SortFilterlist(documentsFilterList, SettingWin.FilterType.Documents);




#endregion




                Filter_ListView.ItemsSource = null;
                Filter_ListView.UpdateLayout();

                Filter_ListView.ItemsSource = documentsFilterList;
                
                this.Filter_ListView.SelectedIndex = 0;
                Filter_ListView.ScrollIntoView(Filter_ListView.SelectedItems[0]);


            }
            else
            {
                SetButton_State();
            }
        }
        /// <summary>
        /// Same steps as Button_Click_Documents, for the video list.
        /// </summary>
        private void Button_Click_Video(object sender, RoutedEventArgs e)
        {
            if (currentFilterType != FilterType.Video)
            {

                currentFilterType = FilterType.Video;
                SetButton_State();

                videoFilterList = SortFilterlist(videoFilterList, SettingWin.FilterType.Video);
                Filter_ListView.ItemsSource = null;
                Filter_ListView.UpdateLayout();
                Filter_ListView.ItemsSource = videoFilterList;
                this.Filter_ListView.SelectedIndex = 0;
                Filter_ListView.ScrollIntoView(Filter_ListView.SelectedItems[0]);
            }
            else
            {
                SetButton_State();
            }
        }


        /// <summary>
        /// Same steps as Button_Click_Documents, for the photos list.
        /// </summary>
        private void Button_Click_Photos(object sender, RoutedEventArgs e)
        {
            if (currentFilterType != FilterType.Photos)
            {

                currentFilterType = FilterType.Photos;
                SetButton_State();

                photosFilterList = SortFilterlist(photosFilterList, SettingWin.FilterType.Photos);
                Filter_ListView.ItemsSource = null;
                Filter_ListView.UpdateLayout();
                Filter_ListView.ItemsSource = photosFilterList;
                this.Filter_ListView.SelectedIndex = 0;
                Filter_ListView.ScrollIntoView(Filter_ListView.SelectedItems[0]);
            }
            else
            {
                SetButton_State();
            }
        }
        #endregion
        #region Bug 1062 whent wheather set or don't set,need to click button to confirm
        /// <summary>
        /// Restore the default settings after the user confirms
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Default(object sender, RoutedEventArgs e)
        {
            // After a Yes, restores defaults in this order: icon scale to 1.0, the registry keys
            // for STR_DEFAULT through the helper, then the default type filters. LoadData and
            // UIShow then reread everything so the controls show the defaults. After that the main
            // window is refreshed, the MRU switch is forced on and Confirm is disabled.
            string msg = Application.Current.TryFindResource("strConfirmWin.TextBlock") as string;
            if (MessageBoxResult.Yes == TimelinePopupWin.ShowDialog(msg, null, MessageBoxButton.YesNo, MessageBoxImage.Question, this))
            {
                // default
                SetIconSize(IconSize.Large);
                // 模式还原原註冊值
                RestoreDefaultRegistry();
                // Reloading the default type filters before LoadData lets GetFilter build the
                // lists and baseline strings from them.
                Setting.LoadDefaultTypeFilters();
                LoadData();
                UIShow();


                TimelineMainWin win = Application.Current.MainWindow as TimelineMainWin;
                if (win != null)
                {
                    win.MenuCtl.filterCtl.UpdateTimelineLayout();
                    win.LoadFromInternalSetting();
                }

                // bug 975.

                if (!isUACSelectedYes)
                {
                    // A failed launch leaves isUACSelectedYes false, so ShowUAC rescans and shows
                    // which keys still fail. Otherwise the images are hidden and changelist is
                    // emptied.
                    this.ShowUAC();
                }
                else
                {
                    this.imgApplyUAC.Visibility = Visibility.Hidden;
                    this.imgDefaultUAC.Visibility = Visibility.Hidden;
                    this.changelist.Clear();
                }


                // Set after LoadData, which copied the old switch state. The new value enters the
                // baseline through loadInitializeData below.
                CBIsEnableMRUGathering.IsChecked = true;
                DataBinder.IsEnableMRUGathering = true;

                if (GetTheSettingChanged())
                {
                    ConfirmButton.IsEnabled = false;
                }
                else
                {
                    ConfirmButton.IsEnabled = false;
                }

                // The restored state becomes the new baseline; after No, pending edits stay.
                loadInitializeData();
            }

        }
        #endregion


        #region 模式还原值
        private void RestoreDefaultRegistry()
        {
            #region



            // Rebuilds changelist from the STR_DEFAULT check alone. When no key fails, nothing
            // runs and isUACSelectedYes is left as it was. Otherwise the helper runs with its
            // fixed extension list. A failed launch sets isUACSelectedYes to false and keeps
            // changelist; a successful launch clears changelist and sets the flag to true.
            changelist.Clear();
            this.CheckDefault();
            if (this.changelist.Count == 0)
            {
                return;
            }
            else
            {

                // Inside DefaultRegisterByUAC, String.Empty becomes the argument "x".
                if (DefaultRegisterByUAC(String.Empty))
                {
                    //bug 1052 
                }
                else
                {
                    isUACSelectedYes = false;
                    return;
                }


                changelist.Clear();
                isUACSelectedYes = true;
                return;
            }

            #endregion
        }
        #endregion

        private void Button_Click_Confirm(object sender, RoutedEventArgs e)
        {
            
            // Saves first and then recomputes the UAC state. If the last launch failed, changelist
            // is kept and Confirm follows GetTheSettingChanged; otherwise changelist is emptied
            // and both images are hidden.
            SaveData();


            this.ConfirmButton.IsEnabled = false;


            // bug 985
            SettingWin.isApplyNeedUAC = false;
            if (!isUACSelectedYes)
            {
                this.ShowUAC();

                //bug 982.
                if (GetTheSettingChanged())
                {
                    ConfirmButton.IsEnabled = true;
                }
                else
                {
                    ConfirmButton.IsEnabled = false;
                }
            }
            else
            {
                this.imgApplyUAC.Visibility = Visibility.Hidden;
                this.imgDefaultUAC.Visibility = Visibility.Hidden;
                this.changelist.Clear();
            }

            // This second scan and the explicit settings below leave both images matching the
            // latest registry state, whichever branch ran above.
            this.ShowUAC();

            if (isDefaultNeedUAC)
            {
                this.imgDefaultUAC.Visibility = Visibility.Visible;
            }
            else
            {
                this.imgDefaultUAC.Visibility = Visibility.Hidden;
            }
            if (isApplyNeedUAC)
            {
                this.imgApplyUAC.Visibility = Visibility.Visible;
            }
            else
            {
                this.imgApplyUAC.Visibility = Visibility.Hidden;
            }

            // The saved state becomes the baseline, so later edits are compared against it.
            loadInitializeData();
        }

        /// <summary>
        /// Close Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // A disabled Confirm means nothing is pending, so the window just hides. With pending
            // changes the user is asked: Yes saves and hides, No hides without saving, and any
            // other dialog result leaves the window open. When GetTheSettingChanged finds no
            // change, the window simply hides.
            string msg = Application.Current.TryFindResource("strSetting.TipText.Close") as string;

            if (!this.ConfirmButton.IsEnabled)
            {
                this.Hide();
                return;
            }
            else if (GetTheSettingChanged())
            {
                MessageBoxResult confirm = TimelinePopupWin.ShowDialog(msg, null, MessageBoxButton.YesNo, MessageBoxImage.Question, this);
                switch (confirm)
                {
                    case MessageBoxResult.Yes:
                        {
                            SaveData();
                            ConfirmButton.IsEnabled = false;
                            this.Hide();
                        }
                        break;
                    case MessageBoxResult.No:
                        {

                            this.ConfirmButton.IsEnabled = false;
                            this.Hide();
                            break;
                        }
                }

            }
            else
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Set the timeline scale from the icon size
        /// </summary>
        /// <param name="iconsize"></param>
        private void SetIconSize(IconSize iconsize)
        {
            // Each scale sits inside the band that LoadData maps back to the same size: 1.0 in
            // (0.8, 1.0], 0.75 in (0.6, 0.8], and 0.5 in (0, 0.6].
            switch (iconsize)
            {
                case IconSize.Large:
                    {
                        Setting.MainWinTimelineScale = 1.0;
                    }
                    break;
                case IconSize.Medium:
                    {
                        Setting.MainWinTimelineScale = 0.75;
                    }
                    break;
                case IconSize.Small:
                    {
                        Setting.MainWinTimelineScale = 0.5;
                    }
                    break;
            }
        }

     

        #region 为了写注册表，在保存setting的时候，必须根据情况添加，并对ExtensionPriotityScore进行排序
        /// <summary>
        /// 为了写注册表特殊处理
        /// </summary>
        private void SetFilterExtensionData()
        {

            // Refreshes the three string pairs, launches the helper when registry keys need a
            // change, and writes the filters to Setting only when isUACSelectedYes is true.
            // changelist is cleared at the end, so a later save starts from a new scan.
            if (GetExtensionStringForSetting(documentsFilterList) != null)
            {
                this.strDocument = GetExtensionStringForSetting(documentsFilterList);

            }

            if (GetExtensionStringForSetting(videoFilterList) != null)
            {
                this.strVideo = GetExtensionStringForSetting(videoFilterList);

            }

            if (GetExtensionStringForSetting(photosFilterList) != null)
            {
                this.strPhotos = GetExtensionStringForSetting(photosFilterList);

            }
            revertStr = string.Empty;
            changeStr = string.Empty;

            #region 一举搞定Video格式的写注册表
            // carry turns the checked video extensions into a comma list: ".mpg;.avi;" becomes
            // ".mpg,.avi,".
            string carry = this.strVideo[0].Replace(';', ',');
            changeStr=string.Empty;
            revertStr=string.Empty;
            if (this.changelist.Count != 0)
            {
                foreach (string str in this.changelist)
                {
                    // Each name gets a leading comma; for example, changelist {mpg, avi} gives
                    // ",mpg,avi".
                    changeStr = changeStr + ","+str;
                }
            }

            if (changeStr.Length == 0)
            {
                changeStr = "x";
            }
            if (revertStr.Length == 0)
            {
                revertStr = "x";
            }

            // The helper runs only when at least one argument is not "x". Since revertStr stays
            // "x" here, that means changelist had entries.
            if ((changeStr != "x") || (revertStr != "x"))
            {
                // isUACSelectedYes records whether the launch succeeded. False blocks the Setting
                // write below and makes UIShow and Confirm show the UAC images.
                if (!ChangeRevertRegisterByUAC(changeStr, revertStr))
                {
                    isUACSelectedYes = false;
                }
                else
                {
                    isUACSelectedYes = true;
                }

            }

            // nothing to change, but the video extensions in the registry are not set correctly
            if ((changeStr.Length == 1) && (revertStr.Length == 1) && (changeStr == "x") && (revertStr == "x") && ( !CheckAllWMPEditFlags(this.strVideo[0]))  )
            {
                // With no collected changes, the checked video extensions are still verified
                // through their file-type keys. If any fails, the helper gets the carry list with
                // "x" as its second argument.
                if (!ChangeRevertRegisterByUAC(carry, "x"))
                {
                    isUACSelectedYes = false;
                }
                else
                {
                    isUACSelectedYes = true;
                }

            }
            #endregion

            // When the last launch failed, the filters are not written. A save that launched
            // nothing keeps the previous flag value.
            if (isUACSelectedYes)
            {
                Setting.ModifyTypeFilters(nIndexDocuments, strDocument[0], strDocument[1]);
                Setting.ModifyTypeFilters(nIndexVideo, strVideo[0], strVideo[1]);
                Setting.ModifyTypeFilters(nIndexPhotos, strPhotos[0], strPhotos[1]);
            }
            this.changelist.Clear();
        }
        #endregion

        /// <summary>
        /// 处理Documents、Video、Photos的INI保存
        /// </summary>
        private string[] GetExtensionStringForSetting(FilterList filterList)
        {

            // Returns a pair of ".ext;" strings in list order: [0] lists only the checked items
            // and [1] every item. An empty list gives null. Example: jpg checked and gif unchecked
            // give [0] ".jpg;" and [1] ".jpg;.gif;".
            int countitem = filterList.Count;
            if (countitem == 0)
            {
                return null ;
            }

            #region variable
            int index = -2;
            string[] result = new string[] { string.Empty, string.Empty };
            string str0 = string.Empty;
            string expression = string.Empty;
            #endregion

            foreach (FilterInfo item0 in filterList)
            {
                #region //处理Default for default，dialog for string for filter obj

                if (item0.IsCheck)//处理Default
                {
                    str0 = item0.Extension;
                    index = str0.LastIndexOf('.');
                    
                    // Example: "tar.gz" has its last dot at 3 and is kept whole. ".png" has it at
                    // 0 and becomes "png". "jpg" has none (-1) and is kept as it is.
                    if (0 < index )
                    {
                        expression = str0;
                    }
                    else
                    {
                        expression = str0.Substring(index + 1);
                        if (String.IsNullOrEmpty(expression))
                        {

                            expression = str0.Substring(0, index);
                        }
                    }
                    result[0] = result[0] + "." + expression + ";";
                }
                result[1] = result[1] + "." + item0.Extension + ";";
                #endregion
            }
            return result;
        }

        /// <summary>
        /// Save the settings
        /// </summary>
        /// <returns></returns>
        private bool SaveData()
        {

            #region save IconSize
            // Commits in this order: icon scale, then filters and registry through
            // SetFilterExtensionData, then the MRU switch, then a refresh of the main window so it
            // picks up the new settings. It always returns true.
            if (true == RadioButton_Large.IsChecked)
            {
                iconSize = IconSize.Large;
            }
            else if (true == RadioButton_Medium.IsChecked)
            {
                iconSize = IconSize.Medium;
            }
            else
            {
                // When neither Large nor Medium is checked, the size counts as Small.
                iconSize = IconSize.Small;
            }
            SetIconSize(iconSize);
            #endregion

            #region save Filters

            SetFilterExtensionData();

            #endregion

            #region Bug 937
            if (true == CBIsEnableMRUGathering.IsChecked)
            {
                DataBinder.IsEnableMRUGathering = true;
            }
            else
            {
                DataBinder.IsEnableMRUGathering = false;
            }
            #endregion


            TimelineMainWin win = Application.Current.MainWindow as TimelineMainWin;
            if (win != null)
            {
                win.MenuCtl.filterCtl.UpdateTimelineLayout();
                win.LoadFromInternalSetting();
            }

            return true;
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // don't save the setting
            Hide();
        }
        #endregion


 
        #region ListView Button

        /// <summary>
        /// Add item Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_AddListViewItem(object sender, RoutedEventArgs e)
        {
            #region Full lenght = 100
            // Adding is refused once the current list holds exactly 100 entries.
            string tempdescription = Application.Current.TryFindResource("strSetting.Full") as string;
            switch (currentFilterType)
            {
                case FilterType.Documents:
                    if (documentsFilterList.Count == 100)
                    {
                       
                        TimelinePopupWin.ShowDialog(tempdescription, null, MessageBoxButton.OK, MessageBoxImage.Warning, this);
                        return;
                    }
                    break;
                case FilterType.Video:
                    if (videoFilterList.Count == 100)
                    {
                        
                        TimelinePopupWin.ShowDialog(tempdescription, null, MessageBoxButton.OK, MessageBoxImage.Warning, this);
                        return;
                    }
                    break;
                case FilterType.Photos:
                    if (photosFilterList.Count == 100)
                    {
                      
                        TimelinePopupWin.ShowDialog( tempdescription, null, MessageBoxButton.OK, MessageBoxImage.Warning, this);
                        return ;
                    }
                    break;
            } 
            #endregion


            #region add box

            FilterInfo filterInfo = null;
            switch (currentFilterType)
            {
                case FilterType.Documents:
                    {
                        // The editor opens with an empty extension, checked, at index -1, with the
                        // third argument true where the double-click editor passes false. A null
                        // result adds nothing, but the list is still re-sorted.
                        filterInfo = Dravovex.Timeline.UICommon.ExtensionEditWin.ShowDialog("", true, true, -1, this);


                        if (filterInfo != null)
                        {
                            // The new item is inserted at the front, then SortFilterlist moves it
                            // to its sorted place.
                            documentsFilterList.Insert(0, filterInfo);
                        }

                        documentsFilterList = SortFilterlist(documentsFilterList, SettingWin.FilterType.Documents);
                        break;
                    }
                case FilterType.Video:
                    {
                        filterInfo = Dravovex.Timeline.UICommon.ExtensionEditWin.ShowDialog("", true, true, -1, this);


                        if (filterInfo != null)
                        {
                            videoFilterList.Insert(0, filterInfo);
                        }

                        videoFilterList = SortFilterlist(videoFilterList, SettingWin.FilterType.Video);
                        break;
                    }
                case FilterType.Photos:
                    {
                        filterInfo = Dravovex.Timeline.UICommon.ExtensionEditWin.ShowDialog("", true, true, -1, this);


                        if (filterInfo != null)
                        {
                            photosFilterList.Insert(0, filterInfo);
                        }

                        photosFilterList = SortFilterlist(photosFilterList, SettingWin.FilterType.Photos);
                        break;
                    }
            }

            //bug981
            if (GetTheSettingChanged())
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
            // ShowUAC runs after the Confirm check, so keys failing after this edit show in the
            // images and may enable Confirm.
            this.Filter_ListView.SelectedIndex = 0;
            ShowUAC();


            #endregion
        }

        /// <summary>
        /// Delete the selected items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_DeleteListViewItem(object sender, RoutedEventArgs e)
        {
            // Refuses to delete when the view holds one item or when every item is selected, so
            // each list keeps at least one entry. The user then confirms, with the selected count
            // filled into the message.
            string tempdescription = Application.Current.TryFindResource("strSetting.Atleast") as string;

            int all_item_Count = Filter_ListView.Items.Count;
            if (all_item_Count == 1)
            {



                TimelinePopupWin.ShowDialog(tempdescription, null, MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, this);
                       
                return;
            }


            int SelectedIndex = Filter_ListView.SelectedIndex;
            if (SelectedIndex < 0)
            {
                return;
            }

            
            int SelectedCount = Filter_ListView.SelectedItems.Count;

            if ( SelectedCount == Filter_ListView.Items.Count )
            {
              
                TimelinePopupWin.ShowDialog(tempdescription, null, MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, this);
               

                return ;
            }
            // IF current selected = 0
            if (SelectedCount == 0)
            {
                return;
            }

            string deleteMsg = Application.Current.TryFindResource("strDeleteSelected_Para_FileExtention") as string;

            // The format call is skipped when the resource is missing.
            if (deleteMsg != null)
            {
                deleteMsg = string.Format(deleteMsg, SelectedCount);
            }



            if (MessageBoxResult.Yes == TimelinePopupWin.ShowDialog(deleteMsg, null, MessageBoxButton.YesNo, MessageBoxImage.Question, this))
            {
                switch (currentFilterType)
                {
                    case FilterType.Documents:
                        #region Documents Field
                        // Only 1
                        if (1 == SelectedCount)
                        {
                            // RemoveAt with the view's index works because SortFilterlist left the
                            // static list in the view's sorted order.
                            documentsFilterList.RemoveAt(SelectedIndex);

                        }
                        // One more 
                        if (1 < SelectedCount)
                        {
                            // Several items are removed by reference while walking SelectedItems
                            // backwards, so their indexes never need to stay valid.
                            IList DeleteList = this.Filter_ListView.SelectedItems;
                            for (int i = SelectedCount - 1; i >= 0; i--)
                            {
                                FilterInfo temp = DeleteList[i] as FilterInfo;
                                documentsFilterList.Remove(temp);
                            }
                        }

                        documentsFilterList = SortFilterlist(documentsFilterList, SettingWin.FilterType.Documents);
                        #endregion
                        break;
                    case FilterType.Video:
                        #region Video Field

                        // Only 1
                        if (1 == SelectedCount)
                        {
                            videoFilterList.RemoveAt(SelectedIndex);
                        }

                        // One more 
                        if (1 < SelectedCount)
                        {
                            IList DeleteList = this.Filter_ListView.SelectedItems;
                            for (int i = SelectedCount - 1; i >= 0; i--)
                            {
                                FilterInfo temp = DeleteList[i] as FilterInfo;
                                videoFilterList.Remove(temp);
                            }
                        }

                        videoFilterList = SortFilterlist(videoFilterList, SettingWin.FilterType.Video);
                        #endregion
                        break;
                    case FilterType.Photos:
                        #region Photos Field

                        // Only 1
                        if (1 == SelectedCount)
                        {
                            photosFilterList.RemoveAt(SelectedIndex);
                        }

                        // One more 
                        if (1 < SelectedCount)
                        {
                            IList DeleteList = this.Filter_ListView.SelectedItems;
                            for (int i = SelectedCount - 1; i >= 0; i--)
                            {
                                FilterInfo temp = DeleteList[i] as FilterInfo;
                                photosFilterList.Remove(temp);
                            }
                        }

                        photosFilterList = SortFilterlist(photosFilterList, SettingWin.FilterType.Photos);
                        #endregion
                        break;
                }
                // After removal, the first item is selected and the registry scan and Confirm
                // state are refreshed.
                Filter_ListView.UpdateLayout();
                this.Filter_ListView.SelectedIndex = 0;
                ShowUAC();

                //bug981
                if (GetTheSettingChanged())
                {
                    ConfirmButton.IsEnabled = true;
                }
                else
                {
                    ConfirmButton.IsEnabled = false;
                }

            }
            Filter_ListView.UpdateLayout();
        }

 
        #endregion

        /// <summary>
        /// Small is the zero value, so an unset iconSize reads as Small.
        /// </summary>
        private enum IconSize
        {
            Small,
            Medium,
            Large
        }

        /// <summary>
        /// Enum representing the different filter types
        /// </summary>
        public enum FilterType
        {
            Documents = 0,
            Video,
            /// <summary>
            /// Music (2) has no list of its own: SortFilterlist binds the documents list for it and
            /// SetButton_State ignores it. Photos is 3.
            /// </summary>
            Music,
            Photos,
        }

        /// <summary>
        /// The settings as they were when the window was loaded or last saved
        /// </summary>
        private struct SettingWin_Initialize_Data
        {
            /// <summary>
            /// Filled by LoadData and GetFilter, then again by loadInitializeData after Confirm or
            /// Default. GetTheSettingChanged compares each field with the live value. The select
            /// strings hold all of a list's extensions and the default strings the checked ones,
            /// following [1] and [0] of GetExtensionStringForSetting.
            /// </summary>
            public bool is_Initialize_IPCChecked;
            public IconSize iconSize_Initialize;
            public string initialize_select_strDocuments;
            public string initialize_select_strVideo;
            public string initialize_select_strPhotos;
            public string initialize_default_strDocuments;
            public string initialize_default_strVideo;
            public string initialize_default_strPhotos;
        }
        #region Helper Methods

        #region  window Close
        private delegate void SetListViewEditBox2EditDelegate(Object listView);//for listView

        /// <summary>
        /// Recursively search parents until it finds one of the same type as startObject
        /// </summary>
        /// <param name="startObject">Object to start search</param>
        /// <param name="type">type of control to search for</param>
        /// <returns></returns>
        private DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
        {
            //Walk the visual tree to get the parent(ItemsPanelTemplate) of this control
            DependencyObject parent = startObject;
            // Checks startObject itself first, then each visual parent in turn. It returns the
            // first instance of type, or null once the root is passed without a match.
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                {
                    break;
                }
                else
                {
                    //use the VisualTreeHelper to find the parent from the current
                    // object you are at.
                    parent = VisualTreeHelper.GetParent(parent);
                }

            }

            return parent;
        }

        /// <summary>
        /// Do we want to close the window or not
        /// Actually all we do is hide the window = close it
        /// </summary>
        /// <param name="sender">window sender</param>
        /// <param name="e">args</param>
        private void SettingWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {


        
            // While BSettingWinInProcess is true, the close is cancelled and the window hidden, so
            // GetInstance reuses the same instance and its lists. Otherwise the main window's
            // filter layout is refreshed, the list is unbound and settingWin is cleared, so the
            // next GetInstance builds a new window.
            if (BSettingWinInProcess)
            {
                this.Hide();
                e.Cancel = true;
            }
            else
            {

               


                TimelineMainWin win = Application.Current.MainWindow as TimelineMainWin;
                if (win != null)
                {
                    win.MenuCtl.filterCtl.UpdateTimelineLayout();

                }

                Filter_ListView.ItemsSource = null;
              
                settingWin = null; 


            }
        }
        #endregion


        private bool ChangeRevertRegisterByUAC(string arg1, string arg2)
        {
            // Starts the helper executable from the assembly's folder with the runas verb, so
            // Windows asks for elevation; UseShellExecute must be true for that verb. It waits at
            // most 10 seconds and does not read the exit code, so true only means the process
            // started. A Win32Exception, which includes a declined elevation prompt or a missing
            // file, returns false; other exceptions propagate.
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.UseShellExecute = true;
            processInfo.WorkingDirectory = Environment.CurrentDirectory;
            processInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DorsaTo.exe");
            processInfo.Verb = "runas";
            // Example: ",mpg" and "x" become the arguments ",mpg" and "x", each wrapped in quotes
            // and separated by two spaces.
            processInfo.Arguments = QuoteArgument(arg1.Trim()) + "  " + QuoteArgument(arg2.Trim());
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;

            try
            {
                Process Proc = Process.Start(processInfo);
                // After 10 seconds the wait ends, and the method returns true even if the helper
                // is still running.
                Proc.WaitForExit(10000);
                Proc.Dispose();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;


            }
            return true;

        }


        private bool DefaultRegisterByUAC(string arg2)
        {


            // Runs the same helper with a fixed comma list of extensions as the unquoted first
            // argument. The second, quoted argument is arg2, or "x" when arg2 is blank. True and
            // false mean the same as in ChangeRevertRegisterByUAC.
            string revertArg = "";
            if (arg2.Trim().Length == 0)
            {
                revertArg = "x";
            }
            else
            {
                revertArg = arg2.Trim();
            }


            string arg1 = "mp3,mp4,wav,avi,rmvb,wmv,mpeg,rm";



            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.UseShellExecute = true;
            processInfo.WorkingDirectory = Environment.CurrentDirectory;
            processInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DorsaTo.exe");
            processInfo.Verb = "runas";
            processInfo.Arguments = arg1.Trim() + "  " + QuoteArgument(revertArg);
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;

            try
            {
                Process Proc = Process.Start(processInfo);
                Proc.WaitForExit(10000);
                Proc.Dispose();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;


            }
            return true;

        }

        /// <summary>
        /// Wrap a value as one quoted command line argument
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            // Removes every double quote and any trailing backslashes before wrapping the value in
            // quotes. Under the usual Windows command-line rules, a backslash right before the
            // closing quote would escape it. Example: a"b\ becomes "ab".
            return "\"" + arg.Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// Check whether the EditFlags of every given extension's registry entry are {0,0,1,0}
        /// </summary>
        /// <param name="allExtendNames"></param>
        /// <returns></returns>
        private static bool CheckAllWMPEditFlags(string allExtendNames)
        {
            // Splits allExtendNames on semicolons, adds a leading dot where missing, and follows
            // each extension key's default value to the key it names. That key's EditFlags must
            // start with 0, 0, 1, 0; a missing, short or non-binary value, or any differing byte,
            // returns false at once. Extensions with missing keys are skipped, and exceptions are
            // swallowed for that extension only, so the result is true unless some reachable key
            // fails.
            string[] allNamesArray = allExtendNames.Split(';');
            byte[] allcorrectFlags = new byte[4] { 0, 0, 1, 0 };

            RegistryKey subKey = null;
            foreach (string extendName in allNamesArray)
            {
                try
                {
                    string strExtName = extendName;
                    // Example: "avi" becomes ".avi", while ".avi" is used as it is.
                    if (strExtName.IndexOf(".", 0) != 0)
                    {
                        strExtName = strExtName.Insert(0, ".");
                    }
                    //查找后缀名所对应的KEY
                    subKey = Registry.ClassesRoot.OpenSubKey(strExtName, RegistryKeyPermissionCheck.Default, System.Security.AccessControl.RegistryRights.ExecuteKey);
                    if (subKey == null)
                    {
                        continue;
                    }

                    #region 打开该KEY对应的KEY
                    object strDefaultValue = subKey.GetValue("");//获取此KEY的默认值
                    subKey.Close();
                    // The extension key's default value names the key that holds EditFlags. A null
                    // default value throws here, and the catch below then skips the extension.
                    subKey = Registry.ClassesRoot.OpenSubKey(strDefaultValue.ToString(), RegistryKeyPermissionCheck.Default, System.Security.AccessControl.RegistryRights.ExecuteKey);//打开此KEY的子KEY
                    if (subKey == null)
                    {
                        continue;
                    } 
                    #endregion

                    object objTemp = subKey.GetValue("EditFlags");//获取子KEY的"EditFlags"
                    byte[] bytesValue = objTemp as Byte[];
                    if (null == bytesValue || bytesValue.Length < allcorrectFlags.Length)
                    {
                        return false;
                    }

                    for (int i = 0; i < allcorrectFlags.Length; i++)
                    {
                        if (allcorrectFlags[i] != bytesValue[i])
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // The finally closes whichever key is still open on every path, including the
                    // early returns.
                    if (subKey != null)
                    {
                        subKey.Close();
                    }
                }
            }
            return true;
        }
        #endregion

    }
}
