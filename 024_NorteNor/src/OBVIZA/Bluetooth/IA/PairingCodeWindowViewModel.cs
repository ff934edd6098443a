using Caliburn.Micro;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    /// <summary>
    /// Shows the code a device displays while it pairs, for the user to compare; the enrollment
    /// page closes it once pairing has ended.
    /// </summary>
    public class PairingCodeWindowViewModel : Screen
    {
        private readonly IWindowManager windowManager;

        public PairingCodeWindowViewModel(IWindowManager windowManager, string code)
        {
            this.windowManager = windowManager;
            Code = code;
        }

        public string Code { get; }

        public bool? ShowDialog()
        {
            return windowManager.ShowDialog(this);
        }

        public void Close()
        {
            TryClose();
        }
    }
}
