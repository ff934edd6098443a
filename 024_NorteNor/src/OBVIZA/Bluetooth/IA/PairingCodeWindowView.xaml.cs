using System.Windows;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    public partial class PairingCodeWindowView : Window
    {
        public PairingCodeWindowView()
        {
            InitializeComponent();
        }
    }
}
