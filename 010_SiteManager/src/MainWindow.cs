/*
 * Shows, checks and launches a list of remote recorder sites. At load, stored connections, plus
 * legacy sites or multi-site groups, become SiteDataItem rows in one ObservableCollection that is
 * the list's DataContext. A ConcurrentWork runner calls _CheckSite for each row on a repeating
 * interval, and every finished item queues _UpdateStatus on the dispatcher to recount the overview
 * tallies. Add, edit, delete and import work on that same collection and then call _SaveSites,
 * which rewrites the whole stored list. Connecting resolves the machine type and starts an
 * external client process, with the list disabled briefly in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Collections;
using System.Collections.ObjectModel;

using System.IO;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

using ValriRen.Client;
using ValriRen.NVR;
using ValriRen.NVR.UI;
using ValriRen.Utilities;
using ValriRen.WCF.Utilities;
using ValriRen.Server.Divis;
using ValriRen.WPF.UI;
using Forms = System.Windows.Forms;
using Point = System.Drawing.Point;
using ConnectionParameters = ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters;
using Legacy = SiteManager.Legacy;
using Utility = SiteManager.Utility;

namespace SiteManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Key names read and written in the settings stores; ToString() gives the stored key text.
        /// </summary>
        private enum StorageKeys
        {
            Sites = 0
        }
    
        /// <summary>
        /// Registers class handlers through EventManager, which apply to every instance of the
        /// given control type in the application. Each construction adds another set of
        /// registrations, so one instance per type is enough.
        /// </summary>
        public class RegisterSelectAllHandler
        {//ignores mouse toggling of boxes and forces selectall text from double clicking
            /// <summary>
            /// Only TextBox and PasswordBox are recognised; any other type registers nothing.
            /// </summary>
            public RegisterSelectAllHandler(Type type)
            {
                if (type == typeof(TextBox))
                {
                    // The preview mouse-down handler runs before the box places the caret, so a
                    // first click can focus the box without undoing the select-all done on focus.
                    EventManager.RegisterClassHandler(typeof(TextBox), TextBox.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
                    EventManager.RegisterClassHandler(typeof(TextBox), TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText));
                    EventManager.RegisterClassHandler(typeof(TextBox), TextBox.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText));
                }
                if (type == typeof(PasswordBox))
                {
                    EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
                    EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText));
                    // MouseDoubleClickEvent is declared on Control and only reached through
                    // TextBox here, so it is the same routed event for PasswordBox.
                    EventManager.RegisterClassHandler(typeof(PasswordBox), TextBox.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText));
                }
            }
            /// <summary>
            /// Walks up the visual tree from the clicked element to find the enclosing box, trying
            /// TextBox first and then PasswordBox. It swallows the click only when the box does not
            /// yet hold keyboard focus.
            /// </summary>
            void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
            {
                // The clicked element is often an inner part of the box's template, such as its
                // text host, so the search starts there and climbs through its parents.
                DependencyObject dep = e.OriginalSource as UIElement;
                while ((dep != null) && !(dep is TextBox))
                    dep = VisualTreeHelper.GetParent(dep);
                // A second walk is needed because the first one stops only on TextBox and ends at
                // null for a PasswordBox.
                if (dep == null)
                {
                    dep = e.OriginalSource as UIElement;
                    while ((dep != null) && !(dep is PasswordBox))
                        dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep != null)
                {
                    if (dep is TextBox)
                    {
                        TextBox textbox = (TextBox)dep;
                        // Marking the event handled stops the click from moving the caret. That
                        // keeps the full selection made by the GotKeyboardFocus handler. Later
                        // clicks on a focused box behave normally.
                        if (!textbox.IsKeyboardFocusWithin)
                        {
                            textbox.Focus();
                            e.Handled = true;
                        }
                    }
                    else if (dep is PasswordBox)
                    {
                        PasswordBox textbox = (PasswordBox)dep;
                        if (!textbox.IsKeyboardFocusWithin)
                        {
                            textbox.Focus();
                            e.Handled = true;
                        }
                    }
                }
            }
            /// <summary>
            /// Shared by the focus and double-click registrations. OriginalSource is checked, so
            /// events bubbling up from other elements select nothing.
            /// </summary>
            void SelectAllText(object sender, RoutedEventArgs e)
            {
                if (e.OriginalSource is TextBox)
                {
                    TextBox textBox = e.OriginalSource as TextBox;
                    if (textBox != null)
                        textBox.SelectAll();
                }
                if (e.OriginalSource is PasswordBox)
                {
                    PasswordBox textBox = e.OriginalSource as PasswordBox;
                    if (textBox != null)
                        textBox.SelectAll();
                }
            }
        }
        
        /// <summary>
        /// Matches _EnableButton's signature so that method can re-post itself to the dispatcher
        /// with its state argument.
        /// </summary>
        private delegate void _EnableButtonDateDelegate(object state);

        /// <summary>
        /// Application name given to the settings stores that read and rewrite site-list files
        /// during export and v10 import.
        /// </summary>
        private const string SETTINGS_APPNAME = "NVRCLIENT";

        /// <summary>
        /// Values handed to SelectionMenu items and cast back from its Selection. None is the
        /// default when no choice has been read.
        /// </summary>
        private enum SiteManagerMenuSelections
        {
            Backup,
            Restore,
            Importv3,
            Importv7,
            Importv8,
            Importv10,
            RemoveAllSites,
            AppSettings,
            None
        }

        /// <summary>
        /// Periodic background checker over the site rows. It is replaced wholesale in
        /// _RemoveAllSites, so handlers and the interval must be set again on the new instance.
        /// </summary>
        private Utility.ConcurrentWork<SiteDataItem> _site_check = new Utility.ConcurrentWork<SiteDataItem>();
        /// <summary>
        /// Bound to GridStatusOverview as its DataContext; its counters are rebuilt from scratch by
        /// _UpdateStatus.
        /// </summary>
        private SitesOverview _sites_overview = new SitesOverview();
        /// <summary>
        /// Wheat is the "no status filter remembered" marker, since no check result ever uses that
        /// brush.
        /// </summary>
        private SolidColorBrush _lastfilter_status = Brushes.Wheat;
        /// <summary>
        /// Remembers the last machine-type filter so a second click on the same panel can switch
        /// the filter off.
        /// </summary>
        private RemoteMachineInformation.MachineCheckType _lastfilter_machinetype = RemoteMachineInformation.MachineCheckType.NVR;
        /// <summary>
        /// True while some filter is hiding rows. The three filter methods share it to decide
        /// between applying and clearing.
        /// </summary>
        private bool _statusfiltered = false;
        private bool _lastfilter_videoloss = false;
        /// <summary>
        /// Status brushes that _CheckSite assigns and _UpdateStatus compares by reference. The
        /// filter panels pass Brushes values of the same colours, so both must keep using the same
        /// Brushes instances.
        /// </summary>
        private SolidColorBrush STATUS_NOTRECORDING = Brushes.Yellow; 
        private SolidColorBrush STATUS_OK = Brushes.Green;
        private SolidColorBrush STATUS_DEGRADED = Brushes.Gray;
        private SolidColorBrush STATUS_NOTOK = Brushes.Red;
        /// <summary>
        /// Serialises the recount in _UpdateStatus.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Keeps a reference to the one-shot re-enable timer so it stays alive until it fires after
        /// a connect.
        /// </summary>
        private System.Threading.Timer _bt;

        /// <summary>
        /// Site loading waits for the Loaded event so the list box and overview grid exist before
        /// DataContexts are set.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Title + " " + ValriRen.NVR.Utilities.Version.GetVersion();
            // Subscribed before Start is called in MainWindow_Loaded, so the first completed check
            // already triggers a recount.
            _site_check.OneWorkItemDone += new EventHandler<Utility.ConcurrentWork<SiteDataItem>.OneWorkItemDoneEventArgs>(_site_check_OneWorkItemDone);
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }
        
        /// <summary>
        /// Turns a plain text file of addresses, one per line, into a v10 site file. Lines are
        /// trimmed and deduplicated through the dictionary keys, and blank lines are skipped. A
        /// missing or unreadable file is ignored, which leaves the dictionary empty so nothing is
        /// written.
        /// </summary>
        private void _SGMonitorv3Process()
        {
            // Only the keys are used; the string values are placeholders so the dictionary acts as
            // a set.
            Dictionary<string, string> file_sites = new Dictionary<string, string>();
            string site_ip;
            try
            {
                using (var reader = new StreamReader("sgmonitor3_sites.txt"))
                {
                    while (!reader.EndOfStream)
                    {
                        site_ip = reader.ReadLine();
                        // Whitespace-only lines are dropped. Lines that differ only by surrounding
                        // spaces collapse to one entry, for example " site-a" and "site-a ".
                        if (!String.IsNullOrWhiteSpace(site_ip))
                            file_sites[site_ip.Trim()] = String.Empty;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (file_sites.Count > 0)
            {
                List<UniversalConnectionInformation> new_connections = new List<UniversalConnectionInformation>();
                UniversalConnectionInformation conn;
                foreach (KeyValuePair<string, string> site in file_sites)
                {
                    // Each address becomes both the display name and the host, with the same fixed
                    // login for every entry.
                    conn = new UniversalConnectionInformation();
                    conn.Sitename = site.Key;
                    conn.Host = site.Key;
                    conn.Username = "siteuser";
                    conn.Password = "PASSWORD_PLACEHOLDER";
                    new_connections.Add(conn);
                }
                if (file_sites.Count > 0)
                {
                    // Writes through the generic storage into a file with the v10 site extension.
                    // Any existing file of that name gets the new list under the Sites key.
                    ApplicationConfigurationStorage<ConfigurationStorage> asettings = new ApplicationConfigurationStorage<ConfigurationStorage>();
                    asettings.SetFolderName("");
                    asettings.Filename = "SGMonv3.sitesv10";
                    asettings.Set(ConfigurationStorage.Sites, new_connections);
                }
            }
        }

        /// <summary>
        /// May be raised off the UI thread. BeginInvoke queues the recount onto the window's
        /// dispatcher, where the list box may be read.
        /// </summary>
        private void _site_check_OneWorkItemDone(object sender, Utility.ConcurrentWork<SiteDataItem>.OneWorkItemDoneEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(_UpdateStatus));
        }

        /// <summary>
        /// Recounts the overview tallies from every row; it does not update them incrementally.
        /// Each row adds to at most one colour counter, and rows with machine type NA count as
        /// neither DVR nor NVR. Example: rows green, red and green with video loss give Ok 2, NotOk
        /// 1, VideoLoss 1.
        /// </summary>
        private void _UpdateStatus()
        {
            lock (_sync)
            {
                // Resetting first keeps the counts correct after deletions, since they are always
                // rebuilt from the current rows.
                _sites_overview.Reset();
                foreach (SiteDataItem site in (ObservableCollection<SiteDataItem>)listBoxSites.ItemsSource)
                {
                    _sites_overview.VideoLoss += (site.VideoLoss ? 1 : 0);
                    _sites_overview.Ok += ((site.StatusColour == STATUS_OK) ? 1 : 0);
                    _sites_overview.NotOk += ((site.StatusColour == STATUS_NOTOK) ? 1 : 0);
                    _sites_overview.Degraded += ((site.StatusColour == STATUS_DEGRADED) ? 1 : 0);
                    _sites_overview.NotRecording += ((site.StatusColour == STATUS_NOTRECORDING) ? 1 : 0);
                    // Multi-site types such as DVR_MULTI are not tallied in either machine count.
                    _sites_overview.DVRCount += (site.MachineType == RemoteMachineInformation.MachineCheckType.DVR) ? 1 : 0;
                    _sites_overview.NVRCount += (site.MachineType == RemoteMachineInformation.MachineCheckType.NVR) ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Builds the row collection from stored connections. If nothing is stored, it offers a
        /// one-time import of legacy v8 sites plus multi-site groups. Otherwise it appends only the
        /// multi-site groups whose names are not already present. It then binds, sorts, saves and
        /// starts the periodic checker.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty list is returned when nothing is stored.
            List<UniversalConnectionInformation> connections = _LoadSites();
            ObservableCollection<SiteDataItem> sites = new ObservableCollection<SiteDataItem>();
            // An empty store is treated as a first run, and the user is asked before any legacy
            // data is read.
            if (connections.Count == 0)
            {
                //First run check for v8 Site Manager stored connections
                if (MessageBox.Show(this, "Site information found from a previous version, import ?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ValriRen.Utilities.ConfigurationStorage settings = _GetLegacyV8Settings();
                    // The legacy store is read under the Sites key and cast to the older
                    // ConnectionParameters list.
                    if (settings.Exists(StorageKeys.Sites.ToString()))
                    {
                        List<ConnectionParameters> v7sites = (List<ConnectionParameters>)settings.Get(StorageKeys.Sites.ToString());
                        UniversalConnectionInformation uci;
                        foreach (ConnectionParameters v7site in v7sites)
                        {
                            uci = new UniversalConnectionInformation();
                            uci.Sitename = v7site.SiteName;
                            // A serial number, when present, is preferred over the IP address as
                            // the host.
                            uci.Host = String.IsNullOrEmpty(v7site.SerialNumber) ? v7site.IPAddress : v7site.SerialNumber;
                            uci.Username = v7site.Username;
                            uci.Password = v7site.Password;
                            uci.Port1 = v7site.GeneralPort;
                            // The second port comes from the video clip server when one is
                            // configured, otherwise from the tools port.
                            uci.Port2 = (v7site.VideoClipServer == null) ? v7site.ToolsPort : v7site.VideoClipServer.Port;
                            connections.Add(uci);
                        }
                        // Multi-site groups are added only on the path where legacy data existed;
                        // declining the prompt leaves the list empty.
                        connections.AddRange(_LoadMultiSites());
                    }
                }
            }
            else
            {
                // Keeps a group only if no existing connection has exactly the same Sitename. The
                // comparison is case-sensitive, unlike _NameExists, so a group "North" is still
                // added beside a site "north".
                connections.AddRange(_LoadMultiSites().FindAll((UniversalConnectionInformation c) => { return connections.FindAll(c2 => c2.Sitename == c.Sitename).Count == 0; }));
            }

            foreach (UniversalConnectionInformation connection in connections)
            {
                sites.Add(new SiteDataItem(connection));
            }
            // Other methods cast both DataContext and ItemsSource back to this collection, so it
            // has to be this ObservableCollection type.
            listBoxSites.DataContext = sites;
            GridStatusOverview.DataContext = _sites_overview;
            // Sorting by Name makes listBoxSites.Items, which _SaveSites and _NameExists iterate,
            // follow name order rather than insertion order.
            listBoxSites.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // Saving here persists imported legacy and multi-site entries, so the first-run path
            // is not offered again.
            if (connections.Count > 0)
            {
                _SaveSites();
            }
            // The setting is used as minutes: TimeSpan(0, 5, 0) is a five-minute interval when
            // SiteCheckInterval is 5.
            _site_check.WorkRunInterval = new TimeSpan(0, ApplicationSettings.Load().SiteCheckInterval, 0);
            // The checker gets its own snapshot list. Rows added later reach it through
            // _site_check.Add, not through the collection.
            _site_check.Start(sites.ToList(), _CheckSite);
        }
        
        /// <summary>
        /// Runs per site from the checker. For single sites it probes the likely machine type, then
        /// the other type, trying a full check before a degraded check each time, and sets the
        /// row's status colour and type from the first match. Multi-site groups are only classified
        /// by GetMultiSiteType.
        /// </summary>
        private void _CheckSite(SiteDataItem site_data)
        {
            RemoteMachineInformation.MachineCheckType detected_type;

            // Multi-site entries skip all network probing.
            if (!RemoteMachineInformation.IsMultiSite(site_data.Connection))
            {
                RemoteMachineInformation rmi = new RemoteMachineInformation();
                detected_type = RemoteMachineInformation.MachineCheckType.NA;
                bool is_dvr_or_nvr = false;
                bool is_degraded_type = false;

                SiteManagerSettings asettings = ApplicationSettings.Load();
                // The threshold is passed on before any probe so the details call can judge
                // whether recording is current.
                rmi.NotRecordingOffset = asettings.NotRecordingOffset; 
                //test assumed type first
                if (site_data.Connection.Port1 == 3000)
                {
                    // A first port of 3000 makes DVR the first guess; any other port tries NVR
                    // first. Either way both types are tried before the site is marked
                    // unreachable.
                    detected_type = RemoteMachineInformation.MachineCheckType.DVR;
                    is_dvr_or_nvr = rmi.IsDVR(site_data.Connection);
                    if (!is_dvr_or_nvr)
                    {
                        is_degraded_type = rmi.IsDVRDegraded(site_data.Connection);
                        is_dvr_or_nvr = is_degraded_type;
                    }
                }
                else
                {
                    detected_type = RemoteMachineInformation.MachineCheckType.NVR;
                    is_dvr_or_nvr = rmi.IsNVR(site_data.Connection);
                    if (!is_dvr_or_nvr)
                    {
                        is_degraded_type = rmi.IsNVRDegraded(site_data.Connection);
                        is_dvr_or_nvr = is_degraded_type;
                    }
                }
                //test other type
                if (!is_dvr_or_nvr)
                {
                    // Reached only when both checks for the first guess failed; the other type is
                    // tried with the same full-then-degraded order. Example: port 3000, both DVR
                    // checks fail, the full NVR check passes, so detected_type ends as NVR.
                    if (detected_type == RemoteMachineInformation.MachineCheckType.DVR)
                    {
                        detected_type = RemoteMachineInformation.MachineCheckType.NVR;
                        is_dvr_or_nvr = rmi.IsNVR(site_data.Connection);
                        if (!is_dvr_or_nvr)
                        {
                            is_degraded_type = rmi.IsNVRDegraded(site_data.Connection);
                            is_dvr_or_nvr = is_degraded_type;
                        }
                    }
                    else
                    {
                        detected_type = RemoteMachineInformation.MachineCheckType.DVR;
                        is_dvr_or_nvr = rmi.IsDVR(site_data.Connection);
                        if (!is_dvr_or_nvr)
                        {
                            is_degraded_type = rmi.IsDVRDegraded(site_data.Connection);
                            is_dvr_or_nvr = is_degraded_type;
                        }
                    }
                }
                //check options and set performance
                if (is_dvr_or_nvr) //good connection
                {
                    // A full match shows green at once, then may change to yellow after the
                    // details call. A degraded-only match shows grey for both status and type
                    // colour.
                    if (!is_degraded_type)
                    {
                        site_data.StatusColour = STATUS_OK;
                        site_data.MachineType = detected_type;
                        RemoteMachineInformation.RemoteMachineDetails details = null;
                        // Details are fetched only for plain DVR or NVR; any other detected value
                        // leaves details null and the row stays green.
                        switch (detected_type)
                        {
                            case RemoteMachineInformation.MachineCheckType.DVR:
                                details = rmi.GetDVRDetails(site_data.Connection);
                                break;
                            case RemoteMachineInformation.MachineCheckType.NVR:
                                details = rmi.GetNVRDetails(site_data.Connection);
                                break;
                        }
                        // A null details result keeps the green status without serial, version or
                        // video-loss updates.
                        if (details != null)
                        {
                            site_data.DetectedSerialNumber = details.DetectedSerialNumber;
                            if (asettings.DisplayVersion)
                            {
                                // Example: version 12 gives " ,Server Version 12". Version 0 gives
                                // "? Verify Login" for an NVR and "N/A" for a DVR.
                                site_data.DetectedVersionNumber = " ,Server Version " + ((details.Version > 0) ? details.Version.ToString() : (detected_type == RemoteMachineInformation.MachineCheckType.NVR) ? "? Verify Login" : "N/A");
                            }
                            else
                            {
                                site_data.DetectedVersionNumber = String.Empty;
                            }
                            // Any camera in video loss flags the whole site, which is what the
                            // video-loss filter and tally read.
                            site_data.VideoLoss = (details.CamerasInVideoLoss > 0);
                            //allow not recording status to be visible
                            site_data.StatusColour = (details.IsRecording) ? STATUS_OK : STATUS_NOTRECORDING;
                        }
                    }
                    else
                    {
                        // Degraded means the machine answered the reduced check only; the type is
                        // still recorded so connect and tools can use it.
                        site_data.MachineType = detected_type;
                        site_data.StatusColour = STATUS_DEGRADED;
                        site_data.MachineTypeColour = STATUS_DEGRADED;
                    }
                }
                else
                {
                    if (is_degraded_type)
                    {
                        site_data.MachineType = detected_type;
                        site_data.StatusColour = STATUS_DEGRADED;
                        site_data.MachineTypeColour = STATUS_DEGRADED;
                    }
                    else
                    {
                        // Nothing answered, so the type is cleared to NA. Connecting or using
                        // tools later will ask the user to pick a type.
                        site_data.MachineType = RemoteMachineInformation.MachineCheckType.NA;
                        site_data.StatusColour = STATUS_NOTOK;
                    }
                }
            }
            else
            {
                // Starts red and turns green only when the group name resolves to a known
                // multi-site type.
                site_data.StatusColour = STATUS_NOTOK;
                site_data.MachineTypeColour = STATUS_NOTOK;
                site_data.MachineType = RemoteMachineInformation.GetMultiSiteType(site_data.Connection);
                if (site_data.MachineType != RemoteMachineInformation.MachineCheckType.NA)
                {
                    site_data.StatusColour = STATUS_OK;
                    site_data.MachineTypeColour = STATUS_OK;
                }
            }
        }

        #region buttons
        
        /// <summary>
        /// Buttons inside a row do not select the row by themselves. Selecting the row's
        /// SiteDataItem on mouse-down lets click handlers that read SelectedItem, such as
        /// ButtonEdit_Click, act on the clicked row.
        /// </summary>
        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {//used to select a site list item from onclick functions
            // The row's data item is found through the element's inherited DataContext; non-row
            // elements give null and change nothing.
            SiteDataItem site = (sender as FrameworkElement).DataContext as SiteDataItem;
            if (site != null)
            {
                listBoxSites.SelectedItem = site;
            }
        }

        /// <summary>
        /// Opens the add dialog on a blank item and, if confirmed, adds it, shows it, saves and
        /// queues it for checking.
        /// </summary>
        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            SiteDataItem site = new SiteDataItem();
            WindowAddEdit szwd = new WindowAddEdit();
            szwd.Owner = (Window)this;
            szwd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            szwd.Title = "Add Site";
            szwd.AddDataContext(site);
            // Cancelling leaves the collection and the stored file untouched.
            if (szwd.ShowDialog().Value)
            {
                // The name is made unique before the row is added, so it cannot match itself.
                if (_NameExists(site.Name))
                {
                    site.Name = _MakeNameUnique(site.Name);
                }
                ((ObservableCollection<SiteDataItem>)listBoxSites.ItemsSource).Add(site);
                listBoxSites.ScrollIntoView(site);
                listBoxSites.SelectedItem = site;
                listBoxSites.Focus();
                // Saved before the check is queued, so a new site is stored even if its check
                // never completes.
                _SaveSites();
                site.RestartAnimation();
                // Queues the new row with the running checker; the snapshot given at Start does
                // not include it.
                _site_check.Add(site, true);
            }
        }

        private void buttonSetup_Click(object sender, RoutedEventArgs e)
        {
            // Backup, restore, delete-all and configuration share one menu. The format-specific
            // imports are offered afterwards in _ImportSites.
            List<SelectionMenu.ConfigurationMenuiItem> sitemanager_options = new List<SelectionMenu.ConfigurationMenuiItem>();
            sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.Backup, "Export Site List"));
            sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.Restore, "Import Site List"));
            sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.RemoveAllSites, "Delete All Sites"));
            sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.AppSettings, "Configuration"));
            SiteManagerMenuSelections sitemanager_selection = SiteManagerMenuSelections.None;
            SelectionMenu szm_sitemanager = new SelectionMenu(sitemanager_options, false, "Menu");
            szm_sitemanager.Owner = (Window)this;
            szm_sitemanager.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // A cancelled menu leaves the selection at None and does nothing.
            if (szm_sitemanager.ShowDialog().Value)
            {
                // The menu returns the enum value it was given, so the cast restores the original
                // choice.
                sitemanager_selection = (SiteManagerMenuSelections)szm_sitemanager.Selection;
                switch (sitemanager_selection)
                {
                    case SiteManagerMenuSelections.Backup:
                        _ExportSites();
                        break;
                    case SiteManagerMenuSelections.Restore:
                        _ImportSites();
                        break;
                    case SiteManagerMenuSelections.RemoveAllSites:
                        _BeginRemoveSites();
                        break;
                    case SiteManagerMenuSelections.AppSettings:
                        _AppSettings();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Edits a freshly loaded settings object in a property grid and saves it only when the
        /// dialog is confirmed. Values read later through ApplicationSettings.Load() pick up the
        /// change, for example the check interval after the next restart of the checker.
        /// </summary>
        private void _AppSettings()
        {
            WindowPropertyGrid szpg = new WindowPropertyGrid();
            szpg.Owner = (Window)this;
            szpg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            szpg.ApplicationSettings = ApplicationSettings.Load();
            szpg.ShowSearchBox = false;
            // The grid's object is cast to SiteManagerSettings, the type Load() produced.
            if (szpg.ShowDialog().Value) ApplicationSettings.Save((SiteManagerSettings)szpg.ApplicationSettings);
        }

        /// <summary>
        /// Copies the stored site file to a user-chosen path, optionally blanking usernames and
        /// passwords in the copy. Returns true only after the copy (and any rewrite) finished.
        /// _PreImportSites uses that to decide whether to clear the list.
        /// </summary>
        private bool _ExportSites()
        {
            bool result = false;
            // Returns -1 for Cancel, 0 for "Yes" and 1 for "No", by position in the array.
            int include_logins = SelectionMenuHelper.ShowDialogA(this, "Include Login Credentials?", -1, "Cancel", new string[] { "Yes", "No" });
            if (include_logins != -1)
            {
                // Only choice 0 keeps credentials in the export.
                bool include_login_information = include_logins == 0;
                List<UniversalConnectionInformation> connections = _LoadSites();
                // With no stored sites, no file dialog appears and the method returns false.
                if (connections.Count > 0)//do not replace file with an empty file
                {
                    Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                    sfd.Filter = "Site Manager v10 File Format|*.sitesv10";
                    sfd.AddExtension = true;
                    sfd.OverwritePrompt = true;
                    sfd.Title = "Backup ValriRen Sites";
                    if (sfd.ShowDialog().Value)
                    {
                        bool success = false;
                        string errorstring = String.Empty;
                        try
                        {
                            ApplicationConfigurationStorage<ConfigurationStorage> asettings = new ApplicationConfigurationStorage<ConfigurationStorage>();
                            // If the storage folder is missing, success stays false and the
                            // failure message appears without detail.
                            if (Directory.Exists(asettings.GetFolderName()))
                            {
                                // The stored file is copied byte for byte. Credentials are removed
                                // afterwards by rewriting the copy, so the stored original is
                                // never changed.
                                File.Copy(Path.Combine(asettings.GetFolderName(), asettings.Filename), sfd.FileName, true);
                                // Opens the exported copy as its own store in the destination
                                // folder, so the rewrite touches only that file.
                                if (!include_login_information)//userandpass removal
                                {
                                    ValriRen.Utilities.ConfigurationStorage csettings = new ValriRen.Utilities.ConfigurationStorage();
                                    csettings.ApplicationName = SETTINGS_APPNAME;
                                    csettings.Filename = Path.GetFileName(sfd.FileName);
                                    csettings.SetFolderName(Path.GetDirectoryName(sfd.FileName));
                                    // Auto-save, the application subfolder and save backups are
                                    // turned off so only the explicit Save writes, and only to the
                                    // chosen path.
                                    csettings.AutoSave = false;//do not save temp settings load and save
                                    csettings.UseApplicationNameAsSubFolder = false;
                                    csettings.BackupOnSave = false;
                                    csettings.Load();
                                    if (csettings.Exists(StorageKeys.Sites.ToString()))
                                    {
                                        // GetPrivate reads the list in the same form
                                        // _ImportValriRenv10Sites later reads it.
                                        connections = csettings.GetPrivate<List<UniversalConnectionInformation>>(StorageKeys.Sites.ToString(), new List<UniversalConnectionInformation>());
                                        foreach (UniversalConnectionInformation uci in connections)
                                        {
                                            uci.Username = String.Empty;
                                            uci.Password = String.Empty;
                                        }
                                    }
                                    // Saved even when the Sites key was absent; in that case the
                                    // list loaded at the start is written, with its credentials
                                    // intact.
                                    csettings.SetPrivate(ConfigurationStorage.Sites.ToString(), connections);
                                    csettings.Save();
                                }
                                success = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            errorstring = ex.Message;
                        }
                        // success is also false after an exception, in which case its message is
                        // appended after a line break.
                        if (!success)//not serialized correctly or error reading
                        {
                            // Example: a locked destination gives "Site List Backup Failed., "
                            // then a new line and the exception text.
                            errorstring = "Site List Backup Failed." + ((String.IsNullOrEmpty(errorstring)) ? String.Empty : (", " + Environment.NewLine + errorstring));
                            SelectionMenuHelper.ShowDialogA(this, errorstring, -1, "Ok");
                        }
                        else
                        {
                            SelectionMenuHelper.ShowDialogA(this, "Site List Backed Up Successfully.", -1, "Ok");
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Decides what happens to the current list before an import. Returns false only on Cancel.
        /// Removal still goes through the confirmation in _BeginRemoveSites, so a declined removal
        /// means the imported sites are added to the current ones.
        /// </summary>
        private bool _PreImportSites()
        {//now that multiple import types are supported sites must handle import previous sites
            bool proceed = true;
            List<UniversalConnectionInformation> connections = _LoadSites();
            if (connections.Count > 0)//do not replace file with an empty file
            {
                // Choices are 0 backup-then-overwrite, 1 add, 2 overwrite, and -1 Cancel.
                int overwrite = SelectionMenuHelper.ShowDialogA(this,"Sites Currently Loaded.", -1, "Cancel", new string[] { "Backup Current List First, then Overwrite.", "Add Imported Sites To Current List.", "Overwrite Current List." });
                switch (overwrite)
                {
                    // With no stored sites the prompt is skipped and the import always proceeds.
                    case 0://backup first then remove all sites                
                        // Removal happens only if the export actually completed. A cancelled or
                        // failed backup keeps the current list, and the import then adds to it.
                        if (_ExportSites())
                        {
                            _BeginRemoveSites();
                        }
                        break;
                    case 1://add
                        //do nothing, just add extra sites to current list of sites
                        break;
                    // Overwrite asks for confirmation; declining keeps the current sites.
                    case 2://overwrite
                        _BeginRemoveSites();
                        break;
                    // Cancel is the only case that stops the import.
                    case -1://cancel
                        proceed = false;
                        break;
                }
            }
            return proceed;
        }

        /// <summary>
        /// Runs the pre-import decision, then asks for the source format and hands off to the
        /// matching reader. Each reader finishes through _EndImportSites.
        /// </summary>
        private void _ImportSites()
        {
            // Nothing is imported if the user cancelled the pre-import prompt.
            if (_PreImportSites())
            {
                List<SelectionMenu.ConfigurationMenuiItem> sitemanager_options = new List<SelectionMenu.ConfigurationMenuiItem>();
                sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.Importv3, "Site Manager v3"));
                sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.Importv7, "Site Manager v7"));
                sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.Importv8, "Site Manager v8"));
                sitemanager_options.Add(new SelectionMenu.ConfigurationMenuiItem(SiteManagerMenuSelections.Importv10, "Site Manager v10"));
                SiteManagerMenuSelections sitemanager_selection = SiteManagerMenuSelections.None;
                SelectionMenu szm_sitemanager = new SelectionMenu(sitemanager_options, false, "Menu");
                szm_sitemanager.Title = "Import From";
                szm_sitemanager.Owner = this;
                szm_sitemanager.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Closing the format menu without a choice ends the import with nothing read.
                if (szm_sitemanager.ShowDialog().Value)
                {
                    sitemanager_selection = (SiteManagerMenuSelections)szm_sitemanager.Selection;
                    switch (sitemanager_selection)
                    {
                        case SiteManagerMenuSelections.Importv3:
                            _ImportValriRenv3Sites();
                            break;
                        case SiteManagerMenuSelections.Importv7:
                            _ImportValriRenv7Sites();
                            break;
                        case SiteManagerMenuSelections.Importv8:
                            _ImportValriRenv8Sites();
                            break;
                        case SiteManagerMenuSelections.Importv10:
                            _ImportValriRenv10Sites();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Imports a v10 site file by copying it into a temporary store, reading its connection
        /// list, adding each as a row, and deleting the copy. Rows are added to the visible list as
        /// they are read; _EndImportSites then queues checks and saves.
        /// </summary>
        private void _ImportValriRenv10Sites()
        {
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
            ofd.Filter = "Site Manager v10 File Format|*.sitesv10";
            ofd.AddExtension = true;
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Title = "Restore ValriRen Version 10 Sites";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Collects the rows added here so _EndImportSites can queue checks for exactly
                // these.
                List<SiteDataItem> sites = new List<SiteDataItem>();
                string errorstring = String.Empty;
                try
                {
                    //using a temporary file system to copy the data to so the data is read in privately applies to all OS
                    string tempfile = "temp.sites";
                    // The temporary store is used only to get a per-application folder path under
                    // the name "temp".
                    ValriRen.Utilities.ConfigurationStorage tempsettings = new ValriRen.Utilities.ConfigurationStorage();
                    tempsettings.Filename = tempfile;
                    tempsettings.ApplicationName = "temp";
                    // CreateDirectory does nothing if the folder exists, and ensures the copy
                    // target exists on first use.
                    Directory.CreateDirectory(tempsettings.GetFolderName());
                    // Overwrites any earlier temp file of the same name.
                    File.Copy(ofd.FileName, Path.Combine(tempsettings.GetFolderName(), tempfile), true);
                    //read the data from the private location
                    ValriRen.Utilities.ConfigurationStorage csettings = new ValriRen.Utilities.ConfigurationStorage();
                    csettings.ApplicationName = SETTINGS_APPNAME;
                    csettings.Filename = tempfile;
                    csettings.SetFolderName(tempsettings.GetFolderName());
                    csettings.AutoSave = false;
                    csettings.UseApplicationNameAsSubFolder = false;
                    // Auto-save stays off so loading the copy does not write it back.
                    csettings.Load();
                    List<UniversalConnectionInformation> connections = new List<UniversalConnectionInformation>();
                    if (csettings.Exists(StorageKeys.Sites.ToString()))
                    {
                        // A file without the Sites key imports nothing and ends in "No sites found
                        // to import.".
                        connections = csettings.GetPrivate<List<UniversalConnectionInformation>>(StorageKeys.Sites.ToString(), new List<UniversalConnectionInformation>());
                        foreach (UniversalConnectionInformation connection in connections)
                        {
                            // Renames clashes and adds the row immediately, so later names in the
                            // same file are checked against earlier ones.
                            sites.Add(_AddImportedConnection(connection));
                        }
                    }
                    //done, now delete the file containing private data
                    File.Delete(Path.Combine(tempsettings.GetFolderName(), tempfile));
                }
                catch (Exception ex)
                {
                    // Rows added before an exception stay in the list and are still saved and
                    // checked by _EndImportSites.
                    errorstring = ex.Message;
                }
                // Called on both success and failure; an empty list produces the "No sites found"
                // message.
                _EndImportSites(sites);
            }
        }
        
        /// <summary>
        /// Imports a v8 .sites file the same way as v10, but stages the copy in the legacy v8
        /// settings folder and maps each ConnectionParameters entry to the current connection type.
        /// </summary>
        private void _ImportValriRenv8Sites()
        {
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
            ofd.Filter = "Site Manager v8 File Format|*.sites";
            ofd.AddExtension = true;
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Title = "Restore ValriRen Version 8 Sites";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<SiteDataItem> sites = new List<SiteDataItem>();
                string errorstring = String.Empty;
                try
                {
                    //using a temporary file system to copy the data to so the data is read in privately applies to all OS
                    string tempfile = "temp.sites";
                    // Used only for its folder path; the copy is read through a separate store
                    // with auto-save off.
                    ValriRen.Utilities.ConfigurationStorage csettingstemp = _GetLegacyV8Settings();
                    Directory.CreateDirectory(csettingstemp.GetFolderName());
                    // The staged file name matches the v10 path's, in a different folder.
                    File.Copy(ofd.FileName, Path.Combine(csettingstemp.GetFolderName(), tempfile), true);
                    //read the data from the private location
                    ValriRen.Utilities.ConfigurationStorage csettings = new ValriRen.Utilities.ConfigurationStorage();
                    csettings.ApplicationName = SETTINGS_APPNAME;
                    csettings.Filename = tempfile;
                    csettings.SetFolderName(csettingstemp.GetFolderName());
                    csettings.AutoSave = false;//do not save temp settings load and save
                    csettings.UseApplicationNameAsSubFolder = false;
                    csettings.Load();
                    List<ConnectionParameters> v7sites = new List<ConnectionParameters>();
                    if (csettings.Exists(StorageKeys.Sites.ToString()))
                    {
                        // v8 files store ConnectionParameters, so the raw value is cast from Get
                        // rather than read with GetPrivate.
                        v7sites = (List<ConnectionParameters>)csettings.Get(StorageKeys.Sites.ToString());
                        UniversalConnectionInformation uci;
                        foreach (ConnectionParameters v7site in v7sites)
                        {
                            uci = new UniversalConnectionInformation();
                            uci.Sitename = v7site.SiteName;
                            // Same mapping as the first-run legacy import: the serial number is
                            // preferred over the IP address.
                            uci.Host = String.IsNullOrEmpty(v7site.SerialNumber) ? v7site.IPAddress : v7site.SerialNumber;
                            uci.Username = v7site.Username;
                            uci.Password = v7site.Password;
                            uci.Port1 = v7site.GeneralPort;
                            // The video clip server port wins over the tools port when a server is
                            // present.
                            uci.Port2 = (v7site.VideoClipServer == null) ? v7site.ToolsPort : v7site.VideoClipServer.Port;
                            sites.Add(_AddImportedConnection(uci));
                        }
                    }
                    //done, now delete the file containing private data
                    File.Delete(Path.Combine(csettingstemp.GetFolderName(), tempfile));
                }
                catch (Exception ex)
                {
                    errorstring = ex.Message;
                }
                _EndImportSites(sites);
            }
        }

        /// <summary>
        /// Imports an XML site list read by ConfigSerialization. The Names and Connections
        /// collections run in parallel and are read by the same index.
        /// </summary>
        private void _ImportValriRenv7Sites()
        {
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
            ofd.Filter = "Site Manager v7 Format|*.xml";
            ofd.AddExtension = true;
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Title = "Restore Version 7 ValriRen Sites";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<SiteDataItem> sites = new List<SiteDataItem>();
                // GetConfigs loads from the chosen file before Names is read.
                ConfigSerialization config = new ConfigSerialization();
                config.ConfigurationFilename = ofd.FileName;
                config.GetConfigs();
                // An empty or unreadable configuration gives zero names, and the import reports
                // nothing found.
                if (config.Names.Count > 0)
                {
                    ConnectionInformation connection;
                    int i = 0;
                    // Names and Connections are read with the same index, so entry i of each
                    // describes one site.
                    for (; i < config.Names.Count; i++)
                    {
                        // Each connection is cast to ConnectionInformation, the older field layout
                        // mapped below.
                        connection = (ConnectionInformation)config.Connections[i];
                        string connectionhost = string.Empty;
                        connectionhost = connection.SerialNumber;
                        if (String.IsNullOrEmpty(connectionhost))
                        {
                            connectionhost = connection.IP;
                        }
                        UniversalConnectionInformation uci = new UniversalConnectionInformation();
                        uci.Sitename = (string)config.Names[i];
                        uci.Username = connection.User;
                        uci.Password = connection.Pass;
                        uci.Port1 = connection.PortGeneral;
                        uci.Port2 = connection.PortTools;
                        // As with the other formats, a non-empty serial number becomes the host,
                        // otherwise the IP.
                        uci.Host = String.IsNullOrEmpty(connection.SerialNumber) ? connection.IP : connection.SerialNumber;
                        sites.Add(_AddImportedConnection(uci));
                    }
                }
                _EndImportSites(sites);
            }
        }
        
        /// <summary>
        /// Imports an INI-style site list through Nini. Each section is one site, named by the
        /// section, and only sections whose Mode is "s" or "i" are considered.
        /// </summary>
        private void _ImportValriRenv3Sites()
        {
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
            ofd.Filter = "Site Manager v3 Format 1|*.sg;*.sgg|Site Manager v3 Format 2|*.ini";
            ofd.AddExtension = true;
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Title = "Restore ValriRen Version 7 Sites";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<SiteDataItem> sites = new List<SiteDataItem>();
                // The constructor parses the chosen file. Each config is one INI section.
                Nini.Config.IniConfigSource source = new Nini.Config.IniConfigSource(ofd.FileName);
                if (source != null)
                {
                    string imported_value = string.Empty;
                    int imported_port = 0;
                    // Sections are visited in file order, and each accepted section gives one row.
                    foreach (Nini.Config.IConfig config in source.Configs)
                    {
                        imported_value = config.Get("Mode", string.Empty);
                        // Sections with any other or no Mode value are skipped without reading
                        // further keys.
                        if (imported_value == "s" || imported_value == "i")//live and recorded old connection
                        {
                            UniversalConnectionInformation uci = new UniversalConnectionInformation();
                            uci.Sitename = config.Name;
                            imported_value = config.Get("Serial", string.Empty);
                            // The serial is the only host source in this format.
                            if (String.IsNullOrEmpty(imported_value))//must have a serial
                            {
                                break;
                            }
                            uci.Host = imported_value;
                            imported_value = config.Get("User", string.Empty);
                            if (String.IsNullOrEmpty(imported_value))
                            {
                                break;
                            }
                            uci.Username = imported_value;
                            imported_value = config.Get("Pass", string.Empty);
                            if (String.IsNullOrEmpty(imported_value))
                            {
                                break;
                            }
                            uci.Password = imported_value;
                            imported_value = config.Get("General Port", string.Empty);
                            if (String.IsNullOrEmpty(imported_value))
                            {
                                break;
                            }
                            // A non-numeric port leaves Port1 at its default while the section is
                            // still imported.
                            if (int.TryParse(imported_value, out imported_port))
                            {
                                uci.Port1 = imported_port;
                            }
                            imported_value = config.Get("Sound Port", string.Empty);
                            if (String.IsNullOrEmpty(imported_value))
                            {
                                break;
                            }
                            if (int.TryParse(imported_value, out imported_port))
                            {
                                uci.Port2 = imported_port;
                            }
                            // Added only after every required field was found.
                            sites.Add(_AddImportedConnection(uci));
                        }
                    }
                }
                // Called whatever was read, so an empty result is reported.
                _EndImportSites(sites);
            }
        }

        /// <summary>
        /// Adds one imported connection as a live row, renaming it first if its name is already
        /// taken (ignoring case). Returns the row so the caller can queue its check.
        /// </summary>
        private SiteDataItem _AddImportedConnection(UniversalConnectionInformation connection)
        {
            // Names are compared against rows already in the list, including ones added earlier in
            // the same import.
            if (_NameExists(connection.Sitename))
            {
                connection.Sitename = _MakeNameUnique(connection.Sitename);
            }
            // The renamed connection object goes into the row, so the stored name matches the
            // displayed one.
            SiteDataItem importeditem = new SiteDataItem(connection);
            ((ObservableCollection<SiteDataItem>)listBoxSites.ItemsSource).Add(importeditem);
            return importeditem;
        }

        /// <summary>
        /// Finishes any import: reports an empty result, or queues each new row for checking, saves
        /// the list once and confirms.
        /// </summary>
        private void _EndImportSites(List<SiteDataItem> sites)
        {
            if (sites.Count == 0)
            {
                SelectionMenuHelper.ShowDialogA(this, "No sites found to import.", -1, "Ok");
            }
            else
            {
                foreach (SiteDataItem site in sites)
                {
                    // Each imported row is queued individually, since the running checker's
                    // snapshot predates the import.
                    _site_check.Add(site, true);//need to test
                }
                // One save after all rows are added, rather than one per row.
                _SaveSites();
                SelectionMenuHelper.ShowDialogA(this, "Site List Restored Successfully.", -1, "Ok");
            }
        }

        /// <summary>
        /// Connect button; same path as double-clicking a row.
        /// </summary>
        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            _ConnectSelected();
        }

        /// <summary>
        /// Opens a modeless options window for the selected row, placed next to the clicked button
        /// and kept within the monitor's working area. Actions chosen there come back through
        /// SiteUpdated.
        /// </summary>
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // Returns the selected row itself, so edits in the options window affect the live row.
            SiteDataItem site = GetCopyOfSelectedItem();
            if (site != null)
            {//pos of button clicked
                Button bt = (Button)sender;
                // PointToScreen returns device pixels. The composition target's
                // TransformFromDevice converts them to WPF units for Top and Left.
                System.Windows.Point location_on_the_screen = bt.PointToScreen(new System.Windows.Point(0, 0));
                PresentationSource source = PresentationSource.FromVisual(this);
                // Example: at 150% scaling, a device point (1200, 600) becomes (800, 400).
                System.Windows.Point target_points = source.CompositionTarget.TransformFromDevice.Transform(location_on_the_screen);
                WindowSiteOptions wso = new WindowSiteOptions();
                wso.Owner = this;
                wso.ShowAdvancedOptions = ApplicationSettings.Load().AlwaysShowAdvancedOptions;
                // The window's top starts at the button's vertical midpoint, and its left half a
                // button width left of the button's left edge.
                double wheight = target_points.Y + bt.Height / 2;
                double wwidth = target_points.X - bt.Width / 2;
                //location/size of the monitor (desktop) the window resides on                
                System.Drawing.Rectangle working_area = Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle).WorkingArea;
                // Example: a 300-high window placed at 900 with the working area ending at 1040
                // would overflow, so it moves up to 740.
                if ((wso.Height + wheight) > working_area.Bottom)//bottom of window on verticle typical mount scenario
                {
                    wheight = working_area.Bottom - wso.Height;
                }
                // Pulls the window left when its right edge would pass the working area's width.
                if ((wso.Width + wwidth) > working_area.Width)//right side of window on horizontal type multimon
                {
                    wwidth = working_area.Width - wso.Width;
                }
                wso.Top = wheight;//vertical
                wso.Left = wwidth;//horizontal

                // The data context and handler are set before Show, so no action can arrive
                // unhandled.
                wso.AddDataContext(site);
                wso.SiteUpdated += new EventHandler<WindowSiteOptions.SiteUpdatedEventArgs>(wso_SiteUpdated);
                // Show rather than ShowDialog lets the main list stay usable while the options
                // window is open.
                wso.Show();
            }
        }
        #endregion buttons

        #region events

        /// <summary>
        /// Carries out an action chosen in the options window: edit (rename, save and recheck),
        /// delete, remote desktop, file upload, or system information. Actions that need a machine
        /// type ask the user when the row's type is NA.
        /// </summary>
        private void wso_SiteUpdated(object sender, WindowSiteOptions.SiteUpdatedEventArgs e)
        {
            switch (e.Action)
            {
                case WindowSiteOptions.SiteUpdatedEventArgs.UpdateAction.Edit:
                    // Site is temporarily given a fresh GUID name so _NameExists does not match
                    // the row against itself. Example: renaming "Depot" to "depot" would otherwise
                    // match its own old name and get a suffix.
                    string name = e.Site.Name;
                    // The real name is kept in name and restored, possibly suffixed, right after
                    // the check.
                    e.Site.Name = Guid.NewGuid().ToString();
                    if (_NameExists(name))
                    {
                        name = _MakeNameUnique(name);
                    }
                    e.Site.Name = name;
                    // Another sort description is added so the edited name takes its new place in
                    // the sorted view.
                    listBoxSites.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    _SaveSites();
                    e.Site.RestartAnimation();
                    _site_check.Add(e.Site, true);
                    break;
                case WindowSiteOptions.SiteUpdatedEventArgs.UpdateAction.Delete:
                    if (MessageBox.Show("Delete " + e.Site.Name + "?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        ((ObservableCollection<SiteDataItem>)listBoxSites.DataContext).Remove(e.Site);
                        // Removing from the checker as well as the collection stops further checks
                        // from updating a row that is no longer shown.
                        _site_check.Remove(e.Site);
                        _SaveSites();
                        _UpdateStatus();
                        // Multi-site rows also stand for a stored group, which is removed by its
                        // site name.
                        if (RemoteMachineInformation.IsMultiSite(e.Site.Connection))
                        {
                            MultiSiteManager msm = new MultiSiteManager();
                            msm.RemoveGroup(e.Site.Connection.Sitename);
                        }
                    }
                    break;
                case WindowSiteOptions.SiteUpdatedEventArgs.UpdateAction.VNC:
                    {
                        // Remote desktop needs a single machine, so multi-site rows get an error
                        // box.
                        if (!RemoteMachineInformation.IsMultiSite(e.Site.Connection))
                        {
                            RemoteMachineInformation.MachineCheckType machine_type = e.Site.MachineType;
                            if (machine_type == RemoteMachineInformation.MachineCheckType.NA)
                            {
                                // The prompt returns NA when cancelled; that value is passed on.
                                machine_type = _MachineTypeSelectPrompt(e.Site);
                            }

                            RemoteMachineInformation rmi = new RemoteMachineInformation();
                            rmi.TightVNCConnection(this, machine_type, e.Site.Connection);
                        }
                        else
                        {
                            MessageBox.Show(this, "Not Available For Multi_Sites", "Error", MessageBoxButton.OK);
                        }
                    }
                    break;
                case WindowSiteOptions.SiteUpdatedEventArgs.UpdateAction.FileUpload:
                    {
                        // File upload is gated on NVR only. An NA type first asks the user, and a
                        // cancelled prompt leads to the error message.
                        RemoteMachineInformation.MachineCheckType machine_type = e.Site.MachineType;
                        if (machine_type == RemoteMachineInformation.MachineCheckType.NA)
                        {
                            machine_type = _MachineTypeSelectPrompt(e.Site);
                        }
                        // Any type other than NVR, including DVR and the multi-site types, gets
                        // the error message.
                        if (machine_type == RemoteMachineInformation.MachineCheckType.NVR)
                        {
                            RemoteMachineInformation rmi = new RemoteMachineInformation();
                            rmi.FileUpload(this, machine_type, e.Site.Connection);
                        }
                        else
                        {
                            MessageBox.Show(this, "Only Available For NVR Sites", "Error", MessageBoxButton.OK);
                        }
                    }
                    break;
                case WindowSiteOptions.SiteUpdatedEventArgs.UpdateAction.SystemInformation:
                    {
                        if (!RemoteMachineInformation.IsMultiSite(e.Site.Connection))
                        {
                            RemoteMachineInformation.MachineCheckType machine_type = e.Site.MachineType;
                            if (machine_type == RemoteMachineInformation.MachineCheckType.NA)
                            {
                                machine_type = _MachineTypeSelectPrompt(e.Site);
                            }
                            string site_name = "NA";
                            Hashtable results = new Hashtable();
                            site_name = e.Site.Name;
                            // The DVR branch takes two routes depending on whether the type was
                            // confirmed by a check or only picked in the prompt.
                            if (machine_type == RemoteMachineInformation.MachineCheckType.DVR)
                            {
                                // With a prompt-chosen type, only the monitor query by host is
                                // tried.
                                if (e.Site.MachineType == RemoteMachineInformation.MachineCheckType.NA)//no dvr details just checking if its a dvr
                                {
                                    results = Legacy.RPCHelpers.GetMonitorSystemInformation(this, e.Site.Connection.Host);
                                }
                                else
                                {
                                    Hashtable monitorinfo = new Hashtable();
                                    // The monitor query by serial is tried only when the stored
                                    // host looks like a serial number.
                                    if (Legacy.RPCHelpers.IsSerialNumber(e.Site.Host))
                                    {
                                        monitorinfo = Legacy.RPCHelpers.GetMonitorSystemInformation(this, e.Site.Connection.Host);
                                    }
                                    // An empty result, whether the query was skipped or came back
                                    // with nothing, falls back to the system-information call on
                                    // the second port.
                                    if (monitorinfo.Count == 0)//older fw does not allow serialnumber connections over LAN
                                    {//getting tools and not division here
                                        // Port2 is the tools port for sites mapped from older
                                        // formats.
                                        monitorinfo = Legacy.RPCHelpers.GetSystemInformation(this, e.Site.Connection.Host, e.Site.Connection.Port2);
                                    }
                                    foreach (object monitorinfokey in monitorinfo.Keys)
                                    {
                                        results[monitorinfokey] = monitorinfo[monitorinfokey];
                                    }
                                }
                            }
                            else if (machine_type == RemoteMachineInformation.MachineCheckType.NVR)
                            {
                                RemoteMachineInformation rmi = new RemoteMachineInformation();
                                if (e.Site.MachineType == RemoteMachineInformation.MachineCheckType.NA)//no nvr details just checking if its a nvr
                                {
                                    results = rmi.GetMonitorSystemInformation(this, e.Site.Connection);
                                }
                                else
                                {
                                    results = rmi.GetMonitorSystemInformation(this, e.Site.Connection);
                                }
                            }
                            // No details window opens when nothing came back, for example when the
                            // prompt was cancelled and the type stayed NA.
                            if (results.Count > 0)
                            {
                                SystemDetailsView szsdv = new SystemDetailsView();
                                szsdv.Title = site_name;
                                szsdv.AddDetails(results);
                                szsdv.Owner = this;
                                szsdv.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                szsdv.ShowDialog();
                            }
                        }
                        else
                        {
                            MessageBox.Show(this, "Not Available For Multi_Sites", "Error", MessageBoxButton.OK);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rewrites the stored list from every row in the list's view, so the file follows the
        /// sorted order, then refreshes the site count label.
        /// </summary>
        private void _SaveSites()
        {
            List<UniversalConnectionInformation> connections = new List<UniversalConnectionInformation>();
            // Items is the view over the collection; each row contributes its connection object
            // unchanged.
            foreach (SiteDataItem site in listBoxSites.Items)
            {
                connections.Add(site.Connection);
            }
            ApplicationConfigurationStorage<ConfigurationStorage> asettings = new ApplicationConfigurationStorage<ConfigurationStorage>();
            // Replaces the stored list wholesale. An empty collection writes an empty list.
            asettings.Set(ConfigurationStorage.Sites, connections);
            _UpdateSiteCount(connections.Count);
        }

        /// <summary>
        /// Example: 0 gives "Sites" and 12 gives "Sites : 12".
        /// </summary>
        private void _UpdateSiteCount(int count)
        {
            TextboxSiteCount.Text = "Sites" + ((count > 0) ? " : " + count.ToString() : String.Empty);
        }

        /// <summary>
        /// Reads the stored connection list. A missing key gives a new empty list, so callers can
        /// test Count without a null check.
        /// </summary>
        private List<UniversalConnectionInformation> _LoadSites()
        {
            List<UniversalConnectionInformation> connections = new List<UniversalConnectionInformation>();
            ApplicationConfigurationStorage<ConfigurationStorage> asettings = new ApplicationConfigurationStorage<ConfigurationStorage>();
            // The default list is returned whenever the key is absent.
            connections = asettings.Get<List<UniversalConnectionInformation>>(ConfigurationStorage.Sites, new List<UniversalConnectionInformation>());
            return connections;
        }

        /// <summary>
        /// Builds one connection per stored multi-site group, named after the group with the DVR
        /// multi-site prefix as its host. These entries carry no credentials or ports.
        /// </summary>
        private List<UniversalConnectionInformation> _LoadMultiSites()
        {
            List<UniversalConnectionInformation> connections = new List<UniversalConnectionInformation>();
            MultiSiteManager msm = new MultiSiteManager();
            List<string> groups = msm.GetGroups();
            UniversalConnectionInformation mconnection;
            foreach (string group in groups)
            {
                mconnection = new UniversalConnectionInformation();
                mconnection.Sitename = group;
                // Every group gets the DVR prefix.
                mconnection.Host = Definitions.MULTI_SITE_NAME_PREFIX_DVR;
                connections.Add(mconnection);//dvr is being assumed this has not been changed yet since nvr may replace dvr entirely
            }
            return connections;
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hands the link's absolute URI to Process.Start, and marks the event handled so the
        /// hyperlink does not also try to navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Started through ProcessStartInfo with only the URI as the file name.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Connects on double-click only when the click landed on plain parts of a row, not on a
        /// button. The element also has to be named, with a name containing "LBItem" or being a
        /// Border.
        /// </summary>
        private void listBoxSites_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Clicks on buttons or other controls inside a row fall outside these four types and
            // are ignored.
            if (e.OriginalSource is ListBox || e.OriginalSource is Border || e.OriginalSource is TextBlock || e.OriginalSource is System.Windows.Shapes.Rectangle)//row clicked or empty space clicked (instead of button)
            {
                // Resolves the clicked element to its row container. Clicks on empty list space
                // give null and do nothing.
                ListBoxItem item = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item != null)
                {
                    FrameworkElement elem = (FrameworkElement)e.OriginalSource;
                    // Unnamed elements never connect, even a Border.
                    if (!String.IsNullOrEmpty(elem.Name))//start this system
                    {
                        if (elem.Name.Contains("LBItem") || e.OriginalSource is Border)
                        {
                            _ConnectSelected();//connect selected
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each overview panel, by its name, to a filter. A panel name must match exactly or
        /// the click does nothing.
        /// </summary>
        private void StackPanelStatus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel sp = (StackPanel)sender;
            if (sp.Name == "StackPanelGreenStatus") FilterByStatusColour(Brushes.Green);
            if (sp.Name == "StackPanelGreyStatus") FilterByStatusColour(Brushes.Gray);
            if (sp.Name == "StackPanelRedStatus") FilterByStatusColour(Brushes.Red);
            if (sp.Name == "StackPanelYellowStatus") FilterByStatusColour(Brushes.Yellow);
            if (sp.Name == "StackPanelDVRCount") FilterByMachineType(RemoteMachineInformation.MachineCheckType.DVR);
            if (sp.Name == "StackPanelNVRCount") FilterByMachineType(RemoteMachineInformation.MachineCheckType.NVR);
            if (sp.Name == "StackPanelVideoLoss") FilterByVideoLoss();
        }

        /// <summary>
        /// Shows rows whose host, name or detected serial contains the trimmed search text,
        /// ignoring case. Clearing the box shows every row. Example: "  depot " becomes "depot" and
        /// matches "North Depot".
        /// </summary>
        private void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string filter = TextBoxSearch.Text;
            // Trimming happens only on non-empty text. A box of only spaces trims to "", which the
            // loop treats as showing all.
            if (!String.IsNullOrEmpty(filter))
            {
                filter = filter.Trim();
            }
            foreach (SiteDataItem site in listBoxSites.Items)
            {
                if (String.IsNullOrEmpty(filter))
                {
                    site.Display(true);
                }
                else
                {
                    // Lower-casing both sides makes the match case-insensitive; any one of the
                    // three fields is enough.
                    if (site.Host.ToLower().Contains(filter.ToLower())
                        || site.Name.ToLower().Contains(filter.ToLower())
                        || site.DetectedSerialNumber.ToLower().Contains(filter.ToLower())
                        )
                    {
                        site.Display(true);
                    }
                    else
                    {
                        site.Display(false);
                    }
                }
            }
        }
        #endregion events

        #region helpers

        /// <summary>
        /// Returns the selected row itself, not a duplicate, or null when nothing is selected.
        /// </summary>
        private SiteDataItem GetCopyOfSelectedItem()
        {
            SiteDataItem site = null;
            if (listBoxSites.SelectedItem != null)
            {
                site = (SiteDataItem)listBoxSites.SelectedItem;
            }
            return site;
        }

        /// <summary>
        /// Case-insensitive name check across every row in the list view. Example: "DEPOT" matches
        /// an existing "Depot".
        /// </summary>
        private bool _NameExists(string name)
        {
            bool exists = false;
            foreach (SiteDataItem site in listBoxSites.Items)
            {
                // Lower-casing both names is what makes "Depot" and "depot" count as the same.
                if (name.ToLower() == site.Name.ToLower())
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        /// <summary>
        /// Same check as above, also returning the first matching row, or null when none matches.
        /// </summary>
        private bool _NameExists(string name, out SiteDataItem site)
        {
            bool exists = false;
            site = null;
            foreach (SiteDataItem psite in listBoxSites.Items)
            {
                if (name.ToLower() == psite.Name.ToLower())
                {
                    exists = true;
                    site = psite;
                    break;
                }
            }
            return exists;
        }

        /// <summary>
        /// Appends two spaces and the first four hex characters of a new GUID in brackets. Example:
        /// "Depot" becomes "Depot  [3f9a]". The result is not checked against existing names again.
        /// </summary>
        private string _MakeNameUnique(string name)
        {//add a unique token to name
            // Four hex characters give 65,536 possible suffixes.
            return name + "  [" + Guid.NewGuid().ToString().Substring(0, 4) + "]";
        }

        /// <summary>
        /// Toggles a filter by status colour. A first click shows only rows of that colour, and a
        /// second click on the same colour shows all again. Clicking a different colour switches
        /// the filter. The other filter memories are cleared, so moving from another filter kind
        /// always applies rather than clears.
        /// </summary>
        private void FilterByStatusColour(SolidColorBrush status_colour)
        {
            _lastfilter_machinetype = RemoteMachineInformation.MachineCheckType.NA;
            _lastfilter_videoloss = false;            
            foreach (SiteDataItem site in (ObservableCollection<SiteDataItem>)listBoxSites.DataContext)
            {
                // Example: red clicked once hides non-red rows; red clicked again while filtered
                // shows every row and clears _statusfiltered.
                if (_statusfiltered && status_colour == _lastfilter_status)
                {
                    site.Display(true);
                }
                else
                {
                    if (site.StatusColour == status_colour)
                    {
                        site.Display(true);
                    }
                    else
                    {
                        site.Display(false);
                    }
                }
            }
            // The state update mirrors the display decision above, using the values from before
            // this call.
            if (_statusfiltered && status_colour == _lastfilter_status)
            {
                _statusfiltered = false;
            }
            else
            {
                _statusfiltered = true;
            }
            _lastfilter_status = status_colour;
        }

        /// <summary>
        /// Same toggle behaviour as the colour filter, keyed on machine type. The colour memory is
        /// set back to Wheat so a later colour click always applies.
        /// </summary>
        private void FilterByMachineType(RemoteMachineInformation.MachineCheckType machine_type)
        {
            _lastfilter_videoloss = false;
            _lastfilter_status = Brushes.Wheat;
            foreach (SiteDataItem site in (ObservableCollection<SiteDataItem>)listBoxSites.DataContext)
            {
                if (_statusfiltered && machine_type == _lastfilter_machinetype)
                {
                    site.Display(true);
                }
                else
                {
                    if (site.MachineType == machine_type)
                    {
                        site.Display(true);
                    }
                    else
                    {
                        site.Display(false);
                    }
                }
            }
            if (_statusfiltered && machine_type == _lastfilter_machinetype)
            {
                _statusfiltered = false;
            }
            else
            {
                _statusfiltered = true;
            }
            _lastfilter_machinetype = machine_type;
        }

        /// <summary>
        /// Toggles showing only rows with video loss. _lastfilter_videoloss flips on every call.
        /// Because the other filters reset it to false, the first click after them always applies
        /// the filter.
        /// </summary>
        private void FilterByVideoLoss()
        {
            _lastfilter_machinetype = RemoteMachineInformation.MachineCheckType.NA;
            _lastfilter_status = Brushes.Wheat;            
            foreach (SiteDataItem site in (ObservableCollection<SiteDataItem>)listBoxSites.DataContext)
            {
                if (_statusfiltered && _lastfilter_videoloss)
                {
                    site.Display(true);
                }
                else
                {
                    site.Display(site.VideoLoss);
                }
            }
            if (_statusfiltered && _lastfilter_videoloss)
            {
                _statusfiltered = false;
            }
            else
            {
                _statusfiltered = true;
            }
            // Example: first click sets it true with the filter on; the second sees filtered and
            // true, shows all, and sets it back to false.
            _lastfilter_videoloss = !_lastfilter_videoloss;
        }

        /// <summary>
        /// Opens the settings store of the older client under its own application name, with
        /// auto-save on. Legacy sites are read from it on first run, and DVR launches write their
        /// start-up data to it.
        /// </summary>
        private ValriRen.Utilities.ConfigurationStorage _GetLegacyV8Settings()
        {
            string app_name = "WPFCLIENT";
            ValriRen.Utilities.ConfigurationStorage csettings = new ValriRen.Utilities.ConfigurationStorage();
            csettings.ApplicationName = app_name;
            csettings.AutoSave = true;
            return csettings;
        }

        /// <summary>
        /// Asks once more before deleting; only "Yes" (index 0) goes ahead.
        /// </summary>
        private void _BeginRemoveSites()
        {
            int remove_sites = SelectionMenuHelper.ShowDialogA(this, "Permanently Delete All Site Information ?", -1, "Cancel", new string[] { "Yes", "No" });
            // "No" (1) and Cancel (-1) both leave the sites untouched.
            if (remove_sites == 0)
            {
                _RemoveAllSites();
            }
        }

        /// <summary>
        /// Empties the list, writes the empty list to storage, and replaces the checker with a
        /// fresh one so no removed row keeps being checked. Then it recounts the overview to zero.
        /// </summary>
        private void _RemoveAllSites()
        {
            ((ObservableCollection<SiteDataItem>)listBoxSites.DataContext).Clear();
            // Saving before the checker is replaced means the stored list is already empty even if
            // restarting fails.
            _SaveSites();
            // The old checker was started with its own list, so clearing the collection alone
            // would not stop its checks.
            _site_check.Stop();
            _site_check = null;
            _site_check = new Utility.ConcurrentWork<SiteDataItem>();
            _site_check.OneWorkItemDone += _site_check_OneWorkItemDone;
            _site_check.WorkRunInterval = new TimeSpan(0, ApplicationSettings.Load().SiteCheckInterval, 0);
            // Started on the now-empty collection, ready for rows added later through Add.
            _site_check.Start(((ObservableCollection<SiteDataItem>)listBoxSites.DataContext).ToList(), _CheckSite);
            _UpdateStatus();
        }

        /// <summary>
        /// Launches the client for the selected row. The list is disabled during the launch so a
        /// second click cannot start another one. It is re-enabled five seconds after a successful
        /// start, or straight away when nothing was started.
        /// </summary>
        private void _ConnectSelected()
        {
            if (listBoxSites.SelectedItem != null)
            {
                lock (listBoxSites)
                {
                    if (listBoxSites.IsEnabled)
                    {
                        // Disabling the list also blocks further double-clicks and row selection
                        // until _EnableButton runs.
                        listBoxSites.IsEnabled = false;

                        SiteDataItem dataitem = (SiteDataItem)listBoxSites.SelectedItem;
                        if (_StartClient(dataitem))
                        {
                            // Due time 5000 ms with an Infinite period makes the timer fire once.
                            // Its callback runs on a pool thread, which _EnableButton handles.
                            _bt = new System.Threading.Timer(_EnableButton, listBoxSites, 5000, System.Threading.Timeout.Infinite);
                        }
                        else
                        {
                            // Called directly on the UI thread, so no re-post happens.
                            _EnableButton(listBoxSites);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-enables the list from any thread. A call off the UI thread re-posts itself through
        /// the dispatcher with the same state, and the state is otherwise ignored.
        /// </summary>
        private void _EnableButton(object state)
        {
            // Timer callbacks arrive on a pool thread, and WPF controls may only be changed on
            // their dispatcher thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new _EnableButtonDateDelegate(_EnableButton), new object[] { state });
                return;
            }

            listBoxSites.IsEnabled = true;
        }

        /// <summary>
        /// Asks the user to pick a machine type for a row whose type is unknown. Returns NA when
        /// the dialog is cancelled.
        /// </summary>
        private RemoteMachineInformation.MachineCheckType _MachineTypeSelectPrompt(SiteDataItem site)
        {
            RemoteMachineInformation.MachineCheckType select_type = RemoteMachineInformation.MachineCheckType.NA;
            WindowUnknownMachineSelect wum = new WindowUnknownMachineSelect();
            wum.Owner = this;
            wum.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wum.AddDataContext(site);
            if (wum.ShowDialog().Value)
            {
                // The dialog's MachineType is read only after it was confirmed.
                select_type = wum.MachineType;
            }
            return select_type;
        }

        /// <summary>
        /// Works out the machine type, optionally swaps in master credentials on a copy of the
        /// connection, and starts the matching client. DVR types start the older client through a
        /// settings handoff; NVR starts the newer client with command-line arguments. Returns false
        /// only when the type ends as NA; a failed process start still returns true.
        /// </summary>
        private bool _StartClient(SiteDataItem site)
        {
            bool started = true;

            RemoteMachineInformation.MachineCheckType machine_type = site.MachineType;
            // Order of resolution: the checked type, then the multi-site type from the group, then
            // the user's choice.
            if (machine_type == RemoteMachineInformation.MachineCheckType.NA)
            {
                machine_type = RemoteMachineInformation.GetMultiSiteType(site.Connection);
                if (machine_type == RemoteMachineInformation.MachineCheckType.NA)
                {
                    machine_type = _MachineTypeSelectPrompt(site);
                }
            }

            // A binary-serialization clone means substituting master credentials never changes the
            // stored site's own login.
            UniversalConnectionInformation conn = (UniversalConnectionInformation)(new ValriRen.Utilities.XML.Binary.Serialize().CloneObject(site.Connection));
            SiteManagerSettings asettings = ApplicationSettings.Load();
            // "Yes" (0) uses the master login, "No" (1) keeps the site's own, and Cancel (-1)
            // aborts.
            if (asettings.PromptForMasterLogin)
            {
                int use_master_logins = SelectionMenuHelper.ShowDialogA(this, "Connect with Master Username and Password?"
                   , -1
                   , "Cancel", new string[] { "Yes", "No" });
                if (use_master_logins == 0)
                {
                    conn.Username = asettings.MasterUserName;
                    conn.Password = asettings.MasterPassword;
                }
                // Cancel sets the type to NA, so nothing launches and the method returns false.
                if (use_master_logins == -1)
                {
                    machine_type = RemoteMachineInformation.MachineCheckType.NA;
                }
            }
            // The older client starts through its own settings store: the login data goes under a
            // key, and the key name is passed as the argument.
            if (machine_type == RemoteMachineInformation.MachineCheckType.DVR || machine_type == RemoteMachineInformation.MachineCheckType.DVR_MULTI)
            {
                //launch processes
                string nostart1KeyName = "autostart";
                string nostart2KeyName = "autostartmulti";
                // The store has auto-save on, so values set here are what the older client reads
                // after it starts.
                ValriRen.Utilities.ConfigurationStorage csettings = _GetLegacyV8Settings();
                if (machine_type == RemoteMachineInformation.MachineCheckType.DVR)
                {
                    UILoginParameters ulp = new UILoginParameters();
                    ulp.ConnectionInfo = Legacy.RPCHelpers.ConvertTo(conn);
                    // A single DVR writes converted login parameters under "autostart" and starts
                    // with "/autostart".
                    csettings.Set(nostart1KeyName, ulp);
                    _StartV8Client("/" + nostart1KeyName);
                }
                if (machine_type == RemoteMachineInformation.MachineCheckType.DVR_MULTI)
                {
                    // A DVR multi-site writes only the group name under "autostartmulti".
                    csettings.Set(nostart2KeyName, conn.Sitename);
                    _StartV8Client("/" + nostart2KeyName);
                }
            }
            else if (machine_type == RemoteMachineInformation.MachineCheckType.NVR)
            {
                // Host, user and password are each quoted so spaces or quotes inside them stay
                // within one argument.
                string args = "/host " + _QuoteArgument(conn.Host);
                // A first port of 0 falls back to the client service's default network port.
                args += " /port " + ((conn.Port1 == 0) ? new ValriRen.NVR.Constants().APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT : conn.Port1);
                args += " /user " + _QuoteArgument(conn.Username);
                args += " /pass " + _QuoteArgument(conn.Password);
                _StartV10Client(args);
            }
            // Any resolved type counts as started, including types with no launch branch here.
            started = (machine_type != RemoteMachineInformation.MachineCheckType.NA);
            return started;
        }

        /// <summary>
        /// Wraps a value in double quotes for one Windows command-line argument. Backslashes are
        /// doubled only when they come before a quote or the closing quote, and a null value gives
        /// "". Example: a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string _QuoteArgument(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted rather than written, because how many are written depends on
            // the character that follows them.
            foreach (char ch in (value ?? String.Empty))
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n pending backslashes become 2n+1: 2n literal ones plus one that
                // escapes the quote. Before any other character they are written unchanged.
                // Example: a single \ before " gives three.
                quoted.Append('\\', (ch == '"') ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Starts the newer client from the application's own folder with the given arguments. It
        /// reports a failed start or an exception in a message box.
        /// </summary>
        private void _StartV10Client(string args)
        {
            bool started = false;
            string exePrefix = Forms.Application.StartupPath;
            // The executable is looked up beside this program, and its folder becomes the working
            // directory.
            string exe = System.IO.Path.Combine(exePrefix, "CysaDex.exe");
            try
            {
                Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = exe,
                        WorkingDirectory = Path.GetDirectoryName(exe),
                        Arguments = args
                    }
                };
                // Start returning false is reported separately from an exception.
                started = p.Start();
                if (!started)
                {
                    MessageBoxValriren.Show(this, "Failed to start client.", MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // An exception whose message contains "canceled by the user" shows no error box;
                // any other shows the message and the executable path.
                if (!ex.Message.Contains("canceled by the user"))
                {
                    MessageBoxValriren.Show(this, "Failed to start client." + Environment.NewLine + ex.Message + Environment.NewLine + exe);
                }
            }
        }

        /// <summary>
        /// Starts the older client from its fixed install folder, after checking the executable
        /// exists, and shows an error box otherwise.
        /// </summary>
        private void _StartV8Client(string args)
        {
            bool started = false;
            try
            {
                // ProgramFiles(x86) is defined on 64-bit Windows. When it is empty or missing, the
                // plain Program Files folder is used instead.
                string programfiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (String.IsNullOrEmpty(programfiles))//non- x64
                {
                    programfiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                string exe = Path.Combine(programfiles, @"ValriRen Client 8 H264\SGWPFClient.exe");
                // A missing install shows a "Not Found" message instead of attempting the start.
                if (File.Exists(exe))
                {
                    Process p = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = exe,
                            WorkingDirectory = Path.GetDirectoryName(exe),
                            Arguments = args
                        }
                    };
                    started = p.Start();
                    if (!started)
                    {
                        MessageBoxValriren.Show(this, "Failed to start client.", MessageBoxButton.OK);
                    }
                }
                else
                {
                    MessageBox.Show(this, "ValriRen Client 8 H264 Not Found", "Error", MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // As in _StartV10Client, exceptions with "canceled by the user" in the message are
                // not reported.
                if (!ex.Message.Contains("canceled by the user"))
                {
                    MessageBoxValriren.Show(this, "Failed to start client." + Environment.NewLine + ex.Message);
                }
            }
        }
        #endregion helpers
    }
}
