namespace NorteNor.OBVIZA
{
    using Caliburn.Micro;
    using NorteNor.OBVIZA.Properties;

    /// <summary>
    /// Asks whether a page with unsaved changes may close: ShowDialog is true when the user
    /// discards the changes (OK) and false when they stay (Cancel or closing the dialog).
    /// </summary>
    public class UnsavedChangedViewModel : MessageBoxViewModel
    {
        public UnsavedChangedViewModel(IWindowManager windowManager) : base(windowManager)
        {
            Content = Resources.Message_UnsavedChanges;
            Commands.Add(Resources.Button_OK);
            Commands.Add(Resources.Button_Cancel);
            CancelIndex = 1;
            DefaultIndex = 1;
        }

        public new bool ShowDialog()
        {
            return base.ShowDialog() == 0;
        }
    }
}
