#region using

using System.Windows.Controls;

#endregion

namespace NorteNor.OBVIZA.RecoveryQuestions
{
	/// <summary>
	/// Interaction logic for EnrollmentPageView.xaml.
	/// </summary>
	public partial class EnrollmentPageView : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the markup and must run before the control is used.
		/// </summary>
		public EnrollmentPageView ()
		{
			InitializeComponent();
		}
	}
}
