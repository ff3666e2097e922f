/*
 * Plain data holders for a system-details view: SystemDetailsDataItem pairs a Name and a Details
 * string with a list of DetailsListItems, each wrapping one more Details string. No change
 * notification is raised by either type.
 */
using System.Collections.Generic;

namespace SiteManager
{
    public class SystemDetailsDataItem
    {
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
            }
        }

        public string Details
        {
            get
            {
                return _Details;
            }

            set
            {
                _Details = value;
            }
        }
        /// <summary>
        /// Null until a list is assigned, so callers must check before enumerating.
        /// </summary>
        public List<DetailsListItems> DetailsList
        {
            get
            {
                return _DetailsList;
            }

            set
            {
                _DetailsList = value;
            }
        }

        private string _Name;
        private string _Details;
        private List<DetailsListItems> _DetailsList;
    }

    public class DetailsListItems
    {
        public string Details
        {
            get
            {
                return _Details;
            }

            set
            {
                _Details = value;
            }
        }
        
        private string _Details;
    }
}
