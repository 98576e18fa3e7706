/*
 * Shows a modal confirmation dialog with Yes, No and Cancel buttons and reports which one closed
 * it. Each static ShowDialog builds a fresh window, adjusts its buttons and text, then runs it
 * modally. The two bool? overloads return the window's dialog result, which is true only after
 * Yes. The string overload returns the button recorded in a field.
 */
using System.Windows;
using System.Windows.Controls;


namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// InfoConfirmWin.xaml 的交互逻辑
    /// </summary>
    public partial class InfoConfirmWin : Window
    {
        /// <summary>
        /// Records the button that closed the dialog, starting as Yes; the string-only ShowDialog
        /// reads it after the modal loop ends.
        /// </summary>
        private MessageBoxResult Inforesult = MessageBoxResult.Yes;

        public InfoConfirmWin()
        {
            InitializeComponent();
            btnInfoNO.Click += new RoutedEventHandler(btnInfoNo_Click);
            btnInfoYES.Click += new RoutedEventHandler(btnInfoYes_Click);
            btnInfoCancel.Click += new RoutedEventHandler(btnInfoCancel_Click);
            // Default prompt taken from application resources, or null if the key is missing; the
            // overloads that take a message overwrite it.
            InfoText.Text = Application.Current.TryFindResource("strConfirmWin.TextBlock") as string;
        }

        void btnInfoCancel_Click(object sender, RoutedEventArgs e)
        {
            Inforesult = MessageBoxResult.Cancel;
            this.Close();
        }

        void btnInfoNo_Click(object sender, RoutedEventArgs e)
        {
            Inforesult = MessageBoxResult.No;
            this.Close();
        }

        void btnInfoYes_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes sets DialogResult, so after No or Cancel the bool? overloads get false from
            // ShowDialog.
            this.DialogResult = true;
            Inforesult = MessageBoxResult.Yes;
            this.Close();
        }

        /// <summary>
        /// 定制的Confirm窗口，根据传入的MessageBoxButton参数生成YesOrNo 或者OKOrCancel两种窗口
        /// </summary>
        public new static bool? ShowDialog(System.Windows.MessageBoxButton buttontype)
        {
            InfoConfirmWin confirmWin = new InfoConfirmWin();
            if (buttontype == MessageBoxButton.OK)
            {
                // Only No is hidden here while Cancel stays, so this mode offers Yes and Cancel.
                confirmWin.btnInfoNO.IsEnabled = false;
                confirmWin.btnInfoNO.Visibility = Visibility.Hidden;
            }
            return confirmWin.ShowDialog();
        }

        public new static bool? ShowDialog(System.Windows.MessageBoxButton buttontype,string strMsg)
        {
            InfoConfirmWin confirmWin = new InfoConfirmWin();
            if (buttontype == MessageBoxButton.OK)
            {
                // In OK mode the Yes button moves to the middle column as the single OK button,
                // so OK returns true; the close box returns false.
                confirmWin.btnInfoNO.IsEnabled = false;
                confirmWin.btnInfoCancel.Visibility = Visibility.Hidden;
                confirmWin.btnInfoNO.Visibility = Visibility.Hidden;
                Grid.SetColumn(confirmWin.btnInfoYES, 1);
                confirmWin.btnInfoYES.Content = Application.Current.TryFindResource("strConfirmWin.ButtonOK") as string;
            }
            confirmWin.InfoText.Text = strMsg;
            return confirmWin.ShowDialog();
        }

        public static MessageBoxResult ShowDialog(string strMsg)
        {
            InfoConfirmWin confirmWin = new InfoConfirmWin();
            confirmWin.InfoText.Text = strMsg;
            // The returned bool? is ignored; the three-way answer comes from Inforesult, which the
            // button handlers set before closing.
            confirmWin.ShowDialog();
            return confirmWin.Inforesult;
        }
    }
}
