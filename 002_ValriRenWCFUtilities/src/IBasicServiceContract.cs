namespace ValriRen.WCF.Utilities
{
    using ValriRen.WCF.IServiceContractBase;
    using System.ServiceModel;

    [ServiceContract]
    public interface IBasicServiceContract : IServiceContractBase
    {
        [OperationContract]
        byte[] Command(string name, byte[] data);
    }
}
