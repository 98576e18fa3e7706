/*
 * Holds one file-extension filter entry and its checked flag, raising PropertyChanged whenever
 * either is set. After each notification it asks the SettingWin singleton whether the settings
 * differ and enables or disables that window's ConfirmButton to match. FilterList is an observable
 * collection of these entries.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dravovex.Timeline
{
    public class FilterInfo : INotifyPropertyChanged
    {
        private string         m_FilterExtension;
        private bool           m_IsChecked;

        /// <summary>
        /// Sets the fields directly, so building an entry raises no event and leaves the
        /// ConfirmButton alone.
        /// </summary>
        public FilterInfo(bool isChecked, string extension)
        {
            m_IsChecked = isChecked;
            m_FilterExtension = extension;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsCheck
        {
            get { return m_IsChecked; }
            set
            {
                m_IsChecked = value;
                // With no subscriber, neither the event nor the ConfirmButton update happens, so
                // only bound entries drive the button.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsCheck"));
                    // The new value is stored first, so GetTheSettingChanged sees this edit.
                    if (SettingWin.GetInstance().GetTheSettingChanged() == true)
                    {
                        SettingWin.GetInstance().ConfirmButton.IsEnabled = true;
                    }
                    else
                    {
                        SettingWin.GetInstance().ConfirmButton.IsEnabled = false;
                    }
                }
            }
        }

        public string Extension
        {
            get { return m_FilterExtension; }
            set 
            {
                m_FilterExtension = value;
                // Same notify-then-update-button sequence as IsCheck.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Extension"));
                    if (SettingWin.GetInstance().GetTheSettingChanged() == true)
                    {
                        SettingWin.GetInstance().ConfirmButton.IsEnabled = true;
                    }
                    else
                    {
                        SettingWin.GetInstance().ConfirmButton.IsEnabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds no members; ObservableCollection itself notifies bound views when entries are added or
    /// removed.
    /// </summary>
    public class FilterList : ObservableCollection<FilterInfo>
    {
        public FilterList()
            : base()
        {
        }
    }
}
