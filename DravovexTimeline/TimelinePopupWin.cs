using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dravovex.Timeline.UICommon;

using Image = System.Windows.Controls.Image;

namespace Dravovex.Timeline
{
    /// <summary>
    /// The program's message box, shown through its two dialog windows: DelConfirmWin for OK and
    /// OK/Cancel, InfoConfirmWin for Yes/No.
    /// </summary>
    public static class TimelinePopupWin
    {
        /// <summary>
        /// The dialogs open now; the main window does not hide while one is open.
        /// </summary>
        public static List<Window> _listShowDialog = new List<Window>();

        public static MessageBoxResult ShowDialog(string message, Image image, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return ShowDialog(message, image, buttons, icon, null);
        }

        /// <summary>
        /// The image shown beside the message is the given one, else the system icon of the
        /// MessageBoxImage. Closing the window by its close box answers No or Cancel, never Yes.
        /// </summary>
        public static MessageBoxResult ShowDialog(string message, Image image, MessageBoxButton buttons, MessageBoxImage icon, Window owner)
        {
            ImageSource imageSource = (image != null) ? image.Source : GetIconSource(icon);

            if (buttons == MessageBoxButton.YesNo)
            {
                InfoConfirmWin confirmWin = new InfoConfirmWin();
                confirmWin.InfoText.Text = message;
                confirmWin.InfoimgMsg.Source = imageSource;
                // Cancel's column is closed, so Yes and No share the row.
                confirmWin.btnInfoCancel.IsEnabled = false;
                confirmWin.btnInfoCancel.Visibility = Visibility.Collapsed;
                ((Grid)confirmWin.btnInfoCancel.Parent).ColumnDefinitions[2].Width = new GridLength(0);

                return (Show(confirmWin, owner) == true) ? MessageBoxResult.Yes : MessageBoxResult.No;
            }

            DelConfirmWin dcw = new DelConfirmWin();
            dcw.txtMsg.Text = message;
            dcw.imgMsg.Source = imageSource;
            if (buttons == MessageBoxButton.OK)
            {
                dcw.btnCancel.IsEnabled = false;
                dcw.btnCancel.Visibility = Visibility.Hidden;
                dcw.btnOK.HorizontalAlignment = HorizontalAlignment.Center;
            }

            if (Show(dcw, owner) == true || buttons == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            return MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Centred on the owner, or without one on the screen and above the topmost timeline bar.
        /// </summary>
        private static bool? Show(Window dialog, Window owner)
        {
            if (owner != null)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.Topmost = true;
            }

            _listShowDialog.Add(dialog);
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                _listShowDialog.Remove(dialog);
            }
        }

        private static ImageSource GetIconSource(MessageBoxImage icon)
        {
            Icon systemIcon = null;
            switch (icon)
            {
                case MessageBoxImage.Question:
                    systemIcon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Warning:
                    systemIcon = SystemIcons.Warning;
                    break;
                case MessageBoxImage.Information:
                    systemIcon = SystemIcons.Information;
                    break;
            }

            if (systemIcon == null)
            {
                return null;
            }
            return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
