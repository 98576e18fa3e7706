/*
 * Modal confirmation dialog showing a message with OK and Cancel buttons. The static ShowDialog
 * builds and configures an instance, shows it modally and returns its result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravovex.Timeline.UICommon
{
	/// <summary>
	/// Interaction logic for DelConfirmWin.xaml
	/// </summary>
	public partial class DelConfirmWin : Window
	{
		public DelConfirmWin()
		{
			this.InitializeComponent();
			this.btnCancel.Click += new RoutedEventHandler(this.btnCancel_Click);
			this.btnOK.Click += new RoutedEventHandler(this.btnOk_Click);
			this.btnOK.Focus();
		}
        protected void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only OK sets DialogResult to true. Cancel just closes the window, so ShowDialog then
            // returns false.
            this.DialogResult = true;
            this.Close();
        }

        public static bool? ShowDialog(MessageBoxButton buttontype, string strMsg)
        {
            DelConfirmWin dcw = new DelConfirmWin();
            // For MessageBoxButton.OK the Cancel button is disabled and hidden, and OK is centred.
            // Every other button value keeps both buttons.
            if (buttontype == MessageBoxButton.OK)
            {
                dcw.btnCancel.IsEnabled = false;
                dcw.btnCancel.Visibility = Visibility.Hidden;
                dcw.btnOK.HorizontalAlignment = HorizontalAlignment.Center;
            }
            dcw.txtMsg.Text = strMsg;
            return dcw.ShowDialog();
        }

	}
}
