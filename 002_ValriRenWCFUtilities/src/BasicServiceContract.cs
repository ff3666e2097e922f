/*
 * Runs the basic contract as one shared service instance that turns each Command call into an
 * in-process event. The byte payload is deserialized to a dictionary and handed to subscribers,
 * and whatever dictionary they leave is serialized back as the reply. Ping is an empty operation
 * that the client helper calls to test reachability.
 */
using ValriRen.Utilities;

namespace ValriRen.WCF.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    /// <summary>
    /// Single instancing means one object, with its CommandEvent subscribers, serves every call.
    /// IncludeExceptionDetailInFaults sends handler exceptions to callers as faults, and
    /// AddressFilterMode.Any accepts messages whatever their To address.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, AddressFilterMode = AddressFilterMode.Any)]
    public class BasicServiceContract : IBasicServiceContract, IServiceContractBase
    {
        public event EventHandler<CommandEventArgs> CommandEvent;
        /// <summary>
        /// With no subscribers the reply is an empty array. Handlers may edit or replace ARGS.Data,
        /// and the reply serializes its final value. A payload that does not deserialize to
        /// Dictionary&lt;string, object&gt; fails the cast.
        /// </summary>
        public Byte[] Command(string name, Byte[] data)
        {
            var returnValue = new Byte[]{};
            if (CommandEvent != null)
            {
                var BC = new ValriRen.Utilities.XML.Binary.Serialize();
                var dict = (Dictionary<string, object>)BC.FromArray(data);
                var ARGS = new CommandEventArgs(name, dict);
                CommandEvent(this, ARGS);

                returnValue = BC.ToArray(ARGS.Data);
            }

            return returnValue;

        }
        public void Ping()
        {
            //No Return...   this is just a "Are you there button"
        }

        public class CommandEventArgs : EventArgs
        {
            public String Name { get; set; }
            public Dictionary<String, object> Data { get; set; }

            public CommandEventArgs(string name, Dictionary<string, object> data)
            {
                this.Name = name;
                this.Data = data;
            }
        }
    }
}
