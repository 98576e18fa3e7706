/*
 * Shows a calendar popup, scaled to 1.5x, anchored to the given element. When the user picks a
 * single date, the main window's timeline board scrolls to it and the popup closes. With StaysOpen
 * false, the popup also closes when the user clicks outside it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

using Microsoft.Windows.Controls;

namespace Dravovex.Timeline.UICommon
{
	public partial class CalendarWin : Popup
	{
        private DateTime dtBegin = DateTime.Now;

        public CalendarWin(UIElement targetUIElement)
        {
            // Init UI
            this.InitializeComponent();

            // Set render transform
            this.RenderTransform = new System.Windows.Media.ScaleTransform(1.5, 1.5);

            // Set placement target
            this.PlacementTarget = targetUIElement;

            // Init calendar
            calendar.SelectionMode = Microsoft.Windows.Controls.CalendarSelectionMode.SingleDate;
            calendar.SelectedDatesChanged += this.Calendar_SelectedDatesChanged;

            // Init popup
            this.StaysOpen = false;
            this.PopupAnimation = PopupAnimation.None;
        }

        /// <summary>
        /// Acts only when at least one date is selected. It keeps the first selected date and
        /// scrolls unless that date's day is DateTime.MinValue or the main window is not a
        /// TimelineMainWin. It closes the popup even when no scroll happened.
        /// </summary>
        private void Calendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.calendar.SelectedDates != null && this.calendar.SelectedDates.Count > 0)
            {
                e.Handled = true;
                this.dtBegin = this.calendar.SelectedDates[0];
                if (this.dtBegin.Date.CompareTo(DateTime.MinValue) != 0)
                {
                    TimelineMainWin timelineMain = (Application.Current.MainWindow as TimelineMainWin);
                    if (timelineMain != null)
                    {
                        timelineMain.timelineBoard.SlidingAnimator.ScrollToDate(this.dtBegin, Setting.TimelineScrollDuration);
                    }
                }

                this.IsOpen = false;
            }
        }
        
		private DateTime GetLastDateOfYear(int year)
		{
            DateTime tmDate = new DateTime(year, 1, 1);
            // For example, 2024 gives 2025-01-01 minus one day, which is 2024-12-31. Leap years
            // need no special case.
            return (tmDate.AddYears(1).AddDays(-1));
		}
        
		private DateTime GetFirstDateOfYear(int year)
		{
			return new DateTime(year, 1, 1);
		}
    }
}
