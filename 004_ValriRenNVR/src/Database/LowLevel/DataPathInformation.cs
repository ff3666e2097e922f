/*
 * Holds one datapath's name, numeric ID and last operation result as a record separate from the
 * system table. Only the name and ID are data contract members, so LastResult is left out of data
 * contract serialization.
 */
using System;
using System.Runtime.Serialization;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    [Serializable]
    [DataContract]
    /* added to contain all information about a datapath independantly of the system table class */
    public class DatapathInformation
    {
        [DataMember]
        public String DatapathName { get; set; }
        public IOResult LastResult { get; set; }
        [DataMember]
        public Int32 ID { get; set; }






        /// <summary>
        /// A new record starts with ID 0 and a fresh, default result.
        /// </summary>
        public DatapathInformation(String datapath)
        {
            LastResult = new IOResult();
            DatapathName = datapath;
            ID = 0;
        }

        public DatapathInformation Copy() 
        {
            DatapathInformation copy = new DatapathInformation(this.DatapathName);
            copy.ID = this.ID;
            copy.LastResult = this.LastResult;
            return copy;
        }

        public override string ToString()
        {
            // A null LastResult prints as an empty result part instead of throwing.
            return "ID : " + ID.ToString() + ", " + DatapathName + ", Last Result : " + (LastResult == null ? "" : LastResult.Result.ToString());
        }

    }
}
