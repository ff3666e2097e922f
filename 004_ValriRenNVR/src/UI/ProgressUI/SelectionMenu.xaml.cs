/*
 * A progress window that runs a caller-supplied callback on a BackgroundWorker and shows a
 * spinning indicator, status text and a Cancel/Close button. Callers assign DialogArgs after
 * construction to supply the callback, state, messages and options. The Loaded handler then sizes
 * the window, creates the spinner and starts the worker. The callback receives ProcessUIinfo,
 * through which it posts status text to the UI thread and polls for cancellation. When the worker
 * finishes, the outcome turns the spinner green or red and either sets DialogResult or switches
 * the button to Close so the user dismisses the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace ValriRen.NVR.UI.ProgressUI
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class SelectionMenu : Window
    {
        private const string BUTTON_TEXT_CANCEL = "Cancel";
        private const string BUTTON_TEXT_CLOSE = "Close";

        /// <summary>
        /// Created in the Loaded handler and null until then.
        /// </summary>
        public BackgroundWorker BWorker { get; set; }

        /// <summary>
        /// Set only by the Cancel button; it forces a false result even if the callback returned
        /// true.
        /// </summary>
        private bool _usercancelled = false;

        /// <summary>
        /// Set once the window has closed, so the completion handler leaves the UI alone.
        /// </summary>
        private bool _closed = false;

        #region Delegates

        private delegate void _UpdateStatusMessageDelegate(string message);

        #endregion

        #region " Private Properties "

        private object _state;

        private ProgressCallbackDelegate _callback;

        private CounterRotatingCircles CircularProgress1;

        private ProgressDialogInitArgs _DialogArgs = new ProgressDialogInitArgs();

        /// <summary>
        /// Container for all settings/properties necessary to initialize this dialog,
        /// (which will last for the lifetime of this dialog).
        /// Setting this property stores the params and applies them to the UI.
        /// </summary>
        public ProgressDialogInitArgs DialogArgs
        {
            get { return _DialogArgs; }
            // The setter writes to labels and the button, so it must run after
            // InitializeComponent, which the constructor calls.
            set
            {
                _DialogArgs = value;

                // Store them for use at appropriate point
                _callback = _DialogArgs.Callback;
                _state = _DialogArgs.State;

                this.Owner = _DialogArgs.Owner;
                this.WindowStartupLocation = _DialogArgs.StartupLocation;

                labelTop.Content = _DialogArgs.TopMessage;
                labelBottom.Content = _DialogArgs.BottomMessage;

                // The Cancel button is usable only when the work supports cancellation, which
                // matches WorkerSupportsCancellation set in Loaded.
                this.buttonCancel.IsEnabled = _DialogArgs.SupportsCancellation;
            }
        }

        #endregion

        #region Contructor

        public SelectionMenu()
        {
            this.InitializeComponent();
            this.buttonCancel.IsEnabled = false;
            this.buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
            this.Loaded += new RoutedEventHandler(WindowProgress_Loaded);
            this.Closed += new EventHandler(WindowProgress_Closed);
        }
        #endregion

        #region Private

        /// <summary>
        /// Reads DialogArgs and starts the work, so DialogArgs must be assigned before the window
        /// is shown.
        /// </summary>
        private void WindowProgress_Loaded(object sender, RoutedEventArgs e)
        {
            //set the window size
            this.Height = _DialogArgs.WindowSize.Height;
            this.Width = _DialogArgs.WindowSize.Width;

            //create the progress indicator
            CounterRotatingCircles.CounterRotatingCirclesParams crc_param = new CounterRotatingCircles.CounterRotatingCirclesParams(this.canvasProgressImage, new Point(30,30));
            crc_param.Opacity = 0.7;
            crc_param.Scale = 0.3;


            CircularProgress1 = new CounterRotatingCircles(crc_param);
            //kick off the backgroundworker with our lengthy proceduce

            BWorker = new BackgroundWorker();
            // Carries over the cancellation option. CancelAsync throws on a worker without
            // cancellation support, which is why the Closed handler checks this first.
            BWorker.WorkerSupportsCancellation = DialogArgs.SupportsCancellation;
            BWorker.DoWork += new DoWorkEventHandler(BWorker_DoWork);
            BWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BWorker_RunWorkerCompleted);

            BWorker.RunWorkerAsync();
        }

        private void WindowProgress_Closed(object sender, EventArgs e)
        {
            _closed = true;
            if (BWorker != null && BWorker.WorkerSupportsCancellation)
                BWorker.CancelAsync();
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so the
        /// controls can be updated directly.
        /// </summary>
        private void BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Once the window has been closed there is no UI left to update.
            if (_closed) return;
            // The callback's result is unboxed as bool; a callback that throws leaves Result
            // unreadable, so that case is treated as failure.
            bool boolReturnValue = e.Error == null && (bool)e.Result;
            if (_usercancelled) boolReturnValue = false;

            // On success the spinner turns green and shows the success text. The window closes at
            // once unless DisplaySuccessMessage keeps it open, in which case Close is offered with
            // true in its Tag.
            if (boolReturnValue)
            {
                CircularProgress1.ChangeColour(System.Windows.Media.Brushes.ForestGreen);
                CircularProgress1.ChangeOpacity(1);
                CircularProgress1.Stop();

                labelBottom.Content = _DialogArgs.SuccessMessage;
                // Setting DialogResult closes a window shown with ShowDialog.
                if (!_DialogArgs.DisplaySuccessMessage)
                    DialogResult = boolReturnValue;
                else
                {
                    buttonCancel.Content = BUTTON_TEXT_CLOSE;
                    buttonCancel.IsEnabled = true;
                    buttonCancel.Tag = boolReturnValue;
                }
            }
            else
            {
                if (_usercancelled)
                {
                    // On cancellation the cancellation text replaces the failure text in the top
                    // label.
                    _DiaplyErrorUI(_DialogArgs.CancellationMessage);
                    if (!_DialogArgs.DisplayCancellationMessage)
                        DialogResult = false;
                    else
                    {
                        this.buttonCancel.IsEnabled = true;
                        // The button already reads Close after _DiaplyErrorUI, so a click sets
                        // DialogResult from this false Tag.
                        this.buttonCancel.Tag = false;
                    }
                }
                else
                {
                    // On failure, including a callback exception, the top label shows
                    // FailureMessage.
                    _DiaplyErrorUI();
                    if (!_DialogArgs.DisplayFailureMessage)
                        DialogResult = false;
                    else
                    {
                        this.buttonCancel.IsEnabled = true;
                        this.buttonCancel.Tag = false;
                    }
                }
            }
        }

        private void BWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Whatever the callback returns becomes e.Result and must
            // be a bool for the cast in the completion handler.
            e.Result = _callback(_DialogArgs.State, new ProgressUIUpdateCallbackDelegate(this.ProcessUIinfo));
        }

        /// <summary>
        /// Passed to the callback. Null or empty messages are skipped, and the return value becomes
        /// true once cancellation has been requested, so the callback can stop when it sees true.
        /// </summary>
        private bool ProcessUIinfo(string message)
        {
            if (message != null && message != "")
                _UpdateStatusMessage(message);
            return (BWorker.CancellationPending);
        }

        private void _UpdateStatusMessage(String message)
        {
            // Called from the worker thread, so the update is posted asynchronously to the UI
            // thread by re-entering this method there; the worker does not wait for it.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                    new _UpdateStatusMessageDelegate(this._UpdateStatusMessage),
                    new object[] { message });
            }
            else
            {
                labelBottom.Content = message;
                labelBottom.UpdateLayout();
            }
        }


        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The button's text decides the action. While it reads Cancel, a click requests
            // cancellation and disables the button; once it reads Close, a click ends the dialog
            // with the result kept in Tag.
            if (buttonCancel.Content as string == BUTTON_TEXT_CANCEL)
            {
                _usercancelled = true;
                this.buttonCancel.IsEnabled = false;
                BWorker.CancelAsync();
            }
            else if (buttonCancel.Content as string == BUTTON_TEXT_CLOSE)
            {
                DialogResult = (bool)buttonCancel.Tag;
            }
        }


        #endregion

        #region "Public Methods"

        /// <summary>
        /// Modifies the progress dialog's top message after it has been initialized.
        /// </summary>
        /// <param name="message"></param>
        public void SetTopMessage(String message)
        {
            labelTop.Content = message;
        }


        /// <summary>
        /// Modifies the progress dialog's bottom message after it has been initialized.
        /// </summary>
        /// <param name="message"></param>
        public void SetBottomMessage(string message)
        {
            labelBottom.Content = message;
        }

        /// <summary>
        /// Shows the portion of the progress dialog that tells the user that an error occurred.
        /// </summary>
        private void _DiaplyErrorUI()
        {
            _DiaplyErrorUI(string.Empty);
        }

        /// <summary>
        /// Marks failure: the spinner turns red and stops, and the top label shows FailureMessage
        /// unless a non-empty message overrides it. The button becomes an enabled Close.
        /// </summary>
        private void _DiaplyErrorUI(string message)
        {
            CircularProgress1.ChangeColour(System.Windows.Media.Brushes.Red);
            CircularProgress1.ChangeOpacity(1);
            CircularProgress1.Stop();

            labelTop.Content = _DialogArgs.FailureMessage;

            if (!string.IsNullOrEmpty(message))
                labelTop.Content = message;

            buttonCancel.Content = BUTTON_TEXT_CLOSE;
            buttonCancel.IsEnabled = true;
        }


        #endregion
    }
}
