using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

using ValriRen.WPF.Utilities;

/// <summary>
/// QUICK SETUP CAMERAS REPORT DIALOG
/// Displays a report of the result, for each IP Camera that was configured
/// </summary>
namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowQuickCameraSetupReport.xaml
    /// </summary>
    public partial class WindowQuickCameraSetupReport : Window
    {
        #region INTERNALCLASS
        /// <summary>
        /// Setup report
        /// </summary>
        public class SetupReport
        {

            /// <summary>
            /// One row of the report grid; IP, Name and MACAddress are left null on the placeholder
            /// row added when there is nothing to report.
            /// </summary>
            public String   IP              { set; get; }
            public String   Name            { set; get; }
            public String   MACAddress      { set; get; }
            public String   Result          { set; get; }
            public Boolean  Success         { set; get; }
            /// <summary>
            /// Read-only and derived from Success, so it never raises a change notice; set Success
            /// before the row is shown.
            /// </summary>
            public Brush    ResultColour    
            {
                get
                {
                    return Success ? Brushes.Green : Brushes.Red;
                }
            }
        }
        #endregion

        /// <summary>
        /// Callers fill this between construction and ShowDialog; the grid is bound to it only on
        /// Loaded.
        /// </summary>
        public ObservableCollection<SetupReport> Reports { set; get; }

        #region CONSTRUCTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public WindowQuickCameraSetupReport()
        {
            InitializeComponent();
            //Create collection of completed camera setups
            Reports = new ObservableCollection<SetupReport>();
            //On start up
            this.Loaded += WindowQuickCameraSetupReport_Loaded;
        }
        #endregion
        #region EVENTHANDLER
        #region SYSTEM
        /// <summary>
        /// On start up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowQuickCameraSetupReport_Loaded(object sender, RoutedEventArgs e)
        {
            //Set data to binding
            DataGridReports.DataContext = Reports;

            //If no reports
            if(Reports.Count==0)
            {
                // With an empty collection the grid would show no rows, so a single red
                // placeholder row is added; it also makes Reports non-empty for any caller reading
                // it afterwards.
                SetupReport _r=new SetupReport();
                _r.Success=false;
                _r.Result="Nothing To Report";
                Reports.Add(_r);
            }
        }
        #endregion
        #region USERINTERFACE
        /// <summary>
        /// 'Add More' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAddMore_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller to run setup again for more cameras, not that the report was
            // rejected.
            this.DialogResult=false;

        }

        /// <summary>
        /// 'OK' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult=true;
        }

        #endregion
        #endregion
    }
}
