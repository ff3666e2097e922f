/*
 * Holds MasterIndex, a serializable container with a database ID, a selected datapath and a
 * datapath list; MasterIndexReaderWriter reads it only as a fallback when the plain list format
 * does not load.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ValriRen.NVR.Database.LowLevel
{
    #pragma warning disable 1591

    public class MasterIndexIO : LoggingBase
    {
        
        [Serializable]
        public class MasterIndex : LoggingBase
        {
            //***
            // PUBLIC
            //***
            public string DatabaseIdentification { get; set; }
            public DatapathInformation SelectedDatapath { get; set; }
            //***
            // PRIVATE
            //***
            List<DatapathInformation> _datapaths = new List<DatapathInformation>();
            //***
            // CONSTRUCTORS
            //***
            public MasterIndex()
            {
                DatabaseIdentification = string.Empty;
            }
            //***
            public List<DatapathInformation> GetDatapaths()
            {
                // Returns the internal list itself, so changes made by a caller show up in this
                // instance.
                return _datapaths;
            } 
        }

        public MasterIndexIO(string database_id) { }
    }
}
