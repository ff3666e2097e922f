/*
 * A small popup of actions for one site. The caller hands the site to AddDataContext, and each
 * button reports what the user chose through the SiteUpdated event, which the owner handles. While
 * the _deactivate flag is still set, the window closes itself when it loses activation or the
 * mouse leaves it, so it behaves like a transient menu. Delete, Edit and Close clear that flag
 * first. The VNC and file upload buttons stay hidden unless ShowAdvancedOptions was set before
 * loading or Ctrl+A is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SiteManager
{
    /// <summary>
    /// Interaction logic for WindowSiteOptions.xaml
    /// </summary>
    public partial class WindowSiteOptions : Window
    {
        /// <summary>
        /// This is read only in the Loaded handler, so it has effect only if set before the window
        /// is shown.
        /// </summary>
        public bool ShowAdvancedOptions { get; set; }

        /// <summary>
        /// This is the object given to AddDataContext. Every action handler casts it to
        /// SiteDataItem, so it must be one.
        /// </summary>
        object _datacontext;

        public WindowSiteOptions()
        {
            InitializeComponent();

            ShowAdvancedOptions = false;

            // Deactivated and MouseLeave share the same close-once logic, gated by _deactivate.
            this.Deactivated += new EventHandler(WindowSiteOptions_Deactivated);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(WindowSiteOptions_PreviewKeyDown);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(WindowSiteOptions_MouseLeave);
            this.Loaded += new RoutedEventHandler(WindowSiteOptions_Loaded);

            this.Closed += new EventHandler(WindowSiteOptions_Closed);
        }

        void WindowSiteOptions_Closed(object sender, EventArgs e)
        {
            // This returns focus to the owner after the popup goes away, so Owner must be set
            // before the window closes.
            Owner.Activate();
        }

        void WindowSiteOptions_Loaded(object sender, RoutedEventArgs e)
        {
            // Collapsed takes the buttons out of the layout rather than leaving blank space where
            // they would be.
            this.btnVNC.Visibility = this.ShowAdvancedOptions ? Visibility.Visible : Visibility.Collapsed;
            this.btnFileUpload.Visibility = this.ShowAdvancedOptions ? Visibility.Visible : Visibility.Collapsed;

            var site = (SiteDataItem)_datacontext;
        }

        void WindowSiteOptions_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Clearing the flag before Close means that, of Deactivated and MouseLeave, only
            // whichever fires first closes the window.
            if (_deactivate)
            {
                _deactivate = false;
                this.Close();
            }
        }

        void WindowSiteOptions_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // This only reveals the buttons. They stay visible until this window closes, and
            // pressing Ctrl+A again does not hide them.
            if (ValriRen.WPF.UI.General.IsCtrlAPressed())
            {
                this.btnVNC.Visibility = System.Windows.Visibility.Visible;
                this.btnFileUpload.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Call this before showing the window. The bindings under MainGrid and the action handlers
        /// both use this same object.
        /// </summary>
        public void AddDataContext(object datacontext)
        {            
            _datacontext = datacontext;
            this.MainGrid.DataContext = datacontext;            
        }

        /// <summary>
        /// This is the payload of SiteUpdated. Site is null for the MultiSite action and holds the
        /// popup's site for every other action.
        /// </summary>
        public class SiteUpdatedEventArgs : EventArgs
        {
            public SiteDataItem Site { get; set; }
            public UpdateAction Action { get; set; }

            public enum UpdateAction { Edit, Delete, VNC, SystemInformation, MultiSite, FileUpload }

            public SiteUpdatedEventArgs()
                : base() { }
        }

        //keep track of when this dialog is being closed without interaction...don't want an...escape to do a click on owner window
        //like edit and VNC
        bool _deactivate = true;

        void WindowSiteOptions_Deactivated(object sender, EventArgs e)
        {
            if (_deactivate)
            {
                _deactivate = false;
                this.Close();
            }
        }

        public event EventHandler<SiteUpdatedEventArgs> SiteUpdated;

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared first so that focus moving to the owner or to a child dialog
            // during the action does not close this window partway through.
            _deactivate = false;

            if (SiteUpdated != null)
            {
                SiteUpdatedEventArgs args = new SiteUpdatedEventArgs();
                args.Action = SiteUpdatedEventArgs.UpdateAction.Delete;
                args.Site = (SiteDataItem)_datacontext;

                SiteUpdated(this, args);
            }

            this.Close();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            _deactivate = false;

            var site = (SiteDataItem)_datacontext;

            // Multi-site connections are edited through the group manager dialog. Its result is
            // not checked, and MultiSite is raised with a null Site once it closes.
            if (RemoteMachineInformation.IsMultiSite(site.Connection))
            {
                ValriRen.WPF.UI.WindowMultiSiteMgrGrps diag = new ValriRen.WPF.UI.WindowMultiSiteMgrGrps();
                diag.SelectedGroupName = site.Connection.Sitename;
                diag.SiteName = string.Empty;

                // Child dialogs are owned by this popup's owner, not by the popup itself, so they
                // stay centred on that window after the popup closes.
                diag.Owner = this.Owner;
                diag.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                System.Nullable<bool> result = diag.ShowDialog();

                if (SiteUpdated != null)
                {
                    SiteUpdatedEventArgs args = new SiteUpdatedEventArgs();
                    args.Action = SiteUpdatedEventArgs.UpdateAction.MultiSite;
                    args.Site = null;

                    SiteUpdated(this, args);
                }
            }
            else
            {
                WindowAddEdit diag = new WindowAddEdit();
                diag.Owner = this.Owner;

                diag.Title = "Edit Site";
                diag.DeleteItem = false;
                diag.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // The edit dialog receives the same object that is later sent as args.Site.
                diag.AddDataContext(_datacontext);

                // Edit is raised only when the edit dialog returns true. Cancelling just closes
                // the popup.
                if (diag.ShowDialog().Value)
                {
                    if (SiteUpdated != null)
                    {
                        SiteUpdatedEventArgs args = new SiteUpdatedEventArgs();
                        args.Action = SiteUpdatedEventArgs.UpdateAction.Edit;
                        args.Site = (SiteDataItem)_datacontext;

                        SiteUpdated(this, args);
                    }
                }
            }

            // Both branches close the popup once the child dialog has finished.
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _deactivate = false;
            this.Close();
        }

        /// <summary>
        /// Unlike Delete and Edit, this leaves _deactivate set and does not call Close. The popup
        /// stays open until it loses activation or the mouse leaves it. The same holds for Details
        /// and File Upload.
        /// </summary>
        private void btnVNC_Click(object sender, RoutedEventArgs e)
        {
            if (SiteUpdated != null)
            {
                SiteUpdatedEventArgs args = new SiteUpdatedEventArgs();
                args.Action = SiteUpdatedEventArgs.UpdateAction.VNC;
                args.Site = (SiteDataItem)_datacontext;

                SiteUpdated(this, args);
            }
        }

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            if (SiteUpdated != null)
            {
                SiteUpdatedEventArgs args = new SiteUpdatedEventArgs();
                args.Action = SiteUpdatedEventArgs.UpdateAction.SystemInformation;
                args.Site = (SiteDataItem)_datacontext;

                SiteUpdated(this, args);
            }
        }

        private void btnFileUpload_Click(object sender, RoutedEventArgs e)
        {
            if (SiteUpdated != null)
            {
                SiteUpdatedEventArgs args = new SiteUpdatedEventArgs();
                args.Action = SiteUpdatedEventArgs.UpdateAction.FileUpload;
                args.Site = (SiteDataItem)_datacontext;

                SiteUpdated(this, args);
            }
        }
    }
}
