/*
 * Shows the database's storage datapaths in a list and a text overview, and lets the user add,
 * expand or delete datapaths through DatabaseManagementUIHelper. On load, a progress dialog
 * fetches the database ID and datapaths, one SystemTableDisplay row is created per datapath, and a
 * thread-pool timer starts. Each tick re-reads every datapath's system table, updates the matching
 * rows in place (they raise PropertyChanged), sums sizes and posts the overview text to the UI
 * thread through the Dispatcher. The button handlers run helper calls inside progress dialogs; add
 * and delete also edit the shared _datapaths collection on the UI thread.
 * DatabaseManagementUIHelper must be set before the window loads, and Closing stops the timer.
 */
using System;
using System.Windows;
using System.Threading;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ValriRen.NVR.UI.ProgressUI;

using ValriRen.Utilities.StringManipulation;

using ValriRen.NVR.Utilities;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System.IO;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for DatabaseInterface.xaml
    /// </summary>
    public partial class DatabaseInterface : System.Windows.Window
    {
        #region Properties
        /// <summary>
        /// Must be assigned before the window is shown; Loaded, the timer callback and each button
        /// handler call it without a null check.
        /// </summary>
        public IDatabaseManagementUIHelper DatabaseManagementUIHelper { get; set; }

        /// <summary>
        /// Created only when loading succeeds, so it stays null after a failed load; its callback
        /// runs on thread-pool threads, not the UI thread.
        /// </summary>
        private Timer _t;
        /// <summary>
        /// Rows bound to ListBoxPaths, one per datapath and matched by the DataPath string; rows
        /// are added or removed only by UI-thread handlers, while the timer callback changes
        /// existing rows in place.
        /// </summary>
        private ObservableCollection<SystemTableDisplay> _datapaths = new ObservableCollection<SystemTableDisplay>();
        /// <summary>
        /// Reentrancy flag for _t_cb: 0 means idle, 1 means a tick is running; it is claimed with
        /// Interlocked.CompareExchange and reset in the callback's finally block.
        /// </summary>
        private int _is_busy = 0;
        #endregion

        #region Construction
        public DatabaseInterface()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(DatabaseInterface_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(DatabaseInterface_Closing);
        }

        private void DatabaseInterface_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Disabling both due time and period stops further ticks; a tick already running still
            // completes.
            if (_t != null) _t.Change(Timeout.Infinite,Timeout.Infinite);
        }

        private void DatabaseInterface_Loaded(object sender, RoutedEventArgs e)
        {
            // Both locals are filled inside the progress lambda and read only after ShowDialog
            // returns.
            string serial_number = System.String.Empty;
            List<DatapathInformation> dpis = new List<DatapathInformation>();

            var args = new ProgressDialogInitArgs();
            args.DisplayCancellationMessage = false;
            args.DisplaySuccessMessage = false;
            // Only a failed load is reported, because the window then closes without showing
            // anything else.
            args.DisplayFailureMessage = true;
            args.Owner = this;
            args.SupportsCancellation = false;

            // The lambda succeeds only when a non-blank database ID came back, so datapaths
            // fetched alongside an empty ID are discarded and the window closes.
            bool bSuccess = AsyncProgressDialog.ShowDialog(this, (state, async_cb) =>
            {
                async_cb("Getting Database Information...");
                serial_number = DatabaseManagementUIHelper.GetDatabaseID();
                dpis = DatabaseManagementUIHelper.GetDatapaths();
                return !System.String.IsNullOrWhiteSpace(serial_number);
            }, args, null);

            if (bSuccess)
            {
                // Binding before the rows are added lets each Add show up in the list straight
                // away.
                ListBoxPaths.DataContext = _datapaths;
                
                // Placeholder text that the first timer tick replaces with the full overview.
                _WriteStatusOverview("Serial Number : " + serial_number + "\r\nPlease Wait...");

                foreach (var dpi in dpis)
                {
                    // Each datapath gets a row even when its system table cannot be read; see
                    // _AddDatapathToListbox.
                    _AddDatapathToListbox(dpi.DatapathName);
                }

                // The timer is created without a schedule, and Change starts it: first tick after
                // 100 ms, then one every 1000 ms.
                _t = new Timer(_t_cb);
                _t.Change(100, 1000);
            }
            else
            {
                // _t is still null here, so the Closing handler skips the timer.
                Close();
            }
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Reads the datapath's system table and appends a display row; on a null result the error
        /// message is dropped and a placeholder table with DatabaseID "UNKNOWN" and zero sizes is
        /// used, so the row shows 0% used.
        /// </summary>
        private void _AddDatapathToListbox(string datapath)
        {
            string error_message = String.Empty;
            IndexIO.SystemTable st = DatabaseManagementUIHelper.GetSystemTable(datapath, out error_message);
            
            if (st != null)
            {
            }
            else
            {
                // No SystemTable so create a null one.
                st = new IndexIO.SystemTable();
                st.DatabaseID = "UNKNOWN";
                st.DatapathID = 0;
                st.MaximumSize = 0;
                st.PlaceHoldersExist = 0;
                st.UsedSpace = 0;
            }

            // The constructor also stores the table under "systemtable", which the double-click
            // handler reads back.
            var newdisp = new SystemTableDisplay(st);
            newdisp.DataPath = datapath;
            // The collection is bound to the list box, so this must run on the UI thread; its
            // callers are Loaded and the add handler.
            _datapaths.Add(newdisp);
        }
        
        /// <summary>
        /// Each tick asks for the current datapaths, sums MaximumSize and UsedSpace over those
        /// whose table could be read, and refreshes the rows whose DataPath matches exactly.
        /// Datapaths without a row still count toward the totals, and rows whose datapath was not
        /// returned are left as they are.
        /// </summary>
        private void _t_cb(object state)
        {
            // This function is atomic so that there is no chance for pile up of the asynchronous threads calling this.
            // This usually manifests itself when the DB is doing something like a rebuild or scanning for playback
            // (or even the actual building of the database after the first instance has been created).
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // The outer catch keeps an exception from escaping the thread-pool callback, and
                // the finally always releases the busy flag.
                try
                {
                var dataPathList = DatabaseManagementUIHelper.GetDatapaths();

                long total_size = 0;
                long total_used = 0;

                // An exception here abandons the remaining datapaths, but the overview is still
                // published with the partial totals.
                try
                {

                    foreach (var dp in dataPathList)
                    {

                        string err = System.String.Empty;
                        var st = DatabaseManagementUIHelper.GetSystemTable(dp.DatapathName, out err);
                        if (st != null)
                        {
                            // Only readable tables count: with two 500 GB datapaths and one
                            // failing read, Total Space shows 500 GB.
                            total_size += st.MaximumSize;
                            total_used += st.UsedSpace;

                            foreach (var sd in _datapaths)
                            {
                                // Exact, case-sensitive match, unlike the delete handler, which
                                // trims and lowercases both sides.
                                if (sd.DataPath == dp.DatapathName)
                                {
                                    // Free space is set before Update, so the
                                    // ActualFreeSpaceDisplay notification raised there shows the
                                    // new value.
                                    sd.ActualFreeSpace = DatabaseManagementUIHelper.GetFreeSpace(sd.DataPath);
                                    sd.Update(st);
                                }
                            }
                        }
                        else
                        {
                            foreach (var sd in _datapaths)
                            {
                                if (sd.DataPath == dp.DatapathName)
                                {
                                    sd.ActualFreeSpace = DatabaseManagementUIHelper.GetFreeSpace(sd.DataPath);
                                    // The row's State then reads "ERROR : " followed by the
                                    // helper's message.
                                    sd.SetState("ERROR : " + err);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }

                var hm = DatabaseManagementUIHelper.GetStatusInformation();

                // Wraps the status map so that missing keys fall back to the defaults given below.
                BasicPropertyBag bpb = new BasicPropertyBag(hm);

                string overview = "Database Overview" + Environment.NewLine;
                // "true" in any letter case gives OK, any other value gives NOT OK, and a missing
                // key gives UNKNOWN.
                if (bpb.Exists("status"))
                    overview += "Status : " + ((bpb.GetAsString("status", "false").ToLower() == "true") ? "OK" : "NOT OK") + Environment.NewLine;
                else
                    overview += "Status : UNKNOWN" + Environment.NewLine;
                
                overview += "Last Write To : " + bpb.GetAsString("lastwriteto", "UNKNOWN") + Environment.NewLine;
                overview += "Last Time : " + bpb.GetAsString("lastwritetime", "UNKNOWN") + Environment.NewLine;
                
                // The ID is fetched again on every tick rather than reusing the value read at load
                // time.
                overview += "Serial Number : " + DatabaseManagementUIHelper.GetDatabaseID() + Environment.NewLine;
                // Totals are byte counts passed to FileSizeToString for display.
                overview += "Total Space : " + SizeMeasurementToStringConversions.FileSizeToString(total_size) + Environment.NewLine;
                overview += "Used Space : " + SizeMeasurementToStringConversions.FileSizeToString(total_used);

                // The TextBlock may only be touched on its UI thread, so the text is posted at
                // Background priority; BeginInvoke does not wait, so the busy flag can clear
                // before the text appears.
                TextBlockOverview.Dispatcher.BeginInvoke(new _WriteStatusOverviewDelegate(_WriteStatusOverview), System.Windows.Threading.DispatcherPriority.Background, new object[] { overview });
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // Releasing the flag lets the next tick run; a tick that arrives while this
                    // one is running does nothing.
                    _is_busy = 0;
                }
            }
        }

        /// <summary>
        /// Delegate whose signature matches _WriteStatusOverview so the Dispatcher can invoke it.
        /// </summary>
        private delegate void _WriteStatusOverviewDelegate(string message);
        private void _WriteStatusOverview(string message)
        {
            TextBlockOverview.Text = message;
        }

        #endregion Private Methods


        #region UI Events
        // WPF FORM/CONTROL EVENTS
        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, which stops the timer.
            Close();
        }

        /// <summary>
        /// Gets a path and percentage from WindowCreateDP, then runs BeginCreateDataPath in a
        /// progress dialog; on success a row is added under the name the helper returns, and on
        /// failure its error message is shown.
        /// </summary>
        private void ButtonAddDatapath_Click(object sender, RoutedEventArgs e)
        {
            // NOTE : DialogResult True means they have clicked OK, FALSE means cancel.
            WindowCreateDP wcreate = new WindowCreateDP();
            wcreate.Owner = this;
            wcreate.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wcreate.DialogTitle = "Add New Storage Space";
            // WindowCreateDP disables its OK button when the computed space is below this value.
            wcreate.MinimumSpaceToUse = DatabaseManagementUIHelper.GetMinimumStorageSpaceRequired();
            wcreate.DatabaseManagementUIHelper = DatabaseManagementUIHelper;

            // ShowDialog returns a nullable bool, and .Value is true only when OK set DialogResult
            // to true.
            if (wcreate.ShowDialog().Value)
            {
                string datapath_name = System.String.Empty;
                string error_message = System.String.Empty;

                // This will cause the UI to block until we are done with 
                // whatever it is we want to do (which should be less than 30 seconds)
                // WARNING : ANY LONG RUNNING POLLING TIMERS CAN CAUSE YOU PROBLEMS
                // SINCE THEY CAN BE EXECUTING DURING THE PROGRESS UI DIALOG - AKA BLOCKING MODAL LOOP.

                // We are up to 235 seconds for this operation so tell the progress dialog to ignore errors
                // but don't get into an endless loop.

                var args = new ProgressDialogInitArgs();
                args.DisplayCancellationMessage = false;
                args.DisplaySuccessMessage = false;
                // The dialog's own failure message is off because this handler shows error_message
                // itself.
                args.DisplayFailureMessage = false;
                args.Owner = this;
                args.SupportsCancellation = false;

                bool result = AsyncProgressDialog.ShowDialog(this, (state, async_cb) => 
                {
                    async_cb("Starting add...");
                    // The out parameters are assigned inside the lambda and read after ShowDialog
                    // returns.
                    return DatabaseManagementUIHelper.BeginCreateDataPath(wcreate.SelectedPath, wcreate.SelectedPercentage, out datapath_name, out error_message);

                }, args, null);

                // The new row is added right away; later ticks refresh it when its name matches a
                // returned datapath.
                if (result)
                {
                    // Only new entries that have SystemTables are present in the list so we need to add a new one manually.
                    _AddDatapathToListbox(datapath_name);
                }
                else
                    SelectionMenuHelper.ShowDialogOk(this, error_message);
            }



        }

        /// <summary>
        /// Expands the selected datapath by the amount chosen in WindowCreateDP; nothing happens
        /// without a selection or when the helper rejects the path.
        /// </summary>
        private void ButtonExpandExistingDatapath_Click(object sender, RoutedEventArgs e)
        {
            if (ListBoxPaths.SelectedItem != null)
            {
                string datapath = ((SystemTableDisplay)ListBoxPaths.SelectedItem).DataPath;
                if (DatabaseManagementUIHelper.IsValidDatapath(datapath))
                {
                    // NOTE : DialogResult True means they have clicked OK, FALSE means cancel.
                    WindowCreateDP wcreate = new WindowCreateDP();
                    wcreate.DialogTitle = "Expand Existing Storage Space";
                    wcreate.DatabaseManagementUIHelper = DatabaseManagementUIHelper;
                    wcreate.MinimumSpaceToUse = DatabaseManagementUIHelper.GetMinimumStorageSpaceRequired();
                    // The path is fixed to the selected datapath's drive, so the dialog's Browse
                    // button is disabled.
                    wcreate.AllowPathSelect = false;
                    // SelectedPath will be used to show the defaults.
                    wcreate.SelectedPath = System.IO.Path.GetPathRoot(datapath);

                    wcreate.Owner = this;
                    wcreate.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if (wcreate.ShowDialog().Value)
                    {
                        string error_message = System.String.Empty;

                        // This will cause the UI to block until we are done with 
                        // whatever it is we want to do (which should be less than 30 seconds)
                        // WARNING : ANY LONG RUNNING POLLING TIMERS CAN CAUSE YOU PROBLEMS
                        // SINCE THEY CAN BE EXECUTING DURING THE PROGRESS UI DIALOG - AKA BLOCKING MODAL LOOP.

                        // We are up to 235 seconds for this operation so tell the progress dialog to ignore errors
                        // but don't get into an endless loop.

                        var args = new ProgressDialogInitArgs();
                        args.DisplayCancellationMessage = false;
                        args.DisplaySuccessMessage = false;
                        args.DisplayFailureMessage = false;
                        args.Owner = this;
                        args.SupportsCancellation = false;

                        bool bSuccess = AsyncProgressDialog.ShowDialog(this, (state, async_cb) =>
                        {
                            async_cb("Starting Expand...");
                            // SelectedFreeSpace holds the byte count WindowCreateDP computed from
                            // its chosen percentage of the drive's free space.
                            return DatabaseManagementUIHelper.BeginExpandDataPath(datapath, wcreate.SelectedFreeSpace, out error_message);
                        }, args, null);

                        // On success no row is changed here; the next timer tick picks up the new
                        // size.
                        if (!bSuccess) SelectionMenuHelper.ShowDialogOk(this, error_message);
                        
                    }
                }
            }
        }

        /// <summary>
        /// After a Yes answer, deletes the selected datapath through the helper and removes its row
        /// on success; a failure shows "Delete Failed.".
        /// </summary>
        private void ButtonDeleteDatapath_Click(object sender, RoutedEventArgs e)
        {
            if (ListBoxPaths.SelectedItem != null)
            {
                string datapath = ((SystemTableDisplay)ListBoxPaths.SelectedItem).DataPath;
                
                // The comment below treats a return of 0 as Yes.
                int result = SelectionMenuHelper.ShowDialogYesNo(this, "Delete : " + datapath + " ?\r\n\r\nTo complete the process the database may have to be reindexed, which may take several minutes.\r\nRecording will continue but searching will be limited during this time.\r\nContinue ?");
                
                // YES
                if (result == 0)
                {
                    // This will cause the UI to block until we are done with 
                    // whatever it is we want to do (which should be less than 30 seconds)
                    // WARNING : ANY LONG RUNNING POLLING TIMERS CAN CAUSE YOU PROBLEMS
                    // SINCE THEY CAN BE EXECUTING DURING THE PROGRESS UI DIALOG - AKA BLOCKING MODAL LOOP.
                    var args = new ProgressDialogInitArgs();
                    args.DisplayCancellationMessage = false;
                    args.DisplaySuccessMessage = false;
                    args.DisplayFailureMessage = false;
                    args.Owner = this;
                    args.SupportsCancellation = false;

                    bool bSuccess = AsyncProgressDialog.ShowDialog(this, (state, async_cb) =>
                    {
                        async_cb("Deleting " + datapath + "...");
                        return DatabaseManagementUIHelper.DeleteDatapath(datapath);
                    }, args, null);

                    if (bSuccess)
                    {
                        SystemTableDisplay select = null;
                        foreach (var sysd in _datapaths)
                        {
                            // Trimmed, case-insensitive match; only the first matching row is
                            // removed.
                            if (sysd.DataPath.Trim().ToLower() == datapath.Trim().ToLower())
                            {
                                select = sysd;
                                break;
                            }
                        }

                        if (select != null)
                        {
                            _datapaths.Remove(select);
                            SelectionMenuHelper.ShowDialogOk(this, "Datapath deleted, please refrain from searching while database is reindexed.");
                        }

                        // THE DELETION IS NOT GUARANTEED TO SUCCEED BECAUSE A REBUILD MAY BE IN PROGRESS AFTER DISABLING
                        // THE DRIVE - THEREFORE A MESSAGE CANNOT BE DISPLAYED IF IT SUCCEEDED OR NOT, IT JUST HAS TO RETURN.
                        // IN THAT CASE IF PRESSED AGAIN THE FIRST IF WILL TRAP AND RETURN FALSE.
                    }
                    else
                        SelectionMenuHelper.ShowDialogOk(this, "Delete Failed.");
                }
            }
        }
        #endregion

        private void ListBoxPaths_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ListBoxPaths.SelectedItem != null)
            {
                // Reads the table stored under "systemtable" by the constructor or by Update;
                // placeholder rows also have one.
                var st = ((SystemTableDisplay)ListBoxPaths.SelectedItem).Properties.Get<IndexIO.SystemTable>("systemtable", null);
                string systemtable_text = System.String.Empty;
                if (st != null)
                {
                    systemtable_text = st.ToString();
                    systemtable_text += Environment.NewLine + "Last Write : " + st.Properties.GetAsString("lastwrite", "Unknown");
                    // Every comma becomes a line break, including commas inside values.
                    systemtable_text = systemtable_text.Replace(",", Environment.NewLine);
                }
                else
                {
                    systemtable_text = "Failed To get SystemTable information.";
                }

                SelectionMenuHelper.ShowDialogOk(this, systemtable_text);
            }
        }
    }


    

    /// <summary>
    /// Bindable view over a SystemTable that copies the table's fields and adds formatted sizes,
    /// percentages and a state for the list. The owner sets DataPath and ActualFreeSpace, and
    /// Update and SetState raise PropertyChanged so bound controls refresh.
    /// </summary>
    public class SystemTableDisplay : IndexIO.SystemTable, System.ComponentModel.INotifyPropertyChanged
    {
        public string DataPath { get; set; }
        public string DatabaseIdentification
        {
            get
            {
                return base.DatabaseID;
            }
        }
        public string TotalSize
        {
            get
            {
                return SizeMeasurementToStringConversions.FileSizeToString(MaximumSize);
            }
        }
        public string UsedSize
        {
            get
            {
                return SizeMeasurementToStringConversions.FileSizeToString(UsedSpace);
            }
        }

        /// <summary>
        /// Raises no notification itself; its display value refreshes when Update notifies
        /// ActualFreeSpaceDisplay.
        /// </summary>
        public Int64 ActualFreeSpace { get; set; }
        public string ActualFreeSpaceDisplay
        {
            get
            {
                return SizeMeasurementToStringConversions.FileSizeToString(ActualFreeSpace);
            }
        }

        public double UsedPercentage
        {
            get
            {
                // Avoids dividing by zero; placeholder rows with zero size show 0%.
                if (base.MaximumSize == 0) return 0;

                // For example, 5,000,000,000 used of 24,000,000,000 gives about 20.83.
                return (double)base.UsedSpace / (double)base.MaximumSize * 100;
            }
        }

        public string State
        {
            get
            {
                // A missing "buildstate" counts as "complete" and is shown as "Active".
                string val = Properties.Get<string>("buildstate", "complete");
                if (val == "complete") val = "Active";
                return val;
            }
        }

        public double BuildPercentage
        {
            get
            {
                double percentage = 0;

                if (State == "Active")
                    percentage = 100;
                else
                {
                    // Progress comes from the "count" and "total" properties; a count of 30 with a
                    // total of 120 gives 25, and a zero or missing total gives 0.
                    double dTotal = Convert.ToDouble(Properties.Get<int>("total", 0));

                    if (dTotal == 0)
                        percentage = 0;
                    else
                    {
                        double dCount = Convert.ToDouble(Properties.Get<int>("count", 0));
                        percentage = dCount / dTotal * 100;
                    }
                }

                return percentage;
            }
        }

        public SystemTableDisplay()
        {

        }

        /// <summary>
        /// Copies the source table's fields and properties and keeps the table itself under
        /// "systemtable" for the details view.
        /// </summary>
        public SystemTableDisplay(IndexIO.SystemTable st)
        {
            DatabaseID = st.DatabaseID;
            DatapathID = st.DatapathID;
            MaximumSize = st.MaximumSize;
            PlaceHoldersExist = st.PlaceHoldersExist;
            // Merging the source properties brings in the "buildstate", "count" and "total" values
            // that State and BuildPercentage read.
            Properties.Add(st.Properties);
            Properties.Set("systemtable", st);
            UsedSpace = st.UsedSpace;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the new table in, then notifies every computed property so bound cells update;
        /// DataPath and ActualFreeSpace are not touched.
        /// </summary>
        public void Update(IndexIO.SystemTable st)
        {
            _Update(st);

            NotifyPropertyChanged("BuildPercentage");
            NotifyPropertyChanged("UsedPercentage");
            NotifyPropertyChanged("State");
            NotifyPropertyChanged("TotalSize");
            NotifyPropertyChanged("UsedSize");
            NotifyPropertyChanged("ActualFreeSpaceDisplay");
        }

        private void _Update(IndexIO.SystemTable st)
        {
            DatabaseID = st.DatabaseID;
            DatapathID = st.DatapathID;
            MaximumSize = st.MaximumSize;
            PlaceHoldersExist = st.PlaceHoldersExist;
            Properties.Add(st.Properties);
            Properties.Set("systemtable", st);
            UsedSpace = st.UsedSpace;
        }

        /// <summary>
        /// Checks for null first because no handler is attached until a binding subscribes.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public void SetState(string message)
        {
            Properties.Set("buildstate", message);
            // Only State is notified; the other displayed values stay as they were.
            NotifyPropertyChanged("State");
        }
    }



    /// <summary>
    /// Design-time sample holding a single row so the list layout can be previewed.
    /// </summary>
    public class SystemTableDisplayDesignTimeData : System.Collections.ObjectModel.ObservableCollection<SystemTableDisplay>
    {
        public SystemTableDisplayDesignTimeData()
        {
            var di = new SystemTableDisplay();
            di.DatabaseID = "TESTDB";
            di.DataPath = "F:\\0000000";
            // These figures give a 24 GB total, 5 GB used and about 20.8% used.
            di.MaximumSize = 24 * 1000000000L;
            di.UsedSpace = 5 * 1000000000L;
            di.ActualFreeSpace = 50 * 1000000;

            Add(di);
        }
    }
}
