/*
 * Wraps the FormDisplay dialog for editing a list of string-array selections. The current
 * Selections are passed in and copied back only when the dialog closes with OK. The form is
 * disposed either way, and the return value says whether OK was chosen.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.WPF.UI.ClipOutput
{
    public class FilenameBuilder
    {
        private List<String[]> _selections;
        public List<String[]> Selections
        {
            get { return _selections; }
            set { _selections = value; }
        }
        public bool ShowDialog()
        {
            bool results = false;
            FormDisplay fd = new FormDisplay();
            fd.Selections = Selections;
            fd.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Selections = fd.Selections;
                results = true;
            }
            fd.Dispose();
            return results;
        }

    }
}
