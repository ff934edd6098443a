/*
 * Code-behind for the login view; the constructor only loads its markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console {
    public partial class LoginView : UserControl {
        public LoginView() {
            InitializeComponent();
        }
    }
}
