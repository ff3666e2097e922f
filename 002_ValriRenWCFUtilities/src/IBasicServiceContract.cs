/*
 * Declares the WCF contract that adds a byte-array Command operation to the base contract.
 */
namespace ValriRen.WCF.Utilities
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IBasicServiceContract : IServiceContractBase
    {
        [OperationContract]
        byte[] Command(string name, byte[] data);
    }
}
