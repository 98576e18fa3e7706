/*
 * Screen-selection and geometry helpers built on WinForms Screen and the Setting values. They find
 * the screen with a docked taskbar and the working area to use, which Setting.RectParam replaces
 * when Setting.UseRectCommand is on. They also compute a rectangle spanning all monitors and pick
 * screens by index, by point or by position relative to the primary screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Dravovex.Common;

namespace Dravovex.Timeline.UICommon
{
    public class ScreenHelper
    {
        public static Boolean IsAllowDisplayOnTwoScreens()
        {
            return true;
        }

        public static Screen GetScreenOfTaskbar()
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                // A screen whose working area differs from its bounds has space reserved, such as
                // for a taskbar. The first such screen is returned, otherwise the primary screen.
                if (screen.WorkingArea != screen.Bounds)
                {
                    return screen;
                }
            }
            return Screen.PrimaryScreen;
        }

        public static Rectangle GetWorkingArea(Screen currentScreen)
        {
            // While the rect command is active, the screen passed in is ignored.
            if (Setting.UseRectCommand)
                return Setting.RectParam;
            else
                return currentScreen.WorkingArea;
        }

        public static Rectangle GetBounds(Screen currentScreen)
        {
            return currentScreen.Bounds;
        }

        public static RECT GetAppropriatedRect()
        {
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            // Left becomes the smallest left edge (never above 0), top the largest top edge (never
            // below 0), bottom the smallest bottom edge and right the largest right edge. Example:
            // screens 0,0–1920,1080 and 1920,0–3200,1024 give left 0, top 0, right 3200, bottom
            // 1024.
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle rect = screen.Bounds;
                left = left > rect.Left ? rect.Left : left;
                top = top < rect.Top ? rect.Top : top;
                bottom = (bottom == 0) ? rect.Bottom : bottom;
                bottom = rect.Bottom < bottom ? rect.Bottom : bottom;
                right = right < rect.Right ? rect.Right : right;
            }
            return new RECT() { left = left, top = top, right = right, bottom = bottom };
        }

        public static Screen GetScreenByIndex(int nIndex)
        {
            // An out-of-range index returns null rather than throwing.
            if (nIndex >= 0 && nIndex < Screen.AllScreens.Length)
            {
                return Screen.AllScreens[nIndex];
            }

            return null;
        }

        public static Screen GetScreenFromPoint(Point pt)
        {
            return Screen.FromPoint(pt);
        }

        public static Boolean IsVegaLayoutEnable()
        {    
            // Only the exact value 1 enables the layout.
            if (Setting.VegaLayout != 1) return false;

            return true;
        }

        static public int FindScreenIndex(Screen sc)
        {
            for (int i=0; i<Screen.AllScreens.Length; i++)
            {
                if (sc.Equals(Screen.AllScreens[i]))
                    return i;
            }
            // A screen that matches no entry falls back to index 0.
            return 0;
        }
        public static Screen FindScreen(ref int index)
        {
            // With the rect command, the screen holding the largest part of Setting.RectParam is
            // returned and index is rewritten to its position. Otherwise an index past the last
            // screen is reset to 0 and the primary screen is returned.
            if (Setting.UseRectCommand)
            {
                Screen nextScreen = Screen.FromRectangle(Setting.RectParam);
                index = ScreenHelper.FindScreenIndex(nextScreen);         
                return nextScreen;                
            }
            else 
            {
                if (Screen.AllScreens.Length > index)
                    return Screen.AllScreens[index];
                else
                {
                    index = 0;
                    return Screen.PrimaryScreen;
                }
            }
        }
        public static Screen GetUpperScreen()
        {
            return Screen.PrimaryScreen;
        }
        public static Screen GetLowerScreen()
        {
            Screen secondScreen = null;
            // Probes just below the primary screen, then to its right, above it and to its left,
            // returning the first probe that lands on a non-primary screen. Screen.FromPoint
            // returns the nearest screen when none contains the point, so on a single monitor the
            // last probe returns the primary screen itself.
            secondScreen = Screen.FromPoint(new Point(1, Screen.PrimaryScreen.Bounds.Height + 1));
            if (secondScreen != null && !secondScreen.Primary) return secondScreen;

            secondScreen = Screen.FromPoint(new Point(Screen.PrimaryScreen.Bounds.Width + 1, 1));
            if (secondScreen != null && !secondScreen.Primary) return secondScreen;

            secondScreen = Screen.FromPoint(new Point(1, -1));
            if (secondScreen != null && !secondScreen.Primary) return secondScreen;

            secondScreen = Screen.FromPoint(new Point(-1, 1));
            return secondScreen;
        }

    }

}
