/*
 * Defines a WCF service contract whose single operation takes a video bookmark and returns a bool.
 */
using System.ServiceModel;

namespace ValriRen.NVR
{
	namespace Networking
	{
		#region Contract
		[ServiceContract]
		public interface IBookmarkTransfer : WCF.IServiceContractBase
		{
			#region Functions
			[OperationContract]
			bool StartProcessing(VideoDatabase.VideoBookmark bookmark);
			#endregion
		}
		#endregion
	}
}
