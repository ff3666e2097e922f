/*
 * Row model for the system details grid, plus the wrapper used for list-valued rows. Only Details
 * raises PropertyChanged, so changes to Name or DetailsList after binding are not pushed to the
 * grid. A non-null DetailsList is what makes the template selector use the list template.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GarvoDor
{
    public class SystemDetailsDataItem : INotifyPropertyChanged
    {
        #region Method Variables
        private string _Name;
        private string _Details;
        private List<DetailsListItems> _DetailsList;
        #endregion Method Variables

        #region Properties
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Details
        {
            get { return _Details; }
            set
            {
                _Details = value;
                // Lets the grid refresh when the notes dialog rewrites a row's text.
                NotifyPropertyChanged("Details");
            }
        }

        public List<DetailsListItems> DetailsList
        {
            get { return _DetailsList; }
            set { _DetailsList = value; }
        }
        #endregion Properties

        #region INotifyPropertyChanged Implementation
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Implementation
    }

    /// <summary>
    /// Wraps one string in an object with a Details property, so list values can bind the same way
    /// as rows.
    /// </summary>
    public class DetailsListItems
    {
        private string _Details;

        public string Details
        {
            get { return _Details; }
            set { _Details = value; }
        }
    }
}
