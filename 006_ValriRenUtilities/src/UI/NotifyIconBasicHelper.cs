/*
 * Ties a form to a system tray icon: minimizing the form hides it and shows the icon,
 * double-clicking the icon restores the form, and closing the form hides the icon. The constructor
 * copies the form's icon and title to the tray icon and subscribes to the form's Resize, Shown,
 * FormClosing and FormClosed events. It must therefore be created before the form is first shown
 * for HideFormOnLoad to act. An optional Yes/No prompt asks the user to confirm closing.
 */
using System;
using System.Windows.Forms;


namespace ValriRen.Utilities.UI
{
    public class NotifyIconBasicHelper
    {
        private Form _parent_form;
        /// <summary>
        /// When true, a close by the user asks for confirmation, and the icon is hidden unless the
        /// close is cancelled.
        /// </summary>
        private bool _OnClosingMessage;
        private bool _HideIconOnFormVisible;
        private bool _HideFormOnLoad;
        private string _Text;
        private string _OnClosingText;

        public string OnClosingText
        {
            get { return _OnClosingText; }
            set { _OnClosingText = value; }
        }
        public bool OnClosingMessage
        {
            get { return _OnClosingMessage; }
            set { _OnClosingMessage = value; }
        }

        public string Text
        {
            get { return _Text; }
            // The setter also updates the tray icon's tooltip text; the form's title is unchanged.
            set { _Text = value; _notify_icon_control.Text = _Text; }
        }
        public bool HideFormOnLoad
        {
            get { return _HideFormOnLoad; }
            set { _HideFormOnLoad = value; }
        }
        public bool HideIconOnFormVisible
        {
            get { return _HideIconOnFormVisible; }
            set { _HideIconOnFormVisible = value; }
        }
        public System.Drawing.Icon Icon
        {
            get { return _notify_icon_control.Icon; }
            set { _notify_icon_control.Icon = value; }
        }
        public ContextMenu IconContextMenu
        {
            get { return _notify_icon_control.ContextMenu; }
            set { _notify_icon_control.ContextMenu = value; }
        }

        /// <summary>
        /// The tray icon is created with the helper and is not shown until the form is minimized or
        /// hidden on load.
        /// </summary>
        private NotifyIcon _notify_icon_control = new NotifyIcon();

        public NotifyIconBasicHelper(Form parent_form)
        {
            _OnClosingMessage = false;
            _HideIconOnFormVisible = true;
            _HideFormOnLoad = false;
            _OnClosingText = string.Empty;

            _parent_form = parent_form;

            _notify_icon_control.Icon = _parent_form.Icon;
            _notify_icon_control.Text = _parent_form.Text;
            _Text = _parent_form.Text;

            _parent_form.Resize += new EventHandler(_parent_form_Resize);
            _parent_form.FormClosed += new FormClosedEventHandler(_parent_form_FormClosed);
            _parent_form.Shown += new EventHandler(_parent_form_Shown);
            _parent_form.FormClosing += new FormClosingEventHandler(_parent_form_FormClosing);

            _notify_icon_control.MouseDoubleClick += new MouseEventHandler(_notifu_icon_control_MouseDoubleClick);
        }

        /// <summary>
        /// A null or empty OnClosingText falls back to a built-in message that includes the form's
        /// title.
        /// </summary>
        private string GetOnClosingText()
        {
            if (!string.IsNullOrEmpty(_OnClosingText))
            {
                return _OnClosingText;
            }
            else
            {
                return "The " + _parent_form.Text + " is intended to run continuously."
                            + "\n\rBy exiting, all functionality will be disabled.\n\r"
                            + "Select Minimize, and this application will run as an icon in the taskbar until needed.\n\r\n\r" +
                            "Did you really intend to shut down " + _parent_form.Text + "?"; 
            }
        }

        private void _parent_form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_OnClosingMessage)
            {
                // Only closes started by the user prompt, and answering No cancels the close;
                // other close reasons skip the prompt but still hide the icon.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    string message = GetOnClosingText();
                    if (MessageBox.Show(message,
                           _parent_form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.No)
                    {
                        e.Cancel = true;
                    }
                }

                if (!e.Cancel)
                {
                    _notify_icon_control.Visible = false;
                }
            }
        }

        private void _parent_form_Shown(object sender, EventArgs e)
        {
            // Shown fires once, on first display, so the form starts hidden with only the tray
            // icon showing.
            if (_HideFormOnLoad)
            {
                _parent_form.Hide();
                _notify_icon_control.Visible = true;
            }
        }

        private void _parent_form_FormClosed(object sender, FormClosedEventArgs e)
        {
            _notify_icon_control.Visible = false;
        }

        /// <summary>
        /// Restores the form to normal size and, when HideIconOnFormVisible is set, removes the
        /// icon from the tray.
        /// </summary>
        private void _notifu_icon_control_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _parent_form.Show();
            _parent_form.Activate();
            _parent_form.WindowState = FormWindowState.Normal;
            if (_HideIconOnFormVisible) { _notify_icon_control.Visible = false; }
        }

        private void _parent_form_Resize(object sender, EventArgs e)
        {
            // Any resize that leaves the form not minimized calls Show, including ordinary size
            // changes.
            if (_parent_form.WindowState == FormWindowState.Minimized)
            {
                _parent_form.Hide();
                _notify_icon_control.Visible = true;
            }
            else _parent_form.Show();
        }
    }
}
