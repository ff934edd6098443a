/*
 * Code-behind for the password prompt's WPF user control; its constructor only loads the layout
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using NorteNor.Toolkit.Wpf;

namespace NorteNor.OBVIZA.Password {
	using W = PasswordAuthenticationView;

	public partial class PasswordAuthenticationView : UserControl {
		public PasswordAuthenticationView() {
			InitializeComponent();
		}
	}
}
