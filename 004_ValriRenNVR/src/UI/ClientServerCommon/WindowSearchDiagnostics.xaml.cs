namespace ValriRen.NVR.UI.ClientServerCommon
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WindowSearchDiagnostics.xaml
    /// </summary>
    public partial class WindowSearchDiagnostics : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowSearchDiagnostics"/> class.
        /// </summary>
        public WindowSearchDiagnostics()
        {
            // Builds the controls declared in the XAML, so DiagDisplayTextbox and buttonClose are
            // null until this has run.
            this.InitializeComponent();
        }
    }
}
