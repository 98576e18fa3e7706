using System.Windows.Controls.Primitives;
using System.Windows;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// Toggle button with IsNotify and IsSelected flags, separate from IsChecked.
    /// </summary>
    public class VeldeVio : ToggleButton
    {
        public static readonly DependencyProperty IsNotifyProperty = DependencyProperty.RegisterAttached("IsNotify", typeof(bool), typeof(VeldeVio), new PropertyMetadata(false));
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
            typeof(VeldeVio),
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

        public VeldeVio()
        {
            // Clicking does not take keyboard focus.
            this.Focusable = false;
        }
        public void onNortfySwitch(bool b)
        {
            IsNotify = b;
        }



    }
}
