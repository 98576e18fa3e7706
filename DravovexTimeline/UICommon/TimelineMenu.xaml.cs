/*
 * Code-behind for the timeline menu bar. On load it adapts the layout to Setting.VegaLayout, gives
 * the two timestamp-mode buttons one shared width, writes that width into the slide storyboards
 * and wires the calendar, help, close and Delete-key handlers. Clicking the timestamp toggle flips
 * Setting.IsCreationMode, re-sorts the global data source and plays a storyboard plus a timeline
 * spread animation. IsAnimation is set when a storyboard starts and cleared when it completes, and
 * further toggle clicks are ignored in between. The m_canOpen flag stops the calendar popup from
 * reopening on the same click that closed it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dravovex.DataProcess;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Interaction logic for TimelineMenu.xaml
    /// </summary>
    public partial class TimelineMenu
    { 
        /// <summary>
        /// Stays null until the Loaded handler creates the calendar window.
        /// </summary>
        public CalendarWin CalendarWindow
        {
            get
            {
                return m_calendarWin;
            }
        }
        private CalendarWin m_calendarWin;
        private Style styleNormal;
        private Style stylePressed;
        /// <summary>
        /// OnTimestampClick ignores clicks while this is true; TimestampStory_Completed resets it.
        /// </summary>
        public bool IsAnimation;  //for animation buffer
        /// <summary>
        /// Both storyboards are looked up on load, and ChangeAnimator overwrites their key frame
        /// values with the computed button widths.
        /// </summary>
        public Storyboard TimestampStoryRecent;
        public Storyboard TimestampStoryCreate;
        /// <summary>
        /// Button width plus an 8-unit margin, computed in TimelineMenu_Loaded; the larger of the
        /// two becomes both buttons' MinWidth.
        /// </summary>
        private double sizeBtnCreate;
        private double sizeBtnNormal;
        /// <summary>
        /// False when the calendar closed while the mouse was over its button, so the next button
        /// click is swallowed instead of reopening the popup.
        /// </summary>
        private bool m_canOpen = true;

        public TimelineMenu()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(TimelineMenu_Loaded);

            // Shows today's day of the month, set once at construction and not refreshed later.
            lbDate.Content = DateTime.Today.Day.ToString();

            // TryFindResource yields null when the key is absent, so these fields can be null.
            styleNormal = Application.Current.TryFindResource("DravovexButtonStyle") as Style;
            stylePressed = Application.Current.TryFindResource("DravovexButtonPressedNoBorderStyle") as Style;
            // Only the displayed shortcut text; the Delete key itself is handled in
            // menuMain_KeyUp.
            this.MainWinClearAll.InputGestureText = "Del";
        }

        /// <summary>
        /// Applies fixed sizes only when VegaLayout is 1; otherwise the XAML sizes stay. It must
        /// run before the Loaded handler reads button widths.
        /// </summary>
        private void SetVegaLayout()
        {
            if(Setting.VegaLayout == 1)
            {
               this.txtNormal.FontSize = Setting.MenuButtonFontSize;
               this.btnNormal.FontSize = Setting.MenuButtonFontSize;
               this.txtCreation.FontSize = Setting.MenuButtonFontSize;
               this.btnCreation.FontSize = Setting.MenuButtonFontSize;
               this.txtLogo.Margin = new Thickness(20);
               this.txtLogo.Height = Setting.LogoFontSize;
               this.txtLogo.FontSize = Setting.LogoFontSize;
               this.btnClose.Width = 45;
               this.btnClose.Height = 45;
               this.btnClose.Margin = new Thickness(0, 0, 10, 0);
               this.btnHelp.Width = 45;
               this.btnHelp.Height = 45;
               this.btnHelp.Margin = new Thickness(10, 0, 10, 0);
               this.rect.Height = 45;
               this.rect2.Height = 43;
               this.timestamp_mode_button.MinWidth = 148;
               this.timestamp_mode_button.Margin = new Thickness(20, 0, 25, 0);
               this.btnCreation.MinWidth = 74;
               // Gives an explicit Width only to a button narrower than its minimum; a wider
               // button keeps an automatic (NaN) Width, which the Loaded handler replaces with
               // MinWidth.
               if(this.btnCreation.ActualWidth < this.btnCreation.MinWidth)
               {
                   this.btnCreation.Width = this.btnCreation.MinWidth;
               }
               this.btnCreation.Height = 45;
               this.btnNormal.MinWidth = 74;
               if(this.btnNormal.ActualWidth < this.btnNormal.MinWidth)
               {
                   this.btnNormal.Width = this.btnNormal.MinWidth;
               }
               this.btnNormal.Height = 45;

               this.btnSingleDateCalendar.Margin = new Thickness(0, 0, 0, 0);
               this.btnSingleDateCalendar.Width = 50;
               this.btnSingleDateCalendar.Height = 45;
            }
        }

        /// <summary>
        /// The order matters: layout first, then the width calculation, then ChangeAnimator, which
        /// needs those widths, and finally the opacity and sort state.
        /// </summary>
        protected void TimelineMenu_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetLogo();
            this.SetCloseBtn();
            this.SetVegaLayout();

            m_calendarWin = new CalendarWin(this.btnSingleDateCalendar);
            this.m_calendarWin.Closed += new EventHandler(CalendarWin_Closed);

            this.btnSingleDateCalendar.Click += new RoutedEventHandler(CalendarButton_Click);
            this.btnHelp.Click +=new RoutedEventHandler(btnHelp_Click);
            this.btnClose.Click += new RoutedEventHandler(btnClose_Click);

            menuMain.KeyUp += new System.Windows.Input.KeyEventHandler(menuMain_KeyUp);

            // Example for the Vega layout: btnCreation with automatic Width gives NaN + 8, so the
            // fallback is 74 + 8 = 82. Other layouts call UpdateLayout so RenderSize reflects the
            // 54 minimum and the content.
            if(Setting.VegaLayout == 1)
            {
                this.sizeBtnCreate = this.btnCreation.Width + 8;
                this.sizeBtnNormal = this.btnNormal.Width + 8;

                if(Double.IsNaN(this.sizeBtnCreate))
                {
                    this.sizeBtnCreate = this.btnCreation.MinWidth + 8;
                }
                if(Double.IsNaN(this.sizeBtnNormal))
                {
                    this.sizeBtnNormal = this.btnNormal.MinWidth + 8;
                }
            }
            else
            {
                this.btnNormal.MinWidth = 54;
                this.btnCreation.MinWidth = 54;
                this.UpdateLayout();
                this.sizeBtnCreate = this.btnCreation.RenderSize.Width + 8;
                this.sizeBtnNormal = this.btnNormal.RenderSize.Width + 8;
            }

            // Both buttons get the larger width. For example, create 82 and normal 100 give both a
            // MinWidth of 100.
            if(this.sizeBtnCreate <= this.sizeBtnNormal)
            {
                this.btnCreation.MinWidth = this.sizeBtnNormal;
                this.btnNormal.MinWidth = this.sizeBtnNormal;
            }
            else
            {
                this.btnNormal.MinWidth = this.sizeBtnCreate;
                this.btnCreation.MinWidth = this.sizeBtnCreate;
            }

            this.btnHelp.Visibility = Setting.VegaLayout == 1 ? Visibility.Collapsed : Visibility.Visible;

            TimestampStoryRecent = TryFindResource("OnRecentsClick") as Storyboard;
            TimestampStoryCreate = TryFindResource("OnCreatedClick") as Storyboard;
            ChangeAnimator();
            // Sets the button opacities directly and sorts without animation, since nothing should
            // play at startup.
            this.applyTimestampMode();
            this.ApplySortMode(false);

            // Keeps the calendar button highlighted while the popup is open. Closed also has
            // CalendarWin_Closed attached earlier.
            this.m_calendarWin.Opened += delegate(object ss, EventArgs ee)
            {
                this.btnSingleDateCalendar.IsSelected = true;
            };
            this.m_calendarWin.Closed += delegate(object ss, EventArgs ee)
            {
                this.btnSingleDateCalendar.IsSelected = false;
            };
        }

        private void SetCloseBtn()
        {
            this.btnClose.Visibility = Setting.VegaLayout == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only when ReelTimeLogo is 1 does the image logo give way to a text logo; otherwise the
        /// XAML defaults remain.
        /// </summary>
        private void SetLogo()
        {
            if(Setting.ReelTimeLogo == 1)
            {
                this.txtLogo.Text = "ReelTime";
                this.txtLogo.Visibility = Visibility.Visible;
                this.imgSOLVIMEX.Visibility = Visibility.Collapsed;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            TimelineMainWin mainWin = Application.Current.MainWindow as TimelineMainWin;
            mainWin.HideMainWin();
        }

        /// <summary>
        /// Points the recent-mode storyboard's first key frame at +sizeBtnCreate and the
        /// create-mode storyboard's first two frames at -sizeBtnNormal, so each slide travels one
        /// button width. It also subscribes both storyboards' Completed events.
        /// </summary>
        private void ChangeAnimator()
        {
            if (TimestampStoryRecent  != null)
            {
                DoubleAnimationUsingKeyFrames ani = (DoubleAnimationUsingKeyFrames)(TimestampStoryRecent.Children[0]);
                if (ani != null)
                {
                    SplineDoubleKeyFrame k1 = (SplineDoubleKeyFrame)ani.KeyFrames[0];
                    if(k1 != null)
                    {
                        k1.Value = this.sizeBtnCreate;
                    }
                }
            }

            if (TimestampStoryCreate != null)
            {
                DoubleAnimationUsingKeyFrames ani = (DoubleAnimationUsingKeyFrames)(TimestampStoryCreate.Children[0]);
                if (ani != null)
                {
                    SplineDoubleKeyFrame k1 = (SplineDoubleKeyFrame)ani.KeyFrames[0];
                    SplineDoubleKeyFrame k2 = (SplineDoubleKeyFrame)ani.KeyFrames[1];
                    if (k1 != null && k2 != null)
                    {
                        k1.Value = -this.sizeBtnNormal;
                        k2.Value = -this.sizeBtnNormal;
                    }
                }
            }
            TimestampStoryRecent.Completed += new EventHandler(TimestampStory_Completed);
            TimestampStoryCreate.Completed += new EventHandler(TimestampStory_Completed);

        }

        /// <summary>
        /// Ctrl or Shift combinations are ignored, and a non-None SystemKey (as with Alt) skips
        /// handling. Delete or the keypad Decimal key asks for confirmation and, on Yes, deletes
        /// the currently filtered items.
        /// </summary>
        private void menuMain_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string strConfirm = Application.Current.TryFindResource("strDeleteAllConfirm") as string;

            if((Keyboard.Modifiers != ModifierKeys.None))
            {
                if((Keyboard.Modifiers & ModifierKeys.Control) > 0 || (Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                {
                    return;
                }
            }

            if(e.SystemKey == System.Windows.Input.Key.None)
            {
                if((e.Key == System.Windows.Input.Key.Delete) || (e.Key == System.Windows.Input.Key.Decimal))
                {
                    if(MessageBoxResult.Yes == TimelinePopupWin.ShowDialog(strConfirm, null, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                    {
                        MRUDataController.GlobalDataSource.DeleteFilteredItems();
                    }                    
                }
            }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            TimelineMainWin.OpenHelpFile();
        }
        /// <summary>
        /// Sorts descending by CreateTime in creation mode, else by LastAccessTime. With animation
        /// it starts the matching storyboard and queues the board's spread animation at Input
        /// priority, so it runs after the current work on the dispatcher.
        /// </summary>
        public  void ApplySortMode(bool withAnimation)
        {
             {
                if (Setting.IsCreationMode)
                {
                    MRUDataController.GlobalDataSource.SortViewSource("CreateTime", System.ComponentModel.ListSortDirection.Descending);

                    if (withAnimation)
                        this.TimestampStory_begin("OnCreatedClick");
                }
                else
                {
                    MRUDataController.GlobalDataSource.SortViewSource("LastAccessTime", System.ComponentModel.ListSortDirection.Descending);

                    if (withAnimation)
                        this.TimestampStory_begin("OnRecentsClick");
                }

                TimelineMainWin timelineWin = Application.Current.MainWindow as TimelineMainWin;
                // The spread animation runs only when the main window is a TimelineMainWin;
                // otherwise only the sort happens.
                if(timelineWin != null)
                {
                    if(withAnimation)
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate
                        {
                            timelineWin.timelineBoard.StartSpreadAnimation(0.3,0,Setting.TimelineFilterSpreadDuration);
                        });
                }
            }
       }

        /// <summary>
        /// A closing click that landed on the calendar button would otherwise reach
        /// CalendarButton_Click and reopen the popup at once.
        /// </summary>
        private void CalendarWin_Closed(object sender, EventArgs e)
        {
            this.m_canOpen = !this.btnSingleDateCalendar.IsMouseOver;
        }
        protected void CalendarButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_canOpen)
            {
                // Each opening resets the view to today's month and clears the selection by
                // setting DateTime.MinValue.
                this.m_calendarWin.calendar.DisplayDate = DateTime.Today;
                this.m_calendarWin.calendar.SelectedDate = DateTime.MinValue;
                this.m_calendarWin.IsOpen = true;
            }
            else
            {
                // m_canOpen is false here, so this sets it back to true and the next click opens
                // normally.
                this.m_canOpen = !this.m_canOpen;
            }
        }
        private void OnTimestampClick(object sender, RoutedEventArgs e)
        {
            if (!this.IsAnimation)
            {
                // The mode is flipped before ApplySortMode, which reads the new value to choose
                // the sort key and storyboard.
                Setting.IsCreationMode = !Setting.IsCreationMode;
                ApplySortMode(true);
            }
        }
        /// <summary>
        /// Any name other than "OnCreatedClick" plays the recent storyboard. IsAnimation is set
        /// after the storyboard starts.
        /// </summary>
        private void TimestampStory_begin(string s)
        {

            if (s.Equals("OnCreatedClick"))
            {
                if (TimestampStoryCreate !=  null)
                    this.BeginStoryboard(TimestampStoryCreate);
            }
            else
            {
                if (TimestampStoryRecent != null)
                    this.BeginStoryboard(TimestampStoryRecent);
            }
            IsAnimation = true;
        }
        /// <summary>
        /// Restores the button opacities for the new mode once the slide ends, then accepts toggle
        /// clicks again.
        /// </summary>
        private void TimestampStory_Completed(object sender, EventArgs e)
        {
            applyTimestampMode();
            IsAnimation = false;
        }

        /// <summary>
        /// Creation mode shows btnNormal and hides btnCreation, and the other mode does the
        /// reverse. Only Opacity changes, so both buttons keep their place in the layout.
        /// </summary>
        private void applyTimestampMode()
        {
            if (Setting.IsCreationMode)
            {
                btnNormal.Opacity = 1;
                btnCreation.Opacity = 0;
            }
            else
            {
                btnNormal.Opacity = 0;
                btnCreation.Opacity = 1;
            }
        }
        
    }
}
