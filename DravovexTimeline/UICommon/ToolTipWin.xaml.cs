using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dravovex.Timeline.UICommon
{
    /// <summary>
    /// The single tooltip of the timeline items: the hovered entry's file name and full path,
    /// shown next to the item on the side facing away from the docked edge.
    /// </summary>
    public partial class ToolTipWin : Popup
    {
        private static ToolTipWin tooltip = new ToolTipWin();

        /// <summary>
        /// Disabling it (while the board is dragged) keeps ShowTooltip from opening it.
        /// </summary>
        public static ToolTipWin Tooltip
        {
            get { return tooltip; }
        }

        private ToolTipWin()
        {
            this.InitializeComponent();
            this.MouseLeave += this.ToolTipWin_MouseLeave;
        }

        public static void ShowTooltip(TimelineItem item)
        {
            if (item == null || item.Entity == null || !tooltip.IsEnabled)
            {
                return;
            }

            tooltip.lblFileName.Text = item.Entity.FileName;
            tooltip.lblFilePath.Text = item.Entity.FullPath;

            switch (Setting.DockDir)
            {
                case Dock.Top:
                    tooltip.Placement = PlacementMode.Bottom;
                    break;
                case Dock.Left:
                    tooltip.Placement = PlacementMode.Right;
                    break;
                case Dock.Right:
                    tooltip.Placement = PlacementMode.Left;
                    break;
                case Dock.Bottom:
                default:
                    tooltip.Placement = PlacementMode.Top;
                    break;
            }

            // Closed first so that a new target places it anew.
            tooltip.IsOpen = false;
            tooltip.PlacementTarget = item;
            tooltip.IsOpen = true;
        }

        public static void HideTooltip()
        {
            tooltip.IsOpen = false;
        }

        /// <summary>
        /// Items leave the tooltip open while the pointer moves onto it; it closes once the
        /// pointer leaves it.
        /// </summary>
        protected void ToolTipWin_MouseLeave(object sender, MouseEventArgs e)
        {
            HideTooltip();
        }
    }
}
