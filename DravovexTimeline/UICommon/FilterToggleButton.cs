using System.Windows.Controls.Primitives;
using System.Windows;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Toggle button with IsNotify and IsSelected flags, separate from IsChecked.
    /// </summary>
    public class FilterToggleButton : ToggleButton
    {
        public static readonly DependencyProperty IsNotifyProperty = DependencyProperty.RegisterAttached("IsNotify", typeof(bool), typeof(FilterToggleButton), new PropertyMetadata(false));
        public bool IsNotify
        {
            get
            {
                return (bool)GetValue(IsNotifyProperty);
            }
            set
            {
                SetValue(IsNotifyProperty, value);
            }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected", 
            typeof(bool), 
            typeof(FilterToggleButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        public FilterToggleButton()
        {
            // Clicking does not take keyboard focus.
            this.Focusable = false;
        }
        public void onNotifySwitch(bool b)
        {
            IsNotify = b;
        }



    }
}
