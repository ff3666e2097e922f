/*
 * Shows a progress window that runs a caller-supplied operation on a thread-pool thread and
 * reports how it ended. The caller assigns a ProgressSplashCallback holding the operation, its
 * state and display settings, then shows the window. On Loaded a one-shot timer starts the
 * operation, which can push status text back through a message delegate marshalled onto the
 * dispatcher. Success sets DialogResult to true. Failure or Cancel switches to an error view whose
 * button closes with false, or closes at once when DisplayFailure is off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValriRen.Utilities.Logging;
using System.Threading;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Interaction logic for ProgressSplash.xaml
    /// </summary>
    public partial class ProgressSplash : Window
    {
        #region inner classes

        /// <summary>
        /// Display settings: owner, placement, both label texts and whether the button starts
        /// enabled. StartupLocation defaults to CenterOwner, and both constructors leave
        /// AllowCancel false.
        /// </summary>
        public class ProgressSplashInitArgs
        {
            #region member variables

            Window _owner = null;
            WindowStartupLocation _startupLocation = WindowStartupLocation.CenterOwner;
            string _topMessage = null;
            string _bottomMessage = null;
            bool _allowCancel = false;

            #endregion

            #region properties

            public Window Owner
            {
                get { return _owner; }
                set { _owner = value; }
            }

            public WindowStartupLocation StartupLocation
            {
                get { return _startupLocation; }
                set { _startupLocation = value; }
            }

            public string TopMessage
            {
                get { return _topMessage; }
                set { _topMessage = value; }
            }

            public string BottomMessage
            {
                get { return _bottomMessage; }
                set { _bottomMessage = value; }
            }

            public bool AllowCancel
            {
                get { return _allowCancel; }
                set { _allowCancel = value; }
            }

            #endregion

            public ProgressSplashInitArgs()
            {
                AllowCancel = false;
            }

            public ProgressSplashInitArgs(Window owner, WindowStartupLocation startup_location, string top_message, string bottom_message)
            {
                Owner = owner;
                StartupLocation = startup_location;
                TopMessage = top_message;
                BottomMessage = bottom_message;
                AllowCancel = false;
            }
        }

        #endregion


        #region member variables

        /// <summary>
        /// The operation receives the caller's state object and a message callback for status
        /// updates, and returns true on success. It runs on a thread-pool thread, not the UI
        /// thread.
        /// </summary>
        public delegate bool ProgressCallbackDelegate(object state, ProgressUIUpdateCallbackDelegate cb);
        public delegate void ProgressUIUpdateCallbackDelegate(string message);

        private const string BUTTON_TEXT_CANCEL = "Cancel";
        private const string BUTTON_TEXT_CLOSE = "Close";
        private object _state = null;
        private DebugLogging _debug_log = new DebugLogging();
        private ProgressCallbackDelegate _callback = null;
        private Timer _t_delay = null;

        #endregion

        #region properties

        /// <summary>
        /// True keeps the window open after a failure to show the error. False makes _DiaplyErrorUI
        /// close it at once with DialogResult false.
        /// </summary>
        private bool _display_return = true;
        public bool DisplayFailure
        {
            get { return _display_return; }
            set { _display_return = value; }
        }



        /// <summary>
        /// This property is write-only and applies the init args to the window and labels. Assign
        /// it before the window loads, because Loaded starts the operation from the fields set
        /// here. InitArgs is dereferenced, so it must not be null.
        /// </summary>
        public ProgressSplashCallback Callback
        {
            set
            {
                this._callback = value.Callback;
                this._state = value.State;

                //init args
                this.Owner = value.InitArgs.Owner;
                this.WindowStartupLocation = value.InitArgs.StartupLocation;
                
                labelTop.Content = value.InitArgs.TopMessage;
                labelBottom.Content = value.InitArgs.BottomMessage;

                buttonCancel.IsEnabled = value.InitArgs.AllowCancel;
            }
        }



        #endregion

        public ProgressSplash()
        {
            _debug_log.Enabled = true;
            InitializeComponent();
            DisplayFailure = true;
            buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
            this.Loaded += new RoutedEventHandler(WindowProgress_Loaded);
        }


        


        

        void WindowProgress_Loaded(object sender, RoutedEventArgs e)
        {
            _ThreadedConnectStart();
        }

        #region connect thread
        private void _ThreadedConnectStart()
        {
            // Without a state object the operation never starts and the window goes straight to
            // the error view.
            if (_state == null)
            {
                _DiaplyErrorUI("Missing Required Information");
            }
            else
            {
                //connect in 200 ms time because winform problem
                _t_delay = new Timer(new TimerCallback(_t_delay_cb));
                // One-shot after 200 ms. The timer is held in a field, and the callback runs
                // on a pool thread without touching the UI directly.
                _t_delay.Change(200, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on the pool thread and blocks until the operation returns. error_message stays
        /// empty, and the failure path shows no text of its own, so the status label keeps the last
        /// message the operation sent.
        /// </summary>
        private void _t_delay_cb(object state)
        {
            string error_message = string.Empty;
            bool result = _callback.Invoke(_state, ProcessUIinfo);
            _ThreadedConnectResult(result, error_message);
        }

        /// <summary>
        /// This is handed to the operation as its message callback, so it may be called from the
        /// worker thread.
        /// </summary>
        private void ProcessUIinfo(string message)
        {
            _UpdateStatusMessage(message);
        }    
    

        private delegate void _ThreadedConnectResultDelegate(bool success, string message);
        private void _ThreadedConnectResult(bool success, string message)
        {
            // Reached from the worker thread, so the first pass re-queues this method on the
            // dispatcher and the second pass does the work.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new _ThreadedConnectResultDelegate(_ThreadedConnectResult), success, message);
            }
            else
            {
                // Drops the result if the window is no longer visible or already shows the error
                // view. For example, the user pressed Cancel while the operation kept running.
                if (!IsVisible || (string)buttonCancel.Content == BUTTON_TEXT_CLOSE)
                    return;
                if (success)
                {
                    CircularProgress1.ChangeOpacity(1.0);
                    CircularProgress1.Stop();
                    labelBottom.Content = "Connection Successfull";
                    // Setting DialogResult closes the dialog, and ShowDialog returns true.
                    DialogResult = true;
                    buttonCancel.IsEnabled = true;
                }
                else
                {
                    _DiaplyErrorUI();
                }
            }
        }
        #endregion


        private delegate void _UpdateStatusMessageDelegate(string message);
        private void _UpdateStatusMessage(string message)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new _UpdateStatusMessageDelegate(_UpdateStatusMessage), message);
            }
            else
            {
                labelBottom.Content = message;
            }
        }

        

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The button text serves as the state. While it reads Cancel, a click switches to the
            // error view. Once _DiaplyErrorUI has set it to Close, a click closes the window with
            // false.
            if ((string)buttonCancel.Content == BUTTON_TEXT_CANCEL)
            {
                _DiaplyErrorUI("Connection Cancelled.");
            }
            else if ((string)buttonCancel.Content == BUTTON_TEXT_CLOSE)
            {
                DialogResult = false;
            }
        }
        public void SetTopMessage(string message)
        {
            labelTop.Content = message;
        }
        public void SetBottomMessage(string message)
        {
            labelBottom.Content = message;
        }      

        private void _DiaplyErrorUI()
        {
            _DiaplyErrorUI(string.Empty);
        }
        
        /// <summary>
        /// Touches controls, so it must run on the UI thread. An empty message leaves the bottom
        /// label unchanged. Setting the button to Close also makes _ThreadedConnectResult ignore
        /// any later result.
        /// </summary>
        private void _DiaplyErrorUI(string message)
        {
            CircularProgress1.ChangeColour(Brushes.Red);
            CircularProgress1.ChangeOpacity(1.0);
            CircularProgress1.Stop();
            labelTop.Content = "Connection Error.";
            if(!string.IsNullOrEmpty(message))
                labelBottom.Content = message;
            buttonCancel.Content = BUTTON_TEXT_CLOSE;
            buttonCancel.IsEnabled = true;

            if(!DisplayFailure)
                DialogResult = false;
        }

        /// <summary>
        /// Bundle for the Callback setter: the operation, the state object passed to it, and the
        /// display settings.
        /// </summary>
        public class ProgressSplashCallback
        {
            private object _state = null;
            private ProgressCallbackDelegate _callback = null;
            private ProgressSplashInitArgs _initargs = null;

            public object State
            {
                get { return _state; }
                set { _state = value; }
            }

            public ProgressCallbackDelegate Callback
            {
                get { return _callback; }
                set { _callback = value; }
            }

            public ProgressSplashInitArgs InitArgs
            {
                get { return _initargs; }
                set { _initargs = value; }
            }

            public ProgressSplashCallback(ProgressCallbackDelegate callback, object state, ProgressSplashInitArgs initargs)
            {
                Callback = callback;
                State = state;
                InitArgs = initargs;
            }
        }

    }
}
