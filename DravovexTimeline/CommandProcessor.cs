using System;
using System.Collections;
using System.Globalization;

namespace Dravovex.Timeline
{
    /// <summary>
    /// Reads the start-up arguments into a table keyed by AppStartupCommand and hands the table to
    /// the callback. "/close", "/hide", "/show" and "/home" are flags with no value;
    /// "/rect:x,y,width,height" carries a System.Drawing.Rectangle. Names ignore case; other
    /// arguments, and a "/rect" whose value is not four integers, are skipped.
    /// </summary>
    public class CommandProcessor
    {
        private CommandCallBack callBack;

        public CommandProcessor(CommandCallBack callBack)
        {
            this.callBack = callBack;
        }

        public void CommandProcessorStart(string[] args)
        {
            Hashtable htPara = new Hashtable();

            foreach (string arg in args)
            {
                if (!arg.StartsWith("/"))
                {
                    continue;
                }

                int colon = arg.IndexOf(':');
                string name = (colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1)).ToLower();
                string value = (colon < 0 ? string.Empty : arg.Substring(colon + 1));

                switch (name)
                {
                    case "close":
                        htPara[AppStartupCommand.CLOSE] = null;
                        break;

                    case "hide":
                        htPara[AppStartupCommand.HIDE] = null;
                        break;

                    case "show":
                        htPara[AppStartupCommand.SHOW] = null;
                        break;

                    case "home":
                        htPara[AppStartupCommand.HOME] = null;
                        break;

                    case "rect":
                        string[] parts = value.Split(',');
                        int[] nums = new int[4];
                        if (parts.Length == 4
                            && Int32.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out nums[0])
                            && Int32.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out nums[1])
                            && Int32.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out nums[2])
                            && Int32.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out nums[3]))
                        {
                            htPara[AppStartupCommand.RECT] = new System.Drawing.Rectangle(nums[0], nums[1], nums[2], nums[3]);
                        }
                        break;
                }
            }

            callBack(htPara);
        }
    }
}
