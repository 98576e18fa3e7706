/*
 * Shows one shared About window. The window appends a version string read from the local-machine
 * registry to its version text and uses a blank 64 by 64 bitmap, encoded as PNG, as its icon.
 * Callers get it through GetInstance, which keeps handing back the same object until a real close
 * clears the static reference. Mouse clicks, the OK button and the Escape, Space or Return keys
 * only hide the window. While BWinInProcess is true, a close request is turned into a hide as
 * well.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Drawing;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Interaction logic for AboutWin.xaml
    /// </summary>
    public partial class AboutWin : Window
    {
        /// <summary>
        /// Shared window returned by GetInstance. AboutWin_Closing resets it to null when a close
        /// is allowed to go through, so a closed window is not handed out again.
        /// </summary>
        public static AboutWin abWin = null;

        #region string concant for Resource
        /// <summary> whether the window only hides instead of closing
        /// </summary>
        private bool bWinInProcess = false;
        /// <summary>
        /// When true, AboutWin_Closing cancels any close and hides the window instead, so abWin
        /// stays alive for reuse.
        /// </summary>
        public bool BWinInProcess
        {
            get
            {
                return bWinInProcess;
            }
            set
            {
                bWinInProcess = value;
            }

        }
        #endregion string concant for Resource

        #region constructer
        /// <summary>
        /// constructer
        /// </summary>
        public AboutWin()
        {
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(AboutWin_Closing);
            // The version is joined with a space. If the registry read yields nothing, the text
            // just gains a trailing space.
            this.VersionDravovex.Text = this.VersionDravovex.Text + " " + GetVersionInfo();
            this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(AboutWin_PreviewKeyUp);
            this.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(AboutWin_PreviewMouseUp);

            CopyrightDravovex.Text = "Copyright(C) 2009 Northwind Traders";
            //Icon
            Bitmap bmp = new Bitmap(64, 64);
            // The bitmap is encoded into memory and the stream is rewound before
            // BitmapFrame.Create reads it, because Save leaves the position at the end of the
            // data.
            MemoryStream ms=new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            bmp.Dispose();
            ms.Seek(0, SeekOrigin.Begin);
            BitmapFrame bitmapframe = BitmapFrame.Create(ms);
            base.Icon = bitmapframe;
        }
        #endregion constructer

        #region event
        /// <summary>
        /// close windowイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close turns into a hide only while BWinInProcess is set. Otherwise the window
            // really closes and the static reference is cleared, so the next GetInstance builds a
            // new window.
            if (BWinInProcess)
            {
                Hide();
                e.Cancel = true;
            }
            else
               abWin = null;
        }

        /// <summary>
        /// mousevent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutWin_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// keyboard event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutWin_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape, Space and Return each hide the window. Any other key is ignored.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Hide();
            }
            if (e.Key == System.Windows.Input.Key.Space)
            {
                this.Hide();
            }
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.Hide();
            }
        }
        /// <summary>
        /// OK button event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_AboutOk(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
        #endregion event

        #region function

        /// <summary> check instance
        /// </summary>
        /// <returns></returns>
        public static AboutWin GetInstance()
        {
            // Builds the window on first use or after a real close has reset abWin. Otherwise it
            // returns the existing window, which may currently be hidden.
            if (abWin == null)
            {
                abWin = new AboutWin();
                return abWin;
            }
            else
            {
                return abWin;
            }
        }

        /// <summary>
        /// to get reeltime version info from registry
        /// </summary>
        /// <returns></returns>
        private string GetVersionInfo()
        {
            RegistryKey subKey = null;
            Object objVersion = null;
            string strVersion = "";

            try
            {
                // Opens the key under HKEY_LOCAL_MACHINE with ExecuteKey rights only. OpenSubKey
                // returns null when the key is absent, and the result then stays empty.
                subKey = Registry.LocalMachine.OpenSubKey(Setting.strReeltimeKey, RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);
                if (subKey != null)
                {
                    // Any failure while reading or converting CurrentVersion is caught below and
                    // gives an empty string.
                    objVersion = subKey.GetValue("CurrentVersion");
                    strVersion = objVersion.ToString();
                }
            }
            catch (Exception)
            {
                return strVersion;
            }
            finally
            {
                // The key is closed on every path, including the early return from the catch
                // block.
                if (subKey != null)
                    subKey.Close();
            }

            return strVersion;
        }

        /// <summary>
        /// show splashscreen
        /// </summary>
        public void ShowSplash()
        {
            DoubleAnimation aiAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            // Switches to a borderless window that allows transparency before Show. WPF permits
            // changing AllowsTransparency only before a window is first shown.
            this.Opacity = 1;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Show();
        }

        /// <summary>
        /// close splash
        /// </summary>
        public void CloseSplash()
        {
            // This passes through AboutWin_Closing, so while BWinInProcess is set the window is
            // only hidden.
            Close();
        }

        /// <summary>
        /// animation complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void splashAnim_Completed(object sender, EventArgs e)
        {
            //exit from splashwindow
            Close();
        }
        #endregion function

    }
}
