namespace Intel.Authenticate.PtdPin
{
    using System.Windows.Controls;

    /// <inheritdoc/>
    public partial class IntelPtdPinEnrollmentPageView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntelPtdPinEnrollmentPageView"/> class.
        /// </summary>
        public IntelPtdPinEnrollmentPageView()
        {
            // Loads the XAML so the named buttons and text blocks exist before any code reaches
            // them.
            this.InitializeComponent();
        }
    }
}
