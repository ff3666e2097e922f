/*
 * A modal dialog for picking a restart kind. On load it fills a combo box with three fixed labels,
 * and OK maps the chosen label back to a ServerRestartMethod in RestartMethod before closing with
 * DialogResult true. Cancel closes with false and leaves RestartMethod at the value set on load,
 * so callers should read it only after a true result.
 */
using System;
using System.Windows;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowServerRestartOptions.xaml
    /// </summary>
    public partial class WindowServerRestartOptions : Window
    {
        /// <summary>
        /// Each value pairs with one label field below, and OK turns the selected label into one of
        /// these.
        /// </summary>
        public enum ServerRestartMethod
        {
            RestartDevices,
            RestartNVRSoftware,
            RestartServer
        }
        #region PROPERTIE
        public ServerRestartMethod RestartMethod { set; get; }
        #endregion
        #region FIELD
        /// <summary>
        /// These strings are both the combo items and the keys ButtonOk_Click compares against, so
        /// editing a label changes what is shown and what it maps to at once.
        /// </summary>
        private String TEXT_RESTART_CAPTURE="Capturing";
        private String TEXT_RESTART_SOFTWARE="Server Software";
        private String TEXT_RESTART_MACHINE="Server Machine";
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public WindowServerRestartOptions()
        {
            InitializeComponent();
            this.Loaded += WindowServerRestartOptions_Loaded;
        }
        #endregion
        #region EVENTHANDLER
        #region SYSTEM
        /// <summary>
        /// On start up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowServerRestartOptions_Loaded(object sender, RoutedEventArgs e)
        {
            // Set on load so that a cancelled dialog leaves RestartMethod at RestartDevices.
            RestartMethod = ServerRestartMethod.RestartDevices;

            ComboBoxSelection.Items.Add(TEXT_RESTART_CAPTURE);
            ComboBoxSelection.Items.Add(TEXT_RESTART_SOFTWARE);
            ComboBoxSelection.Items.Add(TEXT_RESTART_MACHINE);
            
            // The combo starts on the server software option, which differs from the
            // RestartDevices default above until OK is pressed.
            ComboBoxSelection.SelectedItem = TEXT_RESTART_SOFTWARE;
        }
        #endregion
        #region USERINTERFACE
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK does nothing and the dialog stays open.
            if (ComboBoxSelection.SelectedItem != null)
            {
                // The checks use string value equality and the labels differ, so at most one
                // matches; for example, selecting "Server Machine" gives RestartServer.
                if ((String)ComboBoxSelection.SelectedItem == TEXT_RESTART_CAPTURE)
                    RestartMethod = ServerRestartMethod.RestartDevices;
                if ((String)ComboBoxSelection.SelectedItem == TEXT_RESTART_SOFTWARE)
                    RestartMethod = ServerRestartMethod.RestartNVRSoftware;
                if ((String)ComboBoxSelection.SelectedItem == TEXT_RESTART_MACHINE)
                    RestartMethod = ServerRestartMethod.RestartServer;

                this.DialogResult = true;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion
        #endregion
    }
}
