/*
 * Binds one site row in the grid. Name and Host mirror the Sitename and Host of the held
 * UniversalConnectionInformation: their setters write through to it, and the Connection setter
 * copies back from it. Most setters raise PropertyChanged so bindings refresh. A DispatcherTimer
 * started at construction pulses the status and label colours through a fading DarkSlateBlue until
 * MachineType or StatusColour is assigned, which stops it; RestartAnimation resumes it. The
 * _sync_animator lock guards the colour state shared by the tick handler and those setters.
 */
using ValriRen.NVR;
using System.ComponentModel;
using System.Windows.Media;
using System;

namespace SiteManager
{
    /// <summary>
    /// Primarily used to represent a site item in a grid list.
    /// </summary>
    [Serializable]
    public class SiteDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Used to indicate the current site being represented has video loss.
        /// </summary>
        public bool VideoLoss
        {
            get
            {
                return _VideoLoss;
            }

            // Setting true turns the label colour blue. Setting false leaves the current colour,
            // so a later MachineType assignment or animation tick replaces it.
            set
            {
                _VideoLoss = value;
                
                if (_VideoLoss)
                {
                    MachineTypeColour = System.Windows.Media.Brushes.Blue;
                }

                OnPropertyChanged("VideoLoss");
            }
        }

        /// <summary>
        /// The user friendly name of the site.
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
                // _UpdateTo copies both Name and Host into the connection, keeping the pair in
                // step.
                _UpdateTo();
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The host (IP)
        /// </summary>
        public string Host
        {
            get
            {
                return _Host;
            }

            set
            {
                _Host = value;
                _UpdateTo();
                OnPropertyChanged("Host");
            }
        }

        /// <summary>
        /// The machine type.
        /// </summary>
        public RemoteMachineInformation.MachineCheckType MachineType
        {
            get
            {
                return _MachineType;
            }

            set
            {
                lock (_sync_animator)
                {
                    // Assigning a type stops the pulse and fixes the label colour: red for NA,
                    // green for any other type.
                    _status_animation.Stop();

                    _MachineType = value;

                    if (_MachineType == RemoteMachineInformation.MachineCheckType.NA)
                    {
                        MachineTypeColour = System.Windows.Media.Brushes.Red;
                    }
                    else
                    {
                        MachineTypeColour = System.Windows.Media.Brushes.Green;
                    }

                    OnPropertyChanged("MachineType");
                }
            }
        }

        /// <summary>
        /// The machine type label width.
        /// </summary>
        public double MachineTypeLabelWidth
        {
            // Set to 37 by the shared construction step; no change notification is raised.
            get;
            set;
        }
        
        /// <summary>
        /// The serial number associated with the site.
        /// </summary>
        public string DetectedSerialNumber
        {
            get
            {
                return _DetectedSerialNumber;
            }

            set
            {
                _DetectedSerialNumber = value;
                OnPropertyChanged("DetectedSerialNumber");
            }
        }

        /// <summary>
        /// The version number associated with the site.
        /// </summary>
        public string DetectedVersionNumber
        {
            get
            {
                return _DetectedVersionNumber;
            }

            set
            {
                _DetectedVersionNumber = value;
                OnPropertyChanged("DetectedVersionNumber");
            }
        }        

        /// <summary>
        /// The connection object that is build from name and host values.
        /// </summary>
        public UniversalConnectionInformation Connection
        {
            get
            {
                return _connection;
            }

            set
            {
                _connection = value;
                // Copies the connection's Sitename and Host straight into the backing fields,
                // bypassing the Name and Host setters, so nothing is written back.
                _UpdateFrom();
            }
        }

        /// <summary>
        /// Used to color code the site line line.
        /// </summary>
        public SolidColorBrush StatusColour
        {
            get
            {
                lock (_sync_animator)
                {
                    // Yellow is supplied on the first read if no tick or assignment has set a
                    // colour yet.
                    if (_StatusColour == null)
                    {
                        _StatusColour = System.Windows.Media.Brushes.Yellow;
                    }
                }

                return _StatusColour;
            }

            set
            {
                lock (_sync_animator)
                {
                    // Stopping the timer first keeps the next tick from overwriting the chosen
                    // brush.
                    _status_animation.Stop();

                    _StatusColour = value;
                    OnPropertyChanged("StatusColour");
                }
            }
        }

        /// <summary>
        /// Used to color code the site line label line.
        /// </summary>
        public SolidColorBrush MachineTypeColour
        {
            get
            {
                return _MachineTypeColour;
            }

            set
            {
                _MachineTypeColour = value;
                OnPropertyChanged("MachineTypeColour");
            }
        }

        /// <summary>
        /// The height of the site row; zero hides it.
        /// </summary>
        public int RowHeight
        {
            get
            {
                return _RowHeight;
            }

            set
            {
                _RowHeight = value;
                OnPropertyChanged("RowHeight");
            }
        }

        /// <summary>
        /// Drives the colour pulse; its Tag carries the AnimationHelper state from one tick to the
        /// next.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _status_animation;
        private object _sync_animator = new object();

        /// <summary>
        /// 60 is the visible height that Display(true) restores; 0 hides the row.
        /// </summary>
        private int _RowHeight = 60;
        private string _Name;
        private string _Host;
        private bool _VideoLoss;
        private SolidColorBrush _StatusColour;        
        
        private UniversalConnectionInformation _connection = new UniversalConnectionInformation();
        private RemoteMachineInformation.MachineCheckType _MachineType = RemoteMachineInformation.MachineCheckType.NA;
        private string _machine_type_unknown = ".";
        private string _DetectedSerialNumber = string.Empty;
        private string _DetectedVersionNumber = string.Empty;
        private SolidColorBrush _MachineTypeColour = System.Windows.Media.Brushes.White;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SiteDataItem()
        {
           _SiteDataItem();
        }

        public SiteDataItem(UniversalConnectionInformation connection)
        {
            _SiteDataItem();
            
            // Adopts the caller's connection object itself rather than a copy, so later Name or
            // Host edits write into that object.
            _connection = connection;
            _UpdateFrom();
        }       
              
        private void _UpdateFrom()
        {
            _Name = _connection.Sitename;
            _Host = _connection.Host;
        }

        private void _UpdateTo()
        {
            _connection.Sitename = _Name;
            _connection.Host = _Host;
        }

        /// <summary>
        /// Shared construction step. It starts the timer at ContextIdle priority with a 50 ms
        /// interval, so every new item begins pulsing at once.
        /// </summary>
        private void _SiteDataItem()
        {
            MachineTypeLabelWidth = 37;
            _MachineType = RemoteMachineInformation.MachineCheckType.NA;

            _status_animation = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ContextIdle);
            _status_animation.Interval = new TimeSpan(0, 0, 0, 0, 50);
            _status_animation.Tag = new AnimationHelper();
            _status_animation.Tick += new EventHandler(_status_animation_Tick);

            _status_animation.Start();
        }

        /// <summary>
        /// Resets the label to white and restarts the timer; the next tick replaces both colours
        /// with the pulse again.
        /// </summary>
        public void RestartAnimation()
        {
            MachineTypeColour = System.Windows.Media.Brushes.White;

            _status_animation.Start();
        }

        /// <summary>
        /// Builds a brush that uses the helper's Count as alpha over DarkSlateBlue's RGB, assigns
        /// it to both colour fields, then advances the helper. The fields are written directly
        /// instead of through the setters, which stop the timer. Notifications are raised after the
        /// lock is released.
        /// </summary>
        private void _status_animation_Tick(object sender, EventArgs e)
        {
            AnimationHelper animator = null;

            lock (_sync_animator)
            {
                animator = (AnimationHelper)_status_animation.Tag;

                _StatusColour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)animator.Count, animator.AnimationColour.R, animator.AnimationColour.G, animator.AnimationColour.B));
                _MachineTypeColour = _StatusColour;

                animator.Change();
                _status_animation.Tag = animator;
            }

            OnPropertyChanged("StatusColour");
            OnPropertyChanged("MachineType");
        }

        /// <summary>
        /// Shows or hides the row by setting RowHeight to 60 or 0.
        /// </summary>
        public void Display(bool show)
        {
            if (show)
            {
                RowHeight = 60;
            }
            else
            {
                RowHeight = 0;
            }
        }

        /// <summary>
        /// Count bounces between 20 and 200 in steps of 10, reversing at each bound, so it stays
        /// within the byte range used for alpha. Example: going up from 200, Change gets 210,
        /// clamps to 200, flips Direction to -10 and lands on 190; going down from 20 it lands on
        /// 30.
        /// </summary>
        private class AnimationHelper
        {
            public System.Drawing.Color AnimationColour { get; set; }
            public int Count { get; set; }
            public int Direction { get; set; }

            private int _min = 20;
            private int _max = 200;
            private int _increment = 10;
            
            public AnimationHelper()
            {
                Count = _min;
                Direction = _increment;
                AnimationColour = System.Drawing.Color.DarkSlateBlue;
            }

            public void Change()
            {
                Count += Direction;

                if (Count > _max)
                {
                    Count = _max;
                    Direction *= -1;
                    Count += Direction;
                }
                else if(Count < _min)
                {
                    Count = _min;
                    Direction *= -1;
                    Count += Direction;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local before the null check, so a subscriber removed in
            // between cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
