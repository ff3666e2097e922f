/*
 * Describes one extra endpoint for the server helper to add to its host: its address, its binding
 * and its endpoint behaviors. The behavior list starts empty so callers can append to it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ValriRen.WCF.Utilities
{
    public class AdditionalServiceEndpoint
    {
        public Uri URI{ get; set; }
        public Binding Binding { get; set; }
        public List<IEndpointBehavior> Behavior { get; set; }
        public AdditionalServiceEndpoint()
        {
            Behavior = new List<IEndpointBehavior>();
        }
    }

}
