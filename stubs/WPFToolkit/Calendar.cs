// Stand-in for the Calendar of the old WPF Toolkit assembly "WPFToolkit", which no package
// registry here serves. WPF 4 holds that calendar itself, so this hands the work on to
// System.Windows.Controls.Calendar and keeps only the toolkit's own selection-mode type.
namespace Microsoft.Windows.Controls
{
    public enum CalendarSelectionMode
    {
        SingleDate = System.Windows.Controls.CalendarSelectionMode.SingleDate
    }

    public class Calendar : System.Windows.Controls.Calendar
    {
        public new CalendarSelectionMode SelectionMode
        {
            get { return (CalendarSelectionMode)base.SelectionMode; }
            set { base.SelectionMode = (System.Windows.Controls.CalendarSelectionMode)value; }
        }
    }
}
