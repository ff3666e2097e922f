namespace ValriRen.WCF
{
    using System.ServiceModel;

    /// <summary>
    /// The operation every service of the suite offers: WCFClientHelper pings it to see whether the service is there.
    /// </summary>
    [ServiceContract]
    public interface IServiceContractBase
    {
        [OperationContract]
        void Ping();
    }
}
