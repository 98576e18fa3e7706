using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Dravovex.Timeline.UICommon
{
	/// <summary>
	/// Interaction logic for CommonStyle.xaml
	/// </summary>
	public partial class CommonStyle : ResourceDictionary
	{
		/// <summary>
		/// The code-behind class named by x:Class in CommonStyle.xaml. It adds nothing to the
		/// dictionary.
		/// </summary>
		public CommonStyle()
		{
		}
	}
}
