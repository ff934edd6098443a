/*
 * WPF code-behind whose constructor only loads the control's XAML.
 */
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console
{
	public partial class AboutPageView : UserControl
	{
		public AboutPageView()
		{
			InitializeComponent();
		}
	}
}
