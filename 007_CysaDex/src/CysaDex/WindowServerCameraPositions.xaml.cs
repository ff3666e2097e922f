/*
 * Dialog asking whether the server's camera layout should match this client's or be reset. Either
 * action button stores its choice, asks through a yes/no message box whether to make it the
 * default on server start, and closes with DialogResult true. Cancel closes with false and leaves
 * the constructor's defaults of MatchClient and true in place.
 */
using System.Windows;
using System.Windows.Controls;

namespace CysaDex
{
	public partial class WindowServerCameraPositions : Window
	{
        public enum CameraPositionSelection { MatchClient, Reset }

        public CameraPositionSelection PositionSelection { get; set; }

        public bool SetAsStartUpDefault { get; set; }

        public WindowServerCameraPositions()
        {
            this.InitializeComponent();

            PositionSelection = CameraPositionSelection.MatchClient;
            SetAsStartUpDefault = true;
        }

        private void ButtonMatch_Click(object sender, RoutedEventArgs e)
        {
            PositionSelection = CameraPositionSelection.MatchClient;
            SetAsStartUpDefault = _SetAsDefaultDialog();
            
			this.DialogResult = true;
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            PositionSelection = CameraPositionSelection.Reset;
            SetAsStartUpDefault = _SetAsDefaultDialog();

			this.DialogResult = true;
		}

        /// <summary>
        /// The message box is modal, so the dialog closes only after the user answers.
        /// </summary>
        private bool _SetAsDefaultDialog()
        {
            MessageBoxResult result = MessageBox.Show( "Make this the default camera arrangement on server start ?", "Set As Default", MessageBoxButton.YesNo );
            return result == MessageBoxResult.Yes;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
