/*
 * Defines the help document formats, a form that shows one of them, and a wrapper that fills and
 * opens that form. The form's constructor builds the fixed layout and then adds either a read-only
 * rich text box or a web browser into its panel, depending on the format. SimpleHelp keeps the
 * title, subtitle, location and size, creates the form in Display, loads the file or an error
 * message into whichever viewer exists, and then shows the window. Display must only touch the
 * viewer that matches the format, because the other one is never created.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace ValriRen.Utilities.UI.HelpDisplay
{
    /// <summary>
    /// The format of a help document.
    /// </summary>
    public enum DisplayFormat
    {
        /// <summary>
        /// BasicText and RichText both get a rich text box; they differ only in how Display loads
        /// the file.
        /// </summary>
        BasicText,
        RichText,
        /// <summary>
        /// Html gets a web browser control instead of a rich text box.
        /// </summary>
        Html
    }

    /// <summary>
    /// simple window that shows a help document as text, rich text or html
    /// </summary>
    public class SimpleHelpUserInterface : Form
    {
        #region control variables
        private System.Windows.Forms.Button buttonClose;
        public System.Windows.Forms.Label labelTitle;
        /// <summary>
        /// Stays null unless the format is BasicText or RichText, just as webbrowser stays null
        /// unless it is Html.
        /// </summary>
        public System.Windows.Forms.RichTextBox richTextBoxHelpDoc = null;
        public System.Windows.Forms.WebBrowser webbrowser = null;
        private System.Windows.Forms.Panel panelHolder;
        #endregion

        private System.ComponentModel.IContainer components = null;

        public SimpleHelpUserInterface(DisplayFormat displayformat)
        {
            // This must run first, because panelHolder has to exist before the chosen viewer is
            // added to it.
            this.InitializeComponent();
            switch (displayformat)
            {
                case DisplayFormat.BasicText:
                case DisplayFormat.RichText:
                    {
                        richTextBoxHelpDoc = new RichTextBox();
                        panelHolder.Controls.Add(richTextBoxHelpDoc);
                        richTextBoxHelpDoc.ReadOnly = true;
                        richTextBoxHelpDoc.Dock = DockStyle.Fill;
                        // Placeholder text that remains until Display loads a file or writes its
                        // own error message.
                        richTextBoxHelpDoc.Text = "Help File Not Found !";
                        richTextBoxHelpDoc.LinkClicked += new LinkClickedEventHandler(richTextBoxHelpDoc_LinkClicked);
                        break;
                    }
                case DisplayFormat.Html:
                    {
                        webbrowser = new WebBrowser();
                        // Keeps the browser from raising script error dialogs while a help page is
                        // shown.
                        webbrowser.ScriptErrorsSuppressed = true;
                        panelHolder.Controls.Add(webbrowser);
                        webbrowser.Dock = DockStyle.Fill;
                        break;
                    }
            }
        }

        private void richTextBoxHelpDoc_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // The clicked link text goes to Process.Start, which opens it with the system's
            // default handler.
            System.Diagnostics.Process.Start(e.LinkText);
        }

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The button is anchored bottom-right and the panel to all four sides, so the docked
        /// viewer grows with the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new Button();
            this.labelTitle = new Label();
            this.panelHolder = new Panel();
            this.SuspendLayout();
            // buttonClose
            this.buttonClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonClose.Location = new Point(260, 243);
            this.buttonClose.Name="buttonClose";
            this.buttonClose.Size=new Size(68, 26);
            this.buttonClose.TabIndex=1;
            this.buttonClose.Text="Close";
            this.buttonClose.UseVisualStyleBackColor=true;
            this.buttonClose.Click+=new EventHandler(this.buttonClose_Click);
            // labelTitle
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new Point(1, 8);
            this.labelTitle.Name="labelTitle";
            this.labelTitle.Size=new Size(78, 13);
            this.labelTitle.TabIndex=2;
            this.labelTitle.Text="Help Title Here";
            // panelHolder
            this.panelHolder.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panelHolder.Location = new Point(4, 28);
            this.panelHolder.Name="panelHolder";
            this.panelHolder.Size=new Size(323, 206);
            this.panelHolder.TabIndex=3;
            // SimpleHelpUserInterface
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(331, 271);
            this.Controls.Add(this.panelHolder);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonClose);
            this.Name="SimpleHelpUserInterface";
            this.Text="Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }





    }

    /// <summary>
    /// shows a help file in a simple help window
    /// </summary>
    public class SimpleHelp
    {
        string _WindowTitle;
        string _SubTitle;
        Point _WindowLocation;
        /// <summary>
        /// An empty size or location counts as not set, so Display leaves the form's own value in
        /// place.
        /// </summary>
        Size _WindowSize;
        /// <summary>
        /// size of the help window, ignored when empty
        /// </summary>
        public Size WindowSize
        {
            get { return _WindowSize; }
            set { _WindowSize = value; }
        }
        /// <summary>
        /// location of the help window, ignored when empty
        /// </summary>
        public Point Location
        {
            get { return _WindowLocation; }
            set { _WindowLocation = value; }
        }
        /// <summary>
        /// text shown above the help document
        /// </summary>
        public string SubTitle
        {
            get { return _SubTitle; }
            set { _SubTitle = value; }
        }
        /// <summary>
        /// caption of the help window
        /// </summary>
        public string WindowTitle
        {
            get { return _WindowTitle; }
            set { _WindowTitle = value; }
        }

        /// <summary>
        /// Defaults: caption "Simple Help", no subtitle, and empty location and size, so Display
        /// keeps the form's own placement.
        /// </summary>
        public SimpleHelp()
        {
            _WindowTitle = "Simple Help";
            _SubTitle = string.Empty;
            _WindowLocation = new Point();
            _WindowSize = new Size();
        }

        /// <summary>
        /// Returns true only when the file exists and loads without an exception. The window is
        /// shown either way, with an error message when loading fails.
        /// </summary>
        public bool Display(string filename, DisplayFormat displayformat)
        {
            bool result = false;

            SimpleHelpUserInterface x = null;

            if (displayformat == DisplayFormat.RichText || displayformat == DisplayFormat.BasicText)
            {
                // create the user interface and try to load the file
                x = new SimpleHelpUserInterface(displayformat);
                // Either the missing file name or the exception message is appended to this, on a
                // new line.
                string stringErrorMsg = @"Help File Not Found!";
                try
                {
                    if (System.IO.File.Exists(filename))
                    {
                        if (displayformat == DisplayFormat.RichText)
                        {
                            x.richTextBoxHelpDoc.LoadFile(filename, RichTextBoxStreamType.RichText);
                        }
                        if (displayformat == DisplayFormat.BasicText)
                        {
                            x.richTextBoxHelpDoc.LoadFile(filename, RichTextBoxStreamType.PlainText);
                        }
                        result = true;
                    }
                    else
                        stringErrorMsg += System.Environment.NewLine + "File : " + filename;
                }
                catch (System.Exception ex)
                {
                    result = false;
                    stringErrorMsg += System.Environment.NewLine + ex.Message;
                }
                // On failure the error text replaces the placeholder, so the window always says
                // why nothing was loaded.
                if (!result)
                {
                    x.richTextBoxHelpDoc.Text = stringErrorMsg;
                }
            }
            if (displayformat == DisplayFormat.Html)
            {
                x = new SimpleHelpUserInterface(displayformat);
                string stringErrorMsg = @"Help File Not Found! ";
                try
                {
                    if (System.IO.File.Exists(filename))
                    {
                        // format the uri.
                        string str = Path.GetFullPath(filename);
                        x.webbrowser.Url = new System.Uri(@"file://" + str);
                        result = true;
                    }
                    else
                        stringErrorMsg += @"<br>File : " + filename;
                }
                catch (System.Exception ex)
                {
                    result = false;
                    stringErrorMsg += "<br>" + ex.Message;
                }
                if (!result)
                {
                    // The error is shown as a small HTML page, which is why the appended parts use
                    // <br> instead of new lines.
                    x.webbrowser.DocumentText = "<html><body><p>ERROR<br>" + stringErrorMsg + "</p></body></html>";
                }
            }

            // The form stays invisible while it is shown and then moved and resized, so it does
            // not visibly jump.
            x.Opacity = 0;
            x.Text = _WindowTitle;
            x.labelTitle.Text = _SubTitle;
            // Show is not modal, so Display returns while the window stays open.
            x.Show();
            // Point.IsEmpty is true for (0,0), so the top-left screen corner cannot be requested
            // as a location.
            if (!_WindowLocation.IsEmpty)
            {
                x.Location = _WindowLocation;
            }
            if (!_WindowSize.IsEmpty)
            {
                x.Size = _WindowSize;
            }
            x.Opacity = 100;
            return result;
        }
        /// <summary>
        /// Reads the whole file into contents. It returns false when the file is missing or reading
        /// throws, and in that case contents is not changed.
        /// </summary>
        private bool LoadHelpFile(string filename, ref string contents)
        {
            bool result = false;
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        contents = sr.ReadToEnd();
                        result = true;
                    }
                }
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

    }
}
