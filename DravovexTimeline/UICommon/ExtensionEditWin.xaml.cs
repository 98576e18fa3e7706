/*
 * Modal dialog for adding or editing one file-extension filter entry in the settings window's
 * document, photo and video lists. The static ShowDialog prepares the window, runs it modally and
 * returns the FilterInfo built by the OK handler, or null when the dialog is cancelled or closed.
 * The OK handler checks the text against an allowed character set and against the three filter
 * lists kept as static fields on SettingWin. When a check fails it shows an inline message instead
 * of closing, and focusing the text box again hides that message.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// ExtensionEditWin.xaml 的交互逻辑
    /// </summary>
    public partial class ExtensionEditWin : Window
    {
        /// <summary>
        /// Stays null unless OK passes both checks; ShowDialog returns it as it is.
        /// </summary>
        private FilterInfo info; // 最后返回的结果
        /// <summary>
        /// Position of the entry being edited in the current list; that position is skipped in the
        /// duplicate check of its own list.
        /// </summary>
        private int nFilterListIndex;
        /// <summary>
        /// Duplicate-entry message from application resources; null if the resource is missing.
        /// </summary>
        private string strIsSameItem = string.Empty;
        public ExtensionEditWin()
        {
            this.InitializeComponent();
            // 添加到小部件事件来源
            this.btnEditOK.Click += new System.Windows.RoutedEventHandler(this.btnEditOK_Click);
            this.btnEditCancel.Click += new System.Windows.RoutedEventHandler(this.btnEditCancel_Click);
            info = null;

            this.editExtension.Focus();
            this.editExtension.GotFocus += new RoutedEventHandler(editExtension_GotFocus);

            strIsSameItem = Application.Current.TryFindResource("strIsSameItem") as string;
        }

        /// <summary>
        /// tbMsg is collapsed so it gives up its layout space, while the icon is only hidden and
        /// keeps its space.
        /// </summary>
        void editExtension_GotFocus(object sender, RoutedEventArgs e)
        {
            tbMsg.Visibility = System.Windows.Visibility.Collapsed;
            imgExtension.Visibility = System.Windows.Visibility.Hidden;
        }
        #region Event Handlers
        // 按下某键的事件.已经注册。
        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }

        private void btnEditCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves info null, so ShowDialog returns null.
            this.Close();     
        }
        private void btnEditOK_Click(object sender, RoutedEventArgs e)
        {
            string newExtension = editExtension.Text;  
            // Accepts only ASCII letters, digits, dots and semicolons, with at least one
            // character: 'mp4;avi' passes, while 'mp 4', '*.mp4' and an empty box fail.
            Regex reg1 = new Regex(@"^[A-Za-z0-9.;]+$");
            if (!reg1.IsMatch(newExtension))
            {               
                string errPoptext = Application.Current.TryFindResource("strPopup_WrongText") as string;
                ShowPopWindow(errPoptext);             
                return;
            }
            // 添加用户选的项目        
            bool bIsItemExist = false;
            // A duplicate is any entry whose whole Extension equals the new text, ignoring case
            // under the current culture, so 'MP4' clashes with 'mp4' and 'mp4;avi' is compared as
            // one string, not split. The current type's own list skips nFilterListIndex, and the
            // other two lists are checked in full. For example, saving the Photos entry at index 2
            // with its text unchanged passes, while typing an extension already in Video fails.
            switch (SettingWin.currentFilterType)
            {
                case (SettingWin.FilterType.Documents):
                    for (int i = 0; i < SettingWin.documentsFilterList.Count; i++)
                    {                    
                        if (i != nFilterListIndex && SettingWin.documentsFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))
                        {                        
                            ShowPopWindow(strIsSameItem);                                                    
                            bIsItemExist = true;
                            return;                            
                        }
                    }
                    for (int i = 0; i < SettingWin.videoFilterList.Count; i++)
                    {                        
                        if (SettingWin.videoFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                        
                        {
                            ShowPopWindow(strIsSameItem);    
                            bIsItemExist = true;
                            return;                            
                        }                    
                    }
                    for (int i = 0; i < SettingWin.photosFilterList.Count; i++)
                    {                        
                        if (SettingWin.photosFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                        
                        {
                            ShowPopWindow(strIsSameItem);      
                            bIsItemExist = true;
                            return;                            
                        }                        
                    }                                                              
                    break;
                case (SettingWin.FilterType.Photos):
                    for (int i = 0; i < SettingWin.photosFilterList.Count; i++)
                    {                    
                        if (i != nFilterListIndex && SettingWin.photosFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                    
                        {
                            ShowPopWindow(strIsSameItem);                            
                            bIsItemExist = true;
                            return;                            
                        }                        
                    }
                    for (int i = 0; i < SettingWin.documentsFilterList.Count; i++)
                    {                        
                        if (SettingWin.documentsFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                        
                        {
                            ShowPopWindow(strIsSameItem);   
                            bIsItemExist = true;
                            return;                            
                        }                   
                    }
                    for (int i = 0; i < SettingWin.videoFilterList.Count; i++)
                    {
                        if (SettingWin.videoFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                        
                        {
                            ShowPopWindow(strIsSameItem);    
                            bIsItemExist = true;
                            return;                            
                        }                        
                    }                   
                    break;
                case (SettingWin.FilterType.Video):
                    for (int i = 0; i < SettingWin.videoFilterList.Count; i++)
                    {                    
                        if (i != nFilterListIndex && SettingWin.videoFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                    
                        {
                            ShowPopWindow(strIsSameItem);                            
                            bIsItemExist = true;
                            return;                            
                        }
                    }
                    for (int i = 0; i < SettingWin.documentsFilterList.Count; i++)
                    {                        
                        if (SettingWin.documentsFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                       
                        {
                            ShowPopWindow(strIsSameItem);   
                            bIsItemExist = true;
                            return;                            
                        }                    
                    }
                    for (int i = 0; i < SettingWin.photosFilterList.Count; i++)
                    {                        
                        if (SettingWin.photosFilterList[i].Extension.Equals(newExtension, StringComparison.CurrentCultureIgnoreCase))                        
                        {
                            ShowPopWindow(strIsSameItem);    
                            bIsItemExist = true;
                            return;                            
                        }                        
                    }                  
                    break;
                // An unknown filter type gets no duplicate check and is accepted.
                default:
                    break;
            }

            if (!bIsItemExist)
            {
                // The cast needs a non-null IsChecked; ShowDialog always assigns one, either
                // isSelected or true for a new item.
                bool bChecked = (bool)checkboxExtension.IsChecked;
                string strExtension = editExtension.Text;
                info = new FilterInfo(bChecked, strExtension);
                this.Close();
            }
             
        }

        /// <summary>
        /// Used for both the validation and the duplicate messages; the window stays open so the
        /// user can correct the text.
        /// </summary>
        private void ShowPopWindow(string poptext)
        {
            tbMsg.Text= poptext;
            tbMsg.Visibility = System.Windows.Visibility.Visible;
            imgExtension.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        #region 显示PopUp窗口
        public static FilterInfo ShowDialog(string strExtension,bool isSelected, bool isNewItem, int index, Window ownerWin)
        {
            ExtensionEditWin wnd = new ExtensionEditWin();
            // The checkbox is disabled and hidden, yet its value still goes into the result.
            wnd.checkboxExtension.IsEnabled = false;
            wnd.checkboxExtension.Visibility = System.Windows.Visibility.Hidden;
            wnd.nFilterListIndex = index;
            if (isNewItem)
            {            
                wnd.checkboxExtension.IsChecked = true;
                // A new item starts with placeholder text that is fully selected, so typing
                // replaces it.
                wnd.editExtension.Text = "new";

                wnd.editExtension.Focus();
                wnd.editExtension.SelectAll();
            }
            else
            { 
                wnd.checkboxExtension.IsChecked = isSelected;
                wnd.editExtension.Text = strExtension;
            }
            wnd.Owner = ownerWin;
            // Blocks until the window closes; only btnEditOK_Click sets info before closing.
            wnd.ShowDialog();
            if (wnd.info != null)
            {
                return wnd.info;
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// 鼠标事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets the user drag the window by pressing the left button on any part of it that
            // does not handle the click itself.
            this.DragMove();
        }
    }

}
